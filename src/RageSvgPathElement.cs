/*
 * Caches one SVG path as a ScriptableObject: its spline, parent GameObject and flags for skipping
 * the path or its closing. Because the constructor is private, instances are made through
 * NewInstance.
 */
using System.IO;
using UnityEngine;

// Cached Path Representation
public class RageSvgPathElement : ScriptableObject
{
	public ISpline spline;
	public GameObject pathParent;
	public bool skipPath, skipClosing;
	
	private RageSvgPathElement() 
	{ 
		spline = null;
		pathParent = null;
		skipPath = false;
		skipClosing = false;
	}
	
	public static RageSvgPathElement NewInstance() { return ScriptableObject.CreateInstance( typeof( RageSvgPathElement ) ) as RageSvgPathElement; }
}
