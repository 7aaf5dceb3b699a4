/*
 * Spline outline settings: type, colors, offset, corner style, a Width property and a per-index
 * GetWidth.
 */
using UnityEngine;

public interface ISplineOutline
{
    Spline.OutlineType Type { get; set; }

    Color InnerColor { get; set; }

    Color OuterColor { get; set; }

    float Width { get; set; }

    float GetWidth(int index);
    float Offset { get; set; }

    Spline.CornerType Corner { get; set; }
}
