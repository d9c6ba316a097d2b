/*
 * Serializable player profile. It holds item and weapon states, currency codes, other players'
 * info, and PlayerSettingsData with loadouts, progress, currency balances, device info and
 * tournament state. Newtonsoft.Json supplies the JsonIgnore attribute on TournamentMode, which
 * keeps that derived flag out of JSON. The only real logic is in BMContainerContent: AddContainer
 * replaces the item list only when the container id changes, and RemoveItem deletes one matching
 * entry. No value is checked anywhere here.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// State shared by owned items; WeaponState and ItemState add their own fields on top. Both
/// timestamps start at 0.
/// </summary>
public class BaseItemState
{
    public string SkinUid = string.Empty;
    public int UpgradeLevel = 0;
    public string ItemID = string.Empty;
    public bool Paid = false;
    public bool Assembled = false;
    public bool JustUnlocked = false;
    public int Blueprints = 0;
    public string NewSkinsVersion = string.Empty;
    public double Timestamp = 0.0;
    public double TrialTimestamp = 0.0;  
    public bool CanAccelerateForFree = true;
    public bool WaitingForUpgrade = false;
}

public class WeaponState : BaseItemState
{
    public int GunID = 0;

    public int KillsNumber = 0;
    public int ShotsNumber = 0;
    public int GoodShotsNumber = 0;

    public int MasteryScore = 0;
}

public class ItemState : BaseItemState
{
    public string Type = string.Empty;
    public int Amount = 0;

    public ItemState() { }
    /// <summary>
    /// Runs the empty constructor first, then sets Type. Every other field keeps its initial value.
    /// </summary>
    public ItemState(string type) : this()
    {
        Type = type;
    }
    
}

public class PlayerCurrencyType
{
    /// <summary>
    /// These are static fields, not constants, so any code can reassign these codes while the game
    /// runs.
    /// </summary>
    public static string Credits = "CS";
    public static string Golds = "GD";
}

public class AnotherPlayerInfo
{
    public int CurrentLevel;
    public int Rating;
    public string KillSign = string.Empty;
    public string KillSignColor = string.Empty;
    public string AvatarUrl = string.Empty;
    public string Name = string.Empty;
}

public class RecentPlayer
{
    public string Name = string.Empty;
    public string PlayFabId = string.Empty;
}

public class PlayerSettingsData 
{
	/// <summary>
	/// The previous-value fields start at -1 or as an empty dictionary. ArmorSet itself stays null
	/// until assigned.
	/// </summary>
	public class LoadoutData
	{
		public int PrimaryWeaponID;
		public int PreviosPrimaryWeaponID = -1;
		public bool Unlocked = true;
		public Dictionary<string, string> ArmorSet;
		public Dictionary<string, string> PreviosArmorSet = new Dictionary<string, string>();
		public int Melee = 4;
		public int PreviosMelee = -1;
		public int Grenade = 3;
        public string CustomizationSet = "default_set";
	}
	
	
	public class PlayerProgress
	{
		public int CurrentLevel;
		public long Experience;
		public int Grenades = 10;
		public int MedKits = 10;
		public long TimeInBattle;
		public int WeaponKits;
		public int ArmorKits;
		public int Parts;
        public bool CanRelinkFacebook;
        public bool NicknameChanged;
        public bool TrainingCompleted;
		public DailyBonusData DailyBonus;
		/// <summary>
		/// Created for each instance, so AddContainer and RemoveItem can be called without a null
		/// check on the container. Its Items list can still be null.
		/// </summary>
		public BMContainerContent CurBMContainer = new BMContainerContent();
		/// <summary>
		/// new DateTime() equals DateTime.MinValue, so all three times start at year 1 until they
		/// are set.
		/// </summary>
		public DateTime FreeCrateTime = new DateTime();
		public DateTime FreeCreditsTime = new DateTime();
        public DateTime FreeBMRefreshTime = new DateTime();
        public string KillSign = "image_killsign_00";
        public string KillSignColor = "00D390";
        public float KillSignColorFactor = 0.5f;
        public bool HasNewRecentPlayers;
        public Dictionary<string, bool> LeagueWasOpened = new Dictionary<string, bool>();
        public string tournamentToken = string.Empty;
        public List<RecentPlayer> RecentPlayers = new List<RecentPlayer>();
	}
		
	public class DailyBonusData
	{        
        public int TimeLastRequest = 0;
        public int Day = 0;      
	}

    public class BMContainerContent
    {
        public string ContainerId = string.Empty;
        public List<string> Items;

        /// <summary>
        /// Does nothing when Items is null or lacks the item. List.Remove drops only the first
        /// match, so if the item appears twice, one copy stays.
        /// </summary>
        public void RemoveItem(string item)
        {
            if (Items != null && Items.Contains(item))
            {
                Items.Remove(item);
            }
        }

        /// <summary>
        /// The same id arriving again keeps the current list, so items already removed stay
        /// removed. For example, after AddContainer("a", [x, y]) and RemoveItem(x), calling
        /// AddContainer("a", [x, y]) again leaves [y]. A new id stores the given list by reference,
        /// and storing null is allowed.
        /// </summary>
        public void AddContainer(string containerId, List<string> items)
        {
            if (ContainerId != containerId)
            {
                ContainerId = containerId;
                Items = items;
            }
        }
    }

	public int CurrentLoadout;
	public List<LoadoutData> Loadouts;	
	public Dictionary<string, int> Slots;
    public bool updateNeeded;
	/// <summary>
	/// Backing field for Weapons. The setter accepts any value, including null, and replaces the
	/// empty list created here.
	/// </summary>
	private List<WeaponState> _weapons = new List<WeaponState>();
    public Dictionary<string, ItemState> Items;

	public List<WeaponState> Weapons
	{
		get
		{
			return _weapons;
		}
		set
		{
			_weapons = value;
		}
	}
	public PlayerProgress Progress = new PlayerProgress();
	public Dictionary<string, int> Currency = new Dictionary<string, int>();
    public PlayerInfo Info;

    public class PlayerInfo
    {
        public string CountryCode = string.Empty;
        public string City = string.Empty;
        public string LastDeviceModel = string.Empty;
    }

    public TournamentData Tournament = new TournamentData();

    public class TournamentData
    {
        public string lastTournament = string.Empty;
        public string currentTournament = string.Empty;

        public double dateEnd;
        public long timeInBattle;
        public int winsForSkins;

        public bool isNeedShowPopupInfo = true;

        /// <summary>
        /// Derived from currentTournament and excluded from JSON, so it is never written or read.
        /// It is true whenever currentTournament is neither null nor empty.
        /// </summary>
        [JsonIgnore]
        public bool TournamentMode
        {
            get
            {
                return !String.IsNullOrEmpty(currentTournament);
            }
        }
    }
}
