// Stand-in for Master Audio's AudioUtil helpers: how far a source's sound has played.
using UnityEngine;

public static class AudioUtil
{
    /// <summary>0..100: the share of the clip already played by the Master Audio variation on this source (0 for a source that is not a variation or is not playing).</summary>
    public static float GetAudioPlayedPercentage(AudioSource source)
    {
        var v = source != null ? source.GetComponent<SoundGroupVariation>() : null;
        return v != null ? v.PlayedPercentage : 0f;
    }
}
