// Stand-in for the Anti-Cheat Toolkit's encrypted preferences
// (CodeStage.AntiCheat.Storage.ObscuredPrefs): the values are kept in PlayerPrefs under their keys.
using UnityEngine;

namespace CodeStage.AntiCheat.Storage
{
    public static class ObscuredPrefs
    {
        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }
    }
}
