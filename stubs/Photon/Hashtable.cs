// Stand-in for ExitGames.Client.Photon.Hashtable: the key/value table of custom properties; a
// missing key reads as null.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        /// <summary>Photon's property update: with expected values that don't match, nothing
        /// changes (false); otherwise the values are set and a null value removes its key.</summary>
        internal static bool Apply(Hashtable target, Hashtable set, Hashtable expected)
        {
            if (set == null) return false;
            if (expected != null)
                foreach (var e in expected)
                    if (!Equals(target[e.Key], e.Value)) return false;
            foreach (var p in set)
            {
                if (p.Value == null) target.Remove(p.Key);
                else target[p.Key] = p.Value;
            }
            return true;
        }

        internal Hashtable Copy()
        {
            var copy = new Hashtable();
            foreach (var p in this) copy.Add(p.Key, p.Value);
            return copy;
        }
    }
}
