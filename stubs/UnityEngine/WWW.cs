// Stand-in for UnityEngine.WWW: file:// URLs read from disk, loopback http(s) fetched with System.Net.Http in the background; other hosts fail (no request leaves this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed partial class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(30) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task work;
        byte[] data = new byte[0];
        string failure;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            work = Task.Run(() => Fetch(url, postData, headers));
        }

        public string url { get; private set; }
        public bool isDone { get { return work.IsCompleted; } }
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone ? data : new byte[0]; } }
        public Texture2D texture { get { var t = new Texture2D(); t.LoadImage(bytes); return t; } }
        /// <summary>
        /// Unity's textureNonReadable gives a texture whose pixels cannot be read back from script,
        /// but this stub returns the same readable texture that texture builds, a new one on each
        /// read.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }
        public void Dispose() { cancel.Cancel(); }

        async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(address);
                // file:/// followed by an absolute path reads as a share path here; the engine takes it as that path.
                if (uri.IsFile) { data = File.ReadAllBytes(uri.IsUnc ? "/" + uri.Host + Uri.UnescapeDataString(uri.AbsolutePath) : uri.LocalPath); return; }
                if (!uri.IsLoopback) { failure = "Couldn't resolve host '" + uri.Host + "' (this player reaches loopback only)"; return; }
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await client.SendAsync(req, cancel.Token))
                {
                    data = await resp.Content.ReadAsByteArrayAsync();
                    if (!resp.IsSuccessStatusCode) failure = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { failure = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + address : e.Message; }
        }
    }
}
