using System.Globalization;
using UnityEngine;

/// <summary>
/// Colours written as hex strings, as the player data and rich text keep them ("E0002D", or with
/// alpha "FFFFFF7F"; a leading '#' is allowed).
/// </summary>
public static class bl_ColorHelper
{
    /// <summary>
    /// "RRGGBB" or "RRGGBBAA" to a colour; six digits give full alpha. A string that is not hex
    /// gives white.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = (hex ?? string.Empty).TrimStart('#');
        uint value;
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            return Color.white;
        }
        if (hex.Length == 6)
        {
            value = (value << 8) | 0xFF;
        }
        return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    /// <summary>
    /// The colour as "RRGGBB" (no alpha, no '#'), e.g. red gives "FF0000".
    /// </summary>
    public static string ColorToHex(Color color)
    {
        Color32 c = color;
        return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
    }
}
