/*
 * Shows tournament information once. Enabling it clears and persists the show-once flag. Disabling
 * it runs the OnCheckPopups callback a single time, so the caller can move on to the next popup.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentInfoView : PopupView
    {
        public System.Action OnCheckPopups;

        /// <summary>
        /// True only when settings exist, tournament mode is on, and the info flag has not yet been
        /// cleared by an earlier showing.
        /// </summary>
        public bool IsNeedShow
        {
            get
            {
                PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
                if (settings != null)
                {
                    return settings.Tournament.TournamentMode && settings.Tournament.isNeedShowPopupInfo;
                }

                return false;
            }
        }

        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Closing after opening the rewards popup also triggers OnCheckPopups through OnDisable.
        /// </summary>
        public void OnBtnTournamentRewardsClick()
        {
            PopupTournamentRewardsView popTT = PopupManager.Instance.GetRegisteredPopup<PopupTournamentRewardsView>();
            if (popTT != null)
            {
                popTT.gameObject.SetActive(true);
            }

            Close();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
            if (settings != null && settings.Tournament.isNeedShowPopupInfo)
            {
                settings.Tournament.isNeedShowPopupInfo = false;
                PlayFabManager.Instance.SetUserData("Tournament", JsonConvert.SerializeObject(settings.Tournament), true);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // The callback is cleared after it runs, so it fires only on the first hide after it
            // is assigned.
            if (OnCheckPopups != null)
            {
                OnCheckPopups();
                OnCheckPopups = null;
            }
        }
    }
}
