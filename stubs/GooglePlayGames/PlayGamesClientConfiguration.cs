// Stand-in for the Google Play Games plugin's client configuration
// (GooglePlayGames.BasicApi.PlayGamesClientConfiguration and its Builder): what the game asks of
// the sign-in.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        internal bool RequestsServerAuthCode { get; private set; }

        public class Builder
        {
            private bool _serverAuthCode;

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                _serverAuthCode = true;
                return this;
            }

            public Builder RequestIdToken()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { RequestsServerAuthCode = _serverAuthCode };
            }
        }
    }
}
