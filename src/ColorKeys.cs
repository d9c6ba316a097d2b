/*
 * Three static, reassignable RGBA colors in the 0 to 1 range, shared program-wide.
 */
using UnityEngine;

public static class ColorKeys
{
    public static Color MyTeamColor = new Color(0, 0.64f, 1, 1);
    public static Color OtherTeamColor = new Color(1, 0, 0.28f, 1);
    public static Color MineColor = new Color(1, 1, 1, 1);
}
