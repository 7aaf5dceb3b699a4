// Stand-in for the game's server's database (part of the server stand-in, CloudFunctions.cs): when the
// setting WATERTOSS_SERVER names a file, the players (every field of each), their transfer codes and the
// rest are read from that file before each call and written back after it, so several runs (devices)
// share one lasting server; unset, the store stays in memory. Kept as JSON (Newtonsoft.Json) and read back
// as the plain values the functions cast to: long, double, bool, string, DateTime, List<object>,
// Dictionary<string, object>, ParseObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public static partial class CloudFunctions
    {
        static string StoreFile { get { return Environment.GetEnvironmentVariable("WATERTOSS_SERVER"); } }

        static readonly FieldInfo[] PlayerFields = typeof(Player).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>Runs work on the store as the file holds it now, and writes the store back after it.</summary>
        static T Lasting<T>(Func<T> work)
        {
            string file = StoreFile;
            if (string.IsNullOrEmpty(file)) return work();
            if (File.Exists(file)) Load(file);
            else Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            T result = work();
            string temp = file + ".tmp";
            File.WriteAllText(temp, Save().ToString(Formatting.Indented));
            File.Move(temp, file, true);
            return result;
        }

        static JObject Save()
        {
            return new JObject
            {
                ["Players"] = new JArray(players.Select(o => new JObject(PlayerFields.Select(f => new JProperty(f.Name, Encode(f.GetValue(o))))))),
                // A code whose account is gone is refused as an unknown one: it is not kept.
                ["Transfers"] = new JObject(transfers.Where(t => players.Contains(t.Value.player)).Select(t => new JProperty(t.Key, new JObject { ["Player"] = players.IndexOf(t.Value.player), ["Password"] = t.Value.password }))),
            };
        }

        static void Load(string file)
        {
            JObject store;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None })
                store = JObject.Load(reader);
            string signedIn = current?.Id;
            players.Clear();
            foreach (JObject row in store["Players"])
            {
                var o = new Player();
                foreach (var f in PlayerFields)
                    if (row.TryGetValue(f.Name, out var value)) f.SetValue(o, Decode(value, f.FieldType));
                players.Add(o);
            }
            transfers.Clear();
            foreach (var t in (JObject)store["Transfers"])
                transfers[t.Key] = (players[(int)t.Value["Player"]], (string)t.Value["Password"]);
            current = signedIn == null ? null : players.Find(o => o.Id == signedIn);
        }

        /// <summary>A value as JSON; dates and Parse objects are tagged, so that they read back as what they were.</summary>
        static JToken Encode(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case DateTime d: return new JObject { ["$date"] = d.ToString("o", CultureInfo.InvariantCulture) };
                case ParseObject o:
                    return new JObject
                    {
                        ["$class"] = o.ClassName, ["$id"] = o.ObjectId, ["$created"] = Encode(o.CreatedAt),
                        ["$fields"] = new JObject(o.fields.Select(kv => new JProperty(kv.Key, Encode(kv.Value)))),
                    };
                case string s: return s;
                case Enum e: return Convert.ToInt64(e);
                case IDictionary d: return new JObject(d.Keys.Cast<object>().Select(k => new JProperty(Convert.ToString(k, CultureInfo.InvariantCulture), Encode(d[k]))));
                case IEnumerable items: return new JArray(items.Cast<object>().Select(Encode));
                default: return new JValue(value);
            }
        }

        /// <summary>A JSON value read back as the type asked (object: as the plain value it was kept from).</summary>
        static object Decode(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            var tagged = token as JObject;
            if (type == typeof(object))
            {
                if (tagged != null) type = tagged.ContainsKey("$date") ? typeof(DateTime) : tagged.ContainsKey("$class") ? typeof(ParseObject) : typeof(Dictionary<string, object>);
                else if (token is JArray) type = typeof(List<object>);
                else return token.Type == JTokenType.Integer ? (long)token : ((JValue)token).Value;
            }
            if (type == typeof(DateTime)) return DateTime.Parse((string)token["$date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (typeof(ParseObject).IsAssignableFrom(type))
            {
                string name = (string)token["$class"];
                var o = name == "_User" ? new ParseUser() : new ParseObject(name);
                o.ObjectId = (string)token["$id"];
                o.CreatedAt = (DateTime?)Decode(token["$created"], typeof(DateTime?));
                foreach (var kv in (JObject)token["$fields"]) o.fields[kv.Key] = Decode(kv.Value, typeof(object));
                return o;
            }
            var map = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (map != null && tagged != null)
            {
                var args = map.GetGenericArguments();
                var result = (IDictionary)Activator.CreateInstance(type);
                foreach (var kv in tagged) result[Convert.ChangeType(kv.Key, args[0], CultureInfo.InvariantCulture)] = Decode(kv.Value, args[1]);
                return result;
            }
            if (token is JArray array && type != typeof(string))
            {
                var result = Activator.CreateInstance(type);
                var add = type.GetMethod("Add");
                var item = type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                foreach (var v in array) add.Invoke(result, new[] { Decode(v, item) });
                return result;
            }
            return token.ToObject(type);
        }
    }
}
