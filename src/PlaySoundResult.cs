/*
 * Reports the result of a play request: whether a sound played, whether its group existed and
 * which variation was used. A new result starts with false, false and null until the caller sets
 * each value.
 */
using UnityEngine;

[SerializeField]
public class PlaySoundResult {
    private bool _soundPlayed;
    private bool _groupExists;
    private SoundGroupVariation _variation;
	
    public PlaySoundResult() {
        this.SoundPlayed = false;
        this.GroupExists = false;
        this.Variation = null;
    }

    public bool SoundPlayed {
        get {
            return _soundPlayed;
        }
        set {
            _soundPlayed = value;
        }
    }

    public bool GroupExists {
        get {
            return _groupExists;
        }
        set {
            _groupExists = value;
        }
    }

    public SoundGroupVariation Variation {
        get {
            return _variation;
        }
        set {
            _variation = value;
        }
    }
}
