/*
 * Reads and writes one field of a fixed owner through closures over reflection, exposing the value
 * as bool, int, float or string whatever the field's own type. Each getter and setter branches on
 * the field type among the four supported types and converts between them. IsSupportedType tells
 * callers whether a field is one of those types.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Melvezo
{
    public class VariableReferencer
    {
        private     Action<object>    setter;
        private     Func<object>    getter;
        private     Type    variableType;
        
        public VariableReferencer(object owner, FieldInfo field)
        {
            // The getter and setter closures capture the field and owner, binding the accessor to
            // one owner for its lifetime.
            VariableType             = field.FieldType;
            getter           = () => field.GetValue(owner);
            setter           = (object newValue) => field.SetValue(owner, newValue);
        }

        public Type VariableType
        {
            get
            {
                return variableType;
            }
            private set
            {
                variableType = value;
            }
        }

        //===== Bool =======================================================
        public bool BoolValue
        {
            get
            {
                if (VariableType == typeof(bool))
                    return (bool)getter();

                // Any non-zero value reads as true; for example -3 gives true.
                if (VariableType == typeof(int))
                    return (int)getter() == 0? false : true;

                if (VariableType == typeof(float))
                    return (float)getter() == 0f? false : true;

                if (VariableType == typeof(string))
                    return ((string)getter()).IsBoolTrueString();

                // A field type outside the four supported ones reads as false.
                return false;
            }

            set
            {
                if (VariableType == typeof(bool))
                    setter(value);
                else if (VariableType == typeof(int))
                    setter(value? 1 : 0);
                else if (VariableType == typeof(float))
                    setter(value? 1 : 0);
                else if (VariableType == typeof(string))
                    setter(value? "True" : "False");
            }
        }

        //===== Int ========================================================
        public int IntValue
        {
            get
            {
                if (VariableType == typeof(int))
                    return (int)getter();

                if (VariableType == typeof(bool))
                {
                    if ((bool)getter() == true)
                        return 1;
                    return 0;
                }

                if (VariableType == typeof(float))
                    return (int)(float)getter();

                if (VariableType == typeof(string))
                    return System.Convert.ToInt32((string)getter());

                return 0;
            }

            set
            {
                if (VariableType == typeof(int))
                    setter(value);
                else if (VariableType == typeof(bool))
                    setter(value == 0? false : true);
                else if (VariableType == typeof(float))
                    setter(value);
                else if (VariableType == typeof(string))
                    setter(value.ToString());
            }
        }

        //===== Float ======================================================
        public float FloatValue
        {
            get
            {
                if (VariableType == typeof(float))
                    return (float)getter();

                if (VariableType == typeof(bool))
                {
                    if ((bool)getter() == true)
                        return 1f;
                    return 0f;
                }

                if (VariableType == typeof(int))
                    return (int)getter();

                if (VariableType == typeof(string))
                    return System.Convert.ToSingle((string)getter());

                // A field type outside the four supported ones reads as 0.
                return 0;
            }

            set
            {
                if (VariableType == typeof(float))
                    setter(value);
                else if (VariableType == typeof(bool))
                    setter(value == 0f? false : true);
                else if (VariableType == typeof(int))
                    setter((int)value);
                else if (VariableType == typeof(string))
                    setter(value.ToString());
            }
        }

        //===== String =====================================================
        public string StringValue
        {
            get
            {
                if (VariableType == typeof(string))
                    return (string)getter();

                if (VariableType == typeof(bool))
                    return (bool)getter()? "True" : "False";

                if (VariableType == typeof(int))
                    return ((int)getter()).ToString();

                // Any type that is not string, bool or int reaches this float cast, so another
                // field type would throw InvalidCastException here.
                return ((float)getter()).ToString();
            }

            set
            {
                if (VariableType == typeof(string))
                    setter(value);
                else if (VariableType == typeof(bool))
                    setter(value.IsBoolTrueString());
                else if (VariableType == typeof(int))
                    setter(value.ToInt());
                else
                    setter(value.ToFloat());
            }
        }

        //===== Common =====================================================
        public static bool IsSupportedType(FieldInfo fi)
        {
            Type type   = fi.FieldType;
            // These are the same four types that DevCommandManager accepts for command parameters.
            return type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string);
        }
    }
}
