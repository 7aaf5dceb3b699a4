/*
 * Tracks one downloadable content package: its local folder under the app's persistent data path,
 * its matching web folder, and the file list read from List.txt in the local folder. Load reads
 * that list and counts the package as loaded only when every listed file is present locally,
 * recording the list file's write time. Delete removes the local folder. The constructor fixes all
 * paths, so the list file has to be placed locally before Load can succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Melvezo
{
    public class DLC
    {
        public const string ListFileName = "List.txt";

        public bool IsLoaded;    // isLoaded
        public bool IsDeleted;    // isDeleted
        public int Version;    // Version

        private string name;    // __name
        public List<string> Files = new List<string>();    // List
        public int m_index = -1;    // the file being downloaded (-1: none yet)
        public bool IsCompleted;    // the last download finished with every file
        private DateTime lastUpdateTime;    // lastUpdateTime

        public DLC(string dlcName, string baseUrl)
        {
            Name = dlcName;
            IsLoaded = false;
            IsDeleted = false;

            // Local and web paths share the same DLC/name suffix, so a relative name from the list
            // resolves in both places.
            LocalPath = Path.Combine(Application.persistentDataPath, "DLC/" + Name);
            WebPath = Path.Combine(baseUrl, "DLC/" + Name);
            LocalListPath = Path.Combine(LocalPath, ListFileName);
            WebListPath = Path.Combine(WebPath, ListFileName);
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        public DateTime LastUpdateTime
        {
            get { return lastUpdateTime; }
            private set { lastUpdateTime = value; }
        }

        private string localPath;
        public string LocalPath
        {
            get { return localPath; }
            private set { localPath = value; }
        }

        private string webPath;
        public string WebPath
        {
            get { return webPath; }
            private set { webPath = value; }
        }

        private string localListPath;
        public string LocalListPath
        {
            get { return localListPath; }
            private set { localListPath = value; }
        }

        private string webListPath;
        public string WebListPath
        {
            get { return webListPath; }
            private set { webListPath = value; }
        }

        /// <summary>
        /// reload forces the list and files to be checked again even after an earlier success. An
        /// empty list still counts as loaded.
        /// </summary>
        public bool Load(bool reload = false)
        {
            if (reload)
            {
                IsLoaded = false;
            }
            if (IsLoaded)
                return true;

            if (!ReadListFile())
                return false;

            for (var i = 0; i < Files.Count; i++)
            {
                // One missing file fails the whole load and leaves IsLoaded false, but Files keeps
                // the list that was just read.
                if (!File.Exists(GetFileLocalPath(i)))
                {
                    return false;
                }
            }

            IsLoaded = true;
            LastUpdateTime = File.GetLastWriteTimeUtc(LocalListPath);

            return true;
        }

        public string GetFileLocalPath(string fileName)
        {
            return Path.Combine(LocalPath, fileName);
        }

        public string GetFileLocalPath(int index)
        {
            // index must lie within Files, or the list indexer throws.
            return Path.Combine(LocalPath, Files[index]);
        }

        public string GetFileWebPath(int index)
        {

            return Path.Combine(WebPath, Files[index]);
        }

        public void Delete()
        {
            ResourcesEx.DeleteDirectory(LocalPath);

            // Files is left as it was, so the index-based path getters still resolve to the
            // removed locations.
            IsLoaded = false;
        }

        private bool ReadListFile()
        {
            // Cleared first, so a missing list file leaves no stale entries.
            Files.Clear();

            if (!File.Exists(LocalListPath))
            {
                return false;
            }

            var reader = ResourcesEx.TextReaderFromHDD(LocalListPath);
            while (true)
            {
                var line = reader.ReadLine();
                // Reading ends at the first line IsNullOrEmpty accepts, so any names after it are
                // not listed. Each kept name is trimmed.
                if (line.IsNullOrEmpty())
                    break;
                Files.Add(line.Trim());

            }

            return true;
        }
    }
}
