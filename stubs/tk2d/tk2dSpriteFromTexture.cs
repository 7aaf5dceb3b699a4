// Stand-in for 2D Toolkit's tk2dSpriteFromTexture: keeps the texture shown and its scale (no mesh, no rendering).
using UnityEngine;

public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
    public Vector3 scale = Vector3.one;

    /// <summary>Drops the texture shown.</summary>
    public void Clear() { texture = null; }

    /// <summary>Rebuilds the sprite from texture and scale; there is no mesh to build here.</summary>
    public void ForceBuild() { }
}
