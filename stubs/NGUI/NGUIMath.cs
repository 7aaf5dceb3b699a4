// Stand-in for NGUI's NGUIMath: the pixel-rect to UV conversion the game uses.
using UnityEngine;

public static class NGUIMath
{
    // Pixel rect measured from the texture's top-left to a UV rect measured from its bottom-left.
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0) return rect;
        return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
    }
}
