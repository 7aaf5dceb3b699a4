// Stand-in for the OAuth library's OAuthRequest: an OAuth 1.0a HMAC-SHA1 signer producing the Authorization header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    public enum OAuthRequestType
    {
        RequestToken,
        AccessToken,
        ProtectedResource,
    }

    public class OAuthRequest
    {
        public string method;
        public OAuthRequestType type;
        public string consumerKey;
        public string consumerSecret;
        public string requestUrl;
        public string token;
        public string tokenSecret;
        public string verifier;
        public string callback;
        /// <summary>Left null, a fresh nonce and the current Unix time are used; set them for a known answer.</summary>
        public string nonce;
        public string timestamp;

        public string GetAuthorizationHeader()
        {
            return GetAuthorizationHeader(null);
        }

        /// <summary>extraParameters: the request's query or form parameters, signed but not put in the header.</summary>
        public string GetAuthorizationHeader(IDictionary<string, string> extraParameters)
        {
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (type == OAuthRequestType.RequestToken && callback != null) oauth["oauth_callback"] = callback;
            oauth["oauth_consumer_key"] = consumerKey;
            oauth["oauth_nonce"] = nonce ?? Guid.NewGuid().ToString("N");
            oauth["oauth_signature_method"] = "HMAC-SHA1";
            oauth["oauth_timestamp"] = timestamp ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            if (type != OAuthRequestType.RequestToken && token != null) oauth["oauth_token"] = token;
            if (type == OAuthRequestType.AccessToken && verifier != null) oauth["oauth_verifier"] = verifier;
            oauth["oauth_version"] = "1.0";

            var uri = new Uri(requestUrl);
            var all = oauth.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value)).ToList();
            if (extraParameters != null) all.AddRange(extraParameters);
            // Parameters already in the URL's query are signed as well (RFC 5849, 3.4.1.3).
            foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                all.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq)),
                    eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1))));
            }

            var normalized = string.Join("&", all.Select(kv => Encode(kv.Key) + "=" + Encode(kv.Value))
                .OrderBy(s => s.Substring(0, s.IndexOf('=')), StringComparer.Ordinal)
                .ThenBy(s => s.Substring(s.IndexOf('=') + 1), StringComparer.Ordinal));
            string baseUrl = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant()
                + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            string baseString = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(normalized);
            string key = Encode(consumerSecret) + "&" + Encode(tokenSecret);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));

            return "OAuth " + string.Join(", ", oauth.Select(kv => kv.Key + "=\"" + Encode(kv.Value) + "\""));
        }

        /// <summary>RFC 3986 percent-encoding of the UTF-8 bytes: all but A-Z a-z 0-9 - . _ ~.</summary>
        static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }
    }
}
