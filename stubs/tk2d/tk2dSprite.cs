// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite) and their sprite collection: the current sprite by id and name, and the sliced size (no rendering).
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
}

/// <summary>The sprites of a collection in id order. There is no art here: a name asked for gets the next id.</summary>
public class tk2dSpriteCollectionData
{
    /// <summary>The collection every sprite uses; id 0 is a blank sprite named "".</summary>
    public static readonly tk2dSpriteCollectionData Default = new tk2dSpriteCollectionData();

    public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition> { new tk2dSpriteDefinition { name = "" } };

    public int GetSpriteIdByName(string name)
    {
        int id = spriteDefinitions.FindIndex(d => d.name == name);
        if (id >= 0) return id;
        spriteDefinitions.Add(new tk2dSpriteDefinition { name = name });
        return spriteDefinitions.Count - 1;
    }
}

public class tk2dBaseSprite : MonoBehaviour
{
    public tk2dSpriteCollectionData Collection = tk2dSpriteCollectionData.Default;
    public int spriteId;

    public tk2dSpriteDefinition CurrentSprite
    {
        get { return spriteId >= 0 && spriteId < Collection.spriteDefinitions.Count ? Collection.spriteDefinitions[spriteId] : null; }
    }

    public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

    public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }

    public void SetSprite(string spriteName) { spriteId = GetSpriteIdByName(spriteName); }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    /// <summary>Size of the sliced sprite in pixels.</summary>
    public Vector2 dimensions = new Vector2(50f, 50f);
}
