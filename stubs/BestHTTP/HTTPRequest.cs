// Stand-in for BestHTTP's HTTPRequest/HTTPManager/HTTPMethods: sends through System.Net.Http, loopback only,
// and calls back on the main thread in a later frame (response null and Exception set on failure).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BestHTTP.Extensions;

namespace BestHTTP
{
    /// <summary>
    /// This stub offers only Get, Head and Post; BestHTTP's HTTPMethods also has Put, Delete, Patch
    /// and others.
    /// </summary>
    public enum HTTPMethods { Get, Head, Post }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        /// <summary>True: no request reads or fills the response cache.</summary>
        public static bool IsCachingDisabled;

        /// <summary>
        /// Cookies are neither stored nor sent by this stub's client, while BestHTTP keeps a cookie
        /// jar by default.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false, AllowAutoRedirect = false, UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
        }) { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>GET answers kept by URL, revalidated with If-None-Match / If-Modified-Since.</summary>
        internal static readonly Dictionary<string, HTTPResponse> Cache = new Dictionary<string, HTTPResponse>();
    }

    public class HTTPRequest
    {
        const int MaxRedirects = 10;
        readonly Uri uri;
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public bool DisableCache;

        /// <summary>What made the request fail without an answer (the callback then gets a null response).</summary>
        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            method = methodType;
            this.callback = callback;
        }

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            MainThreadPump.Ensure();
            Exception = null;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try { response = await Run(); }
                catch (Exception e) { Exception = e; }
                MainThreadPump.Post(() => { if (callback != null) callback(this, response); });
            });
            return this;
        }

        async Task<HTTPResponse> Run()
        {
            bool useCache = method == HTTPMethods.Get && !DisableCache && !HTTPManager.IsCachingDisabled;
            HTTPResponse cached = null;
            // This cache lives in memory for the process only; BestHTTP's cache is kept on disk
            // and outlasts the run.
            if (useCache) lock (HTTPManager.Cache) HTTPManager.Cache.TryGetValue(uri.AbsoluteUri, out cached);

            var target = uri;
            for (int hop = 0; ; hop++)
            {
                // Nothing leaves this machine: only loopback hosts are contacted.
                if (!target.IsLoopback)
                    throw new InvalidOperationException("Only loopback hosts may be contacted: " + target.Host);
                var message = new HttpRequestMessage(method == HTTPMethods.Get ? HttpMethod.Get
                    : method == HTTPMethods.Head ? HttpMethod.Head : HttpMethod.Post, target);
                // A POST here always carries an empty body; BestHTTP sends the request's raw data
                // or form fields.
                if (method == HTTPMethods.Post) message.Content = new ByteArrayContent(new byte[0]);
                foreach (var h in headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (cached != null)
                {
                    string etag = cached.GetFirstHeaderValue("etag"), modified = cached.GetFirstHeaderValue("last-modified");
                    if (etag != null) message.Headers.TryAddWithoutValidation("If-None-Match", etag);
                    if (modified != null) message.Headers.TryAddWithoutValidation("If-Modified-Since", modified);
                }

                using (var answer = await HTTPManager.Client.SendAsync(message))
                {
                    int status = (int)answer.StatusCode;
                    if (status >= 300 && status < 400 && status != 304 && answer.Headers.Location != null && hop < MaxRedirects)
                    {
                        target = new Uri(target, answer.Headers.Location);
                        continue;
                    }
                    if (status == 304 && cached != null) return cached.Copy();
                    var response = await HTTPResponse.From(answer);
                    if (useCache && status == 200 && (response.GetFirstHeaderValue("etag") != null || response.GetFirstHeaderValue("last-modified") != null))
                        lock (HTTPManager.Cache) HTTPManager.Cache[uri.AbsoluteUri] = response.Copy();
                    return response;
                }
            }
        }
    }
}
