// Stand-in for the analytics plug-ins behind GAController (Google Analytics) and OmniataController (Omniata):
// take the calls and keep them, in order, in Tracked; send nothing.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class GoogleAnalytics
{
	// Every call made, as readable text ("LogEvent IAP/Purchased gem_100 1").
	public static readonly List<string> Tracked = new List<string>();

	public static void StartSession(string trackingId) { Tracked.Add("StartSession " + trackingId); }

	public static void LogEvent(string category, string action, string label, long value)
	{
		Tracked.Add("LogEvent " + category + "/" + action + " " + label + " " + value);
	}
}

public static class Omniata
{
	// Every call made, as readable text ("TrackRevenue 0.99 USD").
	public static readonly List<string> Tracked = new List<string>();

	public static void Initialize(string apiKey, string userId, string org) { Tracked.Add("Initialize " + apiKey + " " + userId + " " + org); }

	public static void TrackLoad() { Tracked.Add("TrackLoad"); }

	public static void TrackRevenue(double total, string currencyCode)
	{
		Tracked.Add("TrackRevenue " + total.ToString(CultureInfo.InvariantCulture) + " " + currencyCode);
	}

	public static void Track(string eventType, Dictionary<string, string> parameters)
	{
		Tracked.Add("Track " + eventType + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
	}
}
