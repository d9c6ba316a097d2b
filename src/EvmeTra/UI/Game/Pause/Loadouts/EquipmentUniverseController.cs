/*
 * Fills the universe picker, where the child item at index i stands for loadout i. One frame after
 * enable, it gives every item up to the shorter of the two lists a click handler and updates the
 * view of each unlocked one. In tournament mode, items outside the unlocked list are hidden, or
 * the single-universe layout is shown instead. Clicking an item asks the loadout controller for an
 * animated preview of that loadout. GetUniverseName supplies the universe name used in the
 * character tile title.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.Equipment;
using System.Collections;
using UnityEngine;

namespace EvmeTra.UI.Game.Pause.Loadouts
{
    public class EquipmentUniverseController : UIController<EquipmentUniverseView>
    {
        /// <summary>
        /// Starts empty so the Length checks work before OnCreate has filled it.
        /// </summary>
        UniverseItem[] items = new UniverseItem[0];

        protected override void OnCreate()
        {
            base.OnCreate();
            // Only active children are collected here; GetUniverseName includes inactive ones when
            // it has to fill the list itself.
            if (items.Length == 0)
            {
                items = GetComponentsInChildren<UniverseItem>();
            }
        }

        public int AvailableUniversesNumber
        {
            get { return items.Length; }
        }

        private IEnumerator FillItems(int currentLoadout)
        {
            yield return null;
            PlayerSettingsData playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // Bounded by both lists, e.g. 3 loadouts and 5 items gives items 0 to 2 a handler;
            // locked loadouts get the handler but no view update.
            for (int i = 0; i < playerSettings.Loadouts.Count && i < items.Length; ++i)
            {
                UniverseItem item = items[i];
                item.OnClickEvent = OnUniverseItemClick;

                if (playerSettings.Loadouts[i].Unlocked)
                {
                    item.UpdateView(i, i == currentLoadout);
                }
            }

            // The multi layout is shown by default, and the tournament check below may switch to
            // the single layout.
            View.multiUniverses.SetActive(true);
            View.singleUniverse.SetActive(false);

            CheckForTournament(playerSettings.Tournament.TournamentMode);
        }

        private void CheckForTournament(bool tournamentMode)
        {
            if (tournamentMode && GameOnManager.CurrentTournamentInfo != null)
            {
                GameOnManager.TournamentMetadata metadata = GameOnManager.CurrentTournamentInfo.metadata;
                if (metadata != null)
                {
                    // More than one unlocked universe hides every item whose index is not in the
                    // list. One or zero switches to the single layout; with exactly one in-range
                    // index, its icon's sprite name is copied to the single preview.
                    if (metadata.unlockedUniverses.Count > 1)
                    {
                        for (int i = 0; i < items.Length; i++)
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
                        View.multiUniverses.SetActive(false);
                        View.singleUniverse.SetActive(true);
                        if (metadata.unlockedUniverses.Count > 0)
                        {
                            int selectedUniverseIndex = metadata.unlockedUniverses[0];
                            if (selectedUniverseIndex < items.Length)
                            {
                                UniverseItem selectedUniverseItem = items[selectedUniverseIndex];
                                PreviewIcon previewIcon = selectedUniverseItem.GetComponentInChildren<PreviewIcon>(true);
                                if (previewIcon != null)
                                {
                                    PreviewIcon singlePreviewIcon = View.singleUniverse.GetComponentInChildren<PreviewIcon>();
                                    if (singlePreviewIcon != null)
                                    {
                                        singlePreviewIcon.UpdateView(previewIcon.GetComponent<UnityEngine.UI.Image>().sprite.name, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        protected override void _OnEnable()
        {
            base._OnEnable();

            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (ps == null)
            {
                return;
            }

            // The controller's preview index is -1 before its first enable, so the saved loadout
            // is used instead.
            int currLoadout = View.EquipmentLoadoutController.CurrentLoadout;
            if (currLoadout < 0)
                currLoadout = ps.CurrentLoadout;

            StartCoroutine(FillItems(currLoadout));
        }

        /// <summary>
        /// Returns the first non-empty name from TryGetUniverseName, or an empty string when no
        /// item matches or there are no items.
        /// </summary>
        public string GetUniverseName(int loadoutID)
        {
            if (items.Length == 0)
            {
                // Fills the list itself, including inactive children, when called before OnCreate
                // has done so.
                items = GetComponentsInChildren<UniverseItem>(true);
            }

            string name = string.Empty;
            foreach (var item in items)
            {
                name = item.TryGetUniverseName(loadoutID);
                if (name != string.Empty)
                {
                    return name;
                }
            }

            return name;
        }

        public void OnUniverseItemClick(int loadoutID, string name)
        {
            // Passes animate as true, so the controller fires its Switch trigger instead of
            // refreshing the tiles at once.
            View.EquipmentLoadoutController.UpdateLoadoutView(loadoutID, true);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
        }
    }
}
