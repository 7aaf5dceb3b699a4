// Stand-in for Master Audio's MasterAudioGroup: a sound group (named by its object) with its volume, mute flag, bus and variations (no sound device).
using System.Collections.Generic;
using UnityEngine;

public class MasterAudioGroup : MonoBehaviour
{
    public enum VariationSequence { Randomized, TopToBottom }
    public enum VariationMode { Normal, LoopedChain, Dialog }
    public enum ChainedLoopLoopMode { Endless, NumberOfLoops }
    public enum LimitMode { None, FrameBased, TimeBased }
    public enum TargetDespawnedBehavior { None, Stop, FadeOut }
    public enum ChildGroupMode { None, TriggerLinkedGroupsWhenRequested, TriggerLinkedGroupsWhenPlayed }

    public float groupMasterVolume = 1f;
    public bool isMuted;
    /// <summary>The bus this group is routed to (see MasterAudio.groupBuses); empty for none.</summary>
    public string busName = string.Empty;

    /// <summary>The SoundGroupVariation children; a group given none gets one variation named after it.</summary>
    public List<SoundGroupVariation> Variations
    {
        get
        {
            var list = new List<SoundGroupVariation>();
            foreach (Transform child in transform)
            {
                var v = child.GetComponent<SoundGroupVariation>();
                if (v != null) list.Add(v);
            }
            if (list.Count == 0)
            {
                var go = new GameObject(name);
                go.transform.parent = transform;
                list.Add(go.AddComponent<SoundGroupVariation>());
            }
            return list;
        }
    }

    /// <summary>Number of variations playing (or waiting out their delay) now.</summary>
    public int ActiveVoices
    {
        get
        {
            int n = 0;
            foreach (var v in Variations) if (v.isPlaying) n++;
            return n;
        }
    }

    /// <summary>Volume of the group times its bus's volume (buses muted give 0).</summary>
    public float EffectiveVolume
    {
        get
        {
            var bus = MasterAudio.GrabBusByName(busName);
            return bus == null ? groupMasterVolume : bus.isMuted ? 0f : groupMasterVolume * bus.volume;
        }
    }

    /// <summary>The first variation, in child order, that is neither playing nor paused; null when all are busy.</summary>
    internal SoundGroupVariation FreeVariation()
    {
        foreach (var v in Variations) if (!v.isPlaying && !v.IsPaused) return v;
        return null;
    }
}
