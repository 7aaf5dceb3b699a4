using UnityEngine;

/// <summary>
/// This class defines the properties of a new Custom Event that you can create in the Master Audio Custom Events folder.
/// </summary>
[System.Serializable]
public class CustomEvent {
    public string eventName;
    public bool isEnabled = true;
    public string inspectorName;
    public MasterAudio.CustomEventReceiveMode receiveMode;
    public float receiveMessageWithinSeconds = 1f;

    /// <summary>
    /// The inspector name starts out equal to the event name. Afterwards the two can differ.
    /// </summary>
    public CustomEvent(string eventName) {
        this.eventName = eventName;
        this.inspectorName = eventName;
    }
}
