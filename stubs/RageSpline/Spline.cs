// Stand-in for RageTools' spline style types (Spline enums, ISpline): the style settings a spline takes.
using UnityEngine;

public static class Spline
{
    public enum CornerType { Default, Beak, Round }
    public enum FillType { None, Solid, Gradient, Landscape }
    public enum OutlineType { None, Loop, Free }
    public enum PhysicsType { None, Boundary, Full }
}

public interface ISpline
{
    Color FillColor { get; set; }
    Color StrokeColor { get; set; }
    Spline.FillType FillType { get; set; }
    ISplineGradient StrokeGradient { get; }
    ISplineGradient OutlineGradient { get; }
    Spline.OutlineType OutlineType { get; set; }
    float MiterLimit { get; set; }
    bool AddCollider { get; set; }
    bool ReverseCurveDirection { get; set; }
    float CornerAngleThreshold { get; set; }
}
