// Stand-in for the Parse SDK's ParseUser.BecomeAsync (the rest of ParseUser is in ParseObject.cs): signs
// this client in with a session token the server stand-in gave, and answers that player's row in a later frame.
using System;
using System.Threading.Tasks;
using BestHTTP.Extensions;

namespace Parse
{
    public partial class ParseUser
    {
        public static Task<ParseUser> BecomeAsync(string sessionToken)
        {
            var done = new TaskCompletionSource<ParseUser>();
            MainThreadPump.Ensure();
            MainThreadPump.Post(() =>
            {
                try { done.SetResult((ParseUser)ParseCloud.Wire(CloudFunctions.Become(sessionToken))); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
