/*
 * Hands out Unity animation curves by easing type. Each curve is built on its first request and
 * cached in a static dictionary for later calls. GetCurve is the only entry point: CreateCurve
 * maps a type to its factory, and the factories add fixed keyframes through CreateKeyframe.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

public class CurveDB
{
    public enum Type
    {
        None,

        ElasticIn,
        ElasticOut,

        BackIn,
        BackOut,

        CubicInOut,
        CubicOut,

        StrongIn,
        StrongOut,

    }

    /// <summary>
    /// Shared by every caller for the life of the process; None is never stored.
    /// </summary>
    private static Dictionary<Type, AnimationCurve> curves = new Dictionary<Type, AnimationCurve>();

    public static AnimationCurve GetCurve(Type type)
    {
        var curve = curves.GetOrDefault(type);

        // None returns null without caching. Callers get the cached instance itself, so changing
        // its keys affects every later caller asking for the same type.
        if (curve == null && type != Type.None)
        {
            curve = CreateCurve(type);
            curves.Add(type, curve);
        }

        return curve;
    }

    private static AnimationCurve CreateCurve(Type type)
    {
        switch (type)
        {
            case Type.None:
                return null;

            case Type.ElasticIn:
                return ElasticIn();

            case Type.ElasticOut:
                return ElasticOut();

            case Type.BackIn:
                return BackIn();

            case Type.BackOut:
                return BackOut();

            case Type.CubicInOut:
                return CubicInOut();

            case Type.CubicOut:
                return CubicOut();

            case Type.StrongIn:
                return StrongIn();

            case Type.StrongOut:
                return StrongOut();

            default:
                // Reached only for a Type value that has no case here.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Every factory here returns a new curve from ElasticOut, so each type caches its own instance
    /// holding identical keys.
    /// </summary>
    private static AnimationCurve ElasticIn() { return ElasticOut(); }
    private static AnimationCurve ElasticOut()
    {
        // Seven keys start near 0, rise past 1 and swing above and below it with shrinking swings,
        // then settle near 1 at time 1.
        var curve = new AnimationCurve();

        curve.AddKey(CreateKeyframe(0f, 0.001610279f, 3.928483f, 3.928483f, 10));
        curve.AddKey(CreateKeyframe(0.2695788f, 1.060646f, 0f, 0f, 0));
        curve.AddKey(CreateKeyframe(0.4179266f, 0.9500823f, 0f, 0f, 0));
        curve.AddKey(CreateKeyframe(0.5652968f, 1.029231f, 0f, 0f, 0));
        curve.AddKey(CreateKeyframe(0.7100141f, 0.9794687f, 0.3733282f, 0.3733282f, 0));
        curve.AddKey(CreateKeyframe(0.8421234f, 1.004973f, -0.3266788f, -0.3266788f, 0));
        curve.AddKey(CreateKeyframe(1f, 1.00161f, -0.02129927f, -0.02129927f, 10));

        return curve;
    }
    private static AnimationCurve BackIn() { return ElasticOut(); }
    private static AnimationCurve BackOut() { return ElasticOut(); }
    private static AnimationCurve CubicInOut() { return ElasticOut(); }
    private static AnimationCurve CubicOut() { return ElasticOut(); }
    private static AnimationCurve StrongIn() { return ElasticOut(); }
    private static AnimationCurve StrongOut() { return ElasticOut(); }

    private static Keyframe CreateKeyframe(float time, float value, float inTangent, float outTangent, int tangentMode)
    {
        // The tangent mode is set after construction because the four-argument Keyframe
        // constructor does not take it.
        return new Keyframe(time, value, inTangent, outTangent) { tangentMode = tangentMode };
    }
}
