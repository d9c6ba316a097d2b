/*
 * Settings for a kill sign item: unlock level, prices keyed by currency, identifiers, a preview
 * icon and a pack flag.
 */
using System.Collections.Generic;

public class KillsignInitSettings
{
    public int LevelToUnlock = 0;
    public Dictionary<string, uint> VirtualCurrencyPrices;
    public string ItemID = string.Empty;
    public string PreviewIcon = string.Empty;
	public string UniverseName = string.Empty;
    public bool InPack = false;
}
