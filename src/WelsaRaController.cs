/*
 * Connects the game's message system to a WelsaRa SDK object for login, account binding, friend
 * lists, payments and sharing. Requests go out through thin wrappers around the welsara field. SDK
 * callbacks come back as WelsaRaListener messages carrying JSON, which handlers check by "Success"
 * and, in the user-info chain, by "IsBinding". A login runs Handle_Logged, then user info, then
 * for WelsaRa accounts friend ids, friend infoes and app-friend ids, and ends in LoginCompleted or
 * BindCompleted. A failing step of that chain dispatches LoginFinished or BindFinished with
 * Success left false. NextLogin and NextProvider are filled along the way and read at the end, and
 * OnRegistered must run before any call because it creates welsara and the listener object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MiniJSON;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;

public class WelsaRaController : Module, WelsaRa.WelsaRaInterface
{
	/// <summary>
	/// Progress of the SDK login. WelsaRaLogin sets Logging before calling the SDK,
	/// Handler_LoggedIn replaces it when LoginFinished arrives, and only Success makes IsLogin
	/// true.
	/// </summary>
	public enum Login : int
	{
		NotYet = 0,
		Logging = 1,
		Success = 2,
	}
	
	/// <summary>
	/// A user profile whose picture is loaded lazily and cached until UpdateImageUrl changes the
	/// URL.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Dispatched when a download ends, whether it succeeded or failed, so views can call
		/// GetProfileTexture again and get a non-null result.
		/// </summary>
		public class ProfileLoaded : MessageBase
		{
			public User Target;
		}
		
		public string Id;
		public string Nickname;
		public string ImageUrl;
		
		/// <summary>
		/// Cached picture. Null means it has not been loaded yet or was invalidated by a URL
		/// change.
		/// </summary>
		Texture2D profileTexture;
		/// <summary>
		/// Stops a second download from starting while one is still running.
		/// </summary>
		bool downloadingProfile;
		
		/// <summary>
		/// Returns the cache, or the guest texture when there is no URL. Otherwise it starts one
		/// download and returns null until DownloadFinished fills the cache. Calls made during a
		/// download start nothing new, so callers should wait for ProfileLoaded and ask again.
		/// </summary>
		public Texture2D GetProfileTexture()
		{
			if(profileTexture != null)
			{
				return profileTexture;
			}
			
			if(ImageUrl.IsNullOrEmpty())
			{
				profileTexture = CalsariaGuestTexture();
				
				return profileTexture;
			}
			
			if(downloadingProfile == false)
			{
				downloadingProfile = true;
				
				var request = new Melvezo.WebModule.DownloadRequest();
				request.url = ImageUrl;
				// The cache file is named from Id, so Id must be set before the first call. For
				// example, Id "42" gives "42.png".
				request.cacheFileName = this.Id + ".png";
				request.cbCompleted = this.DownloadFinished;
				
				GameSystem.Dispatch(request);
			}
			
			return profileTexture;
		}
		
		/// <summary>
		/// Clears the in-flight flag, then caches either the downloaded texture or the guest
		/// texture. After a failure the guest texture stays cached, so nothing is retried until
		/// UpdateImageUrl sets a different URL.
		/// </summary>
		void DownloadFinished(bool success, WWW download)
		{
			downloadingProfile = false;
			
			if(success)
			{
				profileTexture = download.textureNonReadable;
			}
			else
			{
				profileTexture = CalsariaGuestTexture();
			}
			
			GameSystem.Dispatch(new ProfileLoaded(){Target = this});
		}
		
		/// <summary>
		/// Tries "Calsaria_Guest_Default" first and falls back to "NoImage". It can return null if
		/// neither asset exists.
		/// </summary>
		Texture2D CalsariaGuestTexture()
		{
			var ret = Repository.Find<Texture2D>("Calsaria_Guest_Default");
			
			if(ret != null)
			{
				return ret;
			}
			
			return Repository.Find<Texture2D>("NoImage");
		}
		
		/// <summary>
		/// The cache is cleared only when the URL actually changes. Setting the same URL keeps the
		/// texture and starts no download.
		/// </summary>
		public void UpdateImageUrl(string newImageUrl)
		{
			string oldImageUrl = this.ImageUrl;
			
			this.ImageUrl = newImageUrl;
			
			if(oldImageUrl != this.ImageUrl)
			{
				profileTexture = null;
			}
		}
	}
	
	public Login _isLogin = Login.NotYet;
	
	/// <summary>
	/// SDK implementation created in OnRegistered. Every API wrapper below calls through it.
	/// </summary>
	WelsaRa.WelsaRaBase welsara;
	
	/// <summary>
	/// Keyed by user Id and filled through AddOrUpdate with the logged-in user and each loaded
	/// friend.
	/// </summary>
	public Dictionary<string, WelsaRaController.User> UserCache = new Dictionary<string, User>();
	/// <summary>
	/// Friends gathered during a WelsaRa login, minus the ids reported by the app-friend callback.
	/// </summary>
	public List<WelsaRaController.User> Friends = new List<User>();
	/// <summary>
	/// A single object reused for every login. The callback handlers overwrite its Id, Nickname and
	/// ImageUrl.
	/// </summary>
	public WelsaRaController.User NextLogin = new User();
	/// <summary>
	/// Provider of the current login or bind. It is set from user info or the bind callbacks, and
	/// read by BindCompleted, Handler_LoggedIn, the AppsFlyer message and the bind error path.
	/// </summary>
	public WelsaRaConstants.Provider NextProvider = WelsaRaConstants.Provider.Guest;
	
	public bool IsLogin
	{
		get
		{
			return _isLogin == Login.Success;
		}
	}
	
	/// <summary>
	/// Set when the web shop opens. The next focus gain refreshes points once and clears it.
	/// </summary>
	bool _isChecking;
	/// <summary>
	/// Reset by Handler_BindFinished. QueryGetState reports this flag, not _isChecking, in its
	/// _isChecking field.
	/// </summary>
	bool _bBindWelsara;
	
	public class RequestPurchase : MessageBase
	{
		public string ItemCode;
	}
	
	public class RequestSendToGameFriends : MessageBase
	{
		public MessageType MessageType;
		public List<string> FriendIds;
	}
	
	public class RequestBindWelsaRa : MessageBase
	{
	}
	
	public class PurchaseSucceed : MessageBase
	{
		public int Points;
	}
	
	public class PurchaseFailed : MessageBase
	{
	}
	
	#region Message
	public class LoginFinished : MessageBase
	{
		public bool Success;
		public WelsaRaConstants.LoginErrorCode Err;
	}
	
	public class BindFinished : MessageBase
	{
		public bool Success;
		public int Err;
		public WelsaRaConstants.Provider Provider;
	}
	
	public class QueryGetLoggedInfoes : QueryBase
	{
		public string Id;
		public string SessionToken;
		public WelsaRaConstants.Provider Provider;
	}
	
	public class QueryGetDeviceId : QueryBase
	{
		public string DeviceId;
	}
	
	public class QueryGetState : QueryBase
	{
		public Login _isLogin;
		public bool _isChecking;
		public WelsaRaConstants.Provider NextProvider;
	}
	
	public class OpenCalsariaShop : MessageBase
	{}
	
	public class OpenCalsariaWebShop : MessageBase
	{}

	public class DuplicatedSNSAccount : MessageBase
	{
	}
	
	#endregion Message
	
	#region Event
	
	/// <summary>
	/// Runs when the popup opened under the "DuplicatedSNSAccount" tag closes; that tag is passed
	/// when the bind response reports a duplicate account.
	/// </summary>
	[Handler("DuplicatedSNSAccount")]
	public void Handler_DuplicatedSNSAccount_Popup(PopupController.ClosedPopupMessage msg)
	{
		// 종료
		Application.Quit();
	}
	
	/// <summary>
	/// On returning to the app after the web shop, asks the server for the point balance once.
	/// Handler_Cloud_RefreshCalsariaPoint applies the result.
	/// </summary>
	[Handler]
	public void Handler_OnApplicationFocused(Melvezo.InitialExecution.Focused message)
	{
		if(message.focus == true && _isChecking == true)
		{
			_isChecking = false;
			Cloud.RefreshCalsariaPoint.CallAsync();
		}
	}
	
	#region Listener
	/// <summary>
	/// The three provider login callbacks share Handle_Logged and differ only in the error code
	/// they send on failure. On success each continues with a non-binding user-info load.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_WelsaRaLogged(WelsaRaListener.WelsaRaLogged message)
	{
		if(!Handle_Logged(message.json))
		{
			GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.WELSARA_LOGIN});
			return;
		}

		LoadUserInfo(false);
	}

	[Handler]
	public void Handler_WelsaRaListener_FacebookLogged(WelsaRaListener.FacebookLogged message)
	{
		if(!Handle_Logged(message.json))
		{
			GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.WELSARA_FACEBOOK_LOGIN});
			return;
		}

		LoadUserInfo(false);
	}
	
	[Handler]
	public void Handler_WelsaRaListener_GuestLogged(WelsaRaListener.GuestLogged message)
	{
		if(!Handle_Logged(message.json))
		{
			GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.GUEST_LOGIN});
			return;
		}

		LoadUserInfo(false);
	}
	
	/// <summary>
	/// Reads Success from the callback JSON and, on success, stores Id in NextLogin before user
	/// info is requested. On failure it only logs the SDK error code, and the caller sends
	/// LoginFinished. A missing key throws from the dictionary indexer.
	/// </summary>
	bool Handle_Logged(string json)
	{
		var ret = Json.Deserialize(json) as Dictionary<string, object>;
		bool success = System.Convert.ToBoolean(ret["Success"]);
		
		if(success == true)
		{
			NextLogin.Id = Convert.ToString(ret["Id"]);
		}
		else
		{
			var errcode = (WelsaRaConstants.ErrorCode)Convert.ToInt32(ret["ErrorCode"]);
			
			Debug.Log("WelsaRaSDK_LoginCallback Error : " + errcode);
		}
		
		return success;
	}
	/// <summary>
	/// Copies the profile and provider into NextLogin and NextProvider, caches the user, then
	/// continues or finishes the chain. IsBinding is echoed back from the SDK call and decides
	/// whether the chain ends as a bind or as a login.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_UserInfoLoaded(WelsaRaListener.UserInfoLoaded message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		bool bBinding = System.Convert.ToBoolean(ret["IsBinding"]);
		
		if(!success)
		{
			if(bBinding)
			{
				// A failure while binding ends the bind with Success false.
				GameSystem.Dispatch(new BindFinished());
			}
			else
			{
				GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.GET_USER_INFO});
			}
			return;
		}
		
		var id = Convert.ToString(ret["Id"]);
		var nickName = Convert.ToString(ret["Nickname"]);
		var imageUrl = Convert.ToString(ret["ImageUrl"]);
		
		// Only WelsaRa accounts load friends. Other providers finish straight away with an empty
		// friend list.
		var provider = WelsaRaConstants.GetProvider(Convert.ToInt32(ret["Provider"]));
		
		NextProvider = provider;
		
		NextLogin.Id = id;
		NextLogin.Nickname = nickName;
		NextLogin.ImageUrl = imageUrl;
		
		UserCache.AddOrUpdate(id, NextLogin);
		
		switch(provider)
		{
		case WelsaRaConstants.Provider.WelsaRa:
			LoadFriendIds(bBinding);
			break;
			
		default:
			if(bBinding)
			{
				BindCompleted();
			}
			else
			{
				LoginCompleted();
			}
			break;
		}
	}

	/// <summary>
	/// If Ids is absent or empty, the friend-info and app-friend steps are skipped and the chain
	/// ends here.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_FriendIdsLoaded(WelsaRaListener.FriendIdsLoaded message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		bool bBinding = System.Convert.ToBoolean(ret["IsBinding"]);
		
		if(!success)
		{
			if(bBinding)
			{
				GameSystem.Dispatch(new BindFinished());
			}
			else
			{
				GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.GET_USER_FRIEND_IDS});
			}
			
			return;
		}
		
		var friends = ret["Ids"] as List<object>;
		
		if(friends != null)
		{
			// Cast<string> throws if any id in the list is not a string.
			var idlist = friends.Cast<string>().ToList();
			
			if(idlist.Count > 0)
			{
				LoadFriendInfoes(idlist, bBinding);
				return;
			}
		}
		
		if(bBinding)
		{
			BindCompleted();
		}
		else
		{
			LoginCompleted();
		}
	}

	/// <summary>
	/// Each friend becomes a new User, is cached by Id and is offered to Friends. App-friend ids
	/// are then requested so those users can be taken out.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_FriendInfoesLoaded(WelsaRaListener.FriendInfoesLoaded message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		bool bBinding = System.Convert.ToBoolean(ret["IsBinding"]);
		
		if(!success)
		{
			if(bBinding)
			{
				GameSystem.Dispatch(new BindFinished());
			}
			else
			{
				GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.GET_USER_FRIEND_INFOES});
			}
			
			return;
		}
		
		var friends = ret["FriendInfoes"] as List<object>;
		
		for(int i = 0 ; i < friends.Count ; i++)
		{
			var friend = friends[i] as Dictionary<string, object>;
			
			var id = Convert.ToString(friend["Id"]);
			var nickname = Convert.ToString(friend["Nickname"]);
			var imageurl = Convert.ToString(friend["ImageUrl"]);
			
			WelsaRaController.User info = new WelsaRaController.User();
			info.Id = id;
			info.Nickname = nickname;
			info.ImageUrl = imageurl;
			
			UserCache.AddOrUpdate(info.Id, info);
			
			Friends.AddIfNotExist(info);
		}
		
		LoadAppFriendIds(bBinding);
	}

	/// <summary>
	/// Each id in Ids is passed to Friends.Remove as an Id match. For example, friends A, B and C
	/// with app ids [B] leave A and C. A missing list removes nothing, and the chain still ends.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_AppFriendIdsLoaded(WelsaRaListener.AppFriendIdsLoaded message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		bool bBinding = System.Convert.ToBoolean(ret["IsBinding"]);
		
		if(!success)
		{
			if(bBinding)
			{
				GameSystem.Dispatch(new BindFinished());
			}
			else
			{
				GameSystem.Dispatch(new LoginFinished(){Err=WelsaRaConstants.LoginErrorCode.GET_USER_APPFRIEND_IDS});
			}
			
			return;
		}
		
		var appfriends = ret["Ids"] as List<object>;
		
		if(appfriends != null)
		{
			var idlist = appfriends.Cast<string>().ToList();

			for(int i = 0 ; i < idlist.Count ; i++)
			{
				Friends.Remove(x =>
				{
					return x.Id == idlist[i];
				});
			}
		}
		
		if(bBinding)
		{
			BindCompleted();
		}
		else
		{
			LoginCompleted();
		}
	}

	/// <summary>
	/// Early priority, so _isLogin and the SNS flag are updated before other LoginFinished handlers
	/// run. Only WelsaRa and Facebook nicknames replace the player name. Other providers keep the
	/// existing name.
	/// </summary>
	[Handler(HandlerPriority.Early)]
	public void Handler_LoggedIn(LoginFinished message)
	{
		_isLogin = (message.Success) ? Login.Success : Login.NotYet;
		Model.SNSInfo.WelsaRaLogged = message.Success;
		
		// Before the first game-server login there is no player yet to name.
		if(message.Success && Model.UserInfo.MyMe != null)
		{
			switch(NextProvider)
			{
			case WelsaRaConstants.Provider.WelsaRa:
			case WelsaRaConstants.Provider.Facebook:
				Model.UserInfo.MyMe.Name = NextLogin.Nickname;
				break;
			}
		}
	}

	/// <summary>
	/// Both success branches copy NextLogin.Nickname into the player name. WelsaRa then announces
	/// an SNS registration, and any other provider announces a Facebook login. A failed bind only
	/// clears the flag.
	/// </summary>
	[Handler(HandlerPriority.Early)]
	public void Handler_BindFinished(BindFinished message)
	{
		_bBindWelsara = false;
		
		if(message.Success == true)
		{
			if(message.Provider == WelsaRaConstants.Provider.WelsaRa)
			{
				Model.UserInfo.MyMe.Name = NextLogin.Nickname;
				GameSystem.Dispatch(new SNSController.Registered(){snsType = SNSController.SNS.WelsaRa});
			}
			else
			{
				Model.UserInfo.MyMe.Name = NextLogin.Nickname;
				GameSystem.Dispatch(new FBController.LoggedIn{isLoggedIn = true});
			}
		}
	}
	#endregion Listener
	
	#region Query
	/// <summary>
	/// Answers synchronously from the SDK's stored session. On SDK failure Success stays at its
	/// default and the other fields are not set.
	/// </summary>
	[Handler]
	public void Handler_QueryGetLoggedInfoes(QueryGetLoggedInfoes message)
	{
		var jsn = welsara.GetLoggedInfoes();
		
		var dic = Json.Deserialize(jsn) as Dictionary<string, object>;
		bool bSuccess = System.Convert.ToBoolean(dic["Success"]);
		
		if(bSuccess == true)
		{
			message.Success = true;
			message.Id = System.Convert.ToString(dic["Id"]);
			message.SessionToken = System.Convert.ToString(dic["SessionToken"]);
			message.Provider = WelsaRaConstants.GetProvider(Convert.ToInt32(dic["Provider"]));
		}
	}

	[Handler]
	public void Handler_QueryGetDeviceId(QueryGetDeviceId message)
	{
		message.Success = true;
		message.DeviceId = GetDeviceId();
	}

	[Handler]
	public void Handler_QueryGetState(QueryGetState message)
	{
		message.Success = true;
		message._isLogin = _isLogin;
		message._isChecking = _bBindWelsara;
		message.NextProvider = NextProvider;
	}
	#endregion Query
	
	#region External
	/// <summary>
	/// After a successful game-server login, announces the WelsaRa registration and reports
	/// NextProvider to AppsFlyer.
	/// </summary>
	[Handler]
	public void Handler_LoginController_LoginFinished(LoginController.LoginFinished message)
	{
		if(message.Success == true)
		{
			GameSystem.Dispatch(new SNSController.Registered(){snsType = SNSController.SNS.WelsaRa});
			GameSystem.Dispatch(new AppsFlyerController.LoggedIn(){provider = NextProvider});
		}
	}

	#region Payment, Shop
	/// <summary>
	/// Shows the loading indicator before the native purchase UI. The Purchased handler or the
	/// point-refresh handler hides it again.
	/// </summary>
	[Handler]
	public void Handler_OpenCalsariaShop(OpenCalsariaShop message)
	{
		GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator(){mShowIndicator = true});
		
		PurchaseAndroid();
	}

	/// <summary>
	/// Sets _isChecking so the focus handler refreshes points when the player comes back from the
	/// web shop.
	/// </summary>
	[Handler]
	public void Handler_OpenCalsariaWebShop(OpenCalsariaWebShop message)
	{
		_isChecking = true;
		
		GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator(){mShowIndicator = true});
		OpenMShop();
	}

	/// <summary>
	/// Starts the same native purchase flow as OpenCalsariaShop, but without showing the loading
	/// indicator.
	/// </summary>
	[Handler]
	public void Handler_RequestPurchase(RequestPurchase message)
	{
		PurchaseAndroid();
	}
	
	/// <summary>
	/// On success, reports the granted Points at once and then refreshes the balance from the
	/// server.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_Purchased(WelsaRaListener.Purchased message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		
		if(success == true)
		{
			var add = System.Convert.ToInt32(ret["Points"]);
			
			GameSystem.Dispatch(new PurchaseSucceed(){Points=add});
			
			var Call = Cloud.RefreshCalsariaPoint.CallAsync();
			
			// The "Purchase" cookie lets the refresh handler send PurchaseFailed if this refresh
			// fails.
			Call.Response.cookie = "Purchase";
			Call.Response.ResponseMessageId = "Purchase";
		}
		else
		{
			// Dispatching ShowLoadingIndicator with mShowIndicator left at its default hides the indicator
			// that was shown when the shop opened.
			GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator());
			GameSystem.Dispatch(new PurchaseFailed());
		}
	}
	#endregion Payment, Shop
	#endregion External
	
	#region Bind
	/// <summary>
	/// After the SDK binds a WelsaRa account, asks the server to bind NextLogin.Id to the returned
	/// id and token. The cookie carries the provider name, and NextProvider is set so BindCompleted
	/// reports WelsaRa.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_WelsaRaBound(WelsaRaListener.WelsaRaBound message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		
		if(success == true)
		{
			var id = System.Convert.ToString(ret["Id"]);
			var token = System.Convert.ToString(ret["AccessToken"]);
			
			var call = Cloud.BindCalsariaGuestToSns.CallAsync(NextLogin.Id, id, token, GetDeviceId(), "Welsara");
			call.Response.cookie = WelsaRaConstants.Provider.WelsaRa.ToString();
			
			NextProvider = WelsaRaConstants.Provider.WelsaRa;
		}
		else
		{
			GameSystem.Dispatch(new BindFinished());
		}
	}

	/// <summary>
	/// Same flow as the WelsaRa bind, with the provider name and NextProvider set to Facebook.
	/// </summary>
	[Handler]
	public void Handler_WelsaRaListener_FacebookBound(WelsaRaListener.FacebookBound message)
	{
		var ret = Json.Deserialize(message.json) as Dictionary<string, object>;
		
		bool success = System.Convert.ToBoolean(ret["Success"]);
		
		if(success == true)
		{
			var id = System.Convert.ToString(ret["Id"]);
			var token = System.Convert.ToString(ret["AccessToken"]);
			
			var call = Cloud.BindCalsariaGuestToSns.CallAsync(NextLogin.Id, id, token, GetDeviceId(), "Facebook");
			call.Response.cookie = WelsaRaConstants.Provider.Facebook.ToString();
			
			NextProvider = WelsaRaConstants.Provider.Facebook;
		}
		else
		{
			GameSystem.Dispatch(new BindFinished());
		}
	}

	/// <summary>
	/// On a transport or server error, the attempted provider is saved as the current provider and
	/// the bind ends as failed.
	/// </summary>
	[Handler]
	public void Handler_Cloud_BindCalsariaGuestToSns(Cloud.BindCalsariaGuestToSns.Response message)
	{
		Debug.Log("BindCalsariaGuestToSns.Response : " + message.hasNoError + " / " + message.response);
		
		if(message.hasNoError)
		{
			// response values: 0 means bound, 1 means the social account is already used elsewhere, -1
			// means failure. For 0 and 1 the guest is reset and the binding info is saved as
			// Guest. For 0, user info is then reloaded with bBinding true, so the chain ends in
			// BindCompleted. Any other response value sends nothing.
			switch(message.response)
			{
			case 0:
				ResetGuest();
				Model.RestoreInfo.CurrentProvider = WelsaRaConstants.Provider.Guest;
				
				GameSystem.Dispatch(new StorageController.RequestCalsariaBindingSave());
				
				LoadUserInfo(true);
				break;
				
			case 1:
				ResetGuest();
				Model.RestoreInfo.CurrentProvider = WelsaRaConstants.Provider.Guest;
				
				GameSystem.Dispatch(new StorageController.RequestCalsariaBindingSave());
				GameSystem.Dispatch(new WelsaRaController.DuplicatedSNSAccount(), "DuplicatedSNSAccount");
				break;
				
			case -1:
				GameSystem.Dispatch(new BindFinished());
				break;
			}
		}
		else
		{
			Model.RestoreInfo.CurrentProvider = NextProvider;
			GameSystem.Dispatch(new StorageController.RequestCalsariaBindingSave());
			
			GameSystem.Dispatch(new BindFinished());
		}
	}
	#endregion Bind
	
	#region Cloud
	/// <summary>
	/// Early priority. Hides the loading indicator for every response first. On success the gem
	/// count is replaced with the server value and saved.
	/// </summary>
	[Handler(HandlerPriority.Early)]
	public void Handler_Cloud_RefreshCalsariaPoint(Cloud.RefreshCalsariaPoint.Response message)
	{
		GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator());
		
		// A negative response code counts as failure even when hasNoError is true.
		if(message.hasNoError == true && message.response >= 0)
		{
			Model.GameInfo.gem = message.Gem;
			GameSystem.Dispatch(new StorageController.RequestSave());
		}
		else if("Purchase".Equals(message.cookie))
		{
			GameSystem.Dispatch(new PurchaseFailed());
		}
	}
	#endregion Cloud
	
	#region Share
	/// <summary>
	/// Builds a localized title and a comment chosen by message type, and always links the store
	/// URL. Share text comes from Helper and its placement id is discarded. Any other type sends an
	/// empty comment.
	/// </summary>
	[Handler]
	public void Handler_RequestSendToGameFriends(RequestSendToGameFriends message)
	{
		string title = string.Empty;
		string comment = string.Empty;

		title = Model.Localization.Format(1071743091u);
		
		switch(message.MessageType)
		{
		case MessageType.Heart:
			comment = Model.Localization.Format(2912981069u);
			break;
			
		case MessageType.Ticket:
			comment = Model.Localization.Format(1489686150u);
			break;
			
		case MessageType.Share:
			string placementId = string.Empty;
			Helper.GetShareMessage(out comment, out placementId);
			break;
		}
		
		SendToGameFriends(message.FriendIds, title, comment, LocaleConfig.GOOGLE_PLAY_URL);
	}
	#endregion Share
	
	#region Binding
	/// <summary>
	/// Starts a WelsaRa bind of the guest account. The result comes back through
	/// Handler_WelsaRaListener_WelsaRaBound.
	/// </summary>
	[Handler]
	public void Handler_RequestBindWelsaRa(RequestBindWelsaRa message)
	{
		welsara.BindGuest(WelsaRaConstants.Provider.WelsaRa);
	}

	#endregion Binding
	
	#region DropOut
	/// <summary>
	/// Logs out of the SDK only after the server confirms the account deletion. An error response
	/// leaves the session as it is.
	/// </summary>
	[Handler]
	private void Handler_Cloud_AccountDeleted(Cloud.DropOutAccount.Response result)
	{
		if(!result.hasNoError) return;
		
		welsara.Logout();
	}
	#endregion DropOut
	
	#endregion Event
	#region API
	public WelsaRaController() : base()
	{
	}

	/// <summary>
	/// Order matters: the SDK object must exist before Init, and the WelsaRaListener GameObject is
	/// created so native callbacks have a receiver. The app-info string joins country and language,
	/// for example country "US" gives "region:US,language:" followed by the language enum name.
	/// </summary>
	public override void OnRegistered()
	{
		base.OnRegistered();

		welsara = new WelsaRa.WelsaRa_Android();

		var go = new UnityEngine.GameObject("WelsaRaListener");
		go.AddComponent<WelsaRaListener>();
		
		Init(LocaleConfig.GameID, LocaleConfig.WI_GLOBAL_SEARCH_MULTI_GAME_KEY, true);

		var countryCode = NativeCall.GetDeviceCountry();
		
		var rawNativeAppInfo = "region:" + countryCode + ",language:" + LocaleConfig.CurrentLanguageType.ToString();
		InitBeePost(LocaleConfig.BeePostCustomKey, LocaleConfig.BeePostParameter, rawNativeAppInfo);
	}
	
	public void Init(string gameID, string gameKey, bool bLogOpen)
	{
		welsara.Init(gameID, gameKey, bLogOpen);
	}

	public void InitBeePost(string customKey, string parameter, string nativeAppInfo)
	{
		welsara.InitBeePost (customKey, parameter, nativeAppInfo);
	}
	
	/// <summary>
	/// In the editor no SDK call is made and a successful LoginFinished is sent at once, so
	/// NextLogin stays empty. Otherwise the state is Logging until the callback chain ends.
	/// </summary>
	public void WelsaRaLogin(WelsaRaConstants.Provider provider)
	{
		if(Application.isEditor == true)
		{
			GameSystem.Dispatch(new LoginFinished(){Success=true});
			return;
		}
		
		_isLogin = Login.Logging;
		welsara.WelsaRaLogin(provider);
	}
	
	public bool IsValidSession()
	{
		return welsara.IsValidSession();
	}
	
	public void Logout()
	{
		welsara.Logout();
	}
	
	public string GetLoggedInfoes()
	{
		return welsara.GetLoggedInfoes();
	}
	
	/// <summary>
	/// The bBinding flag is passed to the SDK and returned in each callback's IsBinding. That is
	/// how the handlers above know whether they are inside a bind or a login.
	/// </summary>
	public void LoadUserInfo(bool bBinding)
	{
		welsara.LoadUserInfo(bBinding);
	}

	public void LoadAppFriendIds(bool bBinding)
	{
		welsara.LoadAppFriendIds(bBinding);
	}

	public void LoadFriendIds(bool bBinding)
	{
		welsara.LoadFriendIds(bBinding);
	}

	public void LoadFriendInfoes(List<String> idlist, bool isBinding)
	{
		welsara.LoadFriendInfoes(idlist, isBinding);
	}
	
	public void SendGameToSession(string title, string body)
	{
		welsara.SendGameToSession(title, body);
	}

	public void SendToGameFriends(List<String> idlist, string title, string body, string url)
	{
		welsara.SendToGameFriends(idlist, title, body, url);
	}
	
	public void InitPayment()
	{
		welsara.InitPayment();
	}

	public void PurchaseAndroid()
	{
		welsara.PurchaseAndroid();
	}
	
	public void BindGuest(WelsaRaConstants.Provider provider)
	{
		welsara.BindGuest(provider);
	}
	
	public void OpenMShop()
	{
		welsara.OpenMShop();
	}

	public string GetDeviceId()
	{
		return welsara.GetDeviceId();
	}
	
	public void ResetGuest()
	{
		welsara.ResetGuest();
	}
	#endregion API
	
	#region Internal
	/// <summary>
	/// Ends a login chain with success. The restore info's provider is then set to Guest regardless
	/// of NextProvider and saved.
	/// </summary>
	void LoginCompleted()
	{
		GameSystem.Dispatch(new LoginFinished(){Success=true});
		Model.RestoreInfo.CurrentProvider = WelsaRaConstants.Provider.Guest;
		GameSystem.Dispatch(new StorageController.RequestCalsariaBindingSave());
	}

	/// <summary>
	/// Ends a bind chain with success and the provider held in NextProvider. Handler_BindFinished
	/// uses that provider to choose its follow-up message.
	/// </summary>
	void BindCompleted()
	{
		GameSystem.Dispatch(new BindFinished()
		                    {
			Success = true,
			Provider = NextProvider
		});
	}
	#endregion Internal
}
