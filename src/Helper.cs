// Helper.cs

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Melvezo;
using PathologicalGames;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WaterToss;

public static class Helper
{
	/// <summary>
	/// Formats with the current culture's group separator and no decimals, so under an English
	/// culture 1234567 becomes "1,234,567".
	/// </summary>
	public static string CommaString(int n)
	{
		return string.Format("{0:n0}", n);
	}


    /// <summary>
    /// Character class of what IgnoreSpecialCharacters strips: angle brackets, slash, comma,
    /// equals, colon, braces and both quote marks.
    /// </summary>
    private const string IgnorePattern = @"(?:[<>/,=:{}'""])";
	/// <summary>
	/// Removes every occurrence of those characters and keeps the rest, so "{a:'b'}" becomes "ab";
	/// a new Regex is built on each call.
	/// </summary>
	public static string IgnoreSpecialCharacters(string str)
	{
        Regex regex = new Regex(IgnorePattern, RegexOptions.ECMAScript | RegexOptions.IgnoreCase);
        string result = regex.Replace(str, string.Empty);
	    return result;
	}


    /// <summary>
    /// Escape and Unescape pair each token with the value at the same index, so the two arrays must
    /// stay the same length and in the same order.
    /// </summary>
    private static char[] encodeToken = new char[] { '#', '&', '<', '>', '\'', '"'};
	private static string[] encodeValue = new string[] { "#35", "#38", "#60", "#62", "#39", "#34"};
	/// <summary>
	/// Replaces each listed character with its three-character value and copies all others, so
	/// "a&lt;b" becomes "a#60b"; '#' is escaped too, which lets Unescape read every '#' as the
	/// start of a sequence.
	/// </summary>
	public static string Escape(string escape)
	{
		StringBuilder sb = new StringBuilder(string.Empty);
		for ( int i = 0; i < escape.Length; i++ )
		{
			bool success = false;
			for ( int j = 0; j < encodeValue.Length; j++ )
			{
				if ( escape[i] == encodeToken[j] )
				{
					sb.Append(encodeValue[j]);
					success = true;
					break;
				}
			}
			
			if ( success == false )
			{
				sb.Append(escape[i]);
			}
		}
		
		return sb.ToString();
	}
	
	/// <summary>
	/// Reverses Escape by mapping each three-character group that starts at '#' back through
	/// encodeValue; a group not in the table is copied unchanged, so "a#60b" gives "a&lt;b" and
	/// "#99" stays "#99".
	/// </summary>
	public static string Unescape(string unescape)
	{
		StringBuilder sb = new StringBuilder(string.Empty);
		char[] sequence = unescape.ToCharArray();
		for ( int i = 0; i < sequence.Length; )
		{
			if ( sequence[i] == '#' )
			{
				StringBuilder escape = new StringBuilder(string.Empty);
				// Every value is exactly three characters long, so three are consumed here, the
				// '#' included.
				escape.Append(sequence[i++]);
				escape.Append(sequence[i++]);
				escape.Append(sequence[i++]);
				string seq = escape.ToString();
				
				bool found = false;
				for ( int j = 0; j < encodeValue.Length; j++ )
				{
					if ( encodeValue[j] == seq )
					{
						sb.Append(encodeToken[j]);
						found = true;
						break;
					}
				}
				
				if ( found == false )
				{
					sb.Append(seq);
				}
			}
			else
			{
				sb.Append(sequence[i++]);
			}
		}
		
		return sb.ToString();
	}

	
	/// <summary>
	/// The prefab must already be loaded into Repository; the pool is looked up by poolName and is
	/// expected to exist.
	/// </summary>
	public static GameObject SpawnPooledPrefabObject(string poolName, string prefabName, string caller)
	{
		// prefab 을 먼저 load 하여야 한다.
		GameObject prefab = Repository.Find<GameObject>(prefabName);
		// A missing prefab is logged with the caller's name and yields null without touching the
		// pool.
		if( prefab == null )
		{
			Debug.LogError(string.Format(caller + " : prefab {0} not found", prefabName));
			return null;
		}
		
		// The pool spawns by the prefab's transform, and the instance is activated explicitly
		// before it is returned.
		Transform trans = PoolManager.Pools[poolName].Spawn(prefab.transform);
		trans.gameObject.SetActive(true);
				
		return trans.gameObject;
	}
	
	/// <summary>
	/// The object is reparented under the pool's transform before it is despawned, so it does not
	/// stay under whatever it was attached to while in use.
	/// </summary>
	public static void DespawnPooledPrefabObject( string poolName, GameObject obj )
	{
		SpawnPool pool = PoolManager.Pools[poolName];
		obj.transform.parent = pool.transform;
		pool.Despawn(obj.transform);
	}

	/// <summary>
	/// True only strictly between the two instants, compared against UTC now, so both arguments
	/// should be UTC; at exactly befDT or aftDT it returns false.
	/// </summary>
	public static bool IsNowInTime(DateTime befDT, DateTime aftDT)
	{
		DateTime now = DateTime.UtcNow;
		if( befDT < now && aftDT > now )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Encodes the text's UTF-8 bytes; null, empty input and an encoding exception all give an
	/// empty string.
	/// </summary>
	public static string Base64Encode(string plainText)
	{
		if (string.IsNullOrEmpty(plainText))
		{
			return string.Empty;
		}
		
		byte[] plainTextBytes = null;
		try
		{
			plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		}
		catch (Exception e)
		{
			Debug.Log("Base64Encode() -> Exception : " + e);
			return string.Empty;
		}
		
		return System.Convert.ToBase64String(plainTextBytes);
	}
	
	/// <summary>
	/// Inverse of Base64Encode: null, empty or malformed base64 gives an empty string, which
	/// IAPInfo.Deserialize treats as a missing field.
	/// </summary>
	public static string Base64Decode(string base64EncodedData)
	{
		if (string.IsNullOrEmpty(base64EncodedData))
		{
			return string.Empty;
		}
		
		byte[] base64EncodedBytes = null;
		try
		{
			base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		}
		catch (Exception e)
		{
			Debug.Log("Base64Decode() -> Exception : " + e);
			return string.Empty;
		}
		
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}
	
	

	public static void SetNoBackupFlag(string path)
	{
	}
	
	
	/// <summary>
	/// Resets only the local position, rotation and scale; the parent is left as it is.
	/// </summary>
	public static void InitTransform(Transform trans)
	{
		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;
	}

	
	/// <summary>
	/// Rewinds the tween, stops it and drops all finish callbacks, so a reused tween neither plays
	/// nor fires stale handlers until it is set up again.
	/// </summary>
	public static void InitTween(UITweener tween)
	{
		tween.ResetToBeginning();
		tween.enabled = false;
		tween.onFinished.Clear();
	}
	
	/// <summary>
	/// Resets every UITweener on the object and its children; GetComponentsInChildren without
	/// arguments skips inactive ones.
	/// </summary>
	public static void InitTween(GameObject gameObject)
	{
		UITweener[] tweens = gameObject.GetComponentsInChildren<UITweener>();
		foreach ( UITweener tween in tweens )
		{
			Helper.InitTween(tween);
		}
	}

	/// <summary>
	/// On iPhone the id lives in the keychain: the first call stores deviceUniqueIdentifier there
	/// and later calls return the stored value; other platforms return deviceUniqueIdentifier
	/// directly.
	/// </summary>
	public static string MakeDeviceId()
	{
		if (ApplicationEx.isIPhone == true)
		{
			string str = NativeCall.GetUUIDFromKeychain();
			if (string.IsNullOrEmpty(str) == true)
			{
				// keychain 에 저장된 값이 없으면 생성 후 저장
				str = SystemInfo.deviceUniqueIdentifier;
				NativeCall.SaveUUIDInKeychain(str);
			}
			return str;
		}

		return SystemInfo.deviceUniqueIdentifier;
	}


	/// <summary>
	/// The editor always reports "PC"; builds report model and operating system joined by an
	/// underscore.
	/// </summary>
	public static string MakeDeviceString()
	{
		string device = "PC";
		if (Application.isEditor == true)
		{
			return device;
		}

		return SystemInfo.deviceModel + "_" + SystemInfo.operatingSystem;
	}

	/// <summary>
	/// Returns only the first child, or null when there is none.
	/// </summary>
	public static GameObject GetChild(GameObject parent)
	{
		Transform trans = parent.transform;

		if( trans.childCount == 0 )
			return null;

		return trans.GetChild(0).gameObject;
	}

	/// <summary>
	/// Gives refPath relative to the directory targetPath; the trailing separator makes Uri treat
	/// the target as a folder, e.g. C:\a\b\c.txt against C:\a gives b/c.txt, with percent escapes
	/// decoded.
	/// </summary>
	public static string GetRelativePath(string refPath, string targetPath)
	{
		if (targetPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
			targetPath += Path.DirectorySeparatorChar.ToString();
		
		var refUri = new Uri(refPath);
		var targetUri = new Uri(targetPath);
		var relativePath = targetUri.MakeRelativeUri(refUri);
		var relatedFilePath = Uri.UnescapeDataString(relativePath.ToString());

		return relatedFilePath;
	}

    public static void GetShareMessage(out string text, out string url)
    {
        // MyId is cut into three three-character groups, so it must be at least nine characters
        // long or Substring throws.
        string splitResultA = Model.UserInfo.MyId.Substring(0, 3);
        string splitResultB = Model.UserInfo.MyId.Substring(3, 3);
        string splitResultC = Model.UserInfo.MyId.Substring(6, 3);

        text = Model.Localization.Format(2390849998u, new object[]
        {
            Model.UserInfo.MyNameToString,
            splitResultA, splitResultB, splitResultC,
            Model.UserInfo.MyId
        });

        url = string.Empty;

        // 본문에 URL 을 제외시킨다.
        if (LocaleConfig.SupportShareLink)
        {
            int startHttp = text.IndexOf("http");
            if (startHttp != -1)
            {
                url = text.Substring(startHttp);
                text = text.Remove(startHttp);
            }
        }
    }
}
