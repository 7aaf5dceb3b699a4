/*
 * Each cell holds a button, a background sprite and one Collection; the collection property only
 * stores and returns that value.
 */
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;
using WaterToss;

public class UICollectionCell : MonoBehaviour
{
    public UIButton button;
    
    public UISprite backgroundTexture;
    private Collection m_collection;
    
    public Collection collection {
        get {
            return this.m_collection;
        }
        set {
            this.m_collection = value;
        }
    }
}
