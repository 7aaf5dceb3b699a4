// Stand-in for the analytics plug-ins behind GAController (Google Analytics) and OmniataController (Omniata):
// take the calls and keep them, in order, in Tracked, printing each; send nothing.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class GoogleAnalytics
{
	// Every call made, as readable text ("LogEvent IAP/Purchased gem_100 1").
	public static readonly List<string> Tracked = new List<string>();

	public static void StartSession(string trackingId) { Record("StartSession " + trackingId); }

	public static void LogEvent(string category, string action, string label, long value)
	{
		Record("LogEvent " + category + "/" + action + " " + label + " " + value);
	}

	static void Record(string what) { Tracked.Add(what); System.Console.WriteLine("GoogleAnalytics: " + what); }
}

public static class Omniata
{
	// Every call made, as readable text ("TrackRevenue 0.99 USD").
	public static readonly List<string> Tracked = new List<string>();

	public static void Initialize(string apiKey, string userId, string org) { Record("Initialize " + apiKey + " " + userId + " " + org); }

	public static void TrackLoad() { Record("TrackLoad"); }

	public static void TrackRevenue(double total, string currencyCode)
	{
		Record("TrackRevenue " + total.ToString(CultureInfo.InvariantCulture) + " " + currencyCode);
	}

	public static void Track(string eventType, Dictionary<string, string> parameters)
	{
		Record("Track " + eventType + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
	}

	static void Record(string what) { Tracked.Add(what); System.Console.WriteLine("Omniata: " + what); }
}
