// Stand-in for Photon PUN classic's Extensions: the dictionary and array helpers it adds in the
// global namespace.
using System.Collections;
using System.Linq;

public static class Extensions
{
    /// <summary>Copies every entry of addHash into target, replacing values of the same key.</summary>
    public static void Merge(this IDictionary target, IDictionary addHash)
    {
        if (addHash == null || target.Equals(addHash)) return;
        foreach (var key in addHash.Keys) target[key] = addHash[key];
    }

    /// <summary>Removes the entries whose value is null.</summary>
    public static void StripKeysWithNullValues(this IDictionary original)
    {
        var keys = original.Keys.Cast<object>().Where(k => original[k] == null).ToList();
        foreach (var key in keys) original.Remove(key);
    }

    public static string ToStringFull(this object[] data)
    {
        return data == null ? "null" : string.Join(", ", data.Select(d => d == null ? "null" : d.ToString()));
    }
}
