/*
 * Builds per-test copies of the game's files and a local HTTP file server. StartGame copies every
 * file directly under Assets/Scenes and Assets/Resources into a fresh temp folder and merges the
 * given pairs into the copy's CommonConfig.json. It then points the engine at that folder through
 * environment variables and boots the first scene, so the project's own files are never written.
 * LoopbackCdn listens on a free loopback port, answers each request from its folder on a
 * background task, and records request lines for tests to count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WaterToss.Tests
{
    /// <summary>
    /// Starts the game from a copy of the project's views and data whose common config also holds
    /// the given keys (a build host, a CDN), as a build made with those settings would.
    /// </summary>
    static class ServicesWorld
    {
        /// <summary>
        /// keyValues holds key, value pairs: ("Locale", "TW") sets one entry. With an odd count the
        /// last key is ignored, because the loop needs i + 1 in range. A null data argument gets a
        /// fresh folder from World.NewDataFolder.
        /// </summary>
        public static void StartGame(string data, params string[] keyValues)
        {
            string project = ProjectRoot();
            string root = Path.Combine(Path.GetTempPath(), "watertoss-root-" + Guid.NewGuid().ToString("N"));
            // An empty src folder beside Assets gives the copy the same two folders that
            // ProjectRoot requires of a project root.
            Directory.CreateDirectory(Path.Combine(root, "src"));
            // Only top-level files are copied; subfolders of Scenes and Resources are not.
            foreach (string dir in new[] { "Scenes", "Resources" })
                foreach (string file in Directory.GetFiles(Path.Combine(project, "Assets", dir)))
                {
                    Directory.CreateDirectory(Path.Combine(root, "Assets", dir));
                    File.Copy(file, Path.Combine(root, "Assets", dir, Path.GetFileName(file)));
                }
            string config = Path.Combine(root, "Assets", "Resources", "CommonConfig.json");
            var json = JObject.Parse(File.ReadAllText(config));
            var values = (JArray)json["valueList"];
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                // A known key is overwritten in place and an unknown one is appended. If a key
                // repeats in keyValues, its last value wins.
                var entry = values.FirstOrDefault(v => (string)v["key"] == keyValues[i]);
                if (entry != null) entry["value"] = keyValues[i + 1];
                else values.Add(new JObject { ["key"] = keyValues[i], ["value"] = keyValues[i + 1] });
            }
            File.WriteAllText(config, json.ToString());

            // These are process-wide variables, so they stay set for later tests in the same
            // process.
            Environment.SetEnvironmentVariable("WATERTOSS_QUIET_LOG", "1");
            Environment.SetEnvironmentVariable("WATERTOSS_ROOT", root);
            // The engine is reset before the data path is set and the scene is loaded, and one
            // frame runs before StartGame returns.
            EngineLoop.Reset();
            Application.persistentDataPath = data ?? World.NewDataFolder();
            EngineLoop.LoadFirstScene("Main");
            EngineLoop.Frame();
        }


        /// <summary>
        /// Walks up from the test binary's folder to the first ancestor holding both Assets and
        /// src, and throws if there is none.
        /// </summary>
        static string ProjectRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets")) && Directory.Exists(Path.Combine(d.FullName, "src")))
                    return d.FullName;
            throw new DirectoryNotFoundException("project root");
        }
    }

    /// <summary>
    /// A file server on loopback standing in for the CDN: serves its folder to GET and HEAD with
    /// Last-Modified from the file's time, 404 for a missing file, and keeps each request line.
    /// </summary>
    sealed class LoopbackCdn : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Folder = World.NewDataFolder();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public LoopbackCdn()
        {
            // Binding to port 0 lets the system choose a free port, which is read and released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // Serve runs unawaited on the thread pool for as long as the listener is open.
            Task.Run(Serve);
        }

        /// <summary>Puts a file at PATH (e.g. "DLC/Costume/List.txt"), last modified at the given time.</summary>
        public void Put(string path, string text, DateTime modifiedUtc)
        {
            string file = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            // The time is set after writing, since the write itself would stamp the current time.
            // Serve sends this value back as Last-Modified.
            File.SetLastWriteTimeUtc(file, modifiedUtc);
        }

        /// <summary>Requests whose line starts so ("GET ", "HEAD /DLC/").</summary>
        public int Count(string start)
        {
            // Locked here and in Serve because the server task adds lines while the test thread
            // reads them.
            lock (Requests) return Requests.FindAll(r => r.StartsWith(start)).Count;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync fails once Dispose closes the listener, and that failure ends
                // the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var request = context.Request;
                var response = context.Response;
                lock (Requests) Requests.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
                // The URL path maps straight onto Folder: /DLC/Costume/List.txt is read from
                // Folder/DLC/Costume/List.txt.
                string file = Path.Combine(Folder, request.Url.AbsolutePath.TrimStart('/'));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                byte[] body = File.ReadAllBytes(file);
                // The "R" format gives the RFC 1123 date HTTP expects. HEAD gets the same headers
                // and length but no body.
                response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
                response.ContentLength64 = body.Length;
                if (request.HttpMethod == "GET") response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
