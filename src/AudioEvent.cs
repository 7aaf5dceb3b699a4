/*
 * Holds one serializable audio command: filters that pick which objects it applies to, playback
 * values such as volume, pitch, loop count and delay, and the selected function type with one
 * command enum for each function area. IsFadeCommand pairs the current function type with that
 * area's command enum to tell whether the chosen command is a fade. Only the command enum that
 * matches currentSoundFunctionType affects the result; the others keep their values but are
 * ignored.
 */
using UnityEngine;

/// <summary>
/// This class defines a grouping of sound commands to play sound groups or orchestrate other audio-related commands.
/// </summary>
[System.Serializable]
public class AudioEvent {
    public string actionName = "Your action name";
    public bool isEnabled = true;
    //filter
    public string groupName = string.Empty;
    public bool isChildOfObject = false;

	public bool isSelfOnly = false;
	public bool isSpawnedOnly = false;
	public bool isGlobalOnly = false;
	public bool isExpanded = false;

    public float floatContainer;

	public float volume = 1f;
	public float time = 1f;
	public int loopCount = 1;
	public string soundType = string.Empty;
	public string variation = string.Empty;
	public string objectLookup = string.Empty;
	public bool notifyCustomEvent = true;
	public float pitch = 1;
	public string busName = "[None]";
    public EventSounds.VariationType selectionType = EventSounds.VariationType.PlayRandom;
	public string customSoundName = string.Empty;
    public string customEventName = string.Empty;
    public MasterAudio.EventSoundFunctionType currentSoundFunctionType;
    public MasterAudio.PlaylistCommand playlistCommand;
    public MasterAudio.SoundGroupCommand soundGroupCommand;
    public MasterAudio.BusCommand busCommand;
    public MasterAudio.CustomEventCommand customEventCommand;
    public MasterAudio.GlobalCommand globalCommand;
    public float delaySound;

	/// <summary>
	/// Returns true if the status of the command is fade.
	/// </summary>
	/// <value><c>true</c> if this instance is fade command; otherwise, <c>false</c>.</value>
	public bool IsFadeCommand {
		get {
			// For playlist control, only FadeToVolume counts as a fade.
			if (currentSoundFunctionType == MasterAudio.EventSoundFunctionType.PlaylistControl && playlistCommand == MasterAudio.PlaylistCommand.FadeToVolume) {
				return true;
			}
			
			// Bus control likewise counts as a fade only with FadeToVolume.
			if (currentSoundFunctionType == MasterAudio.EventSoundFunctionType.BusControl && 
			    busCommand == MasterAudio.BusCommand.FadeToVolume) {
				return true;
			}
			
			// Group control has three fade commands, so FadeToVolume, FadeOutAllOfSound and
			// FadeOutSoundGroupOfTransform all return true here.
			if (currentSoundFunctionType == MasterAudio.EventSoundFunctionType.GroupControl) {
                if (soundGroupCommand == MasterAudio.SoundGroupCommand.FadeToVolume || soundGroupCommand ==
                    MasterAudio.SoundGroupCommand.FadeOutAllOfSound || soundGroupCommand == MasterAudio.SoundGroupCommand.FadeOutSoundGroupOfTransform) {
					return true;
				}
			}
			
			// Reached for every other pairing, e.g. BusControl with a non-fade bus command or any
			// other function type.
			return false;
		}
	}
}
