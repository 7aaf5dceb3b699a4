/// <summary>
/// Sets the priority of Unity AudioSource components, where a lower number wins: fixed values for
/// previews, 2D sounds and new sound groups, and for 3D sounds a value derived from an estimated
/// volume at MasterAudio.ListenerTrans.
/// </summary>
public static class AudioPrioritizer {

    private const int highestPriority = 0;
    private const int highPriority = 16;

    private const int mediumPriority = 128;

    public static void Set2dSoundPriority(UnityEngine.AudioSource source) {
        source.priority = highPriority;
    }

    public static void SetSoundGroupInitialPriority(UnityEngine.AudioSource source) {
        source.priority = mediumPriority;
    }

    // for previews of the sounds in Master Audio Inspector
    public static void SetPreviewPriority(UnityEngine.AudioSource source) {
        source.priority = highestPriority;
    }

    public static void Set3dPriority(UnityEngine.AudioSource source, bool sourceIsPausable) {
        // Priority is based on the following:
        // proximity (closer = louder = priority)

        var distFromSpeaker = UnityEngine.Vector3.Distance(source.transform.position, MasterAudio.ListenerTrans.position);

        float volume;
        if (source.rolloffMode == UnityEngine.AudioRolloffMode.Logarithmic) {
            // The divisor is at least minDistance; for example volume 1, minDistance 1 and
            // distance 5 give 1 / 4 = 0.25.
            volume = source.volume / UnityEngine.Mathf.Max(source.minDistance, (distFromSpeaker - source.minDistance));
        } else if (source.rolloffMode == UnityEngine.AudioRolloffMode.Linear) {
            volume = UnityEngine.Mathf.Lerp(source.volume, 0, UnityEngine.Mathf.Max(0, (distFromSpeaker - source.minDistance)) / (source.maxDistance - source.minDistance));
        } else {
            volume = UnityEngine.Mathf.Lerp(source.volume, 0, UnityEngine.Mathf.Max(0, (distFromSpeaker - source.minDistance)) / (source.maxDistance - source.minDistance));
        }

        if (sourceIsPausable && !source.loop) {
            // Scaling the played percentage by 0.01 fades the estimate toward a tenth, so a sound
            // 50 percent played keeps 0.55 of it.
            volume = UnityEngine.Mathf.Lerp(volume, volume * 0.1f, AudioUtil.GetAudioPlayedPercentage(source) * 0.01f); // take time played into account slightly
    }

        // flip Priority, since lower # is higher Priority
        var newPriority = (int)UnityEngine.Mathf.Lerp(highPriority, mediumPriority, UnityEngine.Mathf.InverseLerp(1, 0, volume));

        // InverseLerp clamps, so volume 1 or more gives 16 and 0 or less gives 128; volume 0.25
        // gives 16 + 0.75 * 112 = 100.
        source.priority = newPriority;
    }
}
