// Stand-in for the Adjust Unity SDK (3.x API: appDidLaunch/trackEvent/trackRevenue/ResponseData): takes the calls and
// keeps them, in order, in Adjust.Tracked, printing each; sends nothing, so no response ever comes back to the response
// delegate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust : MonoBehaviour
	{
		// Every call made, as readable text ("trackRevenue 99 cash_100").
		public static readonly List<string> Tracked = new List<string>();

		public string appToken;
		public AdjustUtil.LogLevel logLevel;
		public AdjustUtil.AdjustEnvironment environment;
		public bool sendInBackground;
		public bool eventBuffering;

		public static void appDidLaunch(string appToken, AdjustUtil.AdjustEnvironment environment, AdjustUtil.LogLevel logLevel, bool sendInBackground)
		{
			Record("appDidLaunch " + appToken + " " + environment + " " + logLevel + " sendInBackground=" + sendInBackground);
		}

		public static void trackEvent(string eventToken, Dictionary<string, string> parameters = null)
		{
			string args = parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
			Record("trackEvent " + eventToken + args);
		}

		public static void trackRevenue(double cents, string eventToken = null)
		{
			Record("trackRevenue " + cents.ToString(CultureInfo.InvariantCulture) + " " + eventToken);
		}

		// Nothing is sent, so the delegate is never called; the call is recorded.
		public static void setResponseDelegate(Action<ResponseData> responseDelegate, string sceneName)
		{
			Record("setResponseDelegate " + sceneName);
		}

		static void Record(string what) { Tracked.Add(what); Console.WriteLine("Adjust: " + what); }
	}

	public static class AdjustUtil
	{
		public enum AdjustEnvironment { Production }
		public enum LogLevel { Info }
	}

	public class ResponseData
	{
		public enum ActivityKind { SESSION }

		public ActivityKind activityKind;
	}
}
