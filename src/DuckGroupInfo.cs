using System;
using UnityEngine;

/// <summary>
/// This class defines the properties of a Duck Group operation performed by a Sound Group
/// </summary>
[Serializable]
public class DuckGroupInfo {
    /// <summary>
    /// Starts as the "[None]" placeholder rather than an empty string.
    /// </summary>
    public string soundType = "[None]";
	public float riseVolStart = .5f;
}
