/*
 * Binds int and float option variables to NGUI sliders in both directions. Each slider works on 0
 * to 1 while its variable ranges from MinValue to MaxValue, so every transfer is a linear map
 * between the two ranges. An optional child label named Value shows the number with a prefix, a
 * format and a suffix. The variable's ValueChanged and the slider's onChange each update the other
 * side, and a selfTriggered flag marks writes made by the binding itself so they do not bounce
 * back. IntSlider truncates the mapped value to an integer, while FloatSlider keeps it as is.
 */
using Melvezo;
using UnityEngine;

namespace Melvezo.OptionUI
{
	public class IntSlider
    {
        //--------
        // Public Values
        //--------
		public IntVariable Variable
		{
            get { return variable; }
            set
            {
                // Detaching from the old variable first stops a replaced variable from refreshing
                // this slider.
                if (variable != null)
                variable.ValueChanged -= Variable_ValueChanged;

                variable = value;

                if (variable != null)
                variable.ValueChanged += Variable_ValueChanged;
            }
        }
        public UISlider UISlider
        {
            get { return uiSlider; }
            set
            {
                if (uiSlider != null)
                EventDelegate.Remove(uiSlider.onChange, Slider_OnChange);

                uiSlider = value;

                if (uiSlider != null)
                {
                    EventDelegate.Add(uiSlider.onChange, Slider_OnChange);
                    // The stored step count is applied again to every newly assigned slider.
                    uiSlider.numberOfSteps = UIStepSize;
                }
            }
        }
        /// <summary>
        /// Found as the child named Value in the constructor; when it is null, no number is shown.
        /// </summary>
        public UILabel LableUI = null;

        /// <summary>
        /// When VerboseFormat is null the value uses plain ToString, and a null prefix or suffix
        /// adds nothing.
        /// </summary>
        public string VerboseFormat = null;
        public string VerbosePrefix;
        public string VerboseSuffix;

        public string Description
        {
            get
            {
                if (uiSlider != null)
                {
                    var label = uiSlider.transform.FindChildComponent<UILabel>("Desc");

                    if (label != null)
                    return label.text;
                } 
                return string.Empty;
            }
            set
            {
                if (uiSlider != null)
                {
                    var label = uiSlider.transform.FindChildComponent<UILabel>("Desc");

                    if (label != null)
                    label.text = value;
                }
            }
        }
        /// <summary>
        /// Stored here and copied to the slider's numberOfSteps both now and whenever a slider is
        /// assigned; it starts at 0.
        /// </summary>
        public int UIStepSize
        {
            get { return uiStepSize; }
            set
            {
                uiStepSize = value;

                if (uiSlider != null)
                uiSlider.numberOfSteps = uiStepSize;
            }
        }


        //--------
        // Public Methods
        //--------
        public IntSlider(string panelName, string objectName, string valueName, IntVariable variable)
        {
            Variable = variable;

            // A null or empty panel name, which the three-argument constructor passes, looks the
            // slider up by object and value name only.
            if (panelName.IsNullOrEmpty())
            UISlider = GameObjectEx.FindComponent<UISlider>(objectName, valueName);
            else
            UISlider = GameObjectEx.FindComponent<UISlider>(panelName, objectName, valueName);

            if (UISlider == null)
            {
                Debug.LogError("Slider.Slider(): Can't fine the NGUI Slider: " + objectName + " / " + valueName);
                return;
            }

            // Optional, because Refresh and UpdateLabel both work without it.
            LableUI = UISlider.transform.FindChildComponent<UILabel>("Value");

            Refresh();
        }

        public IntSlider(string objectName, string valueName, IntVariable variable) : this(null, objectName, valueName, variable)
        {}

        #region Every Access
        public void Refresh()
        {
            selfTriggered = true;

            if (uiSlider != null && variable != null)
            {
                // The label is set from the variable itself. Setting the slider value next raises
                // onChange, which the flag turns into a no-op.
                UpdateLabel(variable.Value);
                uiSlider.value = VariableToSlider(variable.Value);
            }

            selfTriggered = false;
        }

        public int Get()
        {
            return variable.Value;
        }

        public void Set(int value)
        {
            variable.Value = value;
        }
        #endregion


        //--------
        // Private Variables
        //--------
        private IntVariable variable;
        private UISlider uiSlider;

        private int uiStepSize = 0;
        private bool selfTriggered = false;


        //--------
        // Private Methods
        //--------
        private void Variable_ValueChanged(int prev, int cur)
        {
            if (selfTriggered == false)
            Refresh();
        }

        private void Slider_OnChange()
        {
            // Read before the guard from NGUI's static current, which is the bar raising the
            // event.
            float value = UIProgressBar.current.value;

            if (selfTriggered == false)
            {
                selfTriggered = true;

                if (variable != null)
                {
                    int numberValue = SliderToVariable(value);
                    // The label and the variable get the converted number. The variable's change
                    // is ignored under the flag, so the slider keeps its raw position instead of
                    // snapping to the truncated value.
                    UpdateLabel(numberValue);
                    variable.Value = numberValue;
                }

                selfTriggered = false;
            }
        }

        private void UpdateLabel(int value)
        {
            if (LableUI != null)
            {
                // With prefix Lv, format 00 and suffix %, a value of 7 shows as Lv07%.
                LableUI.text = VerbosePrefix + (VerboseFormat != null ? value.ToString(VerboseFormat) : value.ToString()) + VerboseSuffix;
            }
        }

        private int SliderToVariable(float sliderValue)
        {
            // A linear map from 0..1 to MinValue..MaxValue, truncated toward zero: with a range of
            // 0 to 10, a slider at 0.37 gives 3.7, which is stored as 3.
            return (int)(variable.MinValue + (variable.MaxValue - variable.MinValue) * sliderValue);
        }

        private float VariableToSlider(int variableValue)
        {
            // The inverse map: with a range of 0 to 10, the value 3 gives 0.3. When MinValue
            // equals MaxValue, the float division gives NaN or infinity.
            return (float)(variableValue - variable.MinValue) / (float)(variable.MaxValue - variable.MinValue);
        }
    }


	/// <summary>
	/// The same binding as IntSlider, for a FloatVariable, with no rounding between the slider and
	/// the variable.
	/// </summary>
	public class FloatSlider
    {
        //--------
        // Public Values
        //--------
		public FloatVariable Variable
		{
            get { return variable; }
            set
            {
                if (variable != null)
                variable.ValueChanged -= Variable_ValueChanged;

                variable = value;

                if (variable != null)
                variable.ValueChanged += Variable_ValueChanged;
            }
        }
        public UISlider UISlider
        {
            get { return uiSlider; }
            set
            {
                if (uiSlider != null)
                EventDelegate.Remove(uiSlider.onChange, Slider_OnChange);

                uiSlider = value;

                if (uiSlider != null)
                {
                    EventDelegate.Add(uiSlider.onChange, Slider_OnChange);
                    uiSlider.numberOfSteps = UIStepSize;
                }
            }
        }
        public UILabel LableUI = null;

        public string VerboseFormat = null;
        public string VerbosePrefix;
        public string VerboseSuffix;

        public string Description
        {
            get
            {
                if (uiSlider != null)
                {
                    var label = uiSlider.transform.FindChildComponent<UILabel>("Desc");

                    if (label != null)
                    return label.text;
                } 
                return string.Empty;
            }
            set
            {
                if (uiSlider != null)
                {
                    var label = uiSlider.transform.FindChildComponent<UILabel>("Desc");

                    if (label != null)
                    label.text = value;
                }
            }
        }
        public int UIStepSize
        {
            get { return uiStepSize; }
            set
            {
                uiStepSize = value;

                if (uiSlider != null)
                uiSlider.numberOfSteps = uiStepSize;
            }
        }


        //--------
        // Public Methods
        //--------
        public FloatSlider(string panelName, string objectName, string valueName, FloatVariable variable)
        {
            Variable = variable;

            if (panelName.IsNullOrEmpty())
            UISlider = GameObjectEx.FindComponent<UISlider>(objectName, valueName);
            else
            UISlider = GameObjectEx.FindComponent<UISlider>(panelName, objectName, valueName);

            if (UISlider == null)
            {
                Debug.LogError("Slider.Slider(): Can't fine the NGUI Slider: " + objectName + " / " + valueName);
                return;
            }

            // Optional; without this label the number is simply not shown.
            LableUI = UISlider.transform.FindChildComponent<UILabel>("Value");

            Refresh();
        }

        public FloatSlider(string objectName, string valueName, FloatVariable variable) : this(null, objectName, valueName, variable)
        {}

        #region Every Access
        public void Refresh()
        {
            selfTriggered = true;

            if (uiSlider != null && variable != null)
            {
                // Sets the label first and then the slider position; the onChange this raises is
                // swallowed by the flag.
                UpdateLabel(variable.Value);
                uiSlider.value = VariableToSlider(variable.Value);
            }

            selfTriggered = false;
        }

        public float Get()
        {
            return variable.Value;
        }

        public void Set(float value)
        {
            variable.Value = value;
        }
        #endregion


        //--------
        // Private Variables
        //--------
        private FloatVariable variable;
        private UISlider uiSlider;

        private int uiStepSize = 0;
        private bool selfTriggered = false;


        //--------
        // Private Methods
        //--------
        private void Variable_ValueChanged(float prev, float cur)
        {
            if (selfTriggered == false)
            Refresh();
        }

        private void Slider_OnChange()
        {
            float value = UIProgressBar.current.value;

            if (selfTriggered == false)
            {
                selfTriggered = true;

                if (variable != null)
                {
                    float variableValue = SliderToVariable(value);
                    UpdateLabel(variableValue);
                    // While the flag is set, Variable_ValueChanged skips the change raised here,
                    // so no Refresh runs mid-drag.
                    variable.Value = variableValue;
                }

                selfTriggered = false;
            }
        }

        private void UpdateLabel(float value)
        {
            if (LableUI != null)
            {
                // value.ToString uses the current culture, so the decimal separator can differ by
                // locale.
                LableUI.text = VerbosePrefix + (VerboseFormat != null ? value.ToString(VerboseFormat) : value.ToString()) + VerboseSuffix;
            }
        }

        private float SliderToVariable(float sliderValue)
        {
            // With a range of -1 to 1, a slider at 0.25 gives -1 + 2 × 0.25 = -0.5.
            return variable.MinValue + (variable.MaxValue - variable.MinValue) * sliderValue;
        }

        private float VariableToSlider(float variableValue)
        {
            // The inverse map: with a range of -1 to 1, the value 0 maps to 0.5, and a value
            // outside the range gives a position outside 0..1.
            return (variableValue - variable.MinValue) / (variable.MaxValue - variable.MinValue);
        }
    }
}
