/*
 * Binds option variables to NGUI toggles in both directions. Toggle mirrors a BoolVariable onto
 * the toggle's checked state. VariableToggle<T> does the same through an OptionToggleVariable<T>'s
 * Toggled flag, while the variable's value stays of type T. Each class subscribes to the
 * variable's ValueChanged and the toggle's onChange, and a selfTriggered flag marks the writes it
 * makes itself so the other side's event does not echo back. Constructors look the toggle up by
 * panel and object name and push the variable's state onto it.
 */
using Melvezo;
using UnityEngine;

namespace Melvezo.OptionUI
{
	public class Toggle
	{
        //--------
        // Public Values
        //--------
		public BoolVariable Variable
		{
            get { return variable; }
            // Unsubscribes from the old variable before switching, so only the current variable
            // drives this toggle.
            set
            {
                if (variable != null)
                variable.ValueChanged -= Variable_ValueChanged;

                variable = value;

                if (variable != null)
                variable.ValueChanged += Variable_ValueChanged;
            }
        }
        public UIToggle UIToggle
        {
            get { return uiToggle; }
            set
            {
                // Removing the handler from the previous toggle stops that toggle from writing
                // into the variable.
                if (uiToggle != null)
                EventDelegate.Remove(uiToggle.onChange, Toggle_OnChange);

                uiToggle = value;

                if (uiToggle != null)
                EventDelegate.Add(uiToggle.onChange, Toggle_OnChange);
            }
        }

        public string Text
        {
            get
            {
                if (uiToggle != null)
                {
                    // The child named Label is looked up on every access; without a toggle or
                    // label, the getter returns empty text and the setter does nothing.
                    var label = uiToggle.transform.FindChildComponent<UILabel>("Label");

                    if (label != null)
                    return label.text;
                } 
                return string.Empty;
            }
            set
            {
                if (uiToggle != null)
                {
                    var label = uiToggle.transform.FindChildComponent<UILabel>("Label");

                    if (label != null)
                    label.text = value;
                }
            }
        }


        //--------
        // Public Methods
        //--------
        public Toggle(string panelName, string objectName, BoolVariable variable)
        {
            // The variable is bound before the lookup, so it stays subscribed even when the toggle
            // is missing and Refresh is skipped.
            Variable = variable;

            UIToggle = GameObjectEx.FindComponent<UIToggle>(panelName, objectName);
            if (UIToggle == null)
            {
                Debug.LogError("toggle.toggle(): Can't fine the NGUI toggle: " + panelName + " / " + objectName);
                return;
            }

            Refresh();
        }

        #region Every Access
        public void Refresh()
        {
            // Setting uiToggle.value raises onChange, and this flag makes Toggle_OnChange ignore
            // that echo.
            selfTriggered = true;

            if (uiToggle != null && variable != null)
            uiToggle.value = variable.Value;

            selfTriggered = false;
        }

        /// <summary>
        /// Requires a non-null Variable; otherwise this throws NullReferenceException.
        /// </summary>
        public bool Get()
        {
            return variable.Value;
        }

        public void Set(bool value)
        {
            variable.Value = value;
        }
        #endregion


        //--------
        // Private Variables
        //--------
        private BoolVariable variable;
        private UIToggle uiToggle;
        
        private bool selfTriggered = false;


        //--------
        // Private Methods
        //--------
        private void Variable_ValueChanged(bool prev, bool cur)
        {
            // Changes made by Toggle_OnChange arrive here while the flag is set, and are skipped.
            if (selfTriggered == false)
            Refresh();
        }

        private void Toggle_OnChange()
        {
            // Reads the state of the toggle that raised the event through NGUI's static current.
            bool current = UIToggle.current.value;

            if (selfTriggered == false)
            {
                selfTriggered = true;

                if (variable != null)
                variable.Value = current;

                selfTriggered = false;
            }
        }
    }


	public class VariableToggle<T>
	{
        //--------
        // Public Values
        //--------
		public OptionToggleVariable<T> Variable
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
        public UIToggle UIToggle
        {
            get { return uiToggle; }
            set
            {
                if (uiToggle != null)
                EventDelegate.Remove(uiToggle.onChange, Toggle_OnChange);

                uiToggle = value;

                if (uiToggle != null)
                EventDelegate.Add(uiToggle.onChange, Toggle_OnChange);
            }
        }


        //--------
        // Public Methods
        //--------
        public VariableToggle(string panelName, string objectName, OptionToggleVariable<T> variable)
        {
            Variable = variable;

            UIToggle = GameObjectEx.FindComponent<UIToggle>(panelName, objectName);
            if (UIToggle == null)
            {
                Debug.LogError("VariableToggle.VariableToggle(): Can't fine the UIToggle: " + panelName + " / " + objectName);
                return;
            }

            Refresh();
        }

        #region Every Access
        public void Refresh()
        {
            selfTriggered = true;

            // The toggle shows Toggled rather than Value, so a variable of any T can drive a
            // checkbox.
            if (uiToggle != null && variable != null)
            uiToggle.value = variable.Toggled;

            selfTriggered = false;
        }

        public T Get()
        {
            return variable.Value;
        }

        public void Set(T value)
        {
            variable.Value = value;
        }

        /// <summary>
        /// Returns whatever the variable's Toggle method reports.
        /// </summary>
        public bool ToggleValue()
        {
            return variable.Toggle();
        }
        #endregion


        //--------
        // Private Variables
        //--------
        private OptionToggleVariable<T> variable;
        private UIToggle uiToggle;
        
        private bool selfTriggered = false;


        //--------
        // Private Methods
        //--------
        private void Variable_ValueChanged(T prev, T cur)
        {
            if (selfTriggered == false)
            Refresh();
        }

        private void Toggle_OnChange()
        {
            bool current = UIToggle.current.value;

            if (selfTriggered == false)
            {
                selfTriggered = true;

                // Writes the checked state through Toggled, and leaves the variable to map it to a
                // T value.
                if (variable != null)
                variable.Toggled = current;

                selfTriggered = false;
            }
        }
    }
}
