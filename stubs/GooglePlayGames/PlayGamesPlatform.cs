// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform): a plain sign-in
// service on a device whose Google account is signed in. Activate signs the player in on a later
// frame; the server auth code exists while signed in, when the configuration asked for one.
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.StandIn;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;
        private static PlayGamesClientConfiguration _configuration;
        private bool _activated, _signingIn, _signedIn;
        private string _serverAuthCode = string.Empty;
        private int _signIns;

        static PlayGamesPlatform()
        {
            Engine.ResetHook += () =>
            {
                _instance = null;
                _configuration = default(PlayGamesClientConfiguration);
                DebugLogEnabled = false;
            };
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _configuration = configuration;
        }

        public static PlayGamesPlatform Activate()
        {
            var platform = Instance;
            platform._activated = true;
            platform.SignIn();
            return platform;
        }

        /// <summary>The code the game server trades for the player's tokens: empty until the
        /// sign-in is done. Asked while signed out, it starts a new sign-in, as the platform does
        /// when the code asks the activated platform to authenticate again.</summary>
        public string GetServerAuthCode()
        {
            if (!_signedIn && _activated) SignIn();
            return _serverAuthCode;
        }

        public void SignOut()
        {
            _signedIn = _signingIn = false;
            _serverAuthCode = string.Empty;
            Log("signed out");
        }

        private void SignIn()
        {
            if (_signingIn || _signedIn) return;
            _signingIn = true;
            Engine.Post(() =>
            {
                if (_instance != this || !_signingIn) return;
                _signingIn = false;
                _signedIn = true;
                _signIns++;
                _serverAuthCode = _configuration.RequestsServerAuthCode ? "standin-server-auth-code-" + _signIns : string.Empty;
                Log("signed in");
            });
        }

        private static void Log(string what)
        {
            if (DebugLogEnabled) Debug.Log("[Play Games] " + what);
        }
    }
}
