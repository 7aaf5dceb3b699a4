/*
 * Holds one sound group fade's target volume, time and end callback.
 */
using UnityEngine;
using System;

[Serializable]
public class GroupFadeInfo {
    public MasterAudioGroup group;
    public string groupName;
    public float targetVolume;
    public float time;
    public Action fadeEndAction = null;
    public bool IsFading = true;
}
