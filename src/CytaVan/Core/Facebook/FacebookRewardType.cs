namespace CytaVan.Core.Facebook
{
    /// <summary>
    /// The Facebook action a reward is paid for.
    /// </summary>
    public enum FacebookRewardType
    {
        Like = 0,
        Invite = 1,
        Login = 2,
        Share = 3
    }
}
