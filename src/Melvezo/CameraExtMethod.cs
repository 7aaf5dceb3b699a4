using System;
using UnityEngine;


namespace Melvezo
{
	public static class CameraExtMethod
	{
		public static Vector3 WorldToGuiPoint(this Camera cam, Vector3 position)
		{
			// This converts a world position to a 2D GUI position like a UI Label
			// Convert to screen point
			Vector3 point = cam.WorldToScreenPoint(position);
			// Invert Y so it behaves like a UI component
			point.y = Screen.height - point.y;
			
			// Origin is top-left as in GUI; z keeps the distance from the camera.
			return point;
		}
	}
}
