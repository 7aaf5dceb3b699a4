using System.Collections.Generic;

/// <summary>
/// This class defines the sound group and filter properties of a Footstep Event, where you hit various filters
/// with the character's feet as you move and the characters weight hits that filter.
/// </summary>
[System.Serializable]
public class FootstepGroup {
    public bool isEnabled = true;
    //general
    public List<int> toolbarInt = new List<int>() {0};
    /// <summary>
    /// Starts with one entry matching toolbarInt index 0. Keep the two lists aligned.
    /// </summary>
    public List<string> toolbarChoices = new List<string>() {"Default"};
	public string footstepEvent = "[None]";
    public bool expanded = false;
    public EventSounds.VariationType soundType = EventSounds.VariationType.PlayRandom;
	public string variationName = string.Empty;
	public float maxVolume = 1f;
    /// <summary>
    /// Defaults to 1, the same as maxVolume.
    /// </summary>
    public float targetDb = 1f;

    public bool useLowPassFilter = false;
    public float isLowPassThreshold = 0f;
    public bool useLogarithmic = false;
}
