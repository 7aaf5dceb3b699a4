// Stand-in for Master Audio's SoundGroupVariation and SoundGroupVariationUpdater: one playable voice of a group that plays for its clip's length, pauses and fades (no sound device).
using UnityEngine;

public class SoundGroupVariation : MonoBehaviour
{
    public enum RandomPitchMode { AddToClipPitch, IgnoreClipPitch }
    public enum RandomVolumeMode { AddToClipVolume, IgnoreClipVolume }

    /// <summary>Seconds one play lasts at pitch 1 (there are no audio clips here).</summary>
    public float clipLength = 1f;
    /// <summary>This variation's own volume before the play's percentage, the group and the bus.</summary>
    public float maxVolume = 1f;
    public float pitch = 1f;

    float delayLeft, elapsed, playPercentage = 1f, playPitch = 1f, fadeFrom, fadeTime, fadeElapsed;
    bool playing, paused, fading;

    public Transform myTransform { get { return transform; } }

    public MasterAudioGroup ParentGroup { get { return transform.parent != null ? transform.parent.GetComponent<MasterAudioGroup>() : null; } }

    /// <summary>The AudioSource that carries the voice's volume; added when missing.</summary>
    public AudioSource VarAudio
    {
        get
        {
            var a = GetComponent<AudioSource>();
            return a != null ? a : gameObject.AddComponent<AudioSource>();
        }
    }

    /// <summary>True from PlaySound (its delay included) until the clip's length has played (never, when the AudioSource loops), it is stopped or faded out; false while paused.</summary>
    public bool isPlaying { get { return playing && !paused; } }

    public bool IsPaused { get { return playing && paused; } }

    /// <summary>0..100: how much of the clip has played.</summary>
    public float PlayedPercentage { get { return playing && clipLength > 0f ? Mathf.Clamp01(elapsed / clipLength) * 100f : 0f; } }

    internal void Play(float volumePercentage, float? newPitch, float delay)
    {
        playing = true; paused = false; fading = false;
        elapsed = 0f;
        delayLeft = Mathf.Max(0f, delay);
        playPercentage = volumePercentage;
        playPitch = newPitch ?? pitch;
        ApplyVolume();
        gameObject.SetActive(true);
        Updater.enabled = true;
    }

    public void Stop()
    {
        playing = paused = fading = false;
        elapsed = 0f;
    }

    public void Pause() { if (playing) paused = true; }

    public void Unpause() { paused = false; }

    /// <summary>Fades the voice to silence over fadeTime seconds, then stops it (at once for 0). The SoundGroupVariationUpdater carries it out.</summary>
    public void FadeOutNow(float fadeTime)
    {
        if (!playing) return;
        if (fadeTime <= 0f) { Stop(); return; }
        fading = true;
        this.fadeTime = fadeTime;
        fadeElapsed = 0f;
        fadeFrom = VarAudio.volume;
        Updater.enabled = true;
    }

    SoundGroupVariationUpdater Updater
    {
        get
        {
            var u = GetComponent<SoundGroupVariationUpdater>();
            return u != null ? u : gameObject.AddComponent<SoundGroupVariationUpdater>();
        }
    }

    /// <summary>Advances the voice by dt seconds; false once it is no longer playing.</summary>
    internal bool Tick(float dt)
    {
        if (!playing) return false;
        if (paused) return true;
        if (delayLeft > 0f)
        {
            delayLeft -= dt;
            if (delayLeft > 0f) return true;
            dt = -delayLeft;
            delayLeft = 0f;
        }
        elapsed += dt * Mathf.Abs(playPitch);
        if (elapsed >= clipLength)
        {
            if (!VarAudio.loop || clipLength <= 0f) { Stop(); return false; }
            elapsed %= clipLength;
        }
        if (fading)
        {
            fadeElapsed += dt;
            if (fadeElapsed >= fadeTime) { Stop(); return false; }
            VarAudio.volume = Mathf.Lerp(fadeFrom, 0f, fadeElapsed / fadeTime);
        }
        else ApplyVolume();
        return true;
    }

    void ApplyVolume()
    {
        var group = ParentGroup;
        VarAudio.volume = maxVolume * playPercentage * (group != null ? group.EffectiveVolume : 1f);
    }
}

/// <summary>Drives a playing variation each frame (time played, fades); it turns itself off when the voice ends.</summary>
public class SoundGroupVariationUpdater : MonoBehaviour
{
    void Update()
    {
        var v = GetComponent<SoundGroupVariation>();
        if (v == null || !v.Tick(Time.deltaTime)) enabled = false;
    }
}
