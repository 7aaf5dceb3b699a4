/*
 * Settings for one playlist song: the clip and where it is loaded from, volume, pitch, looping, a
 * delay, start and end offsets, fade-in and fade-out flags, and filter and reverb names.
 */
using UnityEngine;

/// <summary>
/// This class defines a Playlist Controller clip.
/// </summary>
[System.Serializable]
public class MusicSetting {
	public string songName = string.Empty;
	public string notes = string.Empty;
	public MasterAudio.AudioLocation songAudioLocation;
	public AudioClip clip = null;
    public float volume = 1f;
    public float pitch = 1f;
	public bool isLoop = true;
    public bool isExpanded = false;
    public float delayTime = 0f;
    public int songStartOffset = 0;
    public int songEndOffset = 0;
    public bool fadeIn = false;
    public bool fadeOut = false;
    public string lowPassRolloff = string.Empty;
    public string reverbName = string.Empty;
}
