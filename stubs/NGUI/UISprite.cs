// Stand-in for NGUI's UISprite, UIAtlas and UISpriteData: a sprite names an entry of its atlas (no rendering).
using System.Collections.Generic;
using UnityEngine;

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;

    public UISpriteData GetAtlasSprite() { return atlas != null ? atlas.GetSprite(spriteName) : null; }
    public override Texture mainTexture { get { return atlas != null ? atlas.texture : null; } set { } }

    // Takes the size of its sprite in the atlas, when the atlas gives one.
    public override void MakePixelPerfect()
    {
        UISpriteData sp = GetAtlasSprite();
        if (sp != null && sp.width > 0 && sp.height > 0) { width = sp.width; height = sp.height; }
        base.MakePixelPerfect();
    }
}

public class UISpriteData
{
    public string name = "";
    public int x, y, width, height;
}

// Blank atlas placeholder: sprites are listed by name (a view may fill spriteList); an unknown
// name gets an empty entry.
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    [SerializeField] Texture mTexture;

    // The atlas image: a blank placeholder texture of the atlas's name unless one is set.
    public Texture texture
    {
        get { if (mTexture == null) mTexture = Resources.Load(name, typeof(Texture)) as Texture; return mTexture; }
        set { mTexture = value; }
    }

    public UISpriteData GetSprite(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName)) return null;
        foreach (UISpriteData s in spriteList) if (s.name == spriteName) return s;
        var sp = new UISpriteData { name = spriteName };
        spriteList.Add(sp);
        return sp;
    }
}

// Blank font placeholder: a name, a replacement font and the dynamic font it stands for.
public class UIFont : MonoBehaviour
{
    public UIFont replacement;
    public Font dynamicFont;
}

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;
    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

    public override void MakePixelPerfect()
    {
        if (mTexture != null) { width = mTexture.width; height = mTexture.height; }
        base.MakePixelPerfect();
    }
}
