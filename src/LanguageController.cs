using UnityEngine;

public class LanguageController : Melvezo.Module
{
    public LanguageController()
    {

    }

    [Melvezo.Handler]
    public void Handler_GameStartUIController_LanguageSelected(GameStartUIController.LanguageSelected msg)
    {
        // The model is marked dirty before the language changes, and Load runs last so data
        // reloads in the new language.
        WaterToss.Model.g_instance.DATA_DIRTY = true;
        LocaleConfig.Language = msg.value;
        Melvezo.GameSystem.Dispatch(new StorageController.RequestLanguageSave());

        WaterToss.Model.Load();
    }

    [Melvezo.Handler("SettingUIController/AskChangeLanguage")]
    public void Handler_PopupController_AskDontShowAgain(PopupController.ClosedPopupMessage msg)
    {
        // Only a confirmed popup whose caller is an AskChangeLanguage applies the change.
        if (msg.ok == true)
        {
            var askChangeLanguageMessage = msg.caller as SettingUIController.AskChangeLanguage;
            if (askChangeLanguageMessage == null)
            {
                return;
            }
            LocaleConfig.Language = askChangeLanguageMessage.language;
            WaterToss.Model.g_instance.DATA_DIRTY = true;

            SaveAndExit();
        }
    }

    void SaveAndExit()
    {
        // The save request is dispatched before Quit so the chosen language is stored when the app
        // closes.
        Melvezo.GameSystem.Dispatch(new StorageController.RequestLanguageSave());
        Application.Quit();    }
}
