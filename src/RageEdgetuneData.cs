/*
 * Stores edge-tuning settings with field defaults. Clone builds a new instance that copies all
 * five values, so changing the copy leaves this one unchanged.
 */
using UnityEngine;

public class RageEdgetuneData : ScriptableObject
{
    public float xDivisionsPerSegment = 1;
    public float zResolution = 0.5f;
    public float lineRadius = 3;
    public bool blend = true;
    public int zMask = 7;

    public RageEdgetuneData Clone()
    {
        return new RageEdgetuneData
        {
            xDivisionsPerSegment = xDivisionsPerSegment,
            zResolution = zResolution,
            lineRadius = lineRadius,
            blend = blend,
            zMask = zMask
        };
    }
}
