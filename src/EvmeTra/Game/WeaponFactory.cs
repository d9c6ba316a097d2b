/*
 * Maps weapon keys to Unity Resources paths and loads those assets lazily, caching each loaded
 * object in one shared dictionary. The static constructor builds the key table and then loads the
 * JSON gun settings through the same lookup, so the table must be complete before that call. The
 * typed getters, GetGunByType and GetGunSettings all go through GetPrefab. Preview sprites are
 * kept in that same cache under their raw key, and Clear empties it so the next request reloads
 * from Resources.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace EvmeTra.Game
{
    public static class WeaponFactory
    {
        /// <summary>
        /// Key to Resources path, filled once in the static constructor and never changed
        /// afterwards.
        /// </summary>
        static Dictionary<string, string> _stringResourcesPath;
        /// <summary>
        /// Cache of loaded assets, shared by GetPrefab and GetPreviewGunSprite.
        /// </summary>
        static Dictionary<string, Object> _loadedPrefab;
        static string previewPath = "Textures/GUI/Images_Items/";

        static WeaponFactory()
        {
            _loadedPrefab = new Dictionary<string, Object>();
            _stringResourcesPath = new Dictionary<string, string>();

            // Each folder prefix yields one full set of weapon keys. The empty prefix yields the
            // plain "gun_N" keys used by GetGun.
            string[] typePath = { string.Empty, "Network/", "Preview/", "AI/" };
            string basePath = @"Prefabs/Weapons/{0}";

            foreach (var type in typePath)
            {
                // Drops the trailing slash and lowercases the rest to make the key prefix. For
                // example, "Network/" becomes "network", so "gun_3" is registered as
                // "networkgun_3" with the path "Prefabs/Weapons/Network/Grenade". "AI/" becomes
                // "ai", and the empty prefix stays empty.
                string tg = type == string.Empty ? string.Empty : type.Substring(0, type.Length - 1).ToLower();

                // Dictionary.Add throws on a repeated key, so a key used twice in this list would
                // make the type initializer fail. Every later use of WeaponFactory would then
                // throw.
                _stringResourcesPath.Add(tg + "gun_3", string.Format(basePath, (type + "Grenade")));
                _stringResourcesPath.Add(tg + "gun_38", string.Format(basePath, (type + "Medikit")));
                _stringResourcesPath.Add(tg + "gun_4", string.Format(basePath, (type + "AS_Knife_001")));
                _stringResourcesPath.Add(tg + "gun_12", string.Format(basePath, (type + "AS_Machete_001")));
                _stringResourcesPath.Add(tg + "gun_24", string.Format(basePath, (type + "AS_Katana_001")));
                _stringResourcesPath.Add(tg + "gun_0", string.Format(basePath, (type + "AS_Pistols_001")));
                _stringResourcesPath.Add(tg + "gun_15", string.Format(basePath, (type + "AS_Pistols_002")));
                _stringResourcesPath.Add(tg + "gun_18", string.Format(basePath, (type + "AS_Pistols_003")));
                _stringResourcesPath.Add(tg + "gun_1", string.Format(basePath, (type + "AS_Rifle_001")));
                _stringResourcesPath.Add(tg + "gun_16", string.Format(basePath, (type + "AS_Rifle_002")));
                _stringResourcesPath.Add(tg + "gun_19", string.Format(basePath, (type + "AS_Rifle_003")));
                _stringResourcesPath.Add(tg + "gun_2", string.Format(basePath, (type + "AS_ShotGun_001")));
                _stringResourcesPath.Add(tg + "gun_17", string.Format(basePath, (type + "AS_ShotGun_002")));
                _stringResourcesPath.Add(tg + "gun_20", string.Format(basePath, (type + "AS_ShotGun_003")));
                _stringResourcesPath.Add(tg + "gun_8", string.Format(basePath, (type + "Divergent_Knife_001")));
                _stringResourcesPath.Add(tg + "gun_13", string.Format(basePath, (type + "Divergent_Baton_001")));
                _stringResourcesPath.Add(tg + "gun_14", string.Format(basePath, (type + "Divergent_Baton_002")));
                _stringResourcesPath.Add(tg + "gun_5", string.Format(basePath, (type + "Divergent_Pistols_001")));
                _stringResourcesPath.Add(tg + "gun_9", string.Format(basePath, (type + "Divergent_Pistols_002")));
                _stringResourcesPath.Add(tg + "gun_11", string.Format(basePath, (type + "Divergent_Pistols_003")));
                _stringResourcesPath.Add(tg + "gun_6", string.Format(basePath, (type + "Divergent_Rifle_001")));
                _stringResourcesPath.Add(tg + "gun_10", string.Format(basePath, (type + "Divergent_Rifle_002")));
                _stringResourcesPath.Add(tg + "gun_7", string.Format(basePath, (type + "Divergent_Rifle_003")));
                _stringResourcesPath.Add(tg + "gun_34", string.Format(basePath, (type + "AVED_Knuckles")));
                _stringResourcesPath.Add(tg + "gun_25", string.Format(basePath, (type + "AVED_Saw_001")));
                _stringResourcesPath.Add(tg + "gun_26", string.Format(basePath, (type + "AVED_Saw_002")));
                _stringResourcesPath.Add(tg + "gun_27", string.Format(basePath, (type + "AVED_Saw_003")));
                _stringResourcesPath.Add(tg + "gun_35", string.Format(basePath, (type + "AVED_Ash_EvilHand_001")));
                _stringResourcesPath.Add(tg + "gun_36", string.Format(basePath, (type + "AVED_Ash_MechHand_001")));
                _stringResourcesPath.Add(tg + "gun_37", string.Format(basePath, (type + "AVED_Ash_SlashyHand_001")));
                _stringResourcesPath.Add(tg + "gun_21", string.Format(basePath, (type + "AVED_Boomstick_001")));
                _stringResourcesPath.Add(tg + "gun_22", string.Format(basePath, (type + "AVED_Boomstick_002")));
                _stringResourcesPath.Add(tg + "gun_23", string.Format(basePath, (type + "AVED_Boomstick_003")));
                _stringResourcesPath.Add(tg + "gun_44", string.Format(basePath, (type + "AVED_Boomstick_004")));
                _stringResourcesPath.Add(tg + "gun_31", string.Format(basePath, (type + "AVED_Hammer_001")));
                _stringResourcesPath.Add(tg + "gun_32", string.Format(basePath, (type + "AVED_Cleaver_001")));
                _stringResourcesPath.Add(tg + "gun_33", string.Format(basePath, (type + "AVED_Axe_001")));
                _stringResourcesPath.Add(tg + "gun_39", string.Format(basePath, (type + "AVED_Pistols_001")));
                _stringResourcesPath.Add(tg + "gun_40", string.Format(basePath, (type + "AVED_Pistols_002")));
                _stringResourcesPath.Add(tg + "gun_41", string.Format(basePath, (type + "AVED_Pistols_003")));
                _stringResourcesPath.Add(tg + "gun_42", string.Format(basePath, (type + "AVED_Pistols_004")));
                _stringResourcesPath.Add(tg + "gun_28", string.Format(basePath, (type + "AVED_Rifle_001")));
                _stringResourcesPath.Add(tg + "gun_29", string.Format(basePath, (type + "AVED_Rifle_002")));
                _stringResourcesPath.Add(tg + "gun_30", string.Format(basePath, (type + "AVED_Rifle_003")));
                _stringResourcesPath.Add(tg + "gun_43", string.Format(basePath, (type + "AVED_Rifle_004")));
                _stringResourcesPath.Add(tg + "gun_45", string.Format(basePath, (type + "JW_Knife_001")));
                _stringResourcesPath.Add(tg + "gun_48", string.Format(basePath, (type + "JW_Knife_002")));
                _stringResourcesPath.Add(tg + "gun_51", string.Format(basePath, (type + "JW_Knife_003")));
                _stringResourcesPath.Add(tg + "gun_46", string.Format(basePath, (type + "JW_Pistols_001")));
                _stringResourcesPath.Add(tg + "gun_49", string.Format(basePath, (type + "JW_Pistols_002")));
                _stringResourcesPath.Add(tg + "gun_52", string.Format(basePath, (type + "JW_Pistols_003")));
                _stringResourcesPath.Add(tg + "gun_47", string.Format(basePath, (type + "JW_Rifle_001")));
                _stringResourcesPath.Add(tg + "gun_50", string.Format(basePath, (type + "JW_Rifle_002")));
                _stringResourcesPath.Add(tg + "gun_53", string.Format(basePath, (type + "JW_Rifle_003")));
            }

            // This entry points at a TextAsset rather than a prefab. It is the only key that has
            // no prefixed variants.
            _stringResourcesPath.Add("gun_settings", "Configs/Weapons");

            // Runs last because it looks up "gun_settings" through GetPrefab, which needs the
            // table filled above.
            GetGunSettings();
        }

        /// <summary>
        /// Returns null after logging if the key is unknown. On a cache miss it loads from
        /// Resources and caches the result only when the load succeeds, so a missing asset is
        /// retried on every call.
        /// </summary>
        static Object GetPrefab(string key)
        {
            if (!_stringResourcesPath.ContainsKey(key))
            {
                Debug.Log(string.Format("UnitFactory does not have string key {0}", key));
                return null;
            }

            if (!_loadedPrefab.ContainsKey(key))
            {
                var path = _stringResourcesPath[key];
                var prefabObject = Resources.Load(path);
                if (prefabObject != null)
                {
                    _loadedPrefab[key] = prefabObject;
                    return prefabObject;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return _loadedPrefab[key];
            }
        }

        /// <summary>
        /// Parsed settings. It is left untouched by Clear, so it stays cached once loaded.
        /// </summary>
        private static List<GunInitSettings> settings;

        /// <summary>
        /// After a successful parse, the same list instance is returned to every caller. If the
        /// asset is missing or not a TextAsset, this returns null and tries again on the next call.
        /// </summary>
        public static List<GunInitSettings> GetGunSettings()
        {
            if (settings != null)
            {
                return settings;
            }

            var settingsAsset = GetPrefab("gun_settings") as TextAsset;

            if (settingsAsset != null)
            {
                // Parses the asset text as a JSON array of GunInitSettings.
                settings = JsonConvert.DeserializeObject<List<GunInitSettings>>(settingsAsset.text);
            }

            return settings;
        }

        /// <summary>
        /// The key is used as a file name under previewPath, not as a key in the path table. The
        /// result is cached even when the load returns null, so a missing sprite is not reloaded
        /// until Clear runs.
        /// </summary>
        public static Sprite GetPreviewGunSprite(string key)
        {
            if(string.IsNullOrEmpty(key)) 
            {
                Debug.Log("Key can not be null");
                return null;
            }

            if (!_loadedPrefab.ContainsKey(key))
            {
                _loadedPrefab[key] = Resources.Load<Sprite>(previewPath + key);
            }

            // Entries stored by GetPrefab under the same key are not Sprites, so this cast would
            // give null for them.
            return _loadedPrefab[key] as Sprite;
        }

        /// <summary>
        /// Builds the key as "previewgun_" plus the id. For example, id 5 gives "previewgun_5",
        /// which maps to "Prefabs/Weapons/Preview/Divergent_Pistols_001".
        /// </summary>
        public static GameObject GetPreviewGun(int GunID)
        {
            return GetPrefab("previewgun_" + GunID) as GameObject;
        }

        /// <summary>
        /// Builds the key as "networkgun_" plus the id, for example "networkgun_0", which maps to
        /// "Prefabs/Weapons/Network/AS_Pistols_001".
        /// </summary>
        public static GameObject GetNetworkGun(int GunID)
        {
            return GetPrefab("networkgun_" + GunID) as GameObject;
        }

        /// <summary>
        /// Builds the key as "aigun_" plus the id. An id with no entry logs and returns null.
        /// </summary>
        public static GameObject GetAIGun(int GunID)
        {
            return GetPrefab("aigun_" + GunID) as GameObject;
        }


        /// <summary>
        /// Builds the key as "gun_" plus the id, which points at the base prefab folder with no
        /// prefix.
        /// </summary>
        public static GameObject GetGun(int GunID)
        {
            return GetPrefab("gun_" + GunID) as GameObject;
        }

        /// <summary>
        /// Loads and caches assets key by key until one has a bl_Gun of the wanted type. That can
        /// load every entry, including the Network, Preview and AI variants. It returns the first
        /// match in the dictionary's enumeration order, and the result is a component on the loaded
        /// asset, not on a spawned instance.
        /// </summary>
        public static bl_Gun GetGunByType(bl_Gun.weaponType type)
        {
            foreach (var item in _stringResourcesPath)
            {
                var prefab = GetPrefab(item.Key) as GameObject;
                // The "gun_settings" TextAsset, and any path that fails to load, casts to null
                // here and is skipped.
                if (prefab == null) continue;

                var gun = prefab.GetComponent<bl_Gun>();
                if (gun != null && gun.typeOfGun == type)
                {
                    return gun;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the asset cache is emptied. The key table and the parsed settings stay, so later
        /// calls reload assets on demand.
        /// </summary>
        public static void Clear()
        {
            _loadedPrefab.Clear();
        }
    }
}
