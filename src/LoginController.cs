using System;
using System.Linq;
using UnityEngine;
using Parse;
using Melvezo;
using WaterToss;

/// <summary>
/// Logs the player in to the game server. A saved account signs in (PreLogin), otherwise the device
/// is registered (RegisterUser: a new account, or the session of the one the device already has).
/// A session that comes back instead of a new player signs the client in as that player (its row
/// becomes Me). LoginEx then hands over the server's side of the player (money, items, shop, events,
/// attendance), the unsynced progress is synced and the stage records the server keeps come back.
/// LoginFinished tells how it went. In the TW/SEA builds the portal's login comes first: the game
/// account is tied to the portal's account id (CalsariaId).
/// </summary>
public class LoginController : Module
{
    public enum Login
    {
        None,
        Logging,
        Success,
    }

    public class RequestLogin : MessageBase
    {}

    public class RequestLogout : MessageBase
    {}

    /// <summary>
    /// Success: answered; IsLoggedIn: the player is logged in.
    /// </summary>
    public class QueryLoggedIn : QueryBase
    {
        public bool IsLoggedIn;
    }

    /// <summary>
    /// A login was asked for while one runs or has succeeded.
    /// </summary>
    public class LoggingOrLogged : MessageBase
    {}

    /// <summary>
    /// The server's data is in; the login sync starts right after.
    /// </summary>
    public class PrepareSync : MessageBase
    {}

    public class LoginFinished : MessageBase
    {
        public bool Success;
        // The first successful login of this run.
        public bool firstLogged;
        // The account was made by this login: a new player, no records on the server.
        public bool IsNewAccount;
    }

    public class AccountBlocked : MessageBase
    {
        public string m_reason;
    }

    public class LowVersion : MessageBase
    {}

    public class RecommendUpdatePopup : MessageBase
    {}

    public class ServerMaintenanced : MessageBase
    {}

    public class TransferedAcccount : MessageBase
    {}

    public class ServerChanged : MessageBase
    {}

    /// <summary>
    /// The server's row of the player whose session the client took (null: the session was refused).
    /// </summary>
    class Became : MessageBase
    {
        public ParseUser User;
    }

    public Login state = Login.None;

    public bool IsLoggedIn
    {
        get { return state == Login.Success; }
    }

    bool loggedBefore;
    bool newAccount;
    // The portal's account of this device (null without a portal login).
    string calsariaId;
    string calsariaDeviceId;

    [Handler]
    void Handler_RequestLogin(RequestLogin msg)
    {
        if (state != Login.None)
        {
            GameSystem.Dispatch(new LoggingOrLogged());
            return;
        }

        state = Login.Logging;
        newAccount = false;

        var user = Model.UserInfo;
        // Every call from now on carries the device id, so the server logs can be matched to it.
        Cloud.Call.TagDeviceId(user.DeviceId);

        if (user.IsChangedServer())
        {
            // The saved account belongs to another regional server: this server gets a new one.
            GameSystem.Dispatch(new ServerChanged(), "LoginController/ServerChanged");
            user.Clear();
            user.MyId = string.Empty;
        }

        if (user.MyId.IsNullOrEmpty())
        {
            Register();
        }
        else
        {
            // The device id is the account's password: the only secret this install keeps.
            Cloud.PreLogin.CallAsync(user.DeviceId, user.DeviceId, calsariaId);
        }
    }

    /// <summary>
    /// The portal's login is followed by the game server's, under the portal's account id.
    /// </summary>
    [Handler]
    void Handler_WelsaRaController_LoginFinished(WelsaRaController.LoginFinished msg)
    {
        if (!msg.Success)
        {
            return;
        }

        var portal = GameSystem.FindModule<WelsaRaController>();
        calsariaId = portal.NextLogin.Id;
        calsariaDeviceId = portal.GetDeviceId();
        GameSystem.Dispatch(new RequestLogin());
    }

    [Handler]
    void Handler_RequestLogout(RequestLogout msg)
    {
        state = Login.None;
    }

    [Handler]
    void Handler_QueryLoggedIn(QueryLoggedIn query)
    {
        query.Success = true;
        query.IsLoggedIn = IsLoggedIn;
    }

    void Register()
    {
        var user = Model.UserInfo;
        Cloud.RegisterUser.CallAsync(user.DeviceId, user.DeviceId, user.AgreementSignedTime,
                                     GameSystem.Config["Version"], user.DeviceString, calsariaId, null, calsariaDeviceId);
    }

    [Handler]
    void Handler_PreLogin_Response(Cloud.PreLogin.Response res)
    {
        if (res.isError)
        {
            Finish(false);
        }
        else if (res.response != 0)
        {
            // The server holds no such account (or not for this device): register the device.
            Register();
        }
        else
        {
            Become(res.AccessToken);
        }
    }

    [Handler]
    void Handler_RegisterUser_Response(Cloud.RegisterUser.Response res)
    {
        if (res.isError || res.response < -1)
        {
            Finish(false);
            return;
        }

        // -1: the device already has an account, whose session comes back instead of a new user.
        if (res.response == -1)
        {
            Become(res.AccessToken);
            return;
        }

        newAccount = true;
        TakeUser(res.User);
        RequestLoginEx();
    }

    void Become(string session)
    {
        ParseUser.BecomeAsync(session).ContinueWithCatch(task =>
            GameSystem.ReserveSyncDispatch(new Became { User = task.IsFaulted ? null : task.Result }));
    }

    [Handler]
    void Handler_Became(Became msg)
    {
        if (msg.User == null)
        {
            Finish(false);
            return;
        }

        TakeUser(msg.User);
        // The device's account made before the portal's login is tied to the portal's account.
        if (!calsariaId.IsNullOrEmpty() && Model.UserInfo.MyMe.WelsaRaId != calsariaId)
        {
            Cloud.RegisterCalsariaId.CallAsync(calsariaId, null, calsariaDeviceId);
            Model.UserInfo.MyMe.WelsaRaId = calsariaId;
        }
        RequestLoginEx();
    }

    void TakeUser(ParseUser user)
    {
        var me = Me.From(user);
        Model.UserInfo.MyMe = me;
        Model.UserInfo.MyId = me.Id;
        Model.UserInfo.HasMyUserInfo = true;
        // The player's own clear records are kept under this id.
        Model.GameInfo.UpdateClearRecordsId();
    }

    void RequestLoginEx()
    {
        var user = Model.UserInfo;
        int gmt = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
        Cloud.LoginEx.CallAsync(GameSystem.Config["Version"], Model.GameInfo.Heart, gmt, user.DeviceId,
                                LocaleConfig.CurrentLanguageType.ToString(), user.DeviceString);
    }

    [Handler]
    void Handler_LoginEx_Response(Cloud.LoginEx.Response res)
    {
        if (res.isError || res.response != 0)
        {
            // -3: this client version is no longer served.
            if (!res.isError && res.response == -3)
            {
                GameSystem.Dispatch(new LowVersion(), "LoginController/LowVersion");
            }
            Finish(false);
            return;
        }

        var me = Model.UserInfo.MyMe;
        if (me != null && me.blockTime > res.NowTime)
        {
            GameSystem.Dispatch(new AccountBlocked { m_reason = me.blockReason }, "LoginController/AccountBlocked");
            Finish(false);
            return;
        }

        if (res.DeviceChanged)
        {
            GameSystem.Dispatch(new TransferedAcccount(), "LoginController/TransferedAcccount");
        }

        // The server names the newest version it deprecates: a client at or below it should update.
        Version deprecated, current;
        if (Version.TryParse(res.ResponseVersion, out deprecated) && Version.TryParse(GameSystem.Config["Version"], out current)
            && current <= deprecated)
        {
            GameSystem.Dispatch(new RecommendUpdatePopup(), "LoginController/RecommendUpdatePopup");
        }

        Model.GameInfo.ForceSyncToServer(res.Cash, res.Gold, res.Mileage, res.AccMileage);
        if (res.ItemMap != null)
        {
            Model.GameInfo.SetItemsFromParse(res.ItemMap);
        }
        Model.ShopInfo.SetShopInfoFromParse(res.ItemInfoes);
        Model.ServerInfo.SetEventsFromParse(res.EventInfoes);
        if (res.AttendanceTable != null)
        {
            Model.ServerInfo.SetAttendancesFromParse(res.AttendanceTable);
        }
        Model.ServerInfo.UpdateReloginTime();
        Model.UserInfo.Attendance = res.Attendance;
        // The first login of the day stamps a new attendance day (the travel diary animates it).
        Model.UserInfo.isUpdateStamp = res.DailyLogin;
        DayEffect.Instance.Set(res.DayEffect);
        if (me != null)
        {
            me.dailyCombo = res.DailyCombo;
            me.accPlayDay = res.AccPlayDayRoundDown;
            if (res.HeartSentTime != null)
            {
                me.heartSentTimeById = res.HeartSentTime.ToDictionary(a => a.Key, a => (DateTime)a.Value);
            }
        }

        GameSystem.Dispatch(new PrepareSync());
        // The login's own sync is let through while the login runs.
        GameSystem.Dispatch(new SyncController.RequestSync(), "Login");
    }

    [Handler("Login")]
    void Handler_SyncController_SyncResponse(SyncController.SyncResponse res)
    {
        if (!res.Success)
        {
            Finish(false);
            return;
        }

        Cloud.QueryStageClear.CallAsync();
    }

    /// <summary>
    /// The server's records of stages this save has none of come back; progress moves on to the
    /// highest cleared main stage.
    /// </summary>
    [Handler]
    void Handler_QueryStageClear_Response(Cloud.QueryStageClear.Response res)
    {
        if (res.isError || res.response < 0)
        {
            Finish(false);
            return;
        }

        int maxStage = 0;
        foreach (var clear in res.StageClears)
        {
            var record = StageRecord.From(clear);
            if (!Model.GameInfo.DictReadOnlyClearRecordInfo.ContainsKey(record.stage))
            {
                Model.GameInfo.AddOrUpdate(record.stage, record, true);
            }
            if (!Model.Data.IsSideStageNumber(record.stage))
            {
                maxStage = Math.Max(maxStage, record.stage);
            }
        }
        if (maxStage > 0)
        {
            Model.GameInfo.RestoreStageFromParse(maxStage);
        }

        Finish(true);
    }

    void Finish(bool success)
    {
        state = success ? Login.Success : Login.None;

        var finished = new LoginFinished
        {
            Success = success,
            firstLogged = success && !loggedBefore,
            IsNewAccount = success && newAccount,
        };
        loggedBefore |= success;

        if (success)
        {
            GameSystem.Dispatch(new StorageController.RequestSave());
        }
        GameSystem.Dispatch(finished);
    }

    [Handler]
    void Handler_Cloud_ServiceErrorMaintenance(Cloud.Call.ServiceErrorMaintenance msg)
    {
        GameSystem.Dispatch(new ServerMaintenanced(), "LoginController/ServerMaintenanced");
    }

    [Handler("LoginController/ServerMaintenanced")]
    void Handler_ServerMaintenanced_Closed(PopupController.ClosedPopupMessage msg)
    {
        Application.Quit();
    }

    [Handler("LoginController/LowVersion")]
    void Handler_LowVersion_Closed(PopupController.ClosedPopupMessage msg)
    {
        Application.OpenURL(LocaleConfig.GOOGLE_PLAY_URL);
        Application.Quit();
    }

    [Handler("LoginController/RecommendUpdatePopup")]
    void Handler_RecommendUpdatePopup_Closed(PopupController.ClosedPopupMessage msg)
    {
        if (msg.m_isClose)
        {
            Application.OpenURL(LocaleConfig.GOOGLE_PLAY_URL);
        }
    }
}
