// Stand-in for NGUI's UIInput: an edited string with a length limit; onChange and onSubmit run with UIInput.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public int characterLimit;
    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    [SerializeField] string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == mValue) return;
            mValue = v;
            if (label != null) label.text = v;
            Run(onChange);
        }
    }

    public string text { get { return value; } set { this.value = value; } }

    // Enter pressed: the submit delegates run, then the object gets OnSubmit like any UI event.
    public void Submit()
    {
        Run(onSubmit);
        UICamera.Notify(gameObject, "OnSubmit", null);
    }

    void Run(List<EventDelegate> list)
    {
        UIInput prev = current;
        current = this;
        EventDelegate.Execute(list);
        current = prev;
    }
}
