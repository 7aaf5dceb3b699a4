/*
 * Android implementation of WelsaRaBase that forwards each call to static Java methods on one
 * activity class through Unity's AndroidJavaClass. Init or InitBeePost creates the class handle.
 * Most other methods check the handle first; if it is missing, they log and return, giving false
 * or null where they return a value. Most calls go through CallStatic. The two methods that pass
 * string lists build JNI argument arrays and look up the static method by its signature by hand.
 * Void methods only hand the request to Java and get no result back here.
 */
using System;
using UnityEngine;
using Cloud;
using System.Collections.Generic;
using WelsaRa;

namespace WelsaRa
{
	#region Class WelsaRa_Android
	public class WelsaRa_Android : WelsaRaBase
	{
		/// <summary>
		/// Java class handle shared by all methods. It is null until Init or InitBeePost runs and
		/// is never reset.
		/// </summary>
		private AndroidJavaClass jo;

		public WelsaRa_Android()
		{
		}

		#region Init
		public override void Init(string appId, string appKey, bool isSandBox = false)
		{
			// The base class receives the values before the Java side is initialized.
			base.Init(appId, appKey, isSandBox);

			Debug.Log("WelsaRa_Android_Init()");

			// The handle is created only once, so calling Init again reuses it and repeats
			// welsaRaInit.
			if (!HasInstance())
			{
				jo = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.RingtossUnityActivity");
			}

			jo.CallStatic("welsaRaInit", appId, appKey, isSandBox);
		}
		#endregion
		#region InitBeePost

		/// <summary>
		/// This creates the handle if needed, so it may run before Init, but it does not call
		/// base.Init.
		/// </summary>
		public override void InitBeePost(string customKey, string parameter, string nativeAppInfo)
		{
			Debug.Log("WelsaRa_Android_InitBeePost()");

			if (!HasInstance())
			{
				jo = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.RingtossUnityActivity");
			}

			jo.CallStatic("welsaRaInitBeePost", customKey, parameter, nativeAppInfo);
		}
		#endregion
		#region WelsaRaLogin

		public override void WelsaRaLogin(WelsaRaConstants.Provider provider)
		{
			Debug.Log("WelsaRa_Android_WelsaRaLogin()");
			
			if (!HasInstance())
			{
				Debug.Log("WelsaRaLogin() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			// A provider outside these three cases does nothing.
			switch (provider)
			{
			case WelsaRaConstants.Provider.WelsaRa:
				jo.CallStatic("welsaRaLogin");
				break;
			case WelsaRaConstants.Provider.Facebook:
				jo.CallStatic("welsaRaFacebookLogin");
				break;
			case WelsaRaConstants.Provider.Guest:
				jo.CallStatic("welsaRaGuestLogin");
				break;
			}
		}
		#endregion
		#region LogoutWelsaRa

		public override void Logout()
		{
			if (!HasInstance())
			{
				Debug.Log("WelsaRaLogin() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			jo.CallStatic("welsaRaLogout");
		}
		#endregion
		#region IsValidSession

		public override bool IsValidSession()
		{
			Debug.Log("WelsaRa_Android_IsValidSession()");
			
			if (!HasInstance())
			{
				Debug.Log("IsValidSession() -> No Have Instance. Please Init() Call.");
				return false;
			}
			
			bool retValue = jo.CallStatic<bool>("welsaRaIsValidSession");
			
			return retValue;
		}
		#endregion

		#region GetLoggedInfoes

		public override string GetLoggedInfoes()
		{
			Debug.Log("WelsaRa_Android_GetLoggedInfoes()");

			// There is no handle check here, so calling this before Init throws a
			// NullReferenceException on jo.
			string retValue = jo.CallStatic<string>("welsaRaGetLoggedInfoes");

			return retValue;
		}
		#endregion
		#region LoadUserInfo

		public override void LoadUserInfo(bool isBinding)
		{
			if (!HasInstance())
			{
				Debug.Log("LoadUserInfo() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			jo.CallStatic("welsaRaLoadUserInfo", isBinding);
		}
		#endregion
		#region LoadAppFriendIds

		public override void LoadAppFriendIds(bool isBinding)
		{
			if (!HasInstance())
			{
				Debug.Log("LoadAppFriendIds() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			jo.CallStatic("welsaRaLoadAppFriendIds", isBinding);
		}
		#endregion
		#region LoadFriendIds

		public override void LoadFriendIds(bool isBinding)
		{
			if (!HasInstance())
			{
				Debug.Log("LoadFriendIds() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			jo.CallStatic("welsaRaLoadFriendIds", isBinding);
		}
		#endregion
		#region LoadFriendInfoes

		public override void LoadFriendInfoes(List<string> friendIds, bool isBinding)
		{
			// An empty list returns before the handle check, so no Java call is made.
			if (friendIds == null || friendIds.Count == 0)
			{
				Debug.Log("LoadFriendInfoes() -> No Have Friends.");
				return;
			}
			
			if (!HasInstance())
			{
				Debug.Log("LoadFriendInfoes() -> No Have Instance. Please Init() Call.");
				return;
			}

			// The string list cannot go through CallStatic here, so it is converted with
			// ConvertToJNIArray and passed as a raw jvalue.
			IntPtr strArray = AndroidJNIHelper.ConvertToJNIArray(friendIds.ToArray());
			jvalue[] parameter = new jvalue[2];
			parameter[0].l = strArray;
			// l carries an object reference and z a boolean, matching the signature below: a
			// String array and a boolean, returning void.
			parameter[1].z = isBinding;

			// The method ID is looked up again on every call.
			IntPtr method = AndroidJNI.GetStaticMethodID(jo.GetRawClass(), "welsaRaLoadFriendInfoes", "([Ljava/lang/String;Z)V");
			AndroidJNI.CallStaticVoidMethod(jo.GetRawClass(), method, parameter);
		}
		#endregion
		#region SendGameToSession

		public override void SendGameToSession(string title, string message)
		{
			if (!HasInstance())
			{
				Debug.Log("SendLinkToSession() -> No Have Instance. Please Init() Call.");
				return;
			}

			jo.CallStatic("welsaRaSendGameToSession", title, message);
		}
		#endregion
		#region SendToGameFriends
		
		public override void SendToGameFriends(List<string> friendIds, string title, string message, string url)
		{
			if (!HasInstance())
			{
				Debug.Log("SendLinkToSession() -> No Have Instance. Please Init() Call.");
				return;
			}

			// friendIds is not checked for null here, unlike in LoadFriendInfoes, so a null list
			// throws.
			IntPtr strArray = AndroidJNIHelper.ConvertToJNIArray(friendIds.ToArray());
			jvalue[] parameter = new jvalue[4];
			parameter[0].l = strArray;
			// Each managed string is turned into a new Java string before the call.
			parameter[1].l = AndroidJNI.NewStringUTF(title);
			parameter[2].l = AndroidJNI.NewStringUTF(message);
			parameter[3].l = AndroidJNI.NewStringUTF(url);

			// Argument order must match the signature: ids, title, message, url.
			IntPtr method = AndroidJNI.GetStaticMethodID(jo.GetRawClass(), "welsaRaSendToGameFriends", "([Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
			AndroidJNI.CallStaticVoidMethod(jo.GetRawClass(), method, parameter);
		}
		#endregion

		#region InitPayment

		public override void InitPayment()
		{
			if (!HasInstance())
			{
				Debug.Log("InitPayment() -> No Have Instance. Please Init() Call.");
				return;
			}

			Debug.Log("Called InitPayment");
			jo.CallStatic("welsaRaInitPayment");
		}

		#endregion

		#region Purchase

		public override void PurchaseAndroid()
		{
			if (!HasInstance())
			{
				Debug.Log("PurchaseAndroid() -> No Have Instance. Please Init() Call.");
				return;
			}

			jo.CallStatic("welsaRaProcessPayment");
		}

		#endregion

		#region Bind Guest

		public override void BindGuest(WelsaRaConstants.Provider provider)
		{
			if (!HasInstance())
			{
				Debug.Log("BindGuest() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			// Only WelsaRa and Facebook can be bound to; Guest logs an error and calls nothing.
			switch (provider)
			{
			case WelsaRaConstants.Provider.WelsaRa:
				jo.CallStatic("welsaRaBind");
				break;
			case WelsaRaConstants.Provider.Facebook:
				jo.CallStatic("welsaRaBindFacebook");
				break;
			case WelsaRaConstants.Provider.Guest:
				Debug.LogError("BindGuest() -> Do not call BindGuest(LoginProvider.Guest).");
				break;
			}
		}

		#endregion

		#region Extension

		public override string GetDeviceId()
		{
			if (!HasInstance())
			{
				Debug.Log("BindGuest() -> No Have Instance. Please Init() Call.");
				// Returns null instead of a device id when Init has not run.
				return null;
			}

			return jo.CallStatic<string>("welsaRaGetDeviceId");
		}

		public override void ResetGuest()
		{
			if (!HasInstance())
			{
				Debug.Log("BindGuest() -> No Have Instance. Please Init() Call.");
				return;
			}
			
			jo.CallStatic("welsaRaResetGuest");
		}

		#endregion

		#region Extension

		private bool HasInstance()
		{
			// Only jo is checked; whether the Java side finished its own initialization is not
			// tested.
			return !(jo == null);
		}

		#endregion
	}
	#endregion
}
