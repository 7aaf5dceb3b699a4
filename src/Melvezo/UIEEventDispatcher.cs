/*
 * Turns UI input on its GameObject into GameSystem messages. Start builds a path key from the id
 * (or the object name), prefixed with the enclosing UIPanel's name when asked. It then hooks the
 * change and submit delegates of any slider, toggle, popup list or input on the same object, and
 * OnDestroy unhooks them through the same method. Each handler builds one of the nested message
 * types, copies the event's argument into it and dispatches it under that path with this component
 * as sender, so listeners tell widgets apart by path alone.
 */
using UnityEngine;


namespace Melvezo
{


/// <summary>
/// Convert the standard UI event to GameSystem's message
/// </summary>
public class UIEEventDispatcher : MonoBehaviour
{
    /// <summary>
    /// UICamera.onSubmit
    /// </summary>
    public class Submitted : MessageBase {}
    /// <summary>
    /// UICamera.onClick
    /// </summary>
    public class Clicked : MessageBase {}
    /// <summary>
    /// UICamera.onDoubleClick
    /// </summary>
    public class DoubleClicked : MessageBase {}
    /// <summary>
    /// UICamera.onHover
    /// </summary>
    public class Hovered : MessageBase
    {
        /// <summary>
        /// True when the pointer enters, false when it leaves.
        /// </summary>
        public bool isEnter;
    }
    /// <summary>
    /// UICamera.onPress
    /// </summary>
    public class Pressed : MessageBase
    {
        /// <summary>
        /// True on press, false on release.
        /// </summary>
        public bool isDown;
    }
    /// <summary>
    /// UICamera.onSelect
    /// </summary>
    public class Selected : MessageBase
    {
        public bool isSelected;
    }
    /// <summary>
    /// UICamera.onScroll
    /// </summary>
    public class Scrolled : MessageBase
    {
        public float delta;
    }
    /// <summary>
    /// UICamera.onDrag
    /// </summary>
    public class Dragged : MessageBase
    {
        public Vector2 delta;
    }
    /// <summary>
    /// UICamera.onDrop
    /// </summary>
    public class Dropped : MessageBase
    {
        public GameObject droppedObject;
    }
    /// <summary>
    /// UICamera.onInput
    /// </summary>
    public class StringInputted : MessageBase
    {
        public string str;
    }
    /// <summary>
    /// UICamera.onKey
    /// </summary>
    public class KeyInputted : MessageBase
    {
        public KeyCode key;
    }
    /// <summary>
    /// UISlider.EventDelegate
    /// </summary>
    public class SliderChanged : MessageBase
    {
        public float current;
    }
    /// <summary>
    /// UIToggle.EventDelegate
    /// </summary>
    public class StateChanged : MessageBase
    {
        public bool isChecked;
    }
    /// <summary>
    /// UIPopuplist.EventDelegate
    /// </summary>
    public class PopupListChanged : MessageBase
    {
        public string current;
    }
    /// <summary>
    /// UIInput.OnChange
    /// </summary>
    public class InputChanged : MessageBase
    {
        public string current;
    }
    /// <summary>
    /// UIInput.OnSubmit
    /// </summary>
    public class InputSubmited : MessageBase
    {
        public string current;
    }

    /// <summary>
    /// Joins the parent panel name and this widget's name in the path, e.g. panel "Dialog" and
    /// object "OkButton" give "Dialog/OkButton".
    /// </summary>
    private const char SEPARATOR = '/';
    /// <summary>
    /// When null or empty, the GameObject name is used instead.
    /// </summary>
    public string id;
    /// <summary>
    /// When true and a parent UIPanel is found, its name is prefixed to the path; if none is found
    /// the path stays unprefixed.
    /// </summary>
    public bool addParentId = true;
    /// <summary>
    /// When true, each handled event is logged with its path before it is dispatched.
    /// </summary>
    public bool echoCode;

    /// <summary>
    /// Dispatch key for every message from this component; it is computed once in Start, so
    /// renaming the object or panel later does not change it.
    /// </summary>
    private string path;

    private void Start()
    {
        path = id.IsNullOrEmpty() ? gameObject.name : id;

        if (addParentId)
        {
            var parentPanel = this.FindParentComponent<UIPanel>();
            if (parentPanel != null)
            {
                path = parentPanel.name + SEPARATOR + path;
            }
        }

        // Hooks the widget delegates only after the path is set, since every handler dispatches
        // with it.
        RegisterComponentEventHandler(false);
    }

    /// <summary>
    /// Handlers named after the UI event messages delivered to this GameObject; each maps to one
    /// message type and copies the event argument into its field.
    /// </summary>
    private void OnSubmit()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnSubmit(): " + path);

        GameSystem.Dispatch(new Submitted(), path, this);
    }
    private void OnClick()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnClick(): " + path);

        GameSystem.Dispatch(new Clicked(), path, this);
    }
    private void OnDoubleClick()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnDoubleClick(): " + path);

        GameSystem.Dispatch(new DoubleClicked(), path, this);
    }
    private void OnHover(bool isOver)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnHover(): " + path);

        GameSystem.Dispatch(new Hovered() { isEnter = isOver }, path, this);
    }
    private void OnPress(bool isPressed)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnPress(): " + path);

        GameSystem.Dispatch(new Pressed() { isDown = isPressed }, path, this);
    }
    private void OnSelect(bool isSelected)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnSelect(): " + path);

        GameSystem.Dispatch(new Selected() { isSelected = isSelected }, path, this);
    }
    private void OnScroll(float delta)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnScroll(): " + path);

        GameSystem.Dispatch(new Scrolled() { delta = delta }, path, this);
    }
    private void OnDrag(Vector2 delta)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnDrag(): " + path);

        GameSystem.Dispatch(new Dragged() { delta = delta }, path, this);
    }
    private void OnDrop(GameObject go)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnDrop(): " + path);

        GameSystem.Dispatch(new Dropped() { droppedObject = go }, path, this);
    }
    private void OnInput(string text)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnInput(): " + path);

        GameSystem.Dispatch(new StringInputted() { str = text }, path, this);
    }
    private void OnKey(KeyCode key)
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.OnKey(): " + path);

        GameSystem.Dispatch(new KeyInputted() { key = key }, path, this);
    }
    /// <summary>
    /// Removes the delegates added in Start, so the widgets no longer hold callbacks into this
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        RegisterComponentEventHandler(true);
    }

    /// <summary>
    /// Delegate callbacks carry no arguments, so these read the value from the framework's static
    /// current widget, the one raising the event; a UISlider is read through UIProgressBar.current.
    /// </summary>
    private void Slider_OnChange()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.Slider_OnChange(): " + path);

        GameSystem.Dispatch(new SliderChanged() { current = UIProgressBar.current.value }, path, this);
    }
    private void Toggle_OnChange()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.Toggle_OnChange(): " + path);

        GameSystem.Dispatch(new StateChanged() { isChecked = UIToggle.current.value }, path, this);
    }
    private void PopupList_OnChange()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.PopupList_OnChange(): " + path);

        GameSystem.Dispatch(new PopupListChanged() { current = UIPopupList.current.value }, path, this);
    }
    private void Input_OnChange()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.Input_OnChange(): " + path);

        GameSystem.Dispatch(new InputChanged() { current = UIInput.current.value }, path, this);
    }
    private void Input_OnSubmit()
    {
        if (echoCode) Debug.Log("UIEEventDispatcher.Input_OnSubmit(): " + path);

        GameSystem.Dispatch(new InputSubmited() { current = UIInput.current.value }, path, this);
    }

    /// <summary>
    /// Adds or removes, by isRemove, one handler per widget type found on this GameObject; an
    /// object with several of these widgets gets a handler for each, and one with none gets
    /// nothing.
    /// </summary>
    private void RegisterComponentEventHandler(bool isRemove)
    {
        var slider = base.GetComponent<UISlider>();
        if (slider != null)
        {
            if (isRemove) EventDelegate.Remove(slider.onChange, Slider_OnChange);
            else EventDelegate.Add(slider.onChange, Slider_OnChange);
        }

        var toggle = base.GetComponent<UIToggle>();
        if (toggle != null)
        {
            if (isRemove) EventDelegate.Remove(toggle.onChange, Toggle_OnChange);
            else EventDelegate.Add(toggle.onChange, Toggle_OnChange);
        }

        var popupList = base.GetComponent<UIPopupList>();
        if (popupList != null)
        {
            if (isRemove) EventDelegate.Remove(popupList.onChange, PopupList_OnChange);
            else EventDelegate.Add(popupList.onChange, PopupList_OnChange);
        }

        var input = base.GetComponent<UIInput>();
        if (input != null)
        {
            // An input gets two handlers, one for each edit and one for submit, dispatched as
            // InputChanged and InputSubmited.
            if (isRemove)
            {
                EventDelegate.Remove(input.onChange, Input_OnChange);
                EventDelegate.Remove(input.onSubmit, Input_OnSubmit);
            }
            else
            {
                EventDelegate.Add(input.onChange, Input_OnChange);
                EventDelegate.Add(input.onSubmit, Input_OnSubmit);
            }
        }
    }
}
}
