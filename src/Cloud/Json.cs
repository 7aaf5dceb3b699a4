/*
 * Wraps a string-keyed dictionary of objects and reads its entries by key through typed accessors,
 * each of which looks the key up with GetOrDefault on the same dictionary. Getters for reference
 * types use "as" casts, so a value of another type comes back as null. GetBool, GetInt, GetString
 * and GetDateTime use Convert instead, which converts compatible values and throws FormatException
 * or InvalidCastException on values it cannot convert. Nested objects and lists of objects come
 * back wrapped as Json in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;

namespace Cloud
{
    /// <summary>
    /// Because this is a struct, copies of a Json share one dictionary reference, so a write
    /// through one copy shows in all of them.
    /// </summary>
    public struct Json
    {
        public Dictionary<string, object> dictionary;

        public Json(Dictionary<string, object> dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// Unlike the dictionary constructor, this one throws when obj is null or is not a
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        public Json(object obj)
        {
            dictionary = obj as Dictionary<string, object>;

            if (dictionary == null)
            {
                throw new Exception("Wrong Json Object");
            }
        }

        public T Get<T>(string key) where T : class
        {
            return dictionary.GetOrDefault(key) as T;
        }

        public bool GetBool(string key)
        {
            return Convert.ToBoolean(dictionary.GetOrDefault(key));
        }

        public int GetInt(string key)
        {
            return Convert.ToInt32(dictionary.GetOrDefault(key));
        }

        public string GetString(string key)
        {
            return Convert.ToString(dictionary.GetOrDefault(key));
        }

        public DateTime GetDateTime(string key)
        {
            return Convert.ToDateTime(dictionary.GetOrDefault(key));
        }

        public Json GetJson(string key)
        {
            var value = dictionary.GetOrDefault(key);

            var dict = value as Dictionary<string, object>;

            // This uses the dictionary constructor, so a missing or non-dictionary value yields a
            // Json whose dictionary is null instead of throwing.
            return new Json (dict);
        }

        public Dictionary<string, object> GetDictionary(string key)
        {
            return dictionary.GetOrDefault(key) as Dictionary<string, object>; 
        }

        public List<T> GetList<T>(string key)
        {
            var list = dictionary.GetOrDefault(key) as List<object>;

            if (list == null)
            {
                return null;
            }

            // Cast<T> does no numeric conversion: reading a List<object> of boxed longs with
            // GetList<int> throws InvalidCastException once ToList enumerates it.
            return list.Cast<T>().ToList();
        }

        public List<Json> GetJsonList(string key)
        {
            var list = dictionary.GetOrDefault(key) as List<object>;

            if (list == null)
            {
                return null;
            }

            var jsons = new List<Json>(list.Count);

            for (int i = 0; i < list.Count; i++)
            {
                // Entries that are not dictionaries are skipped, so the result can be shorter than
                // the source list.
                var dict = list[i] as Dictionary<string, object>;

                if (dict != null)
                {
                    jsons.Add(new Json(dict));
                }
            }

            return jsons;
        }

        public Parse.ParseObject GetParseObject(string key)
        {
            return dictionary.GetOrDefault(key) as Parse.ParseObject;
        }

        public Parse.ParseUser GetParseUser(string key)
        {
            return dictionary.GetOrDefault(key) as Parse.ParseUser;
        }

        public static implicit operator Json(Dictionary<string, object> dictionary)
        {
            return new Json(dictionary);
        }
    }
}
