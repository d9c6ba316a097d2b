// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile):
// sign-in is a plain stand-in; the local user authenticates on a later frame.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.StandIn;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public string id { get { return authenticated ? "G:" + AndroidDevice.AndroidId : "0"; } }

            public void Authenticate(Action<bool> callback)
            {
                // Authentication here always succeeds, one frame later through Engine.Post,
                // whatever the platform, unlike Unity, where the active social platform decides
                // the result.
                Engine.Post(() =>
                {
                    authenticated = true;
                    if (callback != null) callback(true);
                });
            }
        }

        private static LocalUser _localUser = new LocalUser();

        static Social() { Engine.ResetHook += () => _localUser = new LocalUser(); }

        public static ILocalUser localUser { get { return _localUser; } }
    }
}
