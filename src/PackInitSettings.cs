/*
 * Settings for a pack that can be bought: gold and credit counts, prices, flags and a list of item
 * ids, plus a small type holding a win count. Items is created for each instance, and prices stay
 * null until set.
 */
using System.Collections.Generic;

public class PackInitSettings
{
    public string ItemId = string.Empty;
    public string DisplayName = string.Empty;
    public string Description = string.Empty;
    public string PreviewIcon = string.Empty;
    public int GoldsCount = 0;
    public int CreditsCount = 0;
    public bool BuyOneTime = true;
    public bool IsFree = false;
    public int IndexNumber = 0;
    public Dictionary<string, uint> VirtualCurrencyPrices;
    public bool TakeDescFromItems = true;
    public List<string> Items = new List<string>();
}

public class PackTournamentRewardsPrizesSkinsInitSettings
{
    public int Wins = 0;
}
