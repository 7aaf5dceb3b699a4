/*
 * Holds the game's shared state in static fields, created when Model is first used, and sets them
 * up in two phases. Initialize prepares user and option info and loads the language choice. It
 * then calls Load unless a different language is in use and localization is not yet active. Load
 * sets up localization, game data and the storages, then schedules a coroutine that dispatches
 * Loaded, so listeners hear it only after every load has returned.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace WaterToss
{
    public class Model
    {
        public static GameData Data = new GameData();
        public static UserInfo UserInfo = new UserInfo();
        public static GameInfo GameInfo = new GameInfo();
        public static StageInfo StageInfo = new StageInfo();
        public static OptionInfo OptionInfo = new OptionInfo();
        public static ServerInfo ServerInfo = new ServerInfo();
        public static ShopInfo ShopInfo = new ShopInfo();
        public static IAPInfo IAPInfo = new IAPInfo();
        public static ResInfo ResInfo = new ResInfo();
        public static SNSInfo SNSInfo = new SNSInfo();
        public static RestoreInfo RestoreInfo = new RestoreInfo();

        public static Storage Storage = new Storage();
        public static IAPStorage IAPStorage = new IAPStorage();
        public static LanguageStorage LanguageStorage = new LanguageStorage();
        public static RestoreStorage RestoreStorage = new RestoreStorage();

        public static Localization Localization = new Localization();

        /// <summary>
        /// Identifies this run of the game in crash reports.
        /// </summary>
        public static readonly string SessionId = System.Guid.NewGuid().ToString();

        public class Loaded : MessageBase { }

        public static Gyro Gyro = new Gyro();
        public static WaterTank WaterTank = new WaterTank();
        public static PumpButton PumpButton = new PumpButton();

        public static void Initialize()
        {
            UserInfo.Initialize();
            OptionInfo.Initialize();

            LanguageStorage.Load();

            // When this is false, Load is left to a later caller, so Loaded is not dispatched from
            // here.
            if (!LocaleConfig.UseDifferentLanguage || Localization.Active)
            {
                Load();
            }
        }

        public static void Load()
        {
            Localization.Initialize();
            Data.Load();

            Storage.Load();
            IAPStorage.Load();

            RestoreStorage.Load();

            Chore.Execute(SendMessageCoroutine);
        }

        private static IEnumerator SendMessageCoroutine()
        {
            // Dispatch waits until after this first yield instead of being sent inside Load.
            yield return null;

            GameSystem.Dispatch(new Loaded());
        }
    }
}
