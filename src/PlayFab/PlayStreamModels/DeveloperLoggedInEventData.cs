/*
 * PlayStream payload for a developer login, with PlayFab ID, email, an optional authentication
 * provider, its ID, and location.
 */
namespace PlayFab.PlayStreamModels
{
    public class DeveloperLoggedInEventData : PlayStreamEventBase
    {
        public string PlayFabId;
        public string Email;
        public AuthenticationProvider? AuthenticationProvider;
        public string AuthenticationProviderId;
        public EventLocation Location;
    }
}
