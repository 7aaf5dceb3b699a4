// Stand-in for RageTools' SVG import sheets (RageSvgStyle, RageSvgGradient) and RageSplineAdapter: assets the project's SVG data holds.
using UnityEngine;

public class RageSvgStyle : ScriptableObject
{
    public static RageSvgStyle NewInstance() { return CreateInstance<RageSvgStyle>(); }
}

public class RageSvgGradient : ScriptableObject { }

public class RageSplineAdapter : MonoBehaviour { }
