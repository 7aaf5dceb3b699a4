// Stand-in for NetServ.Net.Json's JsonObject: a JSON object parsed by Newtonsoft.Json (only the type is used in src).
using Newtonsoft.Json.Linq;

namespace NetServ.Net.Json
{
    public class JsonObject
    {
        public readonly JObject Value;

        public JsonObject(string json)
        {
            Value = JObject.Parse(json);
        }
    }
}
