/*
 * Plain container of group physics settings with no methods, defaulting to layer 32, mass 100 and
 * gravity 1.
 */
using UnityEngine;

public class RageGroupPhysicsData : ScriptableObject
{
    public Spline.PhysicsType physicsType;
    public bool physicsTrigger;
    public bool physicsReversed;
    public PhysicMaterial physicsMaterial;
    public float physicsRadius;
    public int physicsLayer = 32;
    public float physicsMass = 100;
    public float physicsGravity = 1;
}
