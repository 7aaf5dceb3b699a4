// Stand-in for RageSpline's RageSpline component: an open spline through its curve's points, evaluated and subdivided for real (no mesh, no rendering).
using System;
using UnityEngine;

public class RageSpline : MonoBehaviour
{
    public enum UVMapping { None, Fill, Outline }

    public class Param
    {
        public float value;
    }

    public RageCurve points = new RageCurve();
    /// <summary>Mesh pieces per segment when the mesh is built.</summary>
    public int segmentCount = 10;
    public Param param = new Param();

    public int GetPointCount() { return points.Valid.Length; }

    public Vector3 GetPosition(int index) { return points.Valid[index].point; }

    /// <summary>The position at splinePosition along the open spline: 0 is the first point, 1 the last, and point i sits at i / (count - 1).</summary>
    public Vector3 GetPosition(float splinePosition)
    {
        var segs = points.segments;
        if (segs.Length == 0) return Vector3.zero;
        if (segs.Length == 1) return segs[0].start;
        float f = Mathf.Clamp01(splinePosition) * (segs.Length - 1);
        int i = Math.Min((int)f, segs.Length - 2);
        return segs[i].GetPoint(f - i);
    }

    /// <summary>Inserts a point on the spline at splinePosition, splitting that segment so the spline keeps its shape.</summary>
    public void AddPoint(float splinePosition)
    {
        var pts = points.Valid;
        if (pts.Length < 2) return;
        float f = Mathf.Clamp01(splinePosition) * (pts.Length - 1);
        int i = Math.Min((int)f, pts.Length - 2);
        float u = f - i;
        RageSplinePoint a = pts[i], b = pts[i + 1];
        Vector3 p0 = a.point, p1 = a.point + a.outCtrl, p2 = b.point + b.inCtrl, p3 = b.point;
        Vector3 q0 = Vector3.Lerp(p0, p1, u), q1 = Vector3.Lerp(p1, p2, u), q2 = Vector3.Lerp(p2, p3, u);
        Vector3 r0 = Vector3.Lerp(q0, q1, u), r1 = Vector3.Lerp(q1, q2, u), s = Vector3.Lerp(r0, r1, u);
        a.outCtrl = q0 - p0;
        b.inCtrl = q2 - p3;
        var added = new RageSplinePoint(s, r0 - s, r1 - s, Mathf.Lerp(a.widthMultiplier, b.widthMultiplier, u)) { natural = true };
        var list = new System.Collections.Generic.List<RageSplinePoint>(pts);
        list.Insert(i + 1, added);
        points.points = list.ToArray();
    }

    /// <summary>Rebuilds the mesh from the points; there is no mesh to build here.</summary>
    public void RefreshMesh() { }
}
