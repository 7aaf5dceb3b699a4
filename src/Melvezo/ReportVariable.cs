/*
 * ReportVariable<T> holds a value with a Dirty flag that every write sets. The non-generic
 * ReportVariable binds one static field of such a type through reflection. Its constructor reads
 * the field, creates and stores an empty instance when the field is null, and keeps a typed
 * reference to that same instance in the one slot that VariableType selects. SerializeTo copies
 * the qualified name and the current value into a Serialized record and clears Dirty, so a caller
 * checking Dirty can pick out variables written since their last serialization.
 */
using System;
using System.Reflection;

namespace Melvezo
{
    public class ReportVariable<T>
    {
        public T RawValue;
        public bool Dirty;

        public ReportVariable()
        {
            RawValue = default(T);
            // New instances start dirty, so the first check reports them even while they hold the
            // default value.
            Dirty = true;
        }

        public ReportVariable( T value )
        {
            RawValue = value;
            Dirty = true;
        }

        public T Value
        {
            get { return RawValue; }
            set
            {
                Dirty = true;
                RawValue = value;
            }
        }

        public void Set( T value )
        {
            RawValue = value;
            Dirty = true;
        }

        public static implicit operator T( ReportVariable<T> variable )
        {
            // Reads RawValue without touching Dirty; converting a null variable throws
            // NullReferenceException.
            return variable.RawValue;
        }
    }

    public class ReportVariable
    {
        /// <summary>
        /// Flat record with one field per type: SerializeTo fills only the field matching
        /// VariableType and leaves the others as they were.
        /// </summary>
        public class Serialized
        {
            public string FullName;
            public VarType VariableType;

            public bool BoolValue;
            public int IntValue;
            public float FloatValue;
            public string StringValue;
        }


        public enum VarType
        {
            Bool,
            Int,
            Float,
            String,
        }

        public string Name;
        public string FullName;
        public VarType VariableType;

        public ReportVariable<bool> BoolValue;
        public ReportVariable<int> IntValue;
        public ReportVariable<float> FloatValue;
        public ReportVariable<string> StringValue;

        public ReportVariable( FieldInfo info, string reportScopeName )
        {
            Name = info.Name;
            // Qualified by scope; e.g. scope "Net" and field "Ping" give "Net.Ping".
            FullName = reportScopeName + "." + info.Name;
            // ToVarType throws unless the field is one of the four ReportVariable types, which
            // IsReportableType checks beforehand.
            VariableType = ToVarType( info.FieldType );

            // GetValue(null) reads a static field; on an instance field this call throws.
            object variable = info.GetValue( null );
            if ( null == variable )
            {
                switch( VariableType )
                {
                    case VarType.Bool: variable = new ReportVariable<bool>(); break;
                    case VarType.Int: variable = new ReportVariable<int>(); break;
                    case VarType.Float: variable = new ReportVariable<float>(); break;
                    case VarType.String: variable = new ReportVariable<string>(); break;
                }

                // Stores the new instance back into the static field, so code using that field and
                // this wrapper share one object.
                info.SetValue( null, variable );
            }

            // Only the cast that matches the field's type succeeds and the other three slots stay
            // null, so each slot is reached only through a VariableType switch.
            BoolValue = variable as ReportVariable<bool>;
            IntValue = variable as ReportVariable<int>;
            FloatValue = variable as ReportVariable<float>;
            StringValue = variable as ReportVariable<string>;
        }

        public bool Dirty
        {
            get 
            {
                switch( VariableType )
                {
                    case VarType.Bool: return BoolValue.Dirty;
                    case VarType.Int: return IntValue.Dirty;
                    case VarType.Float: return FloatValue.Dirty;
                    case VarType.String: return StringValue.Dirty;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                switch( VariableType )
                {
                    case VarType.Bool: BoolValue.Dirty = value; break;
                    case VarType.Int: IntValue.Dirty = value; break;
                    case VarType.Float: FloatValue.Dirty = value; break;
                    case VarType.String: StringValue.Dirty = value; break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        public static bool IsReportableType( FieldInfo info )
        {
            return info.FieldType == typeof( ReportVariable<bool> )
                || info.FieldType == typeof( ReportVariable<int> )
                || info.FieldType == typeof( ReportVariable<float> )
                || info.FieldType == typeof( ReportVariable<string> );
        }

        public void SerializeTo( Serialized serialized )
        {
            serialized.FullName = FullName;
            serialized.VariableType = VariableType;

            switch( VariableType )
            {
                case VarType.Bool:
                    serialized.BoolValue = BoolValue.RawValue;
                    BoolValue.Dirty = false;
                    break;
                case VarType.Int:
                    serialized.IntValue = IntValue.RawValue;
                    IntValue.Dirty = false;
                    break;
                case VarType.Float:
                    serialized.FloatValue = FloatValue.RawValue;
                    FloatValue.Dirty = false;
                    break;
                case VarType.String:
                    serialized.StringValue = StringValue.RawValue;
                    StringValue.Dirty = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Matches exact types only, so a subclass of a ReportVariable type falls through to the
        /// exception.
        /// </summary>
        VarType ToVarType(Type type)
        {
            if ( type == typeof( ReportVariable<bool> ) )
                return VarType.Bool;

            if ( type == typeof( ReportVariable<int> ) )
                return VarType.Int;

            if ( type == typeof( ReportVariable<float> ) )
                return VarType.Float;

            if ( type == typeof( ReportVariable<string> ) )
                return VarType.String;

            throw new Exception( "Unreachable" );
        }
    }
}
