using UnityEngine;

/// <summary>
/// Marks the root of a two-handed (double) gun model mounted under a hand's gun container, so
/// both halves are found and removed together.
/// </summary>
public class DoubleGunHelper : MonoBehaviour
{
    /// <summary>
    /// Which gun of a pair a weapon call is about; Unknow means no hand in particular.
    /// </summary>
    public enum Hand
    {
        Unknow = 0,
        Left = 1,
        Right = 2
    }
}
