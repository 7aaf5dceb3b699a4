/*
 * Platform wrapper contract covering initialization, provider login and guest binding, session
 * checks, user and friend loading, friend messaging, payment and device id.
 */
using System.Collections.Generic;

namespace WelsaRa
{
    public interface WelsaRaInterface
    {
        void Init(string appId, string appKey, bool isTestMode);
        void InitBeePost(string customKey, string parameter, string nativeAppInfo);

        void WelsaRaLogin(WelsaRaConstants.Provider provider);

        bool IsValidSession();
        void Logout();

        string GetLoggedInfoes();
        /// <summary>
        /// All four Load methods share the isBinding flag and return void.
        /// </summary>
        void LoadUserInfo(bool isBinding);

        void LoadAppFriendIds(bool isBinding);
        void LoadFriendIds(bool isBinding);
        void LoadFriendInfoes(List<string> friendIds, bool isBinding);

        void SendGameToSession(string title, string message);

        /// <summary>
        /// Unlike SendGameToSession, this method takes target friend ids and a url.
        /// </summary>
        void SendToGameFriends(List<string> friendIds, string title, string message, string url);

        void InitPayment();

        void PurchaseAndroid();

        void BindGuest(WelsaRaConstants.Provider provider);
        void OpenMShop();
        string GetDeviceId();

        void ResetGuest();
    }
}
