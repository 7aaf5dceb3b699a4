/*
 * Quadratic ease-out from start to end; value 0.5 gives 75% of the distance.
 */
using UnityEngine;

public static class Tween
{	
	public static float EaseOutQuad(float _start, float _end, float _value)
	{
		_end -= _start;
		var newVal = -_end * _value * (_value - 2f) + _start;
		return newVal;
	}
}
