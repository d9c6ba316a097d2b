/*
 * Adds a recursive name search over a transform's descendants.
 */
using UnityEngine;

public static class TransformDeepChildExtension
{
	public static Transform FindDeepChild(this Transform aParent, string aName)
	{
		if (aParent != null)
		{
			// Direct children are checked before recursing into each child in order; null is
			// returned when nothing matches.
			var result = aParent.Find(aName);
			if (result != null)
				return result;

			foreach (Transform child in aParent)
			{
				result = child.FindDeepChild(aName);
				if (result != null)
					return result;
			}
		}

		return null;
	}
}
