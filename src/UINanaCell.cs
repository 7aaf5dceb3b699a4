/*
 * Holds one costume cell's collider, image and label, the Nana it shows, and the optional pooled
 * premium effect sprite that UINanaSetCell spawns and returns.
 */
using UnityEngine;
using static WaterToss.GameData;

public class UINanaCell : MonoBehaviour
{
    public BoxCollider collider;
    public UITexture nanaImage;
    public UILabel labelName;

    private Nana m_Nana;
    [HideInInspector]
    public Nana Nana { get{ return this.m_Nana; } set{ this.m_Nana = value; } }

    private UISprite m_PremiumEffect;
    [HideInInspector]
    public UISprite PremiumEffect { get{ return this.m_PremiumEffect; } set{ this.m_PremiumEffect = value; } }
}
