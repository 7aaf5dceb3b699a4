// Stand-in for the Parse SDK's ParseCloud: hands each cloud function call to the in-process server
// stand-in (CloudFunctions) as JSON would carry it, and completes the task in a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BestHTTP.Extensions;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            var done = new TaskCompletionSource<T>();
            // The parameters are encoded now, as they are sent; the answer (or the failure) comes in a later frame.
            Dictionary<string, object> request = null;
            Exception failure = null;
            try { request = (Dictionary<string, object>)Wire(parameters ?? new Dictionary<string, object>()); }
            catch (Exception e) { failure = e; }

            MainThreadPump.Ensure();
            MainThreadPump.Post(() =>
            {
                try
                {
                    if (failure != null) throw failure;
                    done.SetResult((T)ParseConvert.To(Wire(CloudFunctions.Call(name, request)), typeof(T)));
                }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        /// <summary>
        /// A copy of a value as it comes out of a JSON round trip: integers become long, other numbers
        /// double, lists List&lt;object&gt;, maps Dictionary&lt;string, object&gt;; strings, bools, dates and
        /// Parse objects (copied) pass as they are. Other types cannot be encoded.
        /// </summary>
        internal static object Wire(object value)
        {
            switch (value)
            {
                case null: case string _: case bool _: case DateTime _: return value;
                case Enum e: return Convert.ToInt64(e);
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _: return Convert.ToInt64(value);
                case float _: case double _: case decimal _: return Convert.ToDouble(value);
                case ParseObject o:
                    var copy = o is ParseUser ? new ParseUser() : new ParseObject(o.ClassName);
                    copy.ObjectId = o.ObjectId;
                    copy.CreatedAt = o.CreatedAt;
                    foreach (var kv in o.fields) copy.fields[kv.Key] = Wire(kv.Value);
                    return copy;
                case IDictionary d:
                    var map = new Dictionary<string, object>();
                    foreach (DictionaryEntry kv in d) map[Convert.ToString(kv.Key)] = Wire(kv.Value);
                    return map;
                case IEnumerable items:
                    var list = new List<object>();
                    foreach (var item in items) list.Add(Wire(item));
                    return list;
                default: throw new ArgumentException("Unable to encode objects of type " + value.GetType());
            }
        }
    }
}
