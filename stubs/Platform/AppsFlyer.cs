// Stand-in for the AppsFlyer Unity plugin: takes the calls and keeps them, in order, in AppsFlyer.Tracked, printing each; sends nothing.
using System.Collections.Generic;

public static class AppsFlyer
{
	// Every call made, as readable text ("trackEvent FriendAdded user42").
	public static readonly List<string> Tracked = new List<string>();

	public static void setAppsFlyerKey(string key) { Record("setAppsFlyerKey " + key); }
	public static void setAppID(string appId) { Record("setAppID " + appId); }
	public static void setCustomerUserID(string customerUserId) { Record("setCustomerUserID " + customerUserId); }
	public static void trackAppLaunch() { Record("trackAppLaunch"); }
	public static void trackEvent(string eventName, string eventValue) { Record("trackEvent " + eventName + " " + eventValue); }

	static void Record(string what) { Tracked.Add(what); System.Console.WriteLine("AppsFlyer: " + what); }
}
