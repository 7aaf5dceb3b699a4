// Stand-in for the Android GCM push plug-in: keeps the sender ids the app registered with and prints each call; no
// push service is reached, so no registration id ever comes back.
using System.Collections.Generic;

public static class GCM
{
	// Sender ids registered with, in order.
	public static readonly List<string> Registered = new List<string>();

	public static void Register(string senderId) { Registered.Add(senderId); System.Console.WriteLine("GCM: Register " + senderId); }
}
