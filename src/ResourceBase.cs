/*
 * Icon lookup asset. CreateHash stores the string hash of each sprite's name, and the getters scan
 * those hash arrays and return the matching sprite or the Empty sprite. The hash arrays are not
 * serialized, so CreateHash has to run before any lookup on a loaded asset.
 */
using UnityEngine;

public class ResourceBase : ScriptableObject
{
	[SerializeField]
	private Sprite Empty;

	[Space(10)]
	[SerializeField]
	private Sprite[] CharacterIcon;
	private int[] CharacterIconHash;

	[Space(10)]
	[SerializeField]
	private Sprite[] ItemsIcon;
	private int[] ItemsIconHash;
	
	/// <summary>
	/// Loop counter shared by all three methods.
	/// </summary>
	private int i;

	public void CreateHash()
	{
		CharacterIconHash = new int[CharacterIcon.Length];
		for (i = 0; i < CharacterIcon.Length; i++)
		{
			CharacterIconHash[i] = CharacterIcon[i].name.GetHashCode();
		}

		ItemsIconHash = new int[ItemsIcon.Length];
		for (i = 0; i < ItemsIcon.Length; i++)
		{
			ItemsIconHash[i] = ItemsIcon[i].name.GetHashCode();
		}
	}

	public Sprite GetCharacterIcon(int hash)
	{
		for (i = 0; i < CharacterIconHash.Length; i++)
		{
			if (CharacterIconHash[i] == hash) return CharacterIcon[i];
		}
		return Empty;
	}

	public Sprite GetItemsIcon(int hash)
	{
		for (i = 0; i < ItemsIconHash.Length; i++)
		{
			if (ItemsIconHash[i] == hash) return ItemsIcon[i];
		}
		return Empty;
	}
}
