/*
 * Applies language choices. A first-time selection activates localization, sets the language,
 * requests a save and reloads the model. A confirmed settings change sets the language, requests a
 * save and quits the application.
 */
using UnityEngine;

public class LanguageController : Melvezo.Module
{
    public LanguageController()
    {

    }

    [Melvezo.Handler]
    public void Handler_GameStartUIController_LanguageSelected(GameStartUIController.LanguageSelected msg)
    {
        WaterToss.Model.Localization.Active = true;
        LocaleConfig.CurrentLanguageType = msg.language;
        Melvezo.GameSystem.Dispatch(new StorageController.RequestLanguageSave());

        WaterToss.Model.Load();
    }

    [Melvezo.Handler("SettingUIController/AskChangeLanguage")]
    public void Handler_PopupController_AskChangeLanguage(PopupController.ClosedPopupMessage msg)
    {
        // A popup closed without confirmation leaves the language unchanged.
        if (msg.m_isClose == true)
        {
            var askChangeLanguageMessage = msg.m_popupMsg as SettingUIController.AskChangeLanguage;
            // A closed popup carrying some other message is ignored.
            if (askChangeLanguageMessage == null)
            {
                return;
            }
            LocaleConfig.CurrentLanguageType = askChangeLanguageMessage.language;
            WaterToss.Model.Localization.Active = true;

            SaveAndExit();
        }
    }

    void SaveAndExit()
    {
        Melvezo.GameSystem.Dispatch(new StorageController.RequestLanguageSave());
        // The save request is dispatched before the quit call.
        Application.Quit();    }
}
