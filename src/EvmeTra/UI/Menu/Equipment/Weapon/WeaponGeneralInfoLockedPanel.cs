/*
 * Fills the locked-weapon panel. After the shared preview and progress texts, it shows the
 * required and current values, passing them as localized parameters when the text has a
 * LocalizationTextUI, and chooses which unlock hint to show.
 */
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    public class WeaponGeneralInfoLockedPanel : WeaponGeneralInfoPanel
    {
        [Header("Locked Panel Specifics")]
        [SerializeField]
        private Text RequiredText;

        [SerializeField]
        private Text CurrentLevelText;

        [SerializeField]
        private GameObject GetInPackButton;

        [SerializeField]
        private GameObject NeedMoreEXP;

        [SerializeField]
        private GameObject TournamentReward;
        
        public void UpdateView(Sprite preview, int curProgress, int maxProgress, bool inPack, bool tournamentReward)
        {
            UpdateView(preview, curProgress, maxProgress);

            LocalizationTextUI locUi = RequiredText.GetComponent<LocalizationTextUI>();
            if (locUi != null)
            {
                locUi.SetParameters(maxProgress);
            }
            else
            {
                RequiredText.text = maxProgress.ToString();
            }

            // Uses the caller's curProgress, not the base class's capped copy, so this text can
            // exceed maxProgress; the field is optional and skipped when unassigned.
            if (CurrentLevelText != null)
            {
                locUi = CurrentLevelText.GetComponent<LocalizationTextUI>();
                if (locUi != null)
                {
                    locUi.SetParameters(curProgress);
                }
                else
                {
                    CurrentLevelText.text = curProgress.ToString();
                }
            }
            
            // The pack button appears only once progress has reached the requirement. inPack with
            // 3 of 5 is treated as not in a pack, so NeedMoreEXP shows unless a tournament reward
            // applies.
            if (inPack && curProgress < maxProgress) //hack
            {
                inPack = false;
            }
            NeedMoreEXP.SetActive(!inPack && !tournamentReward);

            GetInPackButton.SetActive(inPack);

            if (TournamentReward != null)
            {
                TournamentReward.SetActive(tournamentReward);
            }
        }

        public void OnGetInPackButtonClick()
        {
            Debug.Log("TODO WeaponGeneralInfoLockedPanel.OnGetInPackButtonClick()");
        }
    }
}
