/*
 * Links the player's account to Facebook, Twitter and WelsaRa and pulls in friends from them,
 * acting only through dispatched messages. A link request starts a plugin login. On success the
 * SNS ID is compared with the one stored on the player, and a new ID goes to the server through a
 * link call, with a popup offering a forced link when the server answers -1. After linking, the
 * player's empty name may first be set from the SNS name, then the server is asked which loaded
 * friends are known users. Outcomes are reported by dispatching Linked, which clears the
 * in-progress flags and records success or failure in Model.SNSInfo.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using WaterToss;
using WaterToss;

public class SNSController : Module
{
	public enum SNS
	{
		Facebook,
		Twitter,
		WelsaRa
	}

	public class RequestLinkFacebook : MessageBase{ }
	public class RequestLinkTwitter : MessageBase
	{
		/// <summary>
		/// Passed unchanged to the Twitter plugin's Login.
		/// </summary>
		public bool withWelsaRa;
	}
	public class Registered : MessageBase
	{
		public SNS snsType;
	};
	public class AskUnlinkPopup : MessageBase
	{
		public SNS snsType;
	};
	public class RequestChangeName : MessageBase
	{
		public SNS snsType;
		public string sns_id;
	}
	/// <summary>
	/// A bare new Linked() has snsType Facebook and success false, since those are the default
	/// values, so it reports a failed Facebook link.
	/// </summary>
	public class Linked : MessageBase
	{
		public SNS snsType;
		public bool success;
	};
	public class DontShowSnsUi : MessageBase
	{
	}
	
	[Injection] FBController fb;
	[Injection] TwitterController tw;
	/// <summary>
	/// While true, RequestUpdateSNSInfoes and Handler_ChangeName skip the nickname call and go
	/// straight to the friend query. It is set for whichever network asked for the name change.
	/// </summary>
	bool facebookChangeNameRequested = false;
	WelsaRaController welsaRaController;

	/// <summary>
	/// Set when a Facebook link starts and cleared in Handler_Linked when a Facebook result
	/// arrives.
	/// </summary>
	public bool isLinkingFacebook
	{
		get;
		set;
	}
	public bool isLinkingTwitter
	{
		get;
		set;
	}

	/// <summary>
	/// Looked up lazily and may stay null if no such module exists, which is why callers check it.
	/// A null result is looked up again on the next access.
	/// </summary>
	public WelsaRaController WelsaRaController
	{
		get
		{
			if(welsaRaController == null)
				welsaRaController = GameSystem.FindModule<WelsaRaController>();
			return welsaRaController;
		}
	}
	
	// methods
	public override void OnRegistered()
	{
		base.OnRegistered();
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	[Handler]
	void Handler_IAPController_Initialized(IAPController.Initialized m)
	{
		InitSnsPlugins();
	}

	[Handler]
	void Handler_LoginController_LoginFinished(LoginController.LoginFinished m)
	{
		// Plugins are set up from a login only on the first login and only for the US locale.
		if(!m.firstLogged)
			return;

		if(!LocaleConfig.IsUSLocale)
			return;

		InitSnsPlugins();
	}
	
	[Handler]
	void Handler_FacebookLoginRequest(RequestLinkFacebook m)
	{
		isLinkingFacebook = true;
		fb.Login();
	}
	
	[Handler]
	public void Handler_FB_Initialized(FBController.Initialized m)
	{
		Model.SNSInfo.FacebookLogged = m.success;
	}
	
	[Handler]
	public void Handler_FB_LoggedIn(FBController.LoggedIn m)
	{
		Model.SNSInfo.FacebookLogged = m.isLoggedIn;
		// A failed login reports a Facebook failure through the default Linked and also asks the
		// map HUD for its failure popup.
		if (!m.isLoggedIn)
		{
			GameSystem.Dispatch(new Linked());
			GameSystem.Dispatch(new MapHudController.FailedFBLoginPopup());
		}
	}
	
	[Handler]
	void Handler_FBController_UserInformationFetched(FBController.UsersFetched m)
	{
		if (!m.isSuccess)
		{
			GameSystem.Dispatch(new Linked());
			return;
		}
		
		// If the ID is already stored on the player, the model is refreshed and friends are
		// fetched. If WelsaRa is waiting to use Facebook as its next provider, the link is forced
		// without the conflict popup. Otherwise the normal link call is made.
		if (Model.UserInfo.MyMe.FacebookId == fb.me.ID)
		{
			UpdateFacebookInfoes();
			
			FindAllSnsFriends(SNS.Facebook);
		}
		else if(WelsaRaController != null && WelsaRaController.NextProvider == WelsaRaConstants.Provider.Facebook)
			Cloud.ForceLinkFacebook.CallAsync(fb.me.ID);
		else
			Cloud.LinkFacebook.CallAsync(fb.me.ID);
	}
	
	[Handler]
	public void Handler_ForceLinkFacebook_Response(Cloud.ForceLinkFacebook.Response r)
	{
		if (r.hasNoError && r.response >= 0)
		{
			UpdateFacebookInfoes();
			RequestUpdateSNSInfoes(SNS.Facebook, fb.me.Name);
		}
		else
			GameSystem.Dispatch(new Linked());
	}
	
	[Handler("AskUnlinkPopup_Facebook")]
	void Handler_PopupController_AskUnlinkPopup_Facebook(PopupController.ClosedPopupMessage m)
	{
		// With m_isClose set, the Facebook ID is force-linked to this account. Otherwise the
		// Facebook session is logged out and a Facebook failure is reported.
		if(m.m_isClose)
		{
			Cloud.ForceLinkFacebook.CallAsync(fb.me.ID);
		}
		else
		{
			FB.Logout();
			GameSystem.Dispatch(new Linked());
		}
	}
	
	[Handler("AskUnlinkPopup_Twitter")]
	void Handler_PopupController_AskUnlinkPopup_Twitter(PopupController.ClosedPopupMessage m)
	{
		if(m.m_isClose)
		{
			Cloud.ForceLinkTwitter.CallAsync(tw.me.id);
		}
		else
		{
			Twitter.Instance.Logout();
			GameSystem.Dispatch(new Linked{snsType = SNS.Twitter});
		}
	}
	
	[Handler]
	public void Handler_QuerySnsUsers_Response(Cloud.QuerySnsUsers.Response r)
	{
		// The snsType that FindAllSnsFriends hung on the call comes back with the response, so
		// Linked is reported for the network that started the query.
		SNS snsType = (SNS)r.cookie;
		
		if (r.isError)
		{
			GameSystem.Dispatch(new Linked{snsType = snsType});
		}
		else
		{
			for (int i = 0; i < r.users.Count; ++i)
			{
				// Each returned user is added to or updated in the model before its image URL and
				// friend list are set.
				Person person = Model.UserInfo.AddOrUpdatePerson(r.users[i], true);
				UpdateSnsImageUrl(person);
				
				// 친구추가.
				string facebookId = person.FacebookId;
				string welsaRaId = person.WelsaRaId;
				string twitterId = person.TwitterId;
				
				// The checks run in order WelsaRa, Facebook, Twitter, so a person who is a friend
				// on several networks goes into only the first matching list.
				if (!welsaRaId.IsNullOrEmpty() && WelsaRaController != null && WelsaRaController.UserCache.ContainsKey(welsaRaId))
					Model.UserInfo.InvitedFromIdList.AddIfNotExist(person.Id);
				else if (!facebookId.IsNullOrEmpty() && fb.friends.ContainsKey(facebookId))
					Model.UserInfo.FacebookFriends.AddIfNotExist(person.Id);
				else if (!twitterId.IsNullOrEmpty() && tw.friends.ContainsKey(twitterId))
					Model.UserInfo.TwitterFriends.AddIfNotExist(person.Id);
			}
			
			// Friends are refreshed and saved only after all users are placed, and success is
			// reported last.
			Model.UserInfo.RefreshActiveFriends(true);
			GameSystem.Dispatch(new StorageController.RequestSave());
			GameSystem.Dispatch(new Linked { snsType = snsType, success = true });
		}
	}
	
	[Handler(HandlerPriority.Early)]
	void Handler_Registered(Registered m)
	{
		// The ID passed on is the stored Facebook name for Facebook, the Twitter screen name for
		// Twitter, or the WelsaRa ID. It becomes the nickname candidate when the player has no
		// name yet.
		string snsId= string.Empty;
		switch (m.snsType)
		{
		case SNS.Facebook:
			UpdateFacebookInfoes();
			snsId = Model.SNSInfo.FacebookName;
			break;
		case SNS.Twitter:
			UpdateTwitterInfoes();
			snsId = tw.me.name;
			break;
		case SNS.WelsaRa:
			snsId = Model.UserInfo.MyMe.WelsaRaId;
			break;
		}
		
		RequestUpdateSNSInfoes(m.snsType, snsId);
	}
	
	[Handler]
	public void Handler_LinkFacebook_Response(Cloud.LinkFacebook.Response r)
	{
		// Response codes: 0 or more means the ID was newly linked, -1 means it belongs to another
		// account and the player is asked, and any other value is a failure. The new Registered
		// defaults to Facebook.
		if (r.isError)
			GameSystem.Dispatch(new Linked());
		else if (r.response >= 0)
		{
			Registered m = new Registered();
			GameSystem.Dispatch(m);
		}
		else if (r.response == -1)
			GameSystem.Dispatch(new AskUnlinkPopup(), "AskUnlinkPopup_Facebook", this);
		else
			GameSystem.Dispatch(new Linked());
	}
	
	[Handler("Facebook", HandlerPriority.Early)]
	public void Handler_ChangeNickname_Response_FromFacebook(Cloud.ChangeNickname.Response r)
	{
		// Cleared before the result is checked, so a failed rename does not block later ones. A
		// failed rename ends here without a Linked.
		facebookChangeNameRequested = false;
		if(!r.hasNoError || r.response < 0)
			return;

		FindAllSnsFriends(SNS.Facebook);
	}
	
	[Handler]
	public void Handler_ChangeName(RequestChangeName m)
	{
		// When a rename is already pending or there is no name to use, the rename is skipped and
		// only friends are queried.
		if(facebookChangeNameRequested || m.sns_id.IsNullOrEmpty())
		{
			FindAllSnsFriends(m.snsType);
			return;
		}

		Cloud.Call call = Cloud.ChangeNickname.CallAsync(Helper.Escape(m.sns_id), true);
		// The enum name routes the response to the handler with the same tag. For example,
		// SNS.Twitter gives "Twitter", which reaches Handler_ChangeNickname_Twitter.
		call.Response.ResponseMessageId = m.snsType.ToString();
		facebookChangeNameRequested = true;
	}
	
	[Handler("Facebook")]
	public void Handler_ChangeNickname_Facebook(Cloud.ChangeNickname.Response r)
	{
		if(r.hasNoError && r.response >= 0)
			FindAllSnsFriends(SNS.Facebook);
	}
	
	[Handler("Twitter")]
	public void Handler_ChangeNickname_Twitter(Cloud.ChangeNickname.Response r)
	{
		if(r.hasNoError && r.response >= 0)
			FindAllSnsFriends(SNS.Twitter);
	}
	
	[Handler("WelsaRa")]
	public void Handler_ChangeNickname_WelsaRa(Cloud.ChangeNickname.Response r)
	{
		if(r.hasNoError && r.response >= 0)
			FindAllSnsFriends(SNS.WelsaRa);
	}

	/// <summary>
	/// Initial priority updates the model before other listeners see Linked. WelsaRa has no case,
	/// so it only gets the log and image update.
	/// </summary>
	[Handler(HandlerPriority.Initial)]
	public void Handler_Linked(Linked m)
	{
		switch (m.snsType)
		{
		case SNS.Facebook:
			isLinkingFacebook = false;
			if(m.success)
				UpdateFacebookInfoes();
			else
				Model.SNSInfo.FacebookLogged = false;
			break;
		case SNS.Twitter:
			isLinkingTwitter = false;
			if(m.success)
				UpdateTwitterInfoes();
			else
				Model.SNSInfo.TwitterLogged = false;
			break;
		}
		
		if(m.success)
		{
			UnityEngine.Debug.Log("SNS Linked : " + m.snsType);
			UpdateSnsImageUrl(Model.UserInfo.MyMe);
		}
	}
	
	[Handler]
	void Handler_TwitterLoginRequest(RequestLinkTwitter m)
	{
		// Ignores a second request while a Twitter link is in progress.
		if(isLinkingTwitter)
			return;

		isLinkingTwitter = true;
		tw.Login(m.withWelsaRa);
	}
	
	[Handler]
	public void Handler_TwitterController_Authenticated(Twitter.Authenticated m)
	{
		if(m.result)
			isLinkingTwitter = true;
	}
	
	[Handler]
	public void Handler_TwitterController_Completed(TwitterController.Completed m)
	{
		// Follows the Facebook flow, except there is no forced-link path keyed on WelsaRa.
		if(!m.linkComplete)
		{
			GameSystem.Dispatch(new Linked{snsType = SNS.Twitter});
			return;
		}
		
		if (Model.UserInfo.MyMe.TwitterId == tw.me.id)
		{
			UpdateTwitterInfoes();
			
			FindAllSnsFriends(SNS.Twitter);
		}
		else
			Cloud.LinkTwitter.CallAsync(tw.me.id);
	}
	
	[Handler]
	public void Handler_LinkTwitter_Response(Cloud.LinkTwitter.Response r)
	{
		// Uses the same response codes as the Facebook link: 0 or more registers, -1 asks through
		// the Twitter popup, and anything else fails.
		if (r.isError)
			GameSystem.Dispatch(new Linked{snsType = SNS.Twitter});
		else if (r.response >= 0)
		{
			Registered m = new Registered();
			m.snsType = SNS.Twitter;
			GameSystem.Dispatch(m);
		}
		else if (r.response == -1)
			GameSystem.Dispatch(new AskUnlinkPopup{snsType = SNS.Twitter}, "AskUnlinkPopup_Twitter", this);
		else
			GameSystem.Dispatch(new Linked{snsType = SNS.Twitter});
	}
	
	[Handler]
	public void Handler_ForceLinkTwitter_Response(Cloud.ForceLinkTwitter.Response r)
	{
		if (r.hasNoError && r.response >= 0)
		{
			UpdateTwitterInfoes();
			RequestUpdateSNSInfoes(SNS.Twitter, tw.me.name);
		}
		else
			GameSystem.Dispatch(new Linked {snsType = SNS.Twitter});
	}
	
	[Handler("SNSUIController/AskDontShowAgain", HandlerPriority.Early)]
	public void Handler_PopupController_AskDontShowAgain(PopupController.ClosedPopupMessage m)
	{
		// Only a close with m_isClose set stores the don't-show choice, and it is saved at once.
		if(m.m_isClose)
		{
			Model.UserInfo.DontShowSnsLogin = true;
			GameSystem.Dispatch(new StorageController.RequestSave());
		}
	}
	
	[Handler]
	public void Handler_Cloud_AccountDeleted(Cloud.DropOutAccount.Response r)
	{
		// The plugin sessions are logged out only after the server confirms the account was
		// deleted.
		if(!r.hasNoError)
			return;
		
		fb.Logout();
		tw.Logout();
	}

	void InitSnsPlugins()
	{
		// In the editor only the Twitter plugin is set up, with true.
		if(Application.isEditor)
		{
			tw.Init(true);
			return;
		}

		// If the model says a network is logged in but the player has no ID for it, the plugin is
		// set up with false and the login state is cleared. Otherwise it is set up with true.
		Person me = Model.UserInfo.MyMe;
		
		// 페이스북
		if(me.FacebookId.IsNullOrEmpty() && Model.SNSInfo.FacebookLogged)
		{
			fb.Init(false);
			Model.SNSInfo.FacebookLogged = false;
			Model.SNSInfo.FacebookName = string.Empty;
		}
		else
			fb.Init(true);
		
		// 트위터
		if(me.TwitterId.IsNullOrEmpty() && Model.SNSInfo.TwitterLogged)
		{
			tw.Init(false);
			Model.SNSInfo.TwitterLogged = false;
		}
		else
			tw.Init(true);
	}
	
	void FindAllSnsFriends(SNS snsType)
	{
		// Lists are filled only for logged-in networks and leave out the player's own entry. For
		// example, five Facebook friends including me give four IDs.
		List<string> facebookList = new List<string>(fb.friends.Count);
		if(Model.SNSInfo.FacebookLogged)
		{
			foreach(KeyValuePair<string, FBController.User> user in fb.friends)
			{
				if(user.Value != fb.me)
					facebookList.Add(user.Key);
			}
		}
		
		List<string> twitterList = new List<string>(tw.friends.Count);
		if(Model.SNSInfo.TwitterLogged)
		{
			foreach(KeyValuePair<string, TwitterController.User> user in tw.friends)
			{
				if(user.Value != tw.me)
					twitterList.Add(user.Key);
			}
		}

		List<string> welsaraList = new List<string> ();
		if(Model.SNSInfo.WelsaRaLogged)
		{
			foreach(KeyValuePair<string, WelsaRaController.User> user in WelsaRaController.UserCache)
			{
				if(user.Value != WelsaRaController.NextLogin)
					welsaraList.Add(user.Key);
			}
		}
		
		// With nothing to look up, success is reported at once without a server call.
		if(facebookList.Count == 0 && twitterList.Count == 0 && welsaraList.Count == 0)
		{
			GameSystem.Dispatch(new Linked{snsType = snsType, success = true});
			return;
		}

		Cloud.Call call = Cloud.QuerySnsUsers.CallAsync(facebookList, twitterList, welsaraList);
		// The cookie carries snsType back to Handler_QuerySnsUsers_Response.
		call.Response.cookie = snsType;
	}
	
	// help method
	void UpdateFacebookInfoes()
	{
		// Copies the plugin's own user into the model and marks Facebook as logged in.
		Model.SNSInfo.FacebookLogged = true;
		Model.SNSInfo.FacebookName = fb.me.Name;
		Model.UserInfo.MyMe.FacebookId = fb.me.ID;
	}
	
	void UpdateTwitterInfoes()
	{
		Model.SNSInfo.TwitterLogged = true;
		Model.UserInfo.MyMe.TwitterId = tw.me.id;
	}
	
	void RequestUpdateSNSInfoes(SNS snsType, string snsId)
	{
		// A player with no name gets a nickname from the SNS first, and the friend query follows
		// its response. Otherwise friends are queried directly.
		if (!facebookChangeNameRequested && Model.UserInfo.MyMe.Name.IsNullOrEmpty())
		{
			RequestChangeName m = new RequestChangeName()
			{
				snsType = snsType, sns_id = snsId
			};
			GameSystem.Dispatch(m);
		}
		else
			FindAllSnsFriends(snsType);
	}
	
	void UpdateSnsImageUrl(Person p)
	{
		// A WelsaRa friend's own image is used only when WelsaRa did not sign in through another
		// provider; otherwise Facebook builds a 120x120 picture URL from the ID, and Twitter needs
		// the user among the loaded friends.
		if(!p.WelsaRaId.IsNullOrEmpty() && WelsaRaController != null && WelsaRaController.UserCache.ContainsKey(p.WelsaRaId) 
		   && WelsaRaController.NextProvider == WelsaRaConstants.Provider.WelsaRa)
			p.UpdateImageUrl(welsaRaController.UserCache[p.WelsaRaId].ImageUrl);
		else if(!p.FacebookId.IsNullOrEmpty())
			p.UpdateImageUrl(FBController.FullPictureUrl(p.FacebookId, 120, 120));
		else if(!p.TwitterId.IsNullOrEmpty() && tw.friends.ContainsKey(p.TwitterId))
			p.UpdateImageUrl(tw.friends[p.TwitterId].image);
	}
}
