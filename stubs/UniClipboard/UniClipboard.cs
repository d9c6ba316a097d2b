// Stand-in for the UniClipboard plugin: the device clipboard, kept in memory.
public static class UniClipboard
{
    private static string _text = string.Empty;

    static UniClipboard()
    {
        UnityEngine.StandIn.Engine.ResetHook += () => _text = string.Empty;
    }

    public static void SetText(string text)
    {
        _text = text ?? string.Empty;
    }

    /// <summary>What the clipboard holds (what a paste would give).</summary>
    public static string GetText()
    {
        return _text;
    }
}
