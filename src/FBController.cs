using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using Melvezo;

/** 로그인에서 쓰이는 페이스북 컨트롤러
 *
 */
public class FBController : Module
{
    /// <summary>
    /// Graph address of a profile picture; the picture itself is fetched by Person through the
    /// WebModule.
    /// </summary>
    const string PICTURE_URL = "https://graph.facebook.com/{0}/picture?width={1}&height={2}";

    public User me;
    public Dictionary<string, User> friends = new Dictionary<string, User>();

    /// <summary>
    /// True once the SDK has initialised.
    /// </summary>
    public bool isReady;

    /// <summary>
    /// True while a Facebook session is open.
    /// </summary>
    public bool isLinked;

    private bool linkOnLogin;

    #region Public APIs.

    /// <summary>
    /// 초기화.
    /// </summary>
    /// <param name="linkOnLogin"> 로그인과 동시에 링크도 진행하는 상태인지 여부. </param>
    public void Init(bool linkOnLogin = true)
    {
        // Only the first call has any effect, as with Twitter.
        if (isReady)
            return;

        this.linkOnLogin = linkOnLogin;
        FB.Init(OnInitComplete);
    }

    /// <summary>
    /// 로그인. The result arrives as LoggedIn, then UsersFetched once me and the friends are read.
    /// </summary>
    public void Login()
    {
        if (FB.IsLoggedIn)
            OnLoggedIn(null);
        else
            FB.Login("public_profile,user_friends", OnLoggedIn);
    }

    public void Logout()
    {
        FB.Logout();
        isLinked = false;
        me = null;
        friends.Clear();
    }

    public static string FullPictureUrl(string id, int width, int height)
    {
        return string.Format(PICTURE_URL, id, width, height);
    }

    #endregion

    void OnInitComplete()
    {
        isReady = true;
        isLinked = FB.IsLoggedIn;

        // success carries whether a session was restored, which SNSController keeps as the
        // connected flag; a restored session links again when Init asked for it.
        GameSystem.Dispatch(new Initialized { success = isLinked });

        if (isLinked && linkOnLogin)
            GameSystem.Dispatch(new SNSController.RequestLinkFacebook());
    }

    void OnLoggedIn(FBResult result)
    {
        isLinked = FB.IsLoggedIn;
        GameSystem.Dispatch(new LoggedIn { isLoggedIn = isLinked });

        if (isLinked)
            FB.API("/me?fields=id,name", OnMeFetched);
    }

    void OnMeFetched(FBResult result)
    {
        if (!result.Error.IsNullOrEmpty())
        {
            GameSystem.Dispatch(new UsersFetched());
            return;
        }

        me = DeserializeUser(Json.Deserialize(result.Text) as Dictionary<string, object>);
        FB.API("/me/friends?fields=id,name", OnFriendsFetched);
    }

    void OnFriendsFetched(FBResult result)
    {
        if (!result.Error.IsNullOrEmpty())
        {
            GameSystem.Dispatch(new UsersFetched());
            return;
        }

        // Rebuilt on every fetch with the player's own entry first, as TwitterController does.
        friends.Clear();
        friends.Add(me.ID, me);
        var dic = Json.Deserialize(result.Text) as Dictionary<string, object>;
        var data = dic.GetOrDefault("data") as List<object>;
        if (data != null)
        {
            for (int i = 0; i < data.Count; i++)
            {
                var user = DeserializeUser(data[i] as Dictionary<string, object>);
                friends.AddOrUpdate(user.ID, user);
            }
        }

        GameSystem.Dispatch(new UsersFetched { isSuccess = true });
    }

    User DeserializeUser(Dictionary<string, object> dic)
    {
        User user = new User();
        user.ID = System.Convert.ToString(dic.GetOrDefault("id"));
        user.Name = (string)dic.GetOrDefault("name");
        return user;
    }

    #region Inner Classes.

    /// <summary>
    /// 유저 클래스 (페이스북에서 받아온 유저 정보).
    /// </summary>
    public class User
    {
        public string ID;
        public string Name;
    }

    #endregion

    #region Message

    public class Initialized : MessageBase
    {
        public bool success;
    }

    public class LoggedIn : MessageBase
    {
        public bool isLoggedIn;
    }

    public class UsersFetched : MessageBase
    {
        public bool isSuccess;
    }

    #endregion
}
