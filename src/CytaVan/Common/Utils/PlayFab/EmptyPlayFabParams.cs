namespace CytaVan.Common.Utils.PlayFab
{
    /// <summary>
    /// Parameter object for cloud-script functions that take no arguments; it serializes to {}.
    /// </summary>
    public class EmptyPlayFabParams
    {
    }
}
