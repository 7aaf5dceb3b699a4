// Stand-in for the Parse SDK's ParseObject, ParseUser and ParseException: an in-memory object of named
// fields with Parse's typed reads (numbers, lists and dictionaries converted to the asked type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Parse
{
    public class ParseObject
    {
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public ParseObject(string className)
        {
            // Any class name is accepted here; the Parse SDK throws ArgumentException for a null
            // or empty one.
            ClassName = className;
        }

        public string ClassName { get; private set; }
        public string ObjectId { get; set; }
        public DateTime? CreatedAt { get; internal set; }

        public object this[string key]
        {
            get { return fields[key]; }
            // Values are stored as given here; the Parse SDK's setter rejects types it cannot
            // encode and records the change for the next save.
            set { fields[key] = value; }
        }

        /// <summary>False when the key is missing or its value does not convert to T.</summary>
        public bool TryGetValue<T>(string key, out T result)
        {
            object value;
            if (fields.TryGetValue(key, out value))
            {
                try
                {
                    result = (T)ParseConvert.To(value, typeof(T));
                    return true;
                }
                catch (InvalidCastException) { }
            }
            result = default(T);
            return false;
        }
    }

    public partial class ParseUser : ParseObject
    {
        public ParseUser() : base("_User") { }
    }

    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            ScriptFailed = 141,
            InvalidSessionToken = 209,
        }

        public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }

    /// <summary>Parse's value conversions: numbers between numeric types, lists and string-keyed dictionaries element-wise.</summary>
    internal static class ParseConvert
    {
        public static object To(object value, Type type)
        {
            if (value == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null) throw new InvalidCastException();
                return null;
            }
            if (type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsPrimitive && value is IConvertible && !(value is string))
            {
                try { return Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is OverflowException) { throw new InvalidCastException(e.Message); }
            }
            if (type.IsGenericType)
            {
                var args = type.GetGenericArguments();
                if (args.Length == 1 && value is IList list && type.IsAssignableFrom(typeof(List<>).MakeGenericType(args)))
                {
                    var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
                    foreach (var item in list) result.Add(To(item, args[0]));
                    return result;
                }
                if (args.Length == 2 && args[0] == typeof(string) && value is IDictionary dict
                    && type.IsAssignableFrom(typeof(Dictionary<,>).MakeGenericType(args)))
                {
                    var result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                    foreach (DictionaryEntry e in dict) result[e.Key] = To(e.Value, args[1]);
                    return result;
                }
            }
            throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name);
        }
    }
}
