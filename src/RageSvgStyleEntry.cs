/*
 * Stores one style name and value pair as a ScriptableObject, with both empty at creation;
 * NewInstance makes instances because the constructor is private.
 */
using UnityEngine;

public class RageSvgStyleEntry : ScriptableObject
{
	//
	// Serialized Data
	//
	public string styleName;
	public string styleValue;
	
	private RageSvgStyleEntry() { styleName = styleValue = string.Empty; }
	
	//
	// Inline Methods
	//
	public static RageSvgStyleEntry NewInstance() { return ( RageSvgStyleEntry ) ScriptableObject.CreateInstance( typeof( RageSvgStyleEntry ) ) as RageSvgStyleEntry; }
}
