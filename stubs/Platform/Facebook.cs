// Stand-in for the Facebook Unity SDK (FB, FBSettings): nobody is signed in to Facebook here, so there is no session to end.
using System.Collections.Generic;

public static partial class FB
{
	// No Facebook session is ever opened by this stand-in, so logging out has nothing to end.
	public static void Logout() { }
}

public static class FBSettings
{
	// The app's fan page URLs come from the SDK's settings asset, which this build does not ship: the list starts empty.
	public static readonly List<string> Pages = new List<string>();
}
