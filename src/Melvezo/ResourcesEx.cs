/*
 * Static helpers for reading and writing files on disk and for loading TextAssets from Unity
 * Resources folders. The disk loaders return null for a missing file, while LoadTextResource logs
 * an error and returns an empty string. The reader factories wrap their loader's result in a
 * MemoryStream, so the source must exist. The save methods recreate the target file and, if it
 * cannot be opened, log the error and return false. LoadText tries Resources first and then the
 * file system.
 */
using UnityEngine;
using System.IO;
using System.Text;

namespace Melvezo
{
    public class ResourcesEx
    {
        /// <summary>
        /// Overwrites an existing target when overwrite is true. Any failure is logged and reported as
        /// false instead of thrown.
        /// </summary>
        public static bool SafeCopy(string sourcePath, string destPath, bool overwrite = true) {
            try {
                File.Copy(sourcePath, destPath, overwrite);
                return true;
            }
            catch (System.Exception e) {
                Debug.LogError(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Builds each candidate from fileName, a four-digit zero-padded counter and ext_, for
        /// example shot0000.png, then shot0001.png, up to shot9999.png; ext_ must include its own
        /// dot. Returns an empty string when all 10000 names already exist.
        /// </summary>
        public static string AssureUniqueFilePath(string foldPath, string fileName, string ext_)
        {
            for (int i = 0; i < 10000; ++i) {
                string name_ = string.Format("{0}{1:D04}{2}", fileName, i, ext_);
                string path_ = Path.Combine(foldPath, name_);
                if (!File.Exists(path_)) {
                    return path_;
                }
            }
            return string.Empty;
        }

        public static bool DeleteDirectory(string folder)
        {
            try {
                // Only top-level files are deleted. If a subdirectory remains, the non-recursive
                // Directory.Delete throws, and the exception is logged and reported as false.
                string[] fileList = Directory.GetFiles(folder);

                foreach (string file in fileList) {
                    File.Delete(file);
                }

                Directory.Delete(folder);
            }
            catch (System.Exception e) {
                Debug.Log(e);
                return false;
            }

            return true;
        }

        public static string LoadTextResource(string filePath) {
            // Resources paths are relative to a Resources folder and leave out the file extension.
            TextAsset asset = Resources.Load(filePath) as TextAsset;
            if (asset == null) {
                Debug.LogError("ResourcesEx.LoadTextResource(): No Such File: " + filePath);
                return string.Empty;
            }
            return asset.text;
        }

        public static byte[] LoadBinaryResource(string file) {
            // Unlike LoadTextResource, a missing asset here returns null without logging anything.
            TextAsset asset = Resources.Load(file) as UnityEngine.TextAsset;

            if (asset == null) {
                return null;
            }

            return asset.bytes;
        }

        public static byte[] LoadBinaryFromHDD(string filePath) {
            if (! File.Exists(filePath)) {
                return null;
            }

            FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read);
            // The buffer is sized to the whole file and filled with a single Read call.
            byte[] buffer = new byte[fileStream.Length];

            fileStream.Read(buffer, 0, buffer.Length);
            fileStream.Close();

            return buffer;
        }

        public static string LoadTextFromHDD(string filePath) {
            if (! File.Exists(filePath)) {
                return null;
            }

            FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fileStream, Encoding.UTF8);
            string ret = sr.ReadToEnd();

            sr.Close();
            fileStream.Close();

            return ret;
        }

        public static bool SaveTextToHDD(string filePath, string str, Encoding encoding = null) {
            FileStream fs;

            try {
                // FileMode.Create truncates an existing file. Only this open step is guarded, so
                // errors during writing still throw.
                fs = File.Open(filePath, FileMode.Create, FileAccess.Write);
            }
            catch(System.Exception e) {
                Debug.LogError("ResourcesEx.SaveTextToHDD(): Can't open the file: " + filePath + " / " + e.Message);
                return false;
            }

            // Encoding.UTF8, the default, writes a byte-order mark before the text.
            StreamWriter sw = new StreamWriter(fs, encoding ?? Encoding.UTF8);

            sw.Write(str);
            sw.Close();
            fs.Close();

            return true;
        }

        public static bool SaveBinaryToHDD(string filePath, byte[] buffer) {
            FileStream fs;
            try {
                fs = File.Open(filePath, FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception e) {
                Debug.LogError("ResourcesEx.SaveBinaryToHDD(): Can't open the file: " + filePath + " / " + e.Message);
                return false;
            }

            BinaryWriter bw = new BinaryWriter(fs);

            bw.Write(buffer, 0, buffer.Length);
            bw.Close();
            fs.Close();

            return true;
        }

        public static BinaryReader BinaryReaderFromHDD(string file) {
            // If the file is missing, the loader returns null, and the MemoryStream constructor
            // rejects that with an ArgumentNullException.
            var stream = new MemoryStream(LoadBinaryFromHDD(file));
            return new BinaryReader(stream);
        }

        public static BinaryReader BinaryReaderFromResources(string file) {
            var stream = new MemoryStream(LoadBinaryResource(file));
            return new BinaryReader(stream);
        }

        public static StreamReader TextReaderFromHDD(string file, Encoding encoding = null) {
            var stream = new MemoryStream(LoadBinaryFromHDD(file));
            return new StreamReader(stream, encoding ?? Encoding.UTF8);
        }

        public static StreamReader TextReaderFromResources(string file, Encoding encoding = null) {
            var stream = new MemoryStream(LoadBinaryResource(file));
            return new StreamReader(stream, encoding ?? Encoding.UTF8);
        }

        public static bool Exists(string name) {
            // Presence is tested by loading the asset itself, so an asset of any type counts.
            var obj = Resources.Load(name);
            if (obj != null) {
                return true;
            }
            else {
                return false;
            }
        }

        public static string LoadText(string file) {
            var asset = Resources.Load(file) as TextAsset;
            if (asset != null) {
                return asset.text;
            }
            // If no Resources asset is found, the same string is treated as a disk path and the
            // file is read as UTF-8.
            if (!File.Exists(file)) {
                Debug.LogError("ResourcesEx.LoadText(): Not Exist: " + file);
                return null;
            }

            FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fileStream, Encoding.UTF8);
            string ret = sr.ReadToEnd();

            sr.Close();
            fileStream.Close();

            return ret;
        }
    }
}
