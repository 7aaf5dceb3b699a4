/*
 * Maps a 0–1 slider value into a range: 10, 0.25, 20 gives 12.5, with no clamping.
 */
namespace Melvezo
{
    public static class UISliderEx
    {
        public static float AdjustSliderValue(float minValue, float sliderValue, float maxValue)
        {
            return minValue + (maxValue - minValue) * sliderValue;
        }
    }
}
