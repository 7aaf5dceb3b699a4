// Stand-in additions to the Facebook Unity SDK (FB, FBResult) for FBController: the SDK initialises, but no
// Facebook account can sign in on this machine, so a login ends cancelled and a Graph call answers an error.
using System;

public static partial class FB
{
	public static bool IsLoggedIn { get { return false; } }

	public static void Init(Action onInitComplete) { onInitComplete(); }

	public static void Login(string scope, Action<FBResult> callback) { callback(new FBResult { Error = "cancelled" }); }

	public static void API(string query, Action<FBResult> callback) { callback(new FBResult { Error = "not signed in" }); }
}

public class FBResult
{
	public string Error;
	public string Text;
}
