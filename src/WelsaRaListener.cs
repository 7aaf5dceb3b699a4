/*
 * Turns string callbacks into game messages. Each public On method logs the string it receives.
 * Every one except OnBeePostRegistered then dispatches a new WelsaRaMessage subclass carrying that
 * string through GameSystem.Dispatch. The subclass type alone tells which event happened, and the
 * payload stays as the raw, unparsed string.
 */
using UnityEngine;
using Cloud;
using Melvezo;

public class WelsaRaListener : MonoBehaviour
{
	#region WelsaRaListner Methods
	#region Event Messages

	/// <summary>
	/// Base of every event message here; json holds the callback's string exactly as received.
	/// </summary>
	public class WelsaRaMessage : MessageBase
	{
		public string json;
	}

	/// <summary>
	/// These subclasses are empty, so receivers can tell the events apart only by type.
	/// </summary>
	public class WelsaRaLogged : WelsaRaMessage {}
	public class FacebookLogged : WelsaRaMessage {}
	public class GuestLogged : WelsaRaMessage {}

	public class UserInfoLoaded : WelsaRaMessage {}
	public class AppFriendIdsLoaded : WelsaRaMessage {}
	public class FriendIdsLoaded : WelsaRaMessage {}
	public class FriendInfoesLoaded : WelsaRaMessage {}

	public class GameToSessionSent : WelsaRaMessage {}
	public class ToGameFriendsSent : WelsaRaMessage {}

	public class PaymentInited : WelsaRaMessage {}
	public class ChannelItemPurchased : WelsaRaMessage {}
	public class ItemPurchased : WelsaRaMessage {}
	public class Purchased : WelsaRaMessage {}

	public class WelsaRaBound : WelsaRaMessage {}

	public class FacebookBound : WelsaRaMessage {}

	#endregion
	#region PostRegisteration

	/// <summary>
	/// This callback only logs; no message is dispatched for it.
	/// </summary>
	public void OnBeePostRegistered(string json)
	{
		Debug.Log("OnBeePostRegistered : " + json);
	}

	#endregion
	#region Login

	/// <summary>
	/// Like every handler below, this logs the string before calling Dispatch, so the log holds the
	/// payload before any receiver sees the message.
	/// </summary>
	public void OnWelsaRaLogged(string json)
	{
		Debug.Log("OnWelsaRaLogged : " + json);
		GameSystem.Dispatch(new WelsaRaLogged { json = json });
	}

	public void OnFacebookLogged(string json)
	{
		Debug.Log("OnFacebookLogged : " + json);
		GameSystem.Dispatch(new FacebookLogged { json = json });
	}

	public void OnGuestLogged(string json)
	{
		Debug.Log("OnGuestLogged : " + json);
		GameSystem.Dispatch(new GuestLogged { json = json });
	}

	#endregion
	#region Account Info

	public void OnUserInfoLoaded(string json)
	{
		Debug.Log("OnUserInfoLoaded : " + json);
		GameSystem.Dispatch(new UserInfoLoaded { json = json });
	}

	public void OnAppFriendIdsLoaded(string json)
	{
		Debug.Log("OnAppFriendIdsLoaded : " + json);
		GameSystem.Dispatch(new AppFriendIdsLoaded { json = json });
	}

	public void OnFriendIdsLoaded(string json)
	{
		Debug.Log("OnFriendIdsLoaded : " + json);
		GameSystem.Dispatch(new FriendIdsLoaded { json = json });
	}

	public void OnFriendInfoesLoaded(string json)
	{
		Debug.Log("OnFriendInfoesLoaded : " + json);
		GameSystem.Dispatch(new FriendInfoesLoaded { json = json });
	}

	#endregion
	#region Send Game to B2C Callback Message only

	public void OnGameToSessionSent(string json)
	{
		Debug.Log("OnGameToSessionSent : " + json);
		GameSystem.Dispatch(new GameToSessionSent { json = json });
	}

	public void OnToGameFriendsSent(string json)
	{
		Debug.Log("OnToGameFriendsCallbackSent : " + json);
		GameSystem.Dispatch(new ToGameFriendsSent { json = json });
	}

	#endregion
	#region Payment (using CyletixPlatform)

	public void OnPurchased(string json)
	{
		Debug.Log("OnPurchased : " + json);
		GameSystem.Dispatch(new Purchased { json = json });
	}

	#endregion

	#region Bind Guest

	/// <summary>
	/// Bind results for the two providers arrive as separate message types, so a receiver must
	/// handle both WelsaRaBound and FacebookBound.
	/// </summary>
	public void OnWelsaRaBound(string json)
	{
		Debug.Log("OnWelsaRaBound : " + json);
		GameSystem.Dispatch(new WelsaRaBound { json = json } );
	}

	public void OnFacebookBound(string json)
	{
		Debug.Log("OnFacebookBound : " + json);
		GameSystem.Dispatch(new FacebookBound { json = json } );
	}

	#endregion
	#endregion
}
