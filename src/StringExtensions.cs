/// <summary>
/// Format on a format string itself: "{0} Gun".Format(name) is string.Format("{0} Gun", name).
/// </summary>
public static class StringExtensions
{
    public static string Format(this string format, params object[] args)
    {
        return string.Format(format, args);
    }
}
