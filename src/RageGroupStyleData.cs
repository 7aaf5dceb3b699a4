/*
 * Holds a reusable set of fill, stroke, outline, texture and collider settings as a
 * ScriptableObject and pushes them onto an ISpline. If no stroke or outline gradient is set,
 * reading the property creates an empty one, so ApplyToSpline can call AssignGradient on both
 * without a null check. ApplyToSpline writes the colors, fill type, gradients, outline type, miter
 * limit, collider and direction flags and corner threshold; the texture, width and outline-mapping
 * fields are not written there.
 */
using System;
using UnityEngine;

[Serializable]
public class RageGroupStyleData : ScriptableObject
{	
	public Spline.FillType FillType = Spline.FillType.Solid;
	public Color Color = Color.gray;
	
	[SerializeField]
	RageGroupGradientData m_StrokeGradient;
	public RageGroupGradientData StrokeGradient
	{
		set
		{
			if (m_StrokeGradient == value)
				return;
			
			m_StrokeGradient = value;
		}
		get
		{
			if (m_StrokeGradient != null)
				return m_StrokeGradient;

			// The new instance is kept in the serialized field, so later reads return this same
			// object.
			m_StrokeGradient = ScriptableObject.CreateInstance<RageGroupGradientData>();
			
			return m_StrokeGradient;	 
		}
	}	
	
	public Color StrokeColor = Color.black;
	public Spline.OutlineType OutlineType;
	
	[SerializeField]
	RageGroupGradientData m_OutlineGradient;
	public RageGroupGradientData OutlineGradient
	{
		set
		{
			if (m_OutlineGradient == value)
				return;
			
			m_OutlineGradient = value;
		}
		get
		{
			if (m_OutlineGradient != null)
				return m_OutlineGradient;

			m_OutlineGradient = ScriptableObject.CreateInstance<RageGroupGradientData>();
			
			return m_OutlineGradient;
		}
	}	
	public bool AddCollider;
	public bool ReverseCurveDirection;
	public RageSpline.UVMapping TextureMapping;
	public float TextureScale = 1;
	public float TextureOffset;
	public float MitterLimit = 1f;
	public float StrokeWidth;
	public float OutlineWidth = .1f;
	public float CornerAngleThreshold = 5;
	public RageSpline.UVMapping OutlineTextureMapping = RageSpline.UVMapping.Fill; 
	
	public void ApplyToSpline( ISpline sd )
	{
		sd.FillColor = Color;
		sd.StrokeColor = StrokeColor;
		sd.FillType = FillType;
		this.StrokeGradient.AssignGradient( sd.StrokeGradient );
		this.OutlineGradient.AssignGradient( sd.OutlineGradient );
		sd.OutlineType = OutlineType;
		sd.MiterLimit = MitterLimit;
		sd.AddCollider = AddCollider;
		sd.ReverseCurveDirection = ReverseCurveDirection;
		sd.CornerAngleThreshold = this.CornerAngleThreshold;
	}
}
