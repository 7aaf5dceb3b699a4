/*
 * Writes a property name followed by its start token or value, producing "name": pairs; callers
 * close objects and arrays themselves, as IAPInfo.Serialize does with WriteEndObject.
 */
using Newtonsoft.Json;
using UnityEngine;


public static class JsonTextWriterExtMethod
{
    public static void WriteStartObject(this JsonTextWriter self, string _name)
    {
        self.WritePropertyName(_name);
        self.WriteStartObject();
    }

    public static void WriteStartArray(this JsonTextWriter self, string _name)
    {
        self.WritePropertyName(_name);
        self.WriteStartArray();
    }

    public static void WriteKeyValue<T>(this JsonTextWriter self, string _key, T _value)
    {
        self.WritePropertyName(_key);
        self.WriteValue(_value);
    }
}
