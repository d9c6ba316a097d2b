/*
 * Shows the universe choices on the equipment screen and passes a chosen universe to the loadout
 * controller. The UniverseItem children are collected once in OnCreate. On each enable, every item
 * is shown again and the unlocked ones are refreshed with the current loadout highlighted.
 * Tournament rules may then hide items or replace the list with a single-universe panel. The
 * battle button starts a match through the scene's MainSceneConnection.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
    public class EquipmentUniverseController : UIController<EquipmentUniverseView>
    {
        /// <summary>
        /// Cached child items; index i is matched to loadout i in _OnEnable, CheckForTournament and
        /// GetUniverseName2.
        /// </summary>
        UniverseItem[] items = new UniverseItem[0];

        private GameOnManager gameOnManager = null;
        private MainSceneConnection photonConnection = null;

        protected override void OnCreate()
        {
            base.OnCreate();

            if (items.Length == 0)
            {
                // Only active children are collected here, while the name lookups below pass true
                // to include inactive ones.
                items = GetComponentsInChildren<UniverseItem>();
            }

            photonConnection = transform.root.GetComponent<MainSceneConnection>();
            // Relies on the root carrying MainSceneConnection; GameOnManager may be absent, and
            // CheckForTournament allows for that.
            gameOnManager = photonConnection.GetComponent<GameOnManager>();            
        }

        public int AvailableUniversesNumber
        {
            get
            {
                return items.Length;
            }
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnBtnBattleClickEvent += OnBattleBtn;

            PlayerSettingsData user = PlayFabManager.Instance.PlayerSettings;
            if (user != null)
            {
                // Walks only as far as both lists reach; e.g. 5 loadouts and 4 items handle
                // indices 0 to 3. Locked loadouts still get the click handler but no UpdateView
                // call.
                for (int i = 0; i < user.Loadouts.Count && i < items.Length; ++i)
                {
                    UniverseItem item = items[i];
                    item.OnClickEvent = OnUniverseItemClick;
                    if (user.Loadouts[i].Unlocked)
                    {
                        item.UpdateView(i, i == user.CurrentLoadout);
                    }
                }
            }

            for (int i = 0; i < items.Length; ++i)
            {
                items[i].gameObject.SetActive(true);
            }

            View.Content.SetActive(true);
            View.SingleUniverse.SetActive(false);

            CheckForTournament(user != null && user.Tournament.TournamentMode);
        }

        /// <summary>
        /// Acts only in tournament mode when tournament metadata exists. More than one allowed
        /// universe hides the rest. One or none replaces the list with the single-universe panel,
        /// and with exactly one, that item's icon sprite name is copied to the panel's PreviewIcon.
        /// </summary>
        private void CheckForTournament(bool tournamentMode)
        {
            if (tournamentMode &&
                gameOnManager != null &&
                gameOnManager.currentTournamentInfo != null)
            {
                var metadata = gameOnManager.currentTournamentInfo.metadata;
                if(metadata != null)
                {                    
                    // With more than one allowed universe, the others are hidden. _OnEnable
                    // shows them again before this check runs.
                    if (metadata.unlockedUniverses.Count > 1)
                    {
                        for (int i = 0; i < items.Length; ++i)
                        {
                            UniverseItem item = items[i];
                            if (!metadata.unlockedUniverses.Contains(i))
                            {
                                item.gameObject.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        View.Content.SetActive(false);
                        View.SingleUniverse.SetActive(true); 
                        
                        if(metadata.unlockedUniverses.Count > 0)
                        {
                            int loadout = metadata.unlockedUniverses[0];
                            
                            if (loadout < items.Length)
                            {
                                UniverseItem item = items[loadout];
                                var loadoutIcon = item.GetComponentInChildren<PreviewIcon>(true);
                                if (loadoutIcon != null)
                                {
                                    var singleUniverseIcon = View.SingleUniverse.GetComponentInChildren<PreviewIcon>();
                                    if (singleUniverseIcon != null)
                                    {
                                        singleUniverseIcon.UpdateView(loadoutIcon.GetComponent<Image>().sprite.name, false);
                                    }
                                }
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Asks each item in turn and returns the first non-empty name, or the empty string when no
        /// item supplies one.
        /// </summary>
        public string GetUniverseName(int loadoutID)
        {
            if (items.Length == 0)
            {
                items = GetComponentsInChildren<UniverseItem>(true);
            }

            string value = String.Empty;
            foreach (var item in items)
            {
                value = item.TryGetUniverseName(loadoutID);
                if (value != String.Empty)
                {
                    return value;
                }
            }

            return value;
        }

        /// <summary>
        /// Looks the item up by index instead of asking each item: loadout 2 returns
        /// items[2].UniverseName when at least 3 items exist, and the empty string otherwise.
        /// </summary>
        public string GetUniverseName2(int loadoutID)
        {
            if (items.Length == 0)
            {
                items = GetComponentsInChildren<UniverseItem>(true);
            }

            if (items.Length > loadoutID)
            {
                return items[loadoutID].UniverseName;
            }

            return String.Empty;
        }

        public void OnUniverseItemClick(int loadoutID, string name)
        {
            View.EquipmentLoadoutController.UpdateCurrentLoadoutValue(loadoutID, name);            
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnBattleClickEvent -= OnBattleBtn;
        }

        void OnBattleBtn()
        {
            transform.root.GetComponent<MainSceneConnection>().BattleNow();
        }
    }
}
