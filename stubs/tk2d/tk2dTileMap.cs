// Stand-in for 2D Toolkit's tk2dTileMap: the map size and its per-tile colour channel (no mesh, no rendering).
using UnityEngine;
using tk2dRuntime.TileMap;

public class tk2dTileMap : MonoBehaviour
{
    public int width = 128;
    public int height = 128;
    ColorChannel colorChannel;

    /// <summary>One colour per tile, made at the map's size on first use (white).</summary>
    public ColorChannel ColorChannel
    {
        get
        {
            if (colorChannel == null || colorChannel.Width != width || colorChannel.Height != height) colorChannel = new ColorChannel(width, height);
            return colorChannel;
        }
    }

    /// <summary>Rebuilds the render data from the tiles and colours; there is no mesh to build here.</summary>
    public void ForceBuild() { }
}

namespace tk2dRuntime.TileMap
{
    public class ColorChannel
    {
        readonly Color[] colors;
        public int Width { get; private set; }
        public int Height { get; private set; }

        public ColorChannel(int width, int height)
        {
            Width = width; Height = height;
            colors = new Color[width * height];
            Clear(Color.white);
        }

        public void Clear(Color color) { for (int i = 0; i < colors.Length; i++) colors[i] = color; }
        public Color GetColor(int x, int y) { return colors[y * Width + x]; }
        public void SetColor(int x, int y, Color color) { colors[y * Width + x] = color; }
    }
}
