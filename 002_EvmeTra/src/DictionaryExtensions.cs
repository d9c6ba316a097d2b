using System.Collections.Generic;

/// <summary>
/// Merge adds the entries of another dictionary; its values replace those under the same keys.
/// </summary>
public static class DictionaryExtensions
{
    public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
    {
        if (source == null)
            return;
        foreach (var pair in source)
        {
            target[pair.Key] = pair.Value;
        }
    }
}
