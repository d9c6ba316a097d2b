namespace EvmeTra.UI.Options
{
    /// <summary>
    /// Graphics quality the player picks. The value is the quality template index that
    /// QualityController.DeviceQualitySettings stores (0 = choose by device); the options page
    /// steps through the values by one, from AUTO up to ULTRA.
    /// </summary>
    public enum TypeQuality
    {
        AUTO = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3,
        ULTRA = 4
    }
}
