// Stand-in for the AppsFlyer Unity plugin: takes the calls and keeps them, in order, in AppsFlyer.Tracked; sends nothing.
using System.Collections.Generic;

public static class AppsFlyer
{
	// Every call made, as readable text ("trackEvent FriendAdded user42").
	public static readonly List<string> Tracked = new List<string>();

	public static void setAppsFlyerKey(string key) { Tracked.Add("setAppsFlyerKey " + key); }
	public static void setAppID(string appId) { Tracked.Add("setAppID " + appId); }
	public static void setCustomerUserID(string customerUserId) { Tracked.Add("setCustomerUserID " + customerUserId); }
	public static void trackAppLaunch() { Tracked.Add("trackAppLaunch"); }
	public static void trackEvent(string eventName, string eventValue) { Tracked.Add("trackEvent " + eventName + " " + eventValue); }
}
