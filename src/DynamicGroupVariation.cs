/*
 * Component for one variation object inside a Dynamic Sound Group; it stores the variation's play
 * settings, such as weight, random pitch and volume ranges, random start, intro silence and
 * spatial blend range. Its properties look up components on first read with GetComponent and cache
 * them: the six audio filters, the AudioSource and the transform. ParentGroup finds the
 * DynamicSoundGroup on the parent object. UsesFilter reads every filter property to report whether
 * any attached filter is enabled.
 */
using UnityEngine;

/// <summary>
/// This class defines the settings and when played during a play event, the behavior of an individual Sound Group Variation
/// in a Dynamic Sound group.
/// </summary>
public class DynamicGroupVariation : MonoBehaviour {
    public int weight = 1;
    public bool isExpanded;
    public bool useRandomPitch;
    public SoundGroupVariation.RandomPitchMode randomPitchMode;
    public float randomPitchMin;
    public float randomPitchMax;
    public bool useRandomVolume;
    public SoundGroupVariation.RandomVolumeMode randomVolumeMode;
    public float randomVolumeMin;
    public float randomVolumeMax;
    public bool useGroupTimeMinimum = true;
    public bool isFollowingParent = true;
    public MasterAudio.AudioLocation audLocation;
    public string resourceClipName;
    public float maxVolume;
    public bool useRandomStart;
    public float randomStartMinPercent;
    public float randomStartMaxPercent;
    public bool useIntroSilence;
    public float introSilenceMin;
    public float introSilenceMax;
    public bool spatialBlendTween;
    public float spatialBlendMin;
    public float spatialBlendMax;

    //filters
    private AudioDistortionFilter distortionFilter;
    private AudioEchoFilter echoFilter;
    private AudioHighPassFilter highPassFilter;
    private AudioLowPassFilter lowPassFilter;
    private AudioReverbFilter reverbFilter;
    private AudioChorusFilter chorusFilter;

    private DynamicSoundGroup _groupScript = null;
    private Transform _trans = null;
    private AudioSource _audio;

    public AudioDistortionFilter DistortionFilter {
        get {
            // A missing filter leaves the cache null, so GetComponent runs again on each read
            // until the component is added; the other filter properties behave the same way.
            if (distortionFilter == null) {
                distortionFilter = GetComponent<AudioDistortionFilter>();
            }
            return distortionFilter;
        }
    }

    public AudioReverbFilter ReverbFilter {
        get {
            if (reverbFilter == null) {
                reverbFilter = GetComponent<AudioReverbFilter>();
            }
            return reverbFilter;
        }
    }

    public AudioChorusFilter ChorusFilter {
        get {
            if (chorusFilter == null) {
                chorusFilter = GetComponent<AudioChorusFilter>();
            }
            return chorusFilter;
        }
    }

    public AudioEchoFilter EchoFilter {
        get {
            if (echoFilter == null) {
                echoFilter = GetComponent<AudioEchoFilter>();
            }
            return echoFilter;
        }
    }

    public AudioLowPassFilter LowPassFilter {
        get {
            if (lowPassFilter == null) {
                lowPassFilter = GetComponent<AudioLowPassFilter>();
            }
            return lowPassFilter;
        }
    }

    public AudioHighPassFilter HighPassFilter {
        get {
            if (highPassFilter == null) {
                highPassFilter = GetComponent<AudioHighPassFilter>();
            }
            return highPassFilter;
        }
    }

	public DynamicSoundGroup ParentGroup {
		get {
			if (_groupScript == null) {
				// Only the direct parent is searched, not further ancestors, so the variation must
				// sit right under its group object and have a parent transform.
				_groupScript = Trans.parent.GetComponent<DynamicSoundGroup>();
			}
			
			// Checked again after the lookup, so the error is logged on every read while no group
			// is found, and null is still returned.
			if (_groupScript == null) {
				Debug.LogError("The Group that Dynamic Sound Variation '" + name + "' is in does not have a DynamicSoundGroup script in it!");
			}
			return _groupScript;
		}
	}

    public Transform Trans {
        get {
            if (_trans == null) {
                // Caches the transform so later reads of Trans, including the one inside
                // ParentGroup, reuse the stored reference.
                _trans = transform;
            }
            return _trans;
        }
    }

    public bool UsesFilter {
        get {
            // Filters are checked in a fixed order and the first one that is both present and
            // enabled returns true; an attached filter that is disabled does not count.
            if (HighPassFilter != null && HighPassFilter.enabled) {
                return true;
            }

            if (LowPassFilter != null && LowPassFilter.enabled) {
                return true;
            }

            if (ReverbFilter != null && ReverbFilter.enabled) {
                return true;
            }

            if (DistortionFilter != null && DistortionFilter.enabled) {
                return true;
            }

            if (EchoFilter != null && EchoFilter.enabled) {
                return true;
            }

            if (ChorusFilter != null && ChorusFilter.enabled) {
                return true;
            }
            // False when no filter is attached or when every attached one is disabled.
            return false;
        }
    }

    public AudioSource VarAudio {
        get {
            if (_audio == null) {
                // Stays null and is looked up again on the next read if the object has no
                // AudioSource.
                _audio = GetComponent<AudioSource>();
            }
            return _audio;
        }
    }
}
