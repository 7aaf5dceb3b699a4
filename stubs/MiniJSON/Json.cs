// Stand-in for MiniJSON's Json: parses with Newtonsoft.Json and hands back MiniJSON's plain types
// (Dictionary<string, object>, List<object>, string, long, double, bool, null).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses a JSON text; null for null or malformed input, as MiniJSON does.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    // Strings stay strings (no date guessing); numbers are long or double.
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    return ToPlain(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in (JObject)token) dict[p.Key] = ToPlain(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token) list.Add(ToPlain(item));
                    return list;
                case JTokenType.Integer:
                    var v = ((JValue)token).Value;
                    return v is long ? v : (object)(double)token; // beyond long: a double, as MiniJSON
                case JTokenType.Float: return (double)token;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return token.ToString();
            }
        }
    }
}
