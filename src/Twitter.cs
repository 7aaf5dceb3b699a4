/*
 * Drives an OAuth sign-in against the API host in the "TwitterApi" setting, then signed reads of
 * the user's profile and friend list, all reported back through GameSystem.Dispatch messages. Init
 * stores the consumer key and secret that every signature uses, so it has to run before any
 * request. Login either fetches the profile at once when access tokens are already held, or starts
 * the flow: request token, then Authenticate opens the browser, then CallAccessToken is called
 * with the verifier. Each HTTP callback logs and disposes a failed response and dispatches its
 * message with result left false.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Melvezo;
using UnityEngine;
using WaterToss;


public class Twitter
{
	/// <summary>
	/// Base of the dispatched results: result is only set to true on a success path, so a bare
	/// instance means the step failed.
	/// </summary>
	public class TwitterMessage : MessageBase
	{
		public bool result;
	}

	public class Initialized : MessageBase
	{
	}

	public class Authenticated : TwitterMessage
	{
	}

	public class UsersFetched : TwitterMessage
	{
		public string user;
	}

	public class FriendsLoaded : TwitterMessage
	{
		public string friends;
	}

	/// <summary>
	/// Relative paths, each joined to the Api host when a request is built.
	/// </summary>
	private const string REQUEST_TOKEN_URL = "/oauth/request_token";

	private const string AUTH_URL = "/oauth/authenticate";

	private const string ACCESS_TOKEN_URL = "/oauth/access_token";

	private const string USER_DATA_URL = "/1.1/users/show.json";

	private const string GET_FRIENDS = "/1.1/friends/list.json";

	private const string CALLBACK = "ringtosstwitteroauth://";

	/// <summary>
	/// Sent as "count" both in the signed parameters and in the query string of LoadFriends.
	/// </summary>
	private const int MAX_FRIENDS = 150;

	/// <summary>
	/// Lazily created by Instance and shared from then on; the constructor is private.
	/// </summary>
	private static Twitter instance;

	/// <summary>
	/// The API host comes from the "TwitterApi" setting, so a run or a test points it at this machine.
	/// </summary>
	private static string Api
	{
		get
		{
			return GameSystem.Config.Get("TwitterApi");
		}
	}

	/// <summary>
	/// Filled by OnAccessTokenCalled, or from LocaleConfig in the editor, and blanked by Logout.
	/// </summary>
	public string access_token;

	public string access_token_secret;

	public string twitter_id;

	public string screen_name;

	private bool isInitialized;

	private string consumerKey;

	private string consumerSecret;

	/// <summary>
	/// Temporary token from the request-token step, used in the browser URL and to sign the
	/// access-token call.
	/// </summary>
	private string oauth_token;

	private string oauth_token_secret;

	public bool IsInitialized
	{
		get
		{
			return isInitialized;
		}
		set
		{
			isInitialized = value;
		}
	}

	public string ConsumerKey
	{
		get
		{
			return consumerKey;
		}
		private set
		{
			consumerKey = value;
		}
	}

	public string ConsumerSecret
	{
		get
		{
			return consumerSecret;
		}
		private set
		{
			consumerSecret = value;
		}
	}

	public string OAuthToken
	{
		get
		{
			return oauth_token;
		}
		private set
		{
			oauth_token = value;
		}
	}

	public string OAuthTokenSecret
	{
		get
		{
			return oauth_token_secret;
		}
		private set
		{
			oauth_token_secret = value;
		}
	}

	public static Twitter Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Twitter();
			}
			return instance;
		}
	}

	private Twitter()
	{
	}

	public void Init(string key, string secret)
	{
		ConsumerKey = key;
		ConsumerSecret = secret;
		IsInitialized = true;
		GameSystem.Dispatch(new Initialized(), null, null);
	}

	/// <summary>
	/// With both access tokens held it skips sign-in and loads the profile; otherwise it starts
	/// from the request-token step.
	/// </summary>
	public void Login()
	{
		if (IsAuthed())
		{
			LoadUserData();
		}
		else
		{
			CallRequestToken();
		}
	}

	/// <summary>
	/// True only when both the access token and its secret are non-empty; Logout blanks both, which
	/// makes this false again.
	/// </summary>
	public bool IsAuthed()
	{
		return !access_token.IsNullOrEmpty() && !access_token_secret.IsNullOrEmpty();
	}

	public void Logout()
	{
		access_token = string.Empty;
		access_token_secret = string.Empty;
		twitter_id = string.Empty;
		screen_name = string.Empty;
	}

	public void CallRequestToken()
	{
		// The callback is the app URL scheme plus LocaleConfig.CallbackPath; it goes only into the
		// signature, since no token exists yet at this step.
		string text = "ringtosstwitteroauth://" + LocaleConfig.CallbackPath;
		string signature = GetSignature("POST", OAuth.OAuthRequestType.RequestToken, Api + REQUEST_TOKEN_URL, null, null, null, text);
		HTTPRequest hTTPRequest = new HTTPRequest(new Uri(Api + REQUEST_TOKEN_URL), HTTPMethods.Post, OnRequestTokenCalled);
		hTTPRequest.AddHeader("Authorization", signature);
		hTTPRequest.Send();
	}

	public void CallAccessToken(string verifier)
	{
		// Needs oauth_token and oauth_token_secret from OnRequestTokenCalled, so it must follow
		// that step.
		string signature = GetSignature("POST", OAuth.OAuthRequestType.AccessToken, Api + ACCESS_TOKEN_URL, oauth_token, oauth_token_secret, verifier);
		HTTPRequest hTTPRequest = new HTTPRequest(new Uri(Api + ACCESS_TOKEN_URL), HTTPMethods.Post, OnAccessTokenCalled);
		hTTPRequest.AddHeader("Authorization", signature);
		hTTPRequest.Send();
	}

	public void LoadUserData()
	{
		// These parameters are signed along with the request, so they must match the query string
		// built below key for key.
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("user_id", twitter_id);
		OAuth.OAuthRequest authorizationRequest = GetAuthorizationRequest("GET", OAuth.OAuthRequestType.ProtectedResource, Api + USER_DATA_URL, access_token, access_token_secret);
		string authorizationHeader = authorizationRequest.GetAuthorizationHeader(dictionary);
		// For twitter_id "42" this gives the users/show.json path on the Api host followed by
		// "?user_id=42".
		string url = string.Format("{0}?user_id={1}", Api + USER_DATA_URL, twitter_id);
		HTTPRequest hTTPRequest = new HTTPRequest(new Uri(url), HTTPMethods.Get, OnUserFetched);
		hTTPRequest.AddHeader("Authorization", authorizationHeader);
		hTTPRequest.Send();
	}

	public void LoadFriends()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("user_id", twitter_id);
		dictionary.Add("count", MAX_FRIENDS.ToString());
		OAuth.OAuthRequest authorizationRequest = GetAuthorizationRequest("GET", OAuth.OAuthRequestType.ProtectedResource, Api + GET_FRIENDS, access_token, access_token_secret);
		string authorizationHeader = authorizationRequest.GetAuthorizationHeader(dictionary);
		string url = string.Format("{0}?user_id={1}&count={2}", Api + GET_FRIENDS, twitter_id, MAX_FRIENDS);
		HTTPRequest hTTPRequest = new HTTPRequest(new Uri(url), HTTPMethods.Get, OnFriendsLoaded);
		hTTPRequest.AddHeader("Authorization", authorizationHeader);
		hTTPRequest.Send();
	}

	private void Authenticate()
	{
		// In the editor no browser round trip happens: stored LocaleConfig credentials are copied
		// in and success is dispatched at once.
		if (UnityEngine.Application.isEditor)
		{
			access_token = LocaleConfig.AccessToken;
			access_token_secret = LocaleConfig.AccessTokenSecret;
			twitter_id = LocaleConfig.TwitterId;
			screen_name = LocaleConfig.ScreenName;
			GameSystem.Dispatch(new Authenticated
			{
				result = true
			}, null, null);
		}
		else
		{
			UnityEngine.Application.OpenURL(string.Format("{0}?oauth_token={1}", Api + AUTH_URL, oauth_token));
		}
	}

	private void OnRequestTokenCalled(HTTPRequest req, HTTPResponse res)
	{
		if (res == null || !res.IsSuccess)
		{
			if (res == null)
			{
				UnityEngine.Debug.Log("OnRequestTokenCalled : Response is NULL");
			}
			else
			{
				UnityEngine.Debug.Log("OnRequestTokenCalled : " + res.Message);
				res.Dispose();
			}
			GameSystem.Dispatch(new Authenticated(), null, null);
		}
		else
		{
			string text = res.DataAsText;
			// Splitting a form body on both '=' and '&' alternates keys and values, so "a=T&b=S"
			// gives ["a","T","b","S"] and odd indices 1 and 3 hold the first two values; fewer
			// than two pairs throws an IndexOutOfRangeException.
			string[] array = text.Split('=', '&');
			oauth_token = array[1];
			oauth_token_secret = array[3];
			Authenticate();
		}
	}

	private void OnAccessTokenCalled(HTTPRequest req, HTTPResponse res)
	{
		if (res == null || !res.IsSuccess)
		{
			if (res == null)
			{
				UnityEngine.Debug.Log("OnAccessTokenCalled : Response is NULL");
			}
			else
			{
				UnityEngine.Debug.Log("OnAccessTokenCalled : " + res.Message);
				res.Dispose();
			}
			GameSystem.Dispatch(new Authenticated(), null, null);
			return;
		}
		string text = res.DataAsText;
		string[] array = text.Split('=', '&');
		// Indices 1, 3, 5 and 7 take the values of the first four pairs in the order they arrive:
		// token, secret, user id, screen name.
		access_token = array[1];
		access_token_secret = array[3];
		twitter_id = array[5];
		screen_name = array[7];
		GameSystem.Dispatch(new Authenticated
		{
			result = true
		}, null, null);
	}

	private void OnUserFetched(HTTPRequest req, HTTPResponse res)
	{
		if (res == null || !res.IsSuccess)
		{
			if (res == null)
			{
				UnityEngine.Debug.Log("OnUserFetched : Response is NULL");
			}
			else
			{
				UnityEngine.Debug.Log("OnUserFetched : " + res.Message);
				res.Dispose();
			}
			GameSystem.Dispatch(new UsersFetched(), null, null);
			return;
		}
		string text = res.DataAsText;
		GameSystem.Dispatch(new UsersFetched
		{
			result = true,
			user = text
		}, null, null);
	}

	private void OnFriendsLoaded(HTTPRequest req, HTTPResponse res)
	{
		if (res == null || !res.IsSuccess)
		{
			if (res == null)
			{
				UnityEngine.Debug.Log("OnFriendsLoaded : Response is NULL");
			}
			else
			{
				UnityEngine.Debug.Log("OnFriendsLoaded : " + res.Message);
				UnityEngine.Debug.Log(res.Message);
				res.Dispose();
			}
			GameSystem.Dispatch(new FriendsLoaded(), null, null);
			return;
		}
		string text = res.DataAsText;
		GameSystem.Dispatch(new FriendsLoaded
		{
			result = true,
			friends = text
		}, null, null);
	}

	/// <summary>
	/// Builds the OAuth request from the stored consumer key and secret plus the given parameters;
	/// callers that sign query parameters pass them to GetAuthorizationHeader.
	/// </summary>
	private OAuth.OAuthRequest GetAuthorizationRequest(string method, OAuth.OAuthRequestType type, string url, string token = null, string secret = null, string verifier = null, string callback = null)
	{
		OAuth.OAuthRequest result = new OAuth.OAuthRequest
		{
			method = method,
			type = type,
			consumerKey = ConsumerKey,
			consumerSecret = ConsumerSecret,
			requestUrl = url,
			token = token,
			tokenSecret = secret,
			verifier = verifier,
			callback = callback
		};
		return result;
	}

	/// <summary>
	/// For the token calls, which have no query parameters, the header is produced without a
	/// parameter dictionary.
	/// </summary>
	private string GetSignature(string method, OAuth.OAuthRequestType type, string url, string token = null, string secret = null, string verifier = null, string callback = null)
	{
		OAuth.OAuthRequest authorizationRequest = GetAuthorizationRequest(method, type, url, token, secret, verifier, callback);
		return authorizationRequest.GetAuthorizationHeader();
	}
}
