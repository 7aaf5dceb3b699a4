/*
 * Sets an NGUI slider from a ranged value by clamping it, then normalizing it to 0–1.
 */
using UnityEngine;


namespace Melvezo
{
	public static class UISliderExtMedthod
	{
		// (info) 슬라이더를 셋팅한다.
		public static void SetSliderValue(this UISlider slider, float fromValue, float value, float toValue)
		{
			value = Mathf.Clamp(value, fromValue, toValue);

			// Range 10–20 with 15 gives 0.5; equal bounds divide zero by zero, giving NaN.
			value = (value - fromValue) / (toValue - fromValue);

			slider.sliderValue = value;
		}
	}
}
