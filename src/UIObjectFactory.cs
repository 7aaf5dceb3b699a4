/*
 * Builds one button from "LanguageButton_Prefab" per available language. Each button shows a
 * "language_<name>" sprite and, when a method name is given, sends that id through its event
 * dispatcher. A single button sits at local origin; otherwise buttons fill two columns at x = -140
 * and 140, with rows spaced by distance. The returned list keeps the language order.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;

public static class UIObjectFactory
{
    public static List<Transform> CreateLanguageButtons(string notifyMethodName, float distance)
    {
        var list = new List<Transform>();
        LocaleConfig.LanguageType[] languages = LocaleConfig.AvailableLanguages;

        // 버튼 갯수가 하나일 때는 중앙에 위치 시킴.
        if (languages.Length == 1)
        {
            var buttonObject = InstantiateLanguageButton(languages[0].ToString(), notifyMethodName);
            buttonObject.transform.localPosition = Vector3.zero;
            list.Add(buttonObject.transform);
        }
        else
        {   
            // Number of rows, rounded up: 3 languages give (3 - 1) / 2 + 1 = 2 rows.
            int row = (languages.Length - 1) / 2 + 1;
            for (int i = 0; i < languages.Length; ++i)
            {
                string name = languages[i].ToString();
                var buttonObject = InstantiateLanguageButton(name, notifyMethodName);
                Transform transform = buttonObject.transform;

                int x = i / 2;

                var position = transform.position;
                position.x =  (i % 2 == 0 ? -140 : 140);
                // With 3 languages and distance 100, row is 2: i = 0 goes to (-140, 100), i = 1 to
                // (140, 100), and i = 2 to (-140, 0).
                position.y = row * (distance / 2) - x * distance;

                // Unlike the single-button case, this sets the world position, not the local one.
                transform.position = position;

                list.Add(transform);
            }
        }

        return list;
    }

    private static GameObject InstantiateLanguageButton(string localeName, string notifyMethodName)
    {
        GameObject buttonPrefab = Melvezo.Repository.Instantiate("LanguageButton_Prefab");
        // Returns null when the prefab or its "Label_Sprite" child cannot be found.
        if (buttonPrefab == null)
            return null;

        buttonPrefab.name = "Button_" + localeName;

        const string spriteName = "Label_Sprite";
        GameObject spriteObject = buttonPrefab.FindChildByName(spriteName, true);
        if (spriteObject == null)
        {
            Debug.Log("UIFactory - InstantiateLanguageButton() :  Sprite Not Found.");
            return null;
        }
        UISprite sprite = spriteObject.GetComponent<UISprite>();

        string languageSpriteName = "language_" + localeName;   // LocalizeConfig.cs 경로에 있는 파일 참고.
        sprite.spriteName = languageSpriteName;
        sprite.MakePixelPerfect();

        if (notifyMethodName.IsNullOrEmpty() == false)
        {
            // Attach EventDelegate Mouse Click to LanguageSelect
            var eventDispatcher = buttonPrefab.GetComponent<Melvezo.UIEEventDispatcher>();
            eventDispatcher.addParentId = false;  // 이거 안해주면 이벤트가 두번 생겨서 아마 버튼 눌리면 확 넘어갈 듯.
            // The dispatcher id is the name the click is reported under.
            eventDispatcher.id = notifyMethodName;
        }

        return buttonPrefab;
    }
}
