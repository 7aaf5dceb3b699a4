/*
 * Drives sign-in and linking with Twitter as a chain of message handlers. Init starts the library,
 * Login requests a token or loads the user, and each result handler starts the next step, from
 * token exchange to user data to friends. Any failed step ends the chain with a Completed whose
 * linkComplete is false, and only a full friend load sends it true. Update also polls a deadline
 * that, once passed, dispatches one link request.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using Melvezo;
using System;
using WaterToss;

/** 로그인에서 쓰이는 트위터 컨트롤러
 *
 */
public class TwitterController : Module
{
    const string CODE_TOO_MANY_REQUESTING = "429";
    /// <summary>
    /// Minutes, as used with AddMinutes when the relogin deadline is set.
    /// </summary>
    const float VERIFY_TIMEOUT = 8.0f;

    [Injection(false)]
    WebModule webModule;

    /// <summary>
    /// The signed-in user, set by Handler_UsersFetched and added first to friends.
    /// </summary>
    public User me;
    private bool linkOnLogin;
    /// <summary>
    /// Set only while Login waits for a request token, so NotVerified reports failure only for a
    /// flow that Login started.
    /// </summary>
    private bool linkProcess;

    public Dictionary<string, User> friends = new Dictionary<string, User>();

    /// <summary>
    /// DateTime.MaxValue means no relogin is pending; CheckRelogin compares this value with the UTC
    /// clock.
    /// </summary>
    DateTime verifyTimeOutTime = DateTime.MaxValue;

    #region Module Implementation.

    /// <summary>
    /// 모듈 초기화.
    /// </summary>
    public override void OnRegistered()
    {
        base.OnRegistered();

        // Creates the scene object that carries TwitterListener, whose Verified and NotVerified
        // messages are handled below.
        var go = new GameObject("TwitterListener");
        go.AddComponent<TwitterListener>();

        // Disarms the relogin deadline, so Update does nothing until it is set.
        UnregisterRelogin();
    }

    public override void Update()
    {
        base.Update();

        CheckRelogin();
    }

    #endregion


    #region Message Handler.

    [Handler(HandlerPriority.Initial)]
    public void Handler_Initialized(Twitter.Initialized message)
    {
        var isValid = false;
        // Linking starts only when the session is already authed and Init was called with
        // linkOnLogin; otherwise the logged flag is cleared and any existing session is logged
        // out.
        if (Twitter.Instance.IsAuthed())
            isValid = linkOnLogin && Twitter.Instance.IsAuthed();

        if (isValid)
        {
            var request = new SNSController.RequestLinkTwitter();
            GameSystem.Dispatch(request);
        }
        else
        {
            Model.SNSInfo.TwitterLogged = false;
            if (Twitter.Instance.IsAuthed())
                Twitter.Instance.Logout();
        }
    }

    [Handler]
    public void Handler_TwitterListener_Verified(TwitterListener.Verified message)
    {
        if (!Twitter.Instance.IsInitialized)
            return;

        // Clearing linkProcess here keeps a later NotVerified from ending the flow a second time.
        linkProcess = false;

        Twitter.Instance.CallAccessToken(message.access_token);
    }

    [Handler]
    public void Handler_TwitterListener_Verified(TwitterListener.NotVerified message)
    {
        if (linkProcess)
        {
            linkProcess = false;

            GameSystem.Dispatch(new Completed());
        }
    }

    [Handler(HandlerPriority.Early)]
    public void Handler_Authenticated(Twitter.Authenticated message)
    {
        linkProcess = false;
        if (!message.result)
        {
            GameSystem.Dispatch(new Completed());
            return;
        }

        LoadUserData();
    }

    [Handler]
    public void Handler_UsersFetched(Twitter.UsersFetched message)
    {
        if (!message.result)
        {
            GameSystem.Dispatch(new Completed());
            return;
        }

        // DeserializeMe gives null when the payload has no id; that ends the link as a failure.
        me = DeserializeMe(message.user);
        if (me == null)
        {
            GameSystem.Dispatch(new Completed());
            return;
        }
        LoadFriends();
    }

    [Handler]
    public void Handler_FriendsLoaded(Twitter.FriendsLoaded message)
    {
        if (!message.result)
        {
            GameSystem.Dispatch(new Completed());
            return;
        }

        friends.Clear();
        // Clearing first lets Add be used for me without a duplicate-key error; friends go through
        // AddOrUpdate.
        friends.Add(me.id, me);
        var lstUsers = DeserializeFriendsToUsers(message.friends);
        for (int i = 0; i < lstUsers.Count; i++)
        {
            var user = lstUsers[i];
            friends.AddOrUpdate(user.id, user);
        }

        // The only place Completed is sent with linkComplete true.
        GameSystem.Dispatch(new Completed()
        {
            linkComplete = true
        });
    }

    #endregion


    #region Public APIs.

    /// <summary>
    /// 초기화.
    /// </summary>
    /// <param name="linkOnLogin"> 로그인과 동시에 링크도 진행하는 상태인지 여부. </param>
    public void Init(bool linkOnLogin = true)
    {
        // A second Init is ignored, so linkOnLogin keeps the value from the first call.
        if (Twitter.Instance.IsInitialized)
            return;

        this.linkOnLogin = linkOnLogin;
        Twitter.Instance.Init(LocaleConfig.TWITTER_CLIENT_ID, LocaleConfig.TWITTER_CLIENT_SECRET);
    }

    /// <summary>
    /// 로그인.
    /// </summary>
    public void Login(bool withWelsaRa)
    {
        if (!Twitter.Instance.IsInitialized)
        {
            Debug.LogError("You must init() call first.");
            return;
        }

        // An existing session skips the token request and goes straight to user data.
        if (Twitter.Instance.IsAuthed())
        {
            Twitter.Instance.LoadUserData();
        }
        else
        {
            linkProcess = true;
            Twitter.Instance.CallRequestToken();
        }
    }
    public void Logout()
    {
        Twitter.Instance.Logout();
    }

    /// <summary>
    /// 유저 정보 로드.
    /// </summary>
    public void LoadUserData()
    {
        Twitter.Instance.LoadUserData();
    }

    /// <summary>
    /// 친구 정보 로드.
    /// </summary>
    public void LoadFriends()
    {
        Twitter.Instance.LoadFriends();
    }

    #endregion

    /// <summary>
    /// 트위터 로그인 요청 결과 처리.
    /// </summary>
    /// <param name="message"></param>
    User DeserializeMe(string message)
    {
        User user = new User();

        var dic = Json.Deserialize(message) as Dictionary<string, object>;

        // The id is required and may be any JSON type; ToString turns a numeric id into its text.
        var idObj = dic.GetOrDefault("id");
        if (idObj == null)
            return null; // <- 유효하지 않다는 뜻.

        user.id = idObj.ToString();
        user.name = (string)dic.GetOrDefault("name");

        string imgUrl = string.Empty;
        // profile_image_url wins when both keys exist; with neither, image is an empty string.
        if (dic.ContainsKey("profile_image_url"))
            imgUrl = dic["profile_image_url"] as string;
        else if (dic.ContainsKey("profile_image_url_https"))
            imgUrl = dic["profile_image_url_https"] as string;

        user.image = imgUrl;

        return user;
    }

    List<User> DeserializeFriendsToUsers(string message)
    {
        List<User> result = new List<User>();

        var dic = Json.Deserialize(message) as Dictionary<string, object>;

        // A reply without a users list gives an empty list, and entries without an id are skipped.
        var usersObj = dic.GetOrDefault("users") as List<object>;

        if (usersObj == null)
            return result;

        for (int i = 0; i < usersObj.Count; i++)
        {
            User user = new User();

            var idDic = usersObj[i] as Dictionary<string, object>;

            var idObj = idDic.GetOrDefault("id");
            if (idObj == null)
                continue;

            user.id = idObj.ToString();
            user.name = (string)idDic.GetOrDefault("name");

            object objImageUrl = null;
            string imgUrl = string.Empty;
            if (idDic.TryGetValue("profile_image_url", out objImageUrl))
                imgUrl = objImageUrl as string;
            else if (idDic.TryGetValue("profile_image_url_https", out objImageUrl))
                imgUrl = objImageUrl as string;

            user.image = imgUrl;

            result.Add(user);
        }

        return result;
    }

    #region 트위터 로그인 넷서버의 "429 too many requests" 해킹 처리 (트위터 재시도)

    void RegisterRelogin()
    {
        if (verifyTimeOutTime != DateTime.MaxValue)
        {
            verifyTimeOutTime = DateTime.UtcNow.AddMinutes(VERIFY_TIMEOUT);
        }
    }

    void UnregisterRelogin()
    {
        verifyTimeOutTime = DateTime.MaxValue;
    }

    void CheckRelogin()
    {
        // Fires once after the deadline: it dispatches a link request and then disarms the timer.
        if (verifyTimeOutTime < DateTime.UtcNow)
        {
            var request = new SNSController.RequestLinkTwitter();
            GameSystem.Dispatch(request);

            UnregisterRelogin();
        }
    }
    #endregion

    #region Inner Classes.

    /// <summary>
    /// 유저 클래스 (트위터 서버에서 받아온 유저 정보).
    /// </summary>
    public class User
    {
        public string id;
        public string name;
        public string image;
    }

    #endregion

    #region Message

    public class Completed : MessageBase
    {
        public bool linkComplete;
    }

    public class TooManyRequested : MessageBase
    {

    }

    #endregion
}
