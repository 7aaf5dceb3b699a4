/*
 * Holds build-wide and locale-wide settings as static fields, which Initialize fills in once from
 * the platform and the game config. From those fields, the class derives per-locale names, store
 * links, CDN paths and service keys that other code reads. Initialize must run before any property
 * is read: every property re-checks the flags on each call, and the flags stay false until they
 * are set. Most properties choose between TW and US, with a last branch that covers every other
 * locale; some also switch on the iOS or dev-server flag. InitLanguage then sets the current,
 * default and available languages for the chosen locale.
 */
using UnityEngine;


public class LocaleConfig
{
    /// <summary>
    /// {0} takes the CDN root from IAP_PATCH_URL and {1} takes the language enum name, such as EN.
    /// </summary>
    const string BannerPathFormat = "{0}/DLC/Banner/{1}/Banner_Shop_Android.png";
    const string BannerPathFormat_Dev = "{0}/DLC/Banner/{1}/Banner_Shop_Dev.png";

    /// <summary>
    /// Member names are used as folder names in BANNER_URL, so renaming a member changes the banner
    /// path.
    /// </summary>
    public enum LanguageType
    {
        KR,
        EN,
        JP,
        CN,
        TW,
        VN,
        MY,
        TH,
        ID
    }

    /// <summary>
    /// All of these flags are false until Initialize sets them.
    /// </summary>
    public static bool IsAndroidBuild;
    public static bool IsIOSBuild;
    public static bool IsDevServer;
    public static bool IsDebugMenu;
    public static bool IsUseCalsariaPayment;
    public static bool IsTwLocale;
    public static bool IsKRLocale; 
    public static bool IsUSLocale;

    /// <summary>
    /// Both fields start as KR, the enum's first member, until InitLanguage assigns them.
    /// </summary>
    public static LanguageType DefaultLanguageType;
    public static LanguageType CurrentLanguageType;
    /// <summary>
    /// Set from IsTwLocale; IsNeedReplaceFont returns false at once when this is off.
    /// </summary>
    public static bool UseDifferentLanguage;
    public static LanguageType[] AvailableLanguages;

    /// <summary>
    /// The locale code from config ("KR", "US", "TW"), as reported with crash logs.
    /// </summary>
    public static string Locale;
    public static bool IsJapan;
    public static bool IsNGUI = true;
    /// <summary>
    /// When set, the map and its friend markers are built on LoginController.PrepareSync instead
    /// of on registration.
    /// </summary>
    public static bool delayInit;
    public static bool isLowEnd;
    public static bool isStandalone;
    public static bool UseFacebookUrl;
    public static bool IsIntroduceSupported;
    public static bool UseTutorialIntroduceFriendPassFakeData;

    /// <summary>
    /// Game Center is offered only in the US build on iOS.
    /// </summary>
    public static bool IsAvailableGameCenter { get { return IsIOSBuild && IsUSLocale; } }

    /// <summary>
    /// Every share but the TW one carries its link apart from the text.
    /// </summary>
    public static bool SupportShareLink { get { return !IsTwLocale; } }

    /// <summary>
    /// Title used for local notifications by AndroidLocalPushRegister. TW and US each have their
    /// own title, and any other locale, including none, gets the third one.
    /// </summary>
    public static string GAME_NAME
    {
        get
        {            
            if (IsTwLocale) return "Ringtoss World Tour";
            else if (IsUSLocale) return "Bubble Ring Fling";
            else return "링토스 세계여행";
        }
    }

    /// <summary>
    /// The Android branches of GOOGLE_PLAY_URL name the same three packages in the same locale
    /// split.
    /// </summary>
    public static string PACKAGE_NAME
    {
        get
        {
            if (IsTwLocale) return "com.welsara.game.ringtoss";
            else if (IsUSLocale) return "com.nexonm.bubbleringfling";
            else return "com.cyletix.melvezo.ringtoss";
        }
    }

    public static string BANNER_URL
    {
        get
        {
            // With no CDN override, not on the dev server and with language TW, this gives the CDN
            // root followed by /DLC/Banner/TW/Banner_Shop_Android.png. On the dev server, only the
            // file name changes.
            if (IsDevServer) return string.Format(BannerPathFormat_Dev, IAP_PATCH_URL, CurrentLanguageType.ToString());
            else return string.Format(BannerPathFormat, IAP_PATCH_URL, CurrentLanguageType.ToString());
        }
    }

    public static string GOOGLE_PLAY_URL
    {
        get
        {
            // Despite the property's name, iOS builds get an App Store link. Because the iOS check
            // comes first, an iOS TW build takes the non-US App Store link.
            if (IsIOSBuild)
            {
                if (IsUSLocale) return "https://itunes.apple.com/app/idYOUR_APP_STORE_ID_US";
                else return "https://itunes.apple.com/app/idYOUR_APP_STORE_ID_KR";
            }
            if (IsUSLocale) return "market://details?id=com.nexonm.bubbleringfling";
            else if (IsTwLocale) return "market://details?id=com.welsara.game.ringtoss";
            else return "market://details?id=com.cyletix.melvezo.ringtoss";
        }
    }

    public static string APPSFLYER_KEY
    {
        get
        {
            // The dev-server check comes first, so it wins over every locale; APPSFLYER_DEV_KEY
            // below follows the same order.
            if (IsDevServer) return "YOUR_APPSFLYER_KEY_DEV";
            else if (IsTwLocale) return "YOUR_APPSFLYER_KEY_TW";
            else if (IsUSLocale) return "YOUR_APPSFLYER_KEY_US";
            else return "YOUR_APPSFLYER_KEY_KR";
        }
    }

    public static string APPSFLYER_DEV_KEY
    {
        get
        {
            if (IsDevServer) return "YOUR_APPSFLYER_DEV_KEY_DEV";
            else if (IsTwLocale) return "YOUR_APPSFLYER_DEV_KEY_TW";
            else if (IsUSLocale) return "YOUR_APPSFLYER_DEV_KEY_US";
            else return "YOUR_APPSFLYER_DEV_KEY_KR";
        }
    }

    public static string MARKET_CODE_HEX
    {
        get
        {
            // Only the platform decides this value, and IsIOSBuild is also true in the macOS
            // editor.
            if (IsIOSBuild)
            {
                return "YOUR_MARKET_CODE_IOS";
            }
            else
            {
                return "YOUR_MARKET_CODE_ANDROID";
            }
        }
    }

    public static string MOBIAPP_APPCODE
    {
        get
        {
            if (IsIOSBuild)
            {
                return "YOUR_MOBIAPP_APPCODE_IOS";
            }
            else 
            {
                return "YOUR_MOBIAPP_APPCODE_ANDROID";
            }
        }
    }

    public static string MOBIAPP_KEY
    {
        get
        {
            // Only KR has its own license key; every other locale shares the second one.
            if (IsKRLocale)
            return "YOUR_MOBIAPP_LICENSE_KEY_KR";

            return "YOUR_MOBIAPP_LICENSE_KEY";
        }
    }

    public static string IAP_PATCH_URL
    {
        get
        {
            // A CDN named in config (key "CDN") takes the place of the build's own.
            string cdn = Melvezo.GameSystem.Config["CDN"];
            if (!string.IsNullOrEmpty(cdn))
            {
                return cdn;
            }
            // BANNER_URL is built on this value, so a config override also moves the banner.
            if (IsDevServer)
            {
                return "https://cdn.example/RingToss/DevDLC";
            }
            else if (IsUSLocale)
            {
                return "https://us-cdn.example";
            }
            else if (IsTwLocale)
            {
                return "https://tw-cdn.example/mgames/ringtoss";
            }
            else
            {
                return "https://cdn.example/RingToss";
            }
        }
    }

    public static string AD_BRIX_CODE
    {
        get
        {
            // This property, GCM_SENDER_ID and GA_TRACKING_ID split only US from the rest, so TW
            // builds get the KR values.
            if (IsUSLocale)
            {
                return "YOUR_AD_BRIX_CODE_US";
            }
            else
            {
                return "YOUR_AD_BRIX_CODE_KR";
            }
        }
    }

    public static string GCM_SENDER_ID
    {
        get
        {
            if (IsUSLocale)
            {
                return "YOUR_GCM_SENDER_ID_US";
            }
            else
            {
                return "YOUR_GCM_SENDER_ID_KR";
            }
        }
    }

    public static string GA_TRACKING_ID
    {
        get
        {
            if (IsUSLocale)
            {
                return "YOUR_GA_TRACKING_ID_US";
            }
            else
            {
                return "YOUR_GA_TRACKING_ID_KR";
            }
        }
    }

    public static string FAN_PAGE_ABSOLUTE_UTL
    {
        get
        {
            if (IsTwLocale)
            {
                // Reads index 1 for TW, so FBSettings.Pages needs at least two entries in TW
                // builds.
                return FBSettings.Pages[1];
            }
            else
            {
                return FBSettings.Pages[0];
            }
        }
    }

    public static string LINE_APP_ID
    {
        get
        {
            // The LINE and Twitter credentials below all use the same order: TW, then US, then any
            // other locale.
            if (IsTwLocale)
            {
                return "YOUR_LINE_APP_ID_TW";
            }
            else if (IsUSLocale)
            {
                return "YOUR_LINE_APP_ID_US";
            }
            else
            {
                return "YOUR_LINE_APP_ID_KR";
            }
        }
    }

    public static string LINE_APP_SECRET
    {
        get
        {
            if (IsTwLocale)
            {
                return "YOUR_LINE_APP_SECRET_TW";
            }
            else if (IsUSLocale)
            {
                return "YOUR_LINE_APP_SECRET_US";
            }
            else
            {
                return "YOUR_LINE_APP_SECRET_KR";
            }
        }
    }

    public static string TWITTER_CLIENT_ID
    {
        get
        {
            if (IsTwLocale)
            {
                return "YOUR_TWITTER_CLIENT_ID_TW";
            }
            else if (IsUSLocale)
            {
                return "YOUR_TWITTER_CLIENT_ID_US";
            }
            else
            {
                return "YOUR_TWITTER_CLIENT_ID_KR";
            }
        }
    }

    public static string TWITTER_CLIENT_SECRET
    {
        get
        {
            if (IsTwLocale)
            {
                return "YOUR_TWITTER_CLIENT_SECRET_TW";
            }
            else if (IsUSLocale)
            {
                return "YOUR_TWITTER_CLIENT_SECRET_US";
            }
            else
            {
                return "YOUR_TWITTER_CLIENT_SECRET_KR";
            }
        }
    }

    public static string TWITTER_PAGE_CONSUMER_KEY
    {
        get
        {
            return "YOUR_TWITTER_PAGE_CONSUMER_KEY";
        }
    }

    public static string TRACKING_GOOGLE_APP_KEY
    {
        get
        {
            return "YOUR_TRACKING_GOOGLE_APP_KEY";
        }
    }

    public static string USER_TERM_OF_USE_URL
    {
        get
        {
            if (IsKRLocale)
            {
                return "https://member.example/policy/stipulation.aspx?pagecode=3";
            }
            else
            {
                // Locales other than KR get string.Empty, not null.
                return string.Empty;
            }
        }
    }

    public static string WI_GLOBAL_SEARCH_MULTI_GAME_KEY
    {
        get
        {
            return "YOUR_GAME_KEY";
        }
    }

    public static string WI_BIZ_MIGRATION_KEY
    {
        get
        {
            if (IsDevServer)
            {
                return "YOUR_WI_BIZ_MIGRATION_KEY";
            }
            else
            {
                return "YOUR_WI_BIZ_MIGRATION_KEY";
            }
        }
    }

    public static string WI_BIZ_CLIENTID
    {
        get
        {
            if (IsDevServer)
            {
                return "YOUR_WI_BIZ_CLIENT_ID";
            }
            else
            {
                return "YOUR_WI_BIZ_CLIENT_ID";
            }
        }
    }

    public static string BT_APPSETTING__GAME_KEYVISUAL_URL
    {
        get
        {
            return "http://tw-cdn.example/mgames/ringtoss/Invite/InviteImage.png\u200B";
        }
    }

    public static string BT_APPSETTING__FACEBOOK_API_SHARE_URL
    {
        get
        {
            return "https://www.facebook.com/example.page";
        }
    }

    /// <summary>
    /// These values are the same for every build and locale.
    /// </summary>
    public static string ParseAppId { get { return "YOUR_PARSE_APP_ID"; } }
    public static string ParseDotnetKey { get { return "YOUR_PARSE_DOTNET_KEY"; } }
    public static string GooglePublicKey { get { return "YOUR_GOOGLE_PUBLIC_KEY"; } }
    public static string adjustToken { get { return "YOUR_ADJUST_APP_TOKEN"; } }
    public static string adjustApiKey { get { return "YOUR_ADJUST_API_KEY"; } }
    public static string GameID { get { return "YOUR_GAME_ID"; } }
    public static string BeePostCustomKey { get { return "YOUR_BEEPOST_CUSTOM_KEY"; } }
    public static string BeePostParameter { get { return "YOUR_BEEPOST_PARAMETER"; } }
    public static string CallbackPath { get { return "YOUR_TWITTER_CALLBACK_PATH"; } }
    public static string AccessToken { get { return "YOUR_TWITTER_ACCESS_TOKEN"; } }
    public static string AccessTokenSecret { get { return "YOUR_TWITTER_ACCESS_TOKEN_SECRET"; } }
    public static string TwitterId { get { return "YOUR_TWITTER_ID"; } }
    public static string ScreenName { get { return "YOUR_TWITTER_SCREEN_NAME"; } }

    public static string BT_USER_STATUS__G_KEY
    {
        get
        {
            return "YOUR_GAME_KEY";
        }
    }

    public static string BT_USER_STATUS__S_KEY
    {
        get
        {
            if (IsDevServer)
            {
                return "YOUR_BT_USER_STATUS_S_KEY";
            }
            else
            {
                return "YOUR_BT_USER_STATUS_S_KEY";
            }
        }
    }


    public static void Initialize()
    {
        // Only the iPhone player and the macOS editor count as iOS; every other platform,
        // including the Windows editor, is treated as Android.
        IsIOSBuild = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor);
        IsAndroidBuild = !IsIOSBuild;
        IsDevServer = Melvezo.GameSystem.Config.GetBool("DevServer");
        IsDebugMenu = Melvezo.GameSystem.Config.GetBool("DebugMenu");
        // Matching is exact and case-sensitive; a missing or unknown locale leaves all the
        // locale flags false.
        string locale = Melvezo.GameSystem.Config["Locale"];
        Locale = locale;
        IsKRLocale = (locale == "KR");
        IsJapan = (locale == "JP");
        IsUSLocale = (locale == "US");
        IsTwLocale = (locale == "TW");
        // The US Android build opens the Facebook page by its URL (NativeCall.OpenCalsariaFacebook).
        UseFacebookUrl = IsUSLocale && IsAndroidBuild;
        // Every locale runs the friend-introduction event (introduceFriend stages; ParseController's IntroduceFriends).
        IsIntroduceSupported = true;
        IsUseCalsariaPayment = Melvezo.GameSystem.Config.GetBool("CalsariaPayment");
        // TW is the only locale that offers a language choice.
        UseDifferentLanguage = IsTwLocale;

        // This call must stay last, because InitLanguage reads the locale flags set just above.
        InitLanguage();
    }

    public static bool IsDefaultLanguage()
    {
        return CurrentLanguageType == DefaultLanguageType;
    }

    public static bool IsNeedReplaceFont()
    {
        if (!UseDifferentLanguage) return false;
        // With UseDifferentLanguage on, EN, MY and ID keep the font, and every other language,
        // such as TW, VN or TH, returns true.
        if ((CurrentLanguageType == LanguageType.EN) || (CurrentLanguageType == LanguageType.MY) || (CurrentLanguageType == LanguageType.ID))return false;
        return true;
    }

    /// <summary>
    /// TW starts in English and offers four more languages; KR and US each offer only their own
    /// language. Any other locale leaves all three fields as they were, so AvailableLanguages stays
    /// null unless something else has set it.
    /// </summary>
    static void InitLanguage()
    {
        if (IsKRLocale)
        {
            CurrentLanguageType = DefaultLanguageType = LanguageType.KR;

            AvailableLanguages = new LanguageType[] { LanguageType.KR };
        }
        else if (IsUSLocale)
        {
            CurrentLanguageType = DefaultLanguageType = LanguageType.EN;

            AvailableLanguages = new LanguageType[] { LanguageType.EN };
        }
        else if (IsTwLocale)
        {
            CurrentLanguageType = DefaultLanguageType = LanguageType.EN;

            AvailableLanguages = new LanguageType[] { LanguageType.EN, LanguageType.TW, LanguageType.VN, LanguageType.MY, LanguageType.TH };
        }
    }
}
