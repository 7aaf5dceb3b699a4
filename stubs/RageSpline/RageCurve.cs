// Stand-in for RageSpline's curve data (RageSplinePoint, RageCurve): control points with in/out handles, evaluated as a closed piecewise cubic Bezier.
using System;
using UnityEngine;

public class RageSplinePoint
{
    public Vector3 point;
    /// <summary>Handles relative to point: inCtrl toward the previous point, outCtrl toward the next.</summary>
    public Vector3 inCtrl, outCtrl;
    public float widthMultiplier = 1f;
    public bool natural;

    public RageSplinePoint(Vector3 point, Vector3 inCtrl, Vector3 outCtrl, float widthMultiplier)
    {
        this.point = point; this.inCtrl = inCtrl; this.outCtrl = outCtrl; this.widthMultiplier = widthMultiplier;
    }
}

/// <summary>One cubic Bezier piece of a curve, in absolute positions.</summary>
public class RageCurveSegment
{
    public Vector3 start, startCtrl, endCtrl, end;

    public Vector3 GetPoint(float t)
    {
        float s = 1f - t;
        return start * (s * s * s) + startCtrl * (3f * s * s * t) + endCtrl * (3f * s * t * t) + end * (t * t * t);
    }
}

public class RageCurve
{
    /// <summary>The control points in order; null slots are skipped.</summary>
    public RageSplinePoint[] points = new RageSplinePoint[0];

    public RageCurve() { }

    /// <summary>Point i gets pts[i], the handles ctrls[2i] (in) and ctrls[2i+1] (out), natural[i] and widths[i].</summary>
    public RageCurve(Vector3[] pts, Vector3[] ctrls, bool[] natural, float[] widths)
    {
        points = new RageSplinePoint[pts.Length];
        for (int i = 0; i < pts.Length; i++)
            points[i] = new RageSplinePoint(pts[i], ctrls[2 * i], ctrls[2 * i + 1], widths[i]) { natural = natural[i] };
    }

    public void ClearPoints() { points = new RageSplinePoint[0]; }

    /// <summary>The points that are set, in order.</summary>
    public RageSplinePoint[] Valid { get { return Array.FindAll(points, p => p != null); } }

    /// <summary>The curve is closed: segment i runs from point i to point i+1, and the last one back to the first, so there are as many segments as points.</summary>
    public RageCurveSegment[] segments
    {
        get
        {
            var pts = Valid;
            var segs = new RageCurveSegment[pts.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                RageSplinePoint a = pts[i], b = pts[(i + 1) % pts.Length];
                segs[i] = new RageCurveSegment { start = a.point, startCtrl = a.point + a.outCtrl, endCtrl = b.point + b.inCtrl, end = b.point };
            }
            return segs;
        }
    }

    /// <summary>The position at t along the whole closed curve: 0 (and 1) is the first point, each segment takes an equal share of t.</summary>
    public Vector3 GetPoint(float t)
    {
        var segs = segments;
        if (segs.Length == 0) return Vector3.zero;
        float f = (t - Mathf.Floor(t)) * segs.Length;
        int i = Math.Min((int)f, segs.Length - 1);
        return segs[i].GetPoint(f - i);
    }
}
