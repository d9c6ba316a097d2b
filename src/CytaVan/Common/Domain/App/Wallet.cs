/*
 * Exposes the player's items, weapons and progress, which live in
 * PlayFabManager.Instance.PlayerSettings, alongside the weapon and body-part definitions loaded
 * from the PlayFab store. Setters replace data in PlayerSettings and call CommitAndNotify so
 * registered observers see the change. The Push methods then send the same data as JSON user data
 * through PlayFabManager. Blueprint and skin queries join the definitions (GunData, BodyPartItems)
 * with the player state, keeping only items whose LevelToUnlock is at or below
 * Progress.CurrentLevel. Grants go through AddItem and the crate methods, which hand ids, classes
 * and counts to PlayFabStore with optional success and failure callbacks, and a local copy can be
 * saved to or loaded from Wallet.cfg as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using CytaVan.Common.Domain;
using CytaVan.Common.Domain.App;
using CytaVan.Common.Domain.Observer;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;
using UnityEngine;


namespace CytaVan.Common.Domain.App
{
    public class Wallet : DomainObject
    {
        /// <summary>
        /// Invoked with no arguments by SendBuyEvent; nothing fires until something subscribes.
        /// </summary>
        public Action OnBuyEvent;

        /// <summary>
        /// Invoked by PackBuy with the pack id it was given.
        /// </summary>
        public Action<string> OnPackBuyEvent;
        
        /// <summary>
        /// Scratch dictionary that the Weapons getter rebuilds from WeaponStates on every read; it
        /// carries no state between reads.
        /// </summary>
        private Dictionary<string, WeaponState> _weapons;

        /// <summary>
        /// Cache of weapon definitions, filled on the first WeaponInitSettings read and not
        /// refreshed afterwards.
        /// </summary>
        private List<GunInitSettings> _weaponInit;

        /// <summary>
        /// Lookup by ItemID over WeaponInitSettings, rebuilt whenever it is null or empty.
        /// </summary>
        private Dictionary<string, GunInitSettings> _allWeaponInits;

        /// <summary>
        /// Every read goes to the PlayFabManager singleton, so the player-data properties below
        /// keep no copy of their own.
        /// </summary>
        public PlayerSettingsData PlayerSettings { get { return PlayFabManager.Instance.PlayerSettings; } }

        public Dictionary<string, ItemState> Items
        {
            get { return PlayerSettings.Items; }
            // Only replacing the whole dictionary notifies observers; adding to or editing the
            // returned dictionary changes PlayerSettings.Items without any notification.
            set
            {
                PlayerSettings.Items = value;
                CommitAndNotify();
            }
        }

        public List<WeaponState> WeaponStates
        {
            get { return PlayFabManager.Instance.PlayerSettings.Weapons; }
            // Same pattern as Items: a whole-list replacement notifies observers, while edits to
            // the returned list do not.
            set
            {
                PlayFabManager.Instance.PlayerSettings.Weapons = value;
                CommitAndNotify();
            }
        }

        public Dictionary<string, WeaponState> Weapons
        {
            // Builds a new dictionary keyed by ItemID on each read, so each access inside a loop
            // repeats the scan. When two states share an ItemID, the first one in WeaponStates
            // wins. Keys added to the returned dictionary are not written back to WeaponStates.
            get
            {
                _weapons = new Dictionary<string, WeaponState>();
                foreach (var weap in WeaponStates)
                {
                    if (!_weapons.ContainsKey(weap.ItemID))
                        _weapons.Add(weap.ItemID, weap);
                }

                return _weapons;
            }
            // Keys are dropped and only the values are stored, so each WeaponState must carry its
            // own ItemID. The list follows the dictionary's enumeration order, and assigning it
            // through WeaponStates notifies observers.
            set
            {
                List<WeaponState> weaponStates = new List<WeaponState>();
                foreach (var pair in value)
                {
                    weaponStates.Add(pair.Value);
                }
                WeaponStates = weaponStates;
            }
        }

        public List<GunInitSettings> WeaponInitSettings
        {
            get
            {
                // Filled once, so later reads return the same list even if the store's settings
                // change.
                if (_weaponInit == null)
                {
                    _weaponInit = new List<GunInitSettings>();
                    Dictionary<string, List<object>> allItemInitSettings = PlayFabManager.Instance.PlayFabStore.ItemInitSettings;

                    List<object> list;
                    // The indexer throws KeyNotFoundException when the store has no "Weapon"
                    // entry. The typed foreach casts each object to GunInitSettings, so an element
                    // of another type throws InvalidCastException.
                    list = allItemInitSettings["Weapon"];
                    foreach(GunInitSettings initSettingItem in list)
                    {
                        // Null entries in the store list are skipped.
                        if(initSettingItem != null)
                        {
                            _weaponInit.Add(initSettingItem);
                        }
                    }
                }
                return _weaponInit;
            }
        }

        public Dictionary<string, GunInitSettings> AllWeaponInits
        {
            get
            {
                // An empty dictionary counts as not built, so an empty WeaponInitSettings list is
                // rescanned on every read.
                if(_allWeaponInits == null || _allWeaponInits.Count == 0)
                {
                    _allWeaponInits = new Dictionary<string, GunInitSettings>();
                    foreach(GunInitSettings weaponInit in WeaponInitSettings)
                    {
                        // Add throws ArgumentException if two definitions share an ItemID.
                        _allWeaponInits.Add(weaponInit.ItemID, weaponInit);
                    }
                }
                return _allWeaponInits;
            }
        } 

        public PlayerSettingsData.PlayerProgress Progress
        {
            get
            {
                // Returns null rather than throwing when PlayerSettings is missing; the setter
                // dereferences PlayerSettings directly.
                return PlayerSettings != null ? PlayerSettings.Progress : null;
            }
            set
            {
                PlayerSettings.Progress = value;
                CommitAndNotify();
            }
        }

        /// <summary>
        /// Held in the Wallet itself rather than in PlayerSettings, so no Push method sends it; its
        /// setter still notifies observers.
        /// </summary>
        private float _stars;

        public float Stars
        {
            get { return _stars; }
            set
            {
                _stars = value;
                CommitAndNotify();
            }
        }

        /// <summary>
        /// Passed as the delay argument to SetUserDataWDelay by the Push methods.
        /// </summary>
        private float _pushDelaySec = 5.0f;

        private Dictionary<string, BodyPartItem> _bodyPartItems = new Dictionary<string, BodyPartItem>();

        public Dictionary<string, BodyPartItem> BodyPartItems
        {
            get
            {
                // Loads only while the cache is empty; once filled, the definitions are reused for
                // the life of this Wallet.
                if (_bodyPartItems.Count == 0)
                {
                    List<BodyPartItem> bodyPartItems = new List<BodyPartItem>();
                    if (!PlayFabManager.Instance.TryGetItemInitSettings<BodyPartItem>("BodyPartItem", out bodyPartItems))
                    {
                        Debug.LogWarning("LootboxController.Reward() can't load BodyPartItems data");
                    }
                    foreach (var bodyPartItem in bodyPartItems)
                    {
                        // Keyed by Uid; a duplicate Uid makes Add throw ArgumentException.
                        _bodyPartItems.Add(bodyPartItem.Uid, bodyPartItem);
                    }
                }
                return _bodyPartItems;
            }
        }

        private Dictionary<string, GunInitSettings> _gunData = new Dictionary<string, GunInitSettings>();

        public Dictionary<string, GunInitSettings> GunData
        {
            get
            {
                // Unlike BodyPartItems, this is rebuilt from the store on every read. Each loop
                // over GunData therefore queries the store once, and each GunData[id] lookup
                // queries it again.
                List<GunInitSettings> gunInitSettings = new List<GunInitSettings>();
                if (!PlayFabManager.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunInitSettings))
                {
                    Debug.LogWarning("LootboxController.Reward() can't load gunData");
                    // Falling back to an empty list means a failed load yields an empty dictionary
                    // rather than null.
                    gunInitSettings = new List<GunInitSettings>();
                }
                _gunData = new Dictionary<string, GunInitSettings>();
                foreach (var gun in gunInitSettings)
                {
                    // A duplicate ItemID makes Add throw ArgumentException.
                    _gunData.Add(gun.ItemID, gun);
                }

                return _gunData;
            }
        }

        /// <summary>
        /// Fixed at 100 and exposed only through the read-only GoldReward.
        /// </summary>
        private int _goldReward = 100;

        public int GoldReward
        {
            get
            {
                return _goldReward;
            }
        }

        /// <summary>
        /// Fixed at 75 and exposed only through the read-only CreditsReward.
        /// </summary>
        private int _creditsReward = 75;


        public int CreditsReward
        {
            get
            {
                return _creditsReward;
            }
        }

        
        /// <summary>
        /// Json.NET writes the public properties, which read live data through PlayFabManager at
        /// the moment of saving. Id and Commited are left out by their JsonIgnore attributes.
        /// </summary>
        public static void Serialize(Wallet wallet)
        {
            string fileString = JsonConvert.SerializeObject(wallet);
            IOSystem.SaveStrings(Application.persistentDataPath, "Wallet.cfg", fileString, false);
        }

        public static Wallet Deserialize()
        {
            string dataString = string.Empty;
            Wallet wallet = null;

            // Without a saved file a new Wallet is returned instead of null.
            if (IOSystem.IsFileExist(Application.persistentDataPath, Path.GetFileName("Wallet.cfg")))
            {
                dataString = IOSystem.ReadStrings(Application.persistentDataPath, Path.GetFileName("Wallet.cfg"));
                // Replace makes Json.NET build new collections and assign them, instead of adding
                // into the ones the object already returns.
                wallet = JsonConvert.DeserializeObject<Wallet>(dataString, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            else
            {
                wallet = new Wallet();
            }

            return wallet;
        }

        public void OnGetGemsRewardSuccessEvent()
        {
        }

        public void OnGetGemsRewardFailEvent()
        {
        }

        public void OnGetRewardSuccessEvent()
        {
        }

        public void OnGetRewardFailEvent()
        {
        }

        public void SetFacebookReward(int rewardValue)
        {
        }

        public void AddItem(string type, string itemID, int count = 1, string tag = "", Action OnSuccess = null, Action OnFail = null)
        {

            Debug.Log("-------------------AddItem itemID = " + itemID.ToString());
            // A zero count returns before any store call; negative counts are passed through
            // unchanged.
            if (count == 0)
            {
                return;
            }

			// Only Blueprint grants look up the weapon's GunID; other types, and blueprint ids
			// with no weapon state, send -1.
			int gunID = -1;
			if(type == "Blueprint")
			{
                if (Weapons.ContainsKey(itemID))
				    gunID = Weapons[itemID].GunID;
			}
			PlayFabManager.Instance.PlayFabStore.AddItem(type, itemID, gunID, count, tag, OnSuccess, OnFail);
        }

        /// <summary>
        /// Flattens the dropped items into three parallel lists, where index i of each list
        /// describes the same item, then hands them to the store. Zero-count drops are left out of
        /// all three lists so the indices stay aligned. isFree selects AddFreeCrateItems over
        /// AddCrateItems.
        /// </summary>
        public void AddCrateItems(string CrateID, List<CrateOptionItem> DropedItems, bool isFree = false, Action OnSuccess = null, Action OnFail = null)
        {
            Debug.Log("-------------------AddItemsList");
            List<string> crateItemIDs = new List<string>();
            List<string> itemClass = new List<string>();
            List<int> itemCount = new List<int>();

            foreach (CrateOptionItem item in DropedItems)
            {
                int count = item.ItemCount;
                if(count == 0)
                {
                    continue;
                }
                string type = item.ItemType.ToString();
                string crateItemID = item.ItemID;
                // Skin-type drops are sent by SkinID instead of ItemID, while the class string
                // remains the enum name, e.g. "WeaponSkin".
                if(item.ItemType == CratesSlotTypes.Skin || item.ItemType == CratesSlotTypes.WeaponSkin ||  item.ItemType == CratesSlotTypes.ArmorSkin)
                {
                    crateItemID = item.SkinID;
                }
                crateItemIDs.Add(crateItemID);
                itemClass.Add(type);
                itemCount.Add(count);
            }

			if(isFree)
			{
				PlayFabManager.Instance.PlayFabStore.AddFreeCrateItems(CrateID, crateItemIDs, itemClass, itemCount, OnSuccess, OnFail);
			}
			else
			{
				PlayFabManager.Instance.PlayFabStore.AddCrateItems(CrateID, crateItemIDs, itemClass, itemCount, OnSuccess, OnFail);
			}
        }

        /// <summary>
        /// Uses the same flattening as AddCrateItems, but every drop, skins included, is sent by
        /// ItemID, and there is no free variant.
        /// </summary>
        public void AddLeagueCrateItems(string CrateID, List<CrateOptionItem> DropedItems, Action OnSuccess = null, Action OnFail = null)
        {
            List<string> crateItemIDs = new List<string>();
            List<string> itemClass = new List<string>();
            List<int> itemCount = new List<int>();

            foreach (CrateOptionItem item in DropedItems)
            {
                int count = item.ItemCount;
                if (count == 0)
                {
                    continue;
                }
                string type = item.ItemType.ToString();
                string crateItemID = item.ItemID;
                crateItemIDs.Add(crateItemID);
                itemClass.Add(type);
                itemCount.Add(count);
            }

            PlayFabManager.Instance.PlayFabStore.AddLeagueCrateItems(CrateID, crateItemIDs, itemClass, itemCount, OnSuccess, OnFail);
        }

        public void SendBuyEvent()
        {
            if (OnBuyEvent != null)
            {
                OnBuyEvent();
            }
        }

        /// <summary>
        /// Sends the current Items dictionary as JSON under the "Items" key, so it belongs after
        /// the change has been applied.
        /// </summary>
        public void PushItems()
        {
            PlayFabManager.Instance.SetUserDataWDelay("Items", JsonConvert.SerializeObject(Items), _pushDelaySec);
        }

        public void PushWeapons()
        {
            PlayFabManager.Instance.SetUserDataWDelay("Weapons", JsonConvert.SerializeObject(WeaponStates), _pushDelaySec);
        }

        public void PushProgress()
        {
            PlayFabManager.Instance.SetUserDataWDelay("Progress", JsonConvert.SerializeObject(Progress), _pushDelaySec);
        }

        /// <summary>
        /// Items and Progress go through SetUserData without a delay argument, while Weapons still
        /// uses the delayed call with _pushDelaySec.
        /// </summary>
        public void PushAll()
        {
            PlayFabManager.Instance.SetUserData("Items", JsonConvert.SerializeObject(Items));
            PlayFabManager.Instance.SetUserData("Progress", JsonConvert.SerializeObject(Progress));
            PlayFabManager.Instance.SetUserDataWDelay("Weapons", JsonConvert.SerializeObject(WeaponStates), _pushDelaySec);
        }

        /// <summary>
        /// Returns the first blueprint still being collected, checking guns in GunData order and
        /// then body parts. An item qualifies when LevelToUnlock &lt;= Progress.CurrentLevel,
        /// BlueprintsNeeded &gt; 0 and owned blueprints are below that need. For example, with
        /// CurrentLevel 5, a gun with LevelToUnlock 3 and BlueprintsNeeded 10 whose state holds 4
        /// yields that gun's ItemID. Returns string.Empty when nothing qualifies.
        /// </summary>
        public string GetActualBlueprintId()
        {
            foreach (var pair in GunData)
            {
				if(pair.Value.LevelToUnlock <= Progress.CurrentLevel)
				{
					string itemId = pair.Value.ItemID;
					if (pair.Value.BlueprintsNeeded > 0)
					{
						WeaponState weaponState;
						// A weapon with no stored state is compared using a new WeaponState.
						if (!Weapons.TryGetValue(itemId, out weaponState))
						{
							weaponState = new WeaponState();
							Weapons.Add(itemId, weaponState);
						}
						if (weaponState.Blueprints < pair.Value.BlueprintsNeeded)
						{
							return itemId;
						}
					}
				}
            }

            foreach (var pair in BodyPartItems)
            {
				if(pair.Value.LevelToUnlock <= Progress.CurrentLevel)
				{
					string itemId = pair.Value.Uid;
					if (pair.Value.BlueprintsNeeded > 0)
					{
						// A missing body-part state is added straight into PlayerSettings.Items,
						// without CommitAndNotify.
						if (!Items.ContainsKey(itemId))
						{
							Items.Add(itemId, new ItemState());
						}
						if (Items[itemId].Blueprints < pair.Value.BlueprintsNeeded)
						{
							return itemId;
						}
					}
				}
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects every qualifying blueprint instead of only the first, then shuffles the result.
        /// Items with no stored state, or a null state, are skipped rather than created.
        /// </summary>
        public List<string> GetActualBlueprintIds()
        {
            List<string> retBlueprintIDs = new List<string>();
            foreach (var pair in GunData)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.ItemID;
                    if (pair.Value.BlueprintsNeeded > 0)
                    {
                        WeaponState weaponState = null;
                        if (Weapons.TryGetValue(itemId, out weaponState))
                        {
                            if (weaponState != null && weaponState.Blueprints < pair.Value.BlueprintsNeeded)
                            {
                                retBlueprintIDs.Add(itemId);
                            }
                        }
                    }
                }
            }

            foreach (var pair in BodyPartItems)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.Uid;
                    if (pair.Value.BlueprintsNeeded > 0)
                    {
                        ItemState itemState = null;
                        if (Items.TryGetValue(itemId, out itemState))
                        {
                            if (itemState != null && itemState.Blueprints < pair.Value.BlueprintsNeeded)
                            {
                                retBlueprintIDs.Add(itemId);
                            }
                        }
                    }
                }
            }
            // Sorting by a random key per element shuffles the list; a new Random each call makes
            // the order differ between calls.
            System.Random rnd = new System.Random();
            retBlueprintIDs = retBlueprintIDs.OrderBy(itm => rnd.Next()).ToList();

                return retBlueprintIDs;
        }

        /// <summary>
        /// Weapon-only part of GetActualBlueprintIds, with the same level, need and shuffle rules.
        /// </summary>
        public List<string> GetActualWeaponBlueprintIds()
        {
            List<string> retBlueprintIDs = new List<string>();
            foreach (var pair in GunData)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.ItemID;
                    if (pair.Value.BlueprintsNeeded > 0)
                    {
                        WeaponState weaponState = null;
                        if (Weapons.TryGetValue(itemId, out weaponState))
                        {
                            if (weaponState != null && weaponState.Blueprints < pair.Value.BlueprintsNeeded)
                            {
                                retBlueprintIDs.Add(itemId);
                            }
                        }
                    }
                }
            }

            System.Random rnd = new System.Random();
            retBlueprintIDs = retBlueprintIDs.OrderBy(itm => rnd.Next()).ToList();

            return retBlueprintIDs;
        }

        /// <summary>
        /// Body-part-only part of GetActualBlueprintIds, with the same level, need and shuffle
        /// rules.
        /// </summary>
        public List<string> GetActualBodyPartBlueprintIds()
        {
            List<string> retBlueprintIDs = new List<string>();

            foreach (var pair in BodyPartItems)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.Uid;
                    if (pair.Value.BlueprintsNeeded > 0)
                    {
                        ItemState itemState = null;
                        if (Items.TryGetValue(itemId, out itemState))
                        {
                            if (itemState != null && itemState.Blueprints < pair.Value.BlueprintsNeeded)
                            {
                                retBlueprintIDs.Add(itemId);
                            }
                        }
                    }
                }
            }
            System.Random rnd = new System.Random();
            retBlueprintIDs = retBlueprintIDs.OrderBy(itm => rnd.Next()).ToList();

            return retBlueprintIDs;
        }

        /// <summary>
        /// Returns a two-element array of [owned, needed], e.g. [4, 10] for a gun holding 4 of 10
        /// blueprints; guns are searched before body parts. Returns null when the id matches no
        /// definition or the matching item has no stored state.
        /// </summary>
        public int[] GetBlueprintCountById(string BlueprintID)
        {
            int[] retCount = null;
            foreach (var pair in GunData)
            {
                if (BlueprintID == pair.Value.ItemID)
                {
                    WeaponState weaponState = null;
                    if (Weapons.TryGetValue(BlueprintID, out weaponState))
                    {
                        if (weaponState != null)
                        {
                            retCount = new int[2];
                            retCount[0] = weaponState.Blueprints;
                            retCount[1] = pair.Value.BlueprintsNeeded;
                            return retCount;
                        }
                    }
                }
            }

            foreach (var pair in BodyPartItems)
            {
                if (BlueprintID == pair.Value.Uid)
                {
                    ItemState itemState =null;
                    if (Items.TryGetValue(BlueprintID, out itemState))
                    {
                        if (itemState != null)
                        {
                            retCount = new int[2];
                            retCount[0] = itemState.Blueprints;
                            retCount[1] = pair.Value.BlueprintsNeeded;
                            return retCount;
                        }
                    }
                }
            }
            return retCount;
        }

        /// <summary>
        /// Maps each unlocked gun and body part to the skins the player does not own, taking the
        /// owned set from the "Skin" class items in the store inventory. Guns are kept only when
        /// more than one unowned skin remains, body parts when at least one does. A gun with skins
        /// A, B, C and A owned maps to [B, C]; with A and B owned, only [C] remains and the gun is
        /// left out.
        /// </summary>
        public Dictionary<string, List<string>> GetActualSkinIds()
        {
            List<string> playerSkins = new List<string>();

            foreach(var item in PlayFabManager.Instance.PlayFabStore.UserInventory)
            {
                if(item.ItemClass == "Skin")
                {
                    playerSkins.Add(item.ItemId);
                }
            }

            Dictionary<string, List<string>> retSkinIDs = new Dictionary<string, List<string>>();

            foreach (var pair in GunData)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.ItemID;
                    if (pair.Value.Skins.Count > 0)
                    {
                        // Weapons with no state get a new WeaponState entry before their skins are
                        // listed.
                        if (!Weapons.ContainsKey(itemId))
                        {
                            Weapons.Add(itemId, new WeaponState());
                        }

                        List<string> currentItemSkins = new List<string>();

                        foreach(string skinId in pair.Value.Skins)
                        {
                            if(!playerSkins.Contains(skinId))
                            {
                                currentItemSkins.Add(skinId);
                            }
                        }

                        if (currentItemSkins.Count > 1)
                        {
                            retSkinIDs.Add(itemId, currentItemSkins);
                        }
                    }
                }
            }

            foreach (var pair in BodyPartItems)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.Uid;
                    if (pair.Value.Skins.Count > 0)
                    {
                        // Body parts with no state get an empty ItemState added to
                        // PlayerSettings.Items.
                        if (!Items.ContainsKey(itemId)) 
                        {
                            Items.Add(itemId, new ItemState());
                        }

                        List<string> currentItemSkins = new List<string>();

                        foreach (string skinId in pair.Value.Skins)
                        {
                            if (!playerSkins.Contains(skinId))
                            {
                                currentItemSkins.Add(skinId);
                            }
                        }

                        if (currentItemSkins.Count > 0)
                        {
                            retSkinIDs.Add(itemId, currentItemSkins);
                        }
                    }
                }
            }
            return retSkinIDs;
        }

        /// <summary>
        /// Gun-only part of GetActualSkinIds, keeping a weapon only when more than one unowned skin
        /// remains.
        /// </summary>
        public Dictionary<string, List<string>> GetActualWeaponSkinIds()
        {
            List<string> playerSkins = new List<string>();

            foreach (var item in PlayFabManager.Instance.PlayFabStore.UserInventory)
            {
                if (item.ItemClass == "Skin")
                {
                    playerSkins.Add(item.ItemId);
                }
            }

            Dictionary<string, List<string>> retSkinIDs = new Dictionary<string, List<string>>();

            foreach (var pair in GunData)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.ItemID;
                    if (pair.Value.Skins.Count > 0)
                    {
                        if (!Weapons.ContainsKey(itemId))
                        {
                            Weapons.Add(itemId, new WeaponState());
                        }

                        List<string> currentItemSkins = new List<string>();

                        foreach (string skinId in pair.Value.Skins)
                        {
                            if (!playerSkins.Contains(skinId))
                            {
                                currentItemSkins.Add(skinId);
                            }
                        }

                        if (currentItemSkins.Count > 1)
                        {
                            retSkinIDs.Add(itemId, currentItemSkins);
                        }
                    }
                }
            }

            return retSkinIDs;
        }

        /// <summary>
        /// Returns every unowned skin of one weapon with no minimum count. The list is empty when
        /// the weapon is unknown, still locked or has no skins.
        /// </summary>
        public List<string> GetActualSkinIdsByWeaponId(string weaponId)
        {
            List<string> retSkinIds = new List<string>();
            List<string> playerSkins = new List<string>();
            foreach (var item in PlayFabManager.Instance.PlayFabStore.UserInventory)
            {
                if (item.ItemClass == "Skin")
                {
                    playerSkins.Add(item.ItemId);
                }
            }

            foreach (var pair in GunData)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.ItemID;
                    if (weaponId != itemId)
                    {
                        continue;
                    }
                    if (pair.Value.Skins.Count > 0)
                    {
                        if (!Weapons.ContainsKey(itemId))
                        {
                            Weapons.Add(itemId, new WeaponState());
                        }

                        foreach (string skinId in pair.Value.Skins)
                        {
                            if (!playerSkins.Contains(skinId))
                            {
                                retSkinIds.Add(skinId);
                            }
                        }
                    }
                }
            }
            return retSkinIds;
        }


        /// <summary>
        /// The first weapon state with this GunID decides the result through its Assembled flag,
        /// even if a later state with the same GunID differs. Returns false when no state matches.
        /// </summary>
        public bool HaveWeaponById(int GunID)
        {
            foreach (var itemState in PlayerSettings.Weapons)
            {
                if(itemState.GunID == GunID)
                {
                    return itemState.Assembled;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the store inventory rather than WeaponStates, so any inventory item with this
        /// ItemId counts, whatever its class.
        /// </summary>
        public bool HaveWeaponByItemId(string ItemID)
        {
            foreach (var itemState in PlayFabManager.Instance.PlayFabStore.UserInventory)
            {
                if (itemState.ItemId == ItemID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Body-part part of GetActualSkinIds, keeping entries that have at least one unowned skin.
        /// </summary>
        public Dictionary<string, List<string>> GetActualBodyPartSkinIds()
        {
            List<string> playerSkins = new List<string>();

            foreach (var item in PlayFabManager.Instance.PlayFabStore.UserInventory)
            {
                if (item.ItemClass == "Skin")
                {
                    playerSkins.Add(item.ItemId);
                }
            }

            Dictionary<string, List<string>> retSkinIDs = new Dictionary<string, List<string>>();

            foreach (var pair in BodyPartItems)
            {
                if (pair.Value.LevelToUnlock <= Progress.CurrentLevel)
                {
                    string itemId = pair.Value.Uid;
                    if (pair.Value.Skins.Count > 0)
                    {
                        if (!Items.ContainsKey(itemId))
                        {
                            Items.Add(itemId, new ItemState());
                        }

                        List<string> currentItemSkins = new List<string>();

                        foreach (string skinId in pair.Value.Skins)
                        {
                            if (!playerSkins.Contains(skinId))
                            {
                                currentItemSkins.Add(skinId);
                            }
                        }

                        if (currentItemSkins.Count > 0)
                        {
                            retSkinIDs.Add(itemId, currentItemSkins);
                        }
                    }
                }
            }
            return retSkinIDs;
        }

        /// <summary>
        /// Reverse lookup from a skin to the item that lists it, ignoring unlock level. Guns are
        /// checked first, so a skin listed under both a gun and a body part resolves to the gun.
        /// Returns string.Empty when no item lists it.
        /// </summary>
        public string GetItemIdBySkinId(string SkinId)
        {
            string itemID = string.Empty;
            foreach (var pair in GunData)
            {
                string itemId = pair.Value.ItemID;
                if (pair.Value.Skins.Count > 0)
                {
                    foreach (string skinId in pair.Value.Skins)
                    {
                        if (SkinId == skinId)
                        {
                            return itemId;
                        }
                    }
                }
            }

            foreach (var pair in BodyPartItems)
            {
                string itemId = pair.Value.Uid;
                if (pair.Value.Skins.Count > 0)
                {
                    foreach (string skinId in pair.Value.Skins)
                    {
                        if (SkinId == skinId)
                        {
                            return itemId;
                        }
                    }
                }
            }
            return itemID;
        }


        /// <summary>
        /// PushAll runs as soon as AddItem returns, without waiting for the store's success
        /// callback, and no callbacks are passed.
        /// </summary>
        public void AddAndPushItem(string type, string itemID, int count = 1)
        {
            AddItem(type, itemID, count);
            PushAll();
        }

        /// <summary>
        /// Only weapons are checked, so body parts always give false. An id present in Weapons must
        /// also be in GunData, or the indexer throws KeyNotFoundException.
        /// </summary>
        public bool EnoughBlueprints(string itemID)
        {
            if (Weapons.ContainsKey(itemID))
            {
                bool hasEnough = Weapons[itemID].Blueprints >= GunData[itemID].BlueprintsNeeded;
                return hasEnough;
            }
            return false;
        }

        /// <summary>
        /// True when no unlocked item is still short of blueprints, because GetActualBlueprintId
        /// then returns string.Empty.
        /// </summary>
        public bool EnoughBlueprints()
        {
            return GetActualBlueprintId() == string.Empty;
        }
        /// <summary>
        /// Clamps a grant so that owned plus granted does not exceed the need. Items is checked
        /// before Weapons, and unknown ids return the count unchanged. For example, 7 owned of 10
        /// needed with curCount 5 gives 3; with 12 already owned, the result is 10 - 12 = -2.
        /// </summary>
        public int CapBlueprintsCount(int curCount, string itemID)
        {
            if (Items.ContainsKey(itemID))
            {
                int currentCount = Items[itemID].Blueprints;
                // An id in Items must also be a BodyPartItems key, or this indexer throws
                // KeyNotFoundException.
                int needCount = BodyPartItems[itemID].BlueprintsNeeded;
                if(currentCount + curCount > needCount)
                {
                    return needCount - currentCount;
                }
                return curCount;
            }
            else if (Weapons.ContainsKey(itemID))
            {
                int currentCount = Weapons[itemID].Blueprints;
                int needCount = GunData[itemID].BlueprintsNeeded;
                if (currentCount + curCount > needCount)
                {
                    return needCount - currentCount;
                }
                return curCount;
            }
            return curCount;
        }

        public void PackBuy(string id)
        {
            if(OnPackBuyEvent != null )
            {
                OnPackBuyEvent(id);
            }
            
        }
    }
}
