/*
 * Groups a named event's AudioEvent commands with the settings that shape how they fire: the stop
 * mode for a previous sound, a random mode with its percentage, and retrigger limiting by frame
 * count or minimum time.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class defines a grouping of sound commands to play sound groups.
/// </summary>
[System.Serializable]
public class AudioEventGroup {
    public bool isExpanded = false;
    //general
    public List<int> toolbarInt = new List<int>() {0};
    public List<string> toolbarChoices = new List<string>() {"Default"};
	public string eventName = string.Empty;
	public string notes = string.Empty;
    public List<AudioEvent> SoundEvents = new List<AudioEvent>();
    public bool areFootstepsExpanded = false;
    public bool areFootstepFiltersExpanded = false;

	public EventSounds.PreviousSoundStopMode UseFadeOut;
    public bool ObserveCustomGroup = false;
    public bool ObserveCustomEvent = false;

    public bool isRandomMode = false;
    public float randomModePercentage = 1f;

    // retrigger limiting
    public bool RetriggerLimited = false;
    public EventSounds.RetriggerLimMode RetriggerLimExcludeListMode;
    public int frameLimit;
    public float minTimeLimit;

    public int legacyCrossfadeTime = -100;
    public float legacyCrossfadeDelayTime = -100f;
}
