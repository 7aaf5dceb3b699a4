/*
 * Observable setting holders: each generic holder keeps a value, raises ValueChanged with the old
 * and new value only when an assignment actually changes the stored value, and converts implicitly
 * to that value. OptionToggleVariable stores only a bool and maps it onto a TrueValue/FalseValue
 * pair. OptionRangeVariable and VariableBase<T> clamp an assignment into MinValue..MaxValue before
 * comparing it. BoolVariable, IntVariable and FloatVariable fix the bounds of VariableBase<T>, and
 * EnumVariable turns clamping off. Constructors run before any handler can subscribe, so they
 * raise nothing.
 */
using System;

namespace Melvezo
{
    public class OptionVariable<T>
    {
        event Action<T, T> _valueChanged;
        T               _rawValue;

        public OptionVariable()
        {
            _rawValue = default(T);
        }

        public OptionVariable( T value )
        {
            _rawValue = value;
        }

        public event Action<T, T> ValueChanged
        {
            add { _valueChanged += value; }
            remove { _valueChanged -= value; }
        }

        public T Value
        {
            get { return _rawValue; }
            set
            {
                // Compares with the static Equals, so with a reference type T, assigning null
                // is stored and reported like any other value.
                if ( false == Equals( value, _rawValue ) )
                {
                    // The old value is captured before the overwrite, so handlers receive
                    // (previous, current).
                    T temp = _rawValue;
                    _rawValue = value;

                    if ( null != _valueChanged )
                        _valueChanged( temp, _rawValue );
                }
            }
        }

        public static implicit operator T( OptionVariable<T> optionVariable )
        {
            return optionVariable._rawValue;
        }
    }

    public class OptionToggleVariable<T>
    {
        public T        TrueValue;
        public T        FalseValue;

        event Action<T, T> _valueChanged;
        bool               _toggleValue;

        public OptionToggleVariable( bool toggle, T trueValue, T falseValue )
        {
            Toggled = toggle;
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public OptionToggleVariable(T curValue, T trueValue, T falseValue)
        {
            // The flag becomes true only when curValue equals trueValue; any other value, not just
            // falseValue, gives false.
            Toggled = curValue.Equals(trueValue);
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public event Action<T, T> ValueChanged
        {
            add { _valueChanged += value; }
            remove { _valueChanged -= value; }
        }

        public bool Toggled
        {
            get { return _toggleValue; }
            set 
            {  
                if ( false == _toggleValue.Equals( value ) )
                {
                    // Value is read before the flag flips; e.g. with TrueValue 1 and FalseValue 0,
                    // switching from false passes (0, 1) to handlers.
                    T temp = Value;
                    _toggleValue = value;

                    if ( null != _valueChanged )
                        _valueChanged( temp, Value );
                }
            }
        }

        public T Value
        {
            get { return _toggleValue ? TrueValue : FalseValue; }
            set
            {
                // Any value other than TrueValue switches the flag to false, so Value afterwards
                // reads FalseValue rather than the value assigned.
                Toggled = TrueValue.Equals( value );
            }
        }

        public bool Toggle()
        {
            Toggled = !Toggled;
            // Returns the new state after the flip.
            return _toggleValue;
        }

        public static implicit operator T( OptionToggleVariable<T> optionVariable )
        {
            return optionVariable.Value;
        }
        /// <summary>
        /// Converts to the flag itself, not to Value.
        /// </summary>
        public static implicit operator bool( OptionToggleVariable<T> optionVariable)
        {
            return optionVariable._toggleValue;
        }
    }

    public class OptionRangeVariable<T> where T : IComparable<T>
    {
        public T MinValue;
        public T MaxValue;

        event Action<T, T> _valueChanged;
        T                  _rawValue;

        public OptionRangeVariable( T minValue, T value, T maxValue )
        {
            MinValue = minValue;
            _rawValue = value;
            MaxValue = maxValue;
        }

        public event Action<T, T> ValueChanged
        {
            add { _valueChanged += value; }
            remove { _valueChanged -= value; }
        }

        public T Value
        {
            get { return _rawValue; }
            set
            {
                // Clamps before comparing, so an out-of-range assignment that clamps to the
                // current value raises nothing.
                T v = Clamp( value );
                if ( false == _rawValue.Equals( v ) )
                {
                    T temp = _rawValue;
                    _rawValue = v;

                    if ( null != _valueChanged )
                        _valueChanged( temp, _rawValue );
                }
            }
        }

        public T Clamp( T rawValue )
        {
            // Uses >=, so a value equal to a bound returns that bound; e.g. with Min 0 and Max 10,
            // -3 gives 0, 15 gives 10 and 4 stays 4.
            if ( MinValue.CompareTo( rawValue ) >= 0 )
                return MinValue;

            if ( rawValue.CompareTo( MaxValue ) >= 0 )
                return MaxValue;

            return rawValue;
        }

        public static implicit operator T( OptionRangeVariable<T> optionVariable )
        {
            return optionVariable._rawValue;
        }
    }

    public class VariableBase
    {
        public VariableBase()
        {

        }
    }
    public class VariableBase<T> : VariableBase where T : IComparable
    {
        public T MinValue;
        public T MaxValue;

        protected T RawValue;

        event Action<T, T> valueChanged;

        /// <summary>
        /// Leaves MinValue, MaxValue and RawValue at default(T); EnumVariable relies on this and
        /// overrides Clamp so these unset bounds are never applied.
        /// </summary>
        protected VariableBase()
        {

        }

        protected VariableBase( T minValue, T value, T maxValue )
        {
            MinValue = minValue;
            RawValue = value;
            MaxValue = maxValue;
        }

        public event Action<T, T> ValueChanged
        {
            add { valueChanged += value; }
            remove { valueChanged -= value; }
        }

        public T Value
        {
            get { return RawValue; }
            set
            {
                T v = Clamp( value );
                if ( false == RawValue.Equals( v ) )
                {
                    T temp = RawValue;
                    RawValue = v;

                    if ( null != valueChanged )
                        valueChanged( temp, RawValue );
                }
            }
        }

        /// <summary>
        /// Strict comparisons, unlike OptionRangeVariable.Clamp: a value equal to a bound passes
        /// through as given.
        /// </summary>
        public virtual T Clamp( T value )
        {
            if ( MinValue.CompareTo( value ) > 0 )
                return MinValue;

            if ( value.CompareTo( MaxValue ) > 0 )
                return MaxValue;

            return value;
        }

        /// <summary>
        /// Lets derived classes raise ValueChanged directly, bypassing the clamp and the equality
        /// check in Value's setter.
        /// </summary>
        protected void InvokeValueChanged( T prevValue, T changedValue )
        {
            if ( valueChanged != null )
                valueChanged( prevValue, changedValue );
        }

        public static implicit operator T( VariableBase<T> variable )
        {
            return variable.RawValue;
        }
    }

    public class BoolVariable : VariableBase<bool>
    {
        /// <summary>
        /// Bounds false..true cover every bool because false sorts below true, so clamping never
        /// alters a value.
        /// </summary>
        public BoolVariable() : base( false, false, true )
        {
        }

        public BoolVariable( bool value ) : base( false, value, true )
        {
        }

        public bool Toggle()
        {
            // Goes through Value, so each call flips the value and raises ValueChanged.
            Value = !Value;
            return Value;
        }
    }

    public class IntVariable : VariableBase<int>
    {
        /// <summary>
        /// The full int range means no assignment is ever clamped.
        /// </summary>
        public IntVariable() : base( int.MinValue, 0, int.MaxValue )
        {

        }

        public IntVariable(int value) : base(int.MinValue, value, int.MaxValue)
        {

        }

        public IntVariable(int minValue, int value, int maxValue) : base(minValue, value, maxValue)
        {

        }
    }

    public class FloatVariable : VariableBase<float>
    {
        /// <summary>
        /// float.CompareTo ranks NaN below every number, so assigning NaN stores float.MinValue;
        /// infinities clamp to the finite extremes.
        /// </summary>
        public FloatVariable() : base( float.MinValue, 0, float.MaxValue )
        {

        }

        public FloatVariable( float value ) : base( float.MinValue, value, float.MaxValue )
        {

        }

        public FloatVariable(float minValue, float value, float maxValue) : base(minValue, value, maxValue)
        {

        }
    }

    public class EnumVariable<T> : VariableBase<T> where T : IComparable
    {
        public EnumVariable()
        {

        }

        public EnumVariable( T value )
        {
            RawValue = value;
        }

        public Type EnumType()
        {
            return typeof(T);
        }


        /// <summary>
        /// Returns the value unchanged, so any T value is stored and the default bounds are
        /// ignored.
        /// </summary>
        public override T Clamp( T value )
        {
            return value;
        }
    }
}
