using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class defines the properties and playing behavior of a Dynamic Sound Group, which is copies of a prefab for which you
/// want to have random sound play. This is used, for example, for enemies.
/// </summary>
public class DynamicSoundGroup : MonoBehaviour {
    public GameObject soundGroupPrefab;
    public bool chainLoopMode = false;
    public MasterAudioGroup.VariationSequence variationSequence;
    public bool curClipLoopMode = false;
    public MasterAudioGroup.VariationMode variationMode;
    public MasterAudio.AudioLocation busLocation;
    public float soundPitchMin;
    public float soundPitchMax;
    /// <summary>
    /// This is a separate field from the bool chainLoopMode. It holds the ChainedLoopLoopMode enum.
    /// </summary>
    public MasterAudioGroup.ChainedLoopLoopMode chainLoopMode1;
    public int chainLoopNumLoops;
    public bool isMixingGroup = false;
    public bool useClipAgePriority = false;
    public MasterAudioGroup.LimitMode limitPolyphony;
    public bool chainLoopDelayEnabled = false;
    public MasterAudioGroup.TargetDespawnedBehavior despawnMode;
    public bool disableRandomization = false;
    public int priority;
    public MasterAudioGroup.ChildGroupMode childGroupMode;
   
    public float targetSoundScale = 1f;
    public int poolSize = 50;
    public float maxPoolGrowthSize = 5;
    public float endLoopDelayTime = 0.5f;
    public bool useInactiveTransforms = true;
    /// <summary>
    /// Starts at -1, the same starting value GroupBus uses for its voice limit.
    /// </summary>
    public int voiceLimit = -1;
    public string descriptionName = string.Empty;
    public int chainLoopCount = 1;
    public float chainLoopDelay = 0.1f;
    public int weight = 1;
    public float groupMasterVolume = 1f;
    public List<string> prefabPaths = new List<string>();

    /// <summary>
    /// The list of this group's variations. Each one carries its own weight next to the group's
    /// weight.
    /// </summary>
    public List<DynamicGroupVariation> variations = new List<DynamicGroupVariation>();
}
