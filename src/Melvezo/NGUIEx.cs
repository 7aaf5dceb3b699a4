/*
 * Converts between screen pixels and NGUI UI units with one ratio. The ratio is the scene UIRoot's
 * manualHeight over Screen.height, computed on first use and cached in a static field.
 */
using UnityEngine;

namespace Melvezo
{
    public static class NGUIEx
    {
        public static Vector2 ScreenToUI(Vector3 PosInScreen)
        {
            // The z coordinate is dropped.
            return ScreenToUI(PosInScreen.x, PosInScreen.y);
        }

        public static Vector2 ScreenToUI(Vector2 PosInScreen)
        {
            InitScreenToUIRatio();
            // With manualHeight 720 and a 1080-pixel screen the ratio is about 0.667, so (540,
            // 540) maps to (360, 360); UIToScreen divides to reverse it.
            return PosInScreen * screenToUIRatio;
        }

        public static Vector2 ScreenToUI(float x, float y)
        {
            InitScreenToUIRatio();
            return new Vector2(x, y) * screenToUIRatio;
        }


        public static Vector2 UIToScreen(Vector2 Pos)
        {
            InitScreenToUIRatio();
            return Pos / screenToUIRatio;
        }

        public static Vector2 UIToScreen(float x, float y)
        {
            InitScreenToUIRatio();
            return new Vector2(x, y) / screenToUIRatio;
        }

        public static void InitScreenToUIRatio()
        {
            // Zero marks the ratio as not yet computed; once set it is not recomputed, so a later
            // change of screen height is missed unless the field is reset to 0.
            if (0 != screenToUIRatio)
                return;

            UIRoot uiRoot = GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;
            if (null == uiRoot)
            {
                Debug.LogWarning("NGUIEx.ScreenToUI(): Can't find the UIRoot Component");
                // Without a UIRoot the ratio of 1 leaves coordinates unchanged.
                screenToUIRatio = 1f;
            }
            else
            {
                screenToUIRatio = (float)(uiRoot.manualHeight) / (float)(Screen.height);
            }
        }

        public static float screenToUIRatio = 0f;
    }
}
