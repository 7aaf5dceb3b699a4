// Stand-in for UnityEngine.Social (Game Center / Google Play Games front): the local user is never signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public partial interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static partial class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        }
        static readonly ILocalUser user = new LocalUser();
        public static ILocalUser localUser { get { return user; } }
    }
}
