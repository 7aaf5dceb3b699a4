// Stand-in for BestHTTP's HTTPResponse: status, reason phrase, body bytes and headers of one answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BestHTTP
{
    public class HTTPResponse : IDisposable
    {
        /// <summary>Header names are kept in lower case; a name may carry several values.</summary>
        readonly Dictionary<string, List<string>> headers;

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }

        public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }

        public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }

        HTTPResponse(int status, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = status;
            Message = message;
            Data = data;
            this.headers = headers;
        }

        internal static async Task<HTTPResponse> From(HttpResponseMessage answer)
        {
            var headers = new Dictionary<string, List<string>>();
            foreach (var h in answer.Headers.Concat(answer.Content.Headers))
            {
                string key = h.Key.ToLowerInvariant();
                if (!headers.TryGetValue(key, out var values)) headers[key] = values = new List<string>();
                values.AddRange(h.Value);
            }
            // The body is always read whole into Data here; BestHTTP can instead hand it over in
            // fragments when streaming is on.
            byte[] data = await answer.Content.ReadAsByteArrayAsync();
            return new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data, headers);
        }

        internal HTTPResponse Copy()
        {
            return new HTTPResponse(StatusCode == 304 ? 200 : StatusCode, Message, Data,
                headers.ToDictionary(h => h.Key, h => new List<string>(h.Value)));
        }

        public string GetFirstHeaderValue(string name)
        {
            List<string> values;
            return headers.TryGetValue(name.ToLowerInvariant(), out values) && values.Count > 0 ? values[0] : null;
        }

        /// <summary>Releases the body; the status and headers stay readable.</summary>
        public void Dispose()
        {
            Data = null;
        }
    }
}
