/*
 * Wraps native device features behind static methods: sharing, install referrer, whether music is
 * playing, a keychain UUID, device country and opening a Facebook page. Public methods check the
 * platform or a locale setting, then either return a fixed value or forward to the private Import
 * class, whose Android calls reach static methods of one Java class through AndroidJavaClass.
 */
using Melvezo;
using UnityEngine;

/// <summary>
/// 네이티브 호출
/// </summary>
public static class NativeCall
{
	public static void Share(string shareUrl, string subject, string text)
	{
		{
			// No platform check here; the Java class is called directly, and the using block
			// releases the class reference after the call.
			using(AndroidJavaClass classInstance = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall"))
			{
				classInstance.CallStatic("Share", new object[] { shareUrl, subject, text });
			}
		}
	}
	public class CannotShareOnLowiOSVersion : MessageBase
	{
	}
	
	public static string GetReferrer()
	{
		if(!ApplicationEx.isAndroid)
		{
			// Platforms other than Android get "-" without calling Java, the same value
			// Android_GetReferrer gives for an empty referrer.
			return "-";
		}
		else
		{
			return	Import.Android_GetReferrer();
		}
	}
	
	public static bool IsMusicActive()
	{
		// Outside Android this reports false, so callers treat music as not playing.
		if(!ApplicationEx.isAndroid)
			return false;
		else
			return	Import.IsMusicActive();
	}
	
	public static void SaveUUIDInKeychain(string strUUID)
	{
		Import.iOS_SaveUUIDInKeychain(strUUID);
	}

	public static string GetUUIDFromKeychain()
	{
		return	Import.iOS_GetUUIDFromKeychain();
	}
	
	public static string GetDeviceCountry()
	{
		// The editor gets a fixed "KR" without calling Java.
		if(Application.isEditor)
			return	"KR";
		else
			return	Import.GetDeviceCountry();
	}

	/// <summary>
	/// 페이스북 페이지 열기
	/// </summary>
	public static void OpenCalsariaFacebook()
	{
		// In the editor, or when the locale setting asks for it, the configured URL opens through
		// Unity; otherwise the native method is called.
		if(Application.isEditor || LocaleConfig.UseFacebookUrl)
		{
			Application.OpenURL(LocaleConfig.BT_APPSETTING__FACEBOOK_API_SHARE_URL);
		}
		else
		{
			Import.iOS_OpenCalsariaFacebook();
		}
	}

	/// <summary>
	/// 네이티브 콜
	/// </summary>
	private static class Import
	{
		public static void iOS_SaveUUIDInKeychain(string strUUID)
		{
		}
		
		public static string iOS_GetUUIDFromKeychain()
		{
			return	null;
		}
		
		/// <summary>
		/// 공유하기
		/// </summary>
		public static bool iOS_Share(string shareUrl, string subject, string text)
		{
			return false;
		}
		
		public static void iOS_OpenCalsariaFacebook()
		{
		}

		public static string Android_GetReferrer()
		{
			using(AndroidJavaClass classInstance = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall"))
			{
				string referrer =classInstance.CallStatic<string>("GetReferrer");
				// An empty referrer from Java is reported as "-".
				return	referrer.IsNullOrEmpty() ? "-" : referrer;
			}
		}
		
		public static bool IsMusicActive()
		{
			using(AndroidJavaClass classInstance = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall"))
			{
				return	classInstance.CallStatic<bool>("IsMusicActive");
			}
		}
		
		public static string GetDeviceCountry()
		{
			using(AndroidJavaClass classInstance = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall"))
			{
				return	classInstance.CallStatic<string>("GetDeviceCountry");
			}
		}
	}
}
