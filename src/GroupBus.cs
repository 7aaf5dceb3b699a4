using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class defines the properties of a Bus, which you use for sound effects, custom volume and 
/// voice limiting.
/// </summary>
[System.Serializable]
public class GroupBus {
    public string busName;
    public float volume = 1f;
	public bool isPaused;
	public bool isMuted;
    public int voiceLimit = -1;

	public bool isExpanded;
    public bool isSoloed;

    /// <summary>
    /// Ids of the sources active on this bus, with no duplicates. 50 is only the starting capacity.
    /// </summary>
    private List<int> _activeAudioSourceIds = new List<int>(50);

    /// <summary>
    /// Adding an id twice is ignored, so ActiveVoices counts distinct sources.
    /// </summary>
    public void AddActiveAudioSourceId(int sourceTransId) {
        if (_activeAudioSourceIds.Contains(sourceTransId)) {
            return; // already added.
        }

        _activeAudioSourceIds.Add(sourceTransId);
    }

    /// <summary>
    /// Removing an id that is not there does nothing.
    /// </summary>
    public void RemoveActiveAudioSourceId(int sourceTransId) {
        _activeAudioSourceIds.Remove(sourceTransId);
    }

    public int ActiveVoices {
        get {
            return _activeAudioSourceIds.Count;
        }
    }

    /// <summary>
    /// A limit of zero or below means unlimited. With a limit of 3 and three ids stored, this
    /// returns true.
    /// </summary>
    public bool VoiceLimitReached {
        get {
            if (voiceLimit <= 0) {
                return false; // unlimited
            }

            return _activeAudioSourceIds.Count >= voiceLimit;
        }
    }
}
