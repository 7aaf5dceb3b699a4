/*
 * Fills one stamp cell with a city's number, name, new mark and stamp image. The number gets an
 * "S." prefix when the city's stage is a side stage, and the new mark follows isOldUser.
 * SetRandomStamp then picks an image by index before RandomStampMaker applies its treatment and
 * MakePixelPerfect resizes the sprite.
 */
using Melvezo;
using UnityEngine;
using WaterToss;

public class UIStampCell : MonoBehaviour
{
    private const string imageNamePattern = "Stamp_Immigration{0}";
    private const int randomStampCount = 4;

    public UISprite Stamp_Sprite;
    public UILabel CityNumber_Label;
    public UILabel CityName_Label;
    public UISprite New_Mark;

    private static readonly Color stampLabelColor = ColorEx.FromInt(0x46, 0x6B, 0x74);

    // 도시 정보, 현재 유저 스테이지 정보
    public void SetStampInfo(int num, WaterToss.GameData.City cityInfo, int randomStampIndex, bool isOldUser)
    {
        if (Model.Data.IsSideStageNumber(cityInfo.stageNumber))
        {
            CityNumber_Label.text = "S." + num.ToString();
        }
        else
        {
            CityNumber_Label.text = num.ToString();
        }

        CityName_Label.text = cityInfo.name;
        New_Mark.gameObject.SetActive(isOldUser);

        CityNumber_Label.color = stampLabelColor;
        CityName_Label.color = stampLabelColor;
        Stamp_Sprite.gameObject.SetActive(true);
        SetRandomStamp(randomStampIndex);
    }

    private void SetRandomStamp(int randomNumber)
    {
        // The index is 0-based and the names 1-based: index 2 gives "Stamp_Immigration3".
        Stamp_Sprite.spriteName = string.Format(imageNamePattern, randomNumber + 1);
        RandomStampMaker.instance.ApplyRandomStamp(this.Stamp_Sprite);
        Stamp_Sprite.MakePixelPerfect();
    }
}
