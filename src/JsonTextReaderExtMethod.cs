/*
 * Extension methods that walk a forward-only JsonTextReader to find named properties and read
 * their scalar values, as IAPInfo.Deserialize does. FindProperty stops just past a property name,
 * FindObjectKey scans the current object for a key, and the FindObject overloads read the value
 * after that key and advance beyond it. Because the reader never moves back, keys must be
 * requested in the order they appear. Each failed lookup logs the key with the reader's line and
 * position and returns false.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;


public static class JsonTextReaderExtMethod
{
    /// <summary>
    /// Returns true with the reader moved from the matching name onto its value token, such as a
    /// nested object's StartObject. With _is_in_this_levle false, the first non-matching name or
    /// value ends the search; otherwise scanning continues until an EndObject at or above the
    /// starting level follows a seen value.
    /// </summary>
    public static bool FindProperty(this JsonTextReader self, string _find_name, bool _is_in_this_levle = true)
    {
        int find_level = self.Depth;
        bool is_finded_proper = false;

        do
        {
            if (self.Value != null)
            {
                is_finded_proper = true;
                if (self.Value.Equals(_find_name) == true)
                {
                    self.Read();
                    return true;
                }
                else
                {
                    if (_is_in_this_levle == false)
                    {
                        break;
                    }
                    else
                    { 
                        // In a do-while, continue jumps to the Read in the condition, advancing
                        // one token.
                        continue;
                    }

                }
            }
            else if (self.TokenType == JsonToken.StartObject)
            {
                // Until a name is seen, the level follows the most recently opened object.
                if (is_finded_proper == false)
                    find_level = self.Depth;
            }
            else if (self.TokenType == JsonToken.EndObject)
            {
                if ((is_finded_proper == true) && (find_level >= self.Depth))
                    break;
            }             
        } while (self.Read() == true);


        string error_message = string.Format("FindProperty() - Not Found Property : {0} / {1} Line, {2} Position", _find_name, self.LineNumber, self.LinePosition);
        Debug.LogError(error_message);
        return false;
    }


    /// <summary>
    /// The value must already have the exact boxed type: JsonTextReader gives integers as long and
    /// decimals as double, which is why the int and float overloads go through long and double. A
    /// match advances past the value; a JSON null gives default(T) and true but leaves the reader
    /// on the null token; any other type logs and returns false.
    /// </summary>
    public static bool FindObject<T>(this JsonTextReader self, string _find_key, out T _result)
    {
        if (FindObjectKey(self, _find_key) == true)
        {
            if (self.Read() == true)
            {
                var _val = self.Value;

                if (_val is T)
                {
                    _result = (T)_val;

                    self.Read();
                    return true;
                }
                else if (_val == null && self.TokenType == JsonToken.Null)
                {
                    _result = default(T);

                    return true;
                }
            }
        }

        string error_message = string.Format("FindObject() - Not Found key : {0} / {1} Line, {2} Position", _find_key, self.LineNumber, self.LinePosition);
        Debug.LogError(error_message);
        _result = default(T);

        return false;
    }

    //--------------------------------------------------------------
    // 클래스 유형별 Json 읽기 함수
    //--------------------------------------------------------------
    public static bool FindObject(this JsonTextReader self, string _find_key, out string _result)
    {
        return FindObject<string>(self, _find_key, out _result);
    }

    public static bool FindObject(this JsonTextReader self, string _find_key, out int _result)
    {
        long _temp = 0;
        bool _ret = FindObject<long>(self, _find_key, out _temp);
        // Convert.ToInt32 throws OverflowException for values outside the int range.
        _result = Convert.ToInt32(_temp);
        return _ret;
    }

    public static bool FindObject(this JsonTextReader self, string _find_key, out bool _result)
    {
        return FindObject<bool>(self, _find_key, out _result);
    }

    public static bool FindObject(this JsonTextReader self, string _find_key, out long _result)
    {
        return FindObject<long>(self, _find_key, out _result);
    }

    public static bool FindObject(this JsonTextReader self, string _find_key, out float _result)
    {
        double _temp = 0;
        bool _ret = FindNumber(self, _find_key, out _temp);
        // Narrowing to float may lose precision.
        _result = Convert.ToSingle(_temp);
        return _ret;
    }

    public static bool FindObject(this JsonTextReader self, string _find_key, out double _result)
    {
        return FindNumber(self, _find_key, out _result);
    }

    // Accepts both integer (long) and decimal (double) tokens for floating-point fields.
    static bool FindNumber(JsonTextReader self, string _find_key, out double _result)
    {
        object _temp = null;
        bool _ret = FindObject<object>(self, _find_key, out _temp);
        // An integer token such as 3 becomes 3.0; a string or bool gives 0 and false; a JSON null
        // gives 0 and whatever FindObject returned.
        if (_temp is long)
            _result = (long)_temp;
        else if (_temp is double)
            _result = (double)_temp;
        else
        {
            _result = 0;
            if (_temp != null)
            {
                Debug.LogError(string.Format("FindObject() - Not Found key : {0} / {1} Line, {2} Position", _find_key, self.LineNumber, self.LinePosition));
                _ret = false;
            }
        }
        return _ret;
    }


    /// <summary>
    /// Returns true with the reader on the matching property name. A non-matching name is skipped
    /// together with the token after it; a value that is not a name, or an EndObject at or above
    /// the starting level after a value, ends the scan with false.
    /// </summary>
    static bool FindObjectKey(JsonTextReader self, string _find_key)
    {
        int start_object_level = self.Depth;
        bool is_finded_proper = false;

        while (true)
        {
            if (self.Value != null)
            {
                is_finded_proper = true;
                if (self.Value.Equals(_find_key) == true)
                    return true;
                else if (self.TokenType != JsonToken.PropertyName)
                    break;

                self.Read();
                if (self.Read() == true)
                    continue;
                else
                    break;
            }
            else if (self.TokenType == JsonToken.StartObject)
            {
                start_object_level = self.Depth;
                if (self.Read() == false)
                    break;
            }
            else if (self.TokenType == JsonToken.EndObject)
            {
                if (is_finded_proper == false)
                    if (self.Read() == false)
                        break;
                    else
                        continue;

                if (start_object_level >= self.Depth)
                    break;
                else
                    if (self.Read() == false)
                        break;
            }
            else
            {
                if (self.Read() == false)
                    break;
            }
        }

        return false;
    }
}
