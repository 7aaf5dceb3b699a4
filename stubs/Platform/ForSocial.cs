// Stand-in additions to the Facebook Unity SDK (FB, FBResult) for FBController: the SDK initialises, but no
// Facebook account can sign in on this machine, so a login ends cancelled and a Graph call answers an error.
// As with the SDK's dialogs, every answer comes in a later frame.
using System;
using BestHTTP.Extensions;

public static partial class FB
{
	public static bool IsLoggedIn { get { return false; } }

	public static void Init(Action onInitComplete) { Later(onInitComplete); }

	public static void Login(string scope, Action<FBResult> callback) { Later(() => callback(new FBResult { Error = "cancelled" })); }

	public static void API(string query, Action<FBResult> callback) { Later(() => callback(new FBResult { Error = "not signed in" })); }

	static void Later(Action answer) { MainThreadPump.Ensure(); MainThreadPump.Post(answer); }
}

public class FBResult
{
	public string Error;
	public string Text;
}
