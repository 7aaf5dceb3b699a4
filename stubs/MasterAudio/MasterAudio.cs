// Stand-in for Master Audio's MasterAudio: finds sound groups by name among its children and keeps their play, mute, pause, volume and fade state (no sound device).
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
    public enum AudioLocation { Clip, ResourceFile }
    public enum EventSoundFunctionType { PlaySound, GroupControl, BusControl, PlaylistControl, CustomEventControl, GlobalControl }
    public enum PlaylistCommand { None, PlaySong, Stop, Pause, Resume, FadeToVolume, Mute, Unmute }
    public enum SoundGroupCommand { None, FadeToVolume, FadeOutAllOfSound, FadeOutSoundGroupOfTransform, StopAllOfSound, Mute, Unmute, Pause, Unpause }
    public enum BusCommand { None, FadeToVolume, Mute, Unmute, Pause, Unpause, Stop }
    public enum CustomEventCommand { None, FireEvent }
    public enum GlobalCommand { None, PauseMixer, UnpauseMixer, StopMixer, MuteEverything, UnmuteEverything }
    public enum CustomEventReceiveMode { Always, WhenDistanceLessThan, WhenDistanceMoreThan, Never }

    /// <summary>Groups routed to this bus (MasterAudioGroup.busName) are music: starting a different one is logged as a music switch.</summary>
    public string musicBusName = "Music";
    /// <summary>Buses are made on first use by the name a group gives.</summary>
    public List<GroupBus> groupBuses = new List<GroupBus>();

    static MasterAudio instance;
    static readonly HashSet<string> reportedMissing = new HashSet<string>();
    string lastMusic;

    /// <summary>The live MasterAudio object (the one that woke first, else the first one found), or null when none is loaded.</summary>
    public static MasterAudio Instance
    {
        get
        {
            if (instance == null) instance = (MasterAudio)FindObjectOfType(typeof(MasterAudio));
            return instance;
        }
    }

    public static MasterAudio AudioInstance { get { return Instance; } }

    /// <summary>Where sounds are heard from: the main camera's transform (the game's listener sits on it); null without a main camera.</summary>
    public static Transform ListenerTrans
    {
        get
        {
            var cam = Camera.main;
            return cam != null ? cam.transform : null;
        }
    }

    /// <summary>The music group playing now (see musicBusName), or null.</summary>
    public string CurrentMusic
    {
        get
        {
            var g = GrabGroup(lastMusic);
            return g != null && g.ActiveVoices > 0 ? lastMusic : null;
        }
    }

    void Awake()
    {
        if (instance == null) instance = this;
    }

    /// <summary>The group object named sType among this object's children, or null.</summary>
    public static MasterAudioGroup GrabGroup(string sType)
    {
        var ma = Instance;
        if (ma == null || string.IsNullOrEmpty(sType)) return null;
        var t = ma.transform.Find(sType);
        return t != null ? t.GetComponent<MasterAudioGroup>() : null;
    }

    /// <summary>The bus of that name, made on first use; null for no bus.</summary>
    public static GroupBus GrabBusByName(string busName)
    {
        var ma = Instance;
        if (ma == null || string.IsNullOrEmpty(busName)) return null;
        foreach (var b in ma.groupBuses) if (b.busName == busName) return b;
        var bus = new GroupBus { busName = busName };
        ma.groupBuses.Add(bus);
        return bus;
    }

    /// <summary>Starts a free variation of the group: volumePercentage scales the variation's volume, pitch replaces it, delay holds the start.
    /// Nothing plays when the group is missing or muted, or when all its variations are busy.</summary>
    public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delay = 0f)
    {
        var result = new PlaySoundResult();
        var group = GrabGroup(sType);
        if (group == null)
        {
            if (reportedMissing.Add(sType ?? "")) Debug.LogWarning("MasterAudio: no sound group named '" + sType + "'");
            return result;
        }
        result.GroupExists = true;
        if (group.isMuted) return result;
        var variation = group.FreeVariation();
        if (variation == null) return result;
        variation.Play(volumePercentage, pitch, delay);
        result.SoundPlayed = true;
        result.Variation = variation;

        var ma = Instance;
        bool music = !string.IsNullOrEmpty(group.busName) && group.busName == ma.musicBusName;
        if (!music) Debug.Log("MasterAudio: sound " + sType);
        else if (sType != ma.lastMusic)
        {
            Debug.Log("MasterAudio: music " + (ma.lastMusic ?? "(none)") + " -> " + sType);
            ma.lastMusic = sType;
        }
        return result;
    }

    /// <summary>Plays like PlaySound without handing back the variation; true when it played.</summary>
    public static bool PlaySoundAndForget(string sType)
    {
        return PlaySound(sType).SoundPlayed;
    }

    /// <summary>Silences the group: its playing variations stop and it plays nothing until unmuted.</summary>
    public static void MuteGroup(string sType)
    {
        var g = GrabGroup(sType);
        if (g == null) return;
        g.isMuted = true;
        foreach (var v in g.Variations) v.Stop();
    }

    public static void UnmuteGroup(string sType)
    {
        var g = GrabGroup(sType);
        if (g != null) g.isMuted = false;
    }

    public static void PauseSoundGroup(string sType)
    {
        var g = GrabGroup(sType);
        if (g != null) foreach (var v in g.Variations) v.Pause();
    }

    public static void UnpauseSoundGroup(string sType)
    {
        var g = GrabGroup(sType);
        if (g != null) foreach (var v in g.Variations) v.Unpause();
    }
}
