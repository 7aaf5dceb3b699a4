/*
 * Shows a stage's star count by switching a tk2d sprite to the one named "StageStarPoint" followed
 * by the count. SetStarCountIfNewCountIsBig only ever raises the count.
 */
using UnityEngine;

public class UIMapStarInfoObject : MonoBehaviour 
{
    private const string startSpriteNameFormat = "StageStarPoint{0}";

    public tk2dSprite spriteStar;

    private int m_StarCount;
    public int StarCount
    {
        get
        {
            return m_StarCount;
        }
        set
        {
            this.m_StarCount = value;

            // A count of 3 selects "StageStarPoint3", so a matching sprite must exist for every
            // count used.
            string spriteName = string.Format(startSpriteNameFormat, value);
            this.spriteStar.SetSprite(spriteName);
        }
    }

    /// <summary>
    /// 스타 갯수가 새로운 값보다 작으면 갯수 바꾸기.
    /// </summary>
    public void SetStarCountIfNewCountIsBig(int starCount)
    {
        if (this.StarCount < starCount)
            this.StarCount = starCount;
    }
}
