/*
 * Default implementation of WelsaRaInterface whose login, social, payment and guest methods do
 * nothing, for subclasses to override. Only Init, OpenMShop and the identity strings built from
 * the local user id carry behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using WelsaRa;

namespace WelsaRa
{
	public class WelsaRaBase : WelsaRaInterface
	{
		private const string REAL_URL_TW = "https://mshop-tw.example/";
		private const string REAL_URL = "http://mshop.example";
		private const string TEST_URL = "http://testmshop.example";

		/// <summary>
		/// Set by Init; chooses the test shop address in OpenMShop.
		/// </summary>
		protected bool m_isTest = false;

		public WelsaRaBase(){}
		
		public virtual void Init(string appId, string appKey, bool isTest = false)
		{
			m_isTest = isTest;
		}

		public virtual void InitBeePost(string customKey, string parameter, string nativeAppInfo)
		{
		}

		public virtual void WelsaRaLogin(WelsaRaConstants.Provider provider)
		{
		}

		public virtual bool IsValidSession()
		{
			// This base class never reports a valid session.
			return false;
		}
		
		public virtual void Logout()
		{
		}
		
		public virtual string GetLoggedInfoes()	//-- 임의로 만들어넣었음(loggedinfo)
		{
			// Builds a JSON-shaped login reply whose Id and SessionToken are fixed prefixes joined
			// to the local user id.
			string loggedInfoes = "{\"Success\":\"true\",\"Id\":\"CalsariaId" + WaterToss.Model.UserInfo.MyId + "\",\"SessionToken\":\"CalsariaAccessToken" + WaterToss.Model.UserInfo.MyId + "\",\"Provider\":\"4\",}";
			return loggedInfoes;
		}
		
		public virtual void LoadUserInfo(bool isBinding)
		{
		}
		
		public virtual void LoadAppFriendIds(bool isBinding)
		{
		}
		
		public virtual void LoadFriendIds(bool isBinding)
		{
		}
		
		public virtual void LoadFriendInfoes(List<string> friendIds, bool isBinding)
		{
		}
		
		public virtual void SendGameToSession(string title, string message)
		{
		}
		
		public virtual void SendToGameFriends(List<string> friends, string title, string body, string link)		// useless
		{
		}

		public virtual void InitPayment()
		{
		}

		public virtual void PurchaseAndroid()
		{
		}

	    public virtual void BindGuest(WelsaRaConstants.Provider provider)
		{
		}

		public void OpenMShop()
		{
			// The test flag takes priority over language; outside test mode, the TW language gets
			// its own shop address.
			if(m_isTest)
			{
				Application.OpenURL(TEST_URL);
			}
			else
			{
				if(LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TW)
					Application.OpenURL(REAL_URL_TW);
				else
					Application.OpenURL(REAL_URL);
			}
		}

		public virtual string GetDeviceId()
		{
			// Built from the local user id, so it is the same string each time for a given user.
			return "CalsariaDeviceId" + WaterToss.Model.UserInfo.MyId;
		}

		public virtual void ResetGuest()
		{
		}
	}
}
