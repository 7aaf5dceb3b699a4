/*
 * Holds one bus fade's target volume, time and end callback.
 */
using UnityEngine;
using System;

[Serializable]
public class BusFadeInfo {
    public bool isFading = true;
    public string busName;
    public GroupBus bus;
    public float targetVolume;
    public float time;
    public Action fadeEndAction;
}
