/*
 * Collects the parsed result of one SVG file: its name, the path elements, path and group counts,
 * bounds, style and gradient sheets, plus a root transform and font fields cached for later use.
 * Because the constructor is private, instances come from NewInstance; paths are appended with
 * AddPath and read back through LastPath.
 */
using UnityEngine;
using System.Collections.Generic;

public class RageSvgObject : ScriptableObject
{
	//
	// Serialized Data
	//
	public string fileName;
	public List<RageSvgPathElement> paths;
	public int numPaths;
	public int numStraightPaths;
	public int numGroups;
	public Vector3 boundsValue;
	public RageSvgStyle styleSheet;
	public RageSvgGradient gradientSheet;
	
	private RageSvgObject()
	{
		fileName = string.Empty;
		paths = new List<RageSvgPathElement>();
		rootObject = null;
		numPaths = numStraightPaths = numGroups = 0;
		boundsValue = Vector3.zero;
		styleSheet = RageSvgStyle.NewInstance();
		gradientSheet = null;
		
		shapeClassName = fontFamily = font = string.Empty;
	}
	
	//
	// Cached Data
	//
	public Transform rootObject;
	public string shapeClassName, fontFamily, font, fontWeight;
	
	//
	// Helper methods used during native lib calls
	//
	public int LastPathIndex
	{
		get
		{
			// This is -1 while no path has been added.
			return paths.Count - 1;
		}
	}
		
	public RageSvgPathElement LastPath
	{
		get
		{
			if( LastPathIndex < 0 )
				return paths[ 0 ];
			
			return paths[ LastPathIndex ];
		}
	}
	
	//
	// Inline Methods
	//
	public static RageSvgObject NewInstance() { return ScriptableObject.CreateInstance( typeof( RageSvgObject ) ) as RageSvgObject; }
	public void AddPath( RageSvgPathElement p ) { paths.Add( p ); }
}
