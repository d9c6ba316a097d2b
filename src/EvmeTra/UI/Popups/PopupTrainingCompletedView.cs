/*
 * Ends the training with a win or loss view chosen by the "NumOfWins" statistic. Every closing
 * path hides the popup and then runs OnCheckPopups, which is not cleared afterward. The paths
 * differ in whether they mark training completed in the saved progress.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.UI.Menu.Shop;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace EvmeTra.UI.Popups
{
    public class PopupTrainingCompletedView : PopupView
    {
        [SerializeField]
        private GameObject winState;

        [SerializeField]
        private GameObject loseState;

        public Action OnCheckPopups;

        protected override void OnEnable()
        {
            base.OnEnable();

            PlayFabManager playFabManager = PlayFabManager.Instance;
            // Any win count above 0 shows the win state. A missing manager counts as a loss.
            if (playFabManager != null && playFabManager.GetStatistics("NumOfWins") > 0)
            {
                winState.SetActive(true);
                loseState.SetActive(false);
            }
            else
            {
                winState.SetActive(false);
                loseState.SetActive(true);
            }
        }

        /// <summary>
        /// Close this popup view.
        /// </summary>
        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                PlayFabManager playFabManager = PlayFabManager.Instance;
                // Training is marked completed only after at least one win, and only if it was not
                // already set, so the progress data is not written again when nothing changed.
                if (playFabManager != null && playFabManager.GetStatistics("NumOfWins") > 0 && playFabManager.PlayerSettings != null && !playFabManager.PlayerSettings.Progress.TrainingCompleted)
                {
                    playFabManager.PlayerSettings.Progress.TrainingCompleted = true;
                    playFabManager.SetUserData("Progress", JsonConvert.SerializeObject(playFabManager.PlayerSettings.Progress), true);
                }

                gameObject.SetActive(false);

                if (OnCheckPopups != null)
                    OnCheckPopups();
            }
        }

        /// <summary>
        /// Continuing hides the popup without marking training completed.
        /// </summary>
        public void OnContinueButtonClick()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);

                if (OnCheckPopups != null)
                    OnCheckPopups();
            }
        }

        /// <summary>
        /// Skipping marks training completed even with no wins.
        /// </summary>
        public void OnSkipButtonClick()
        {
            if (gameObject.activeSelf)
            {
                PlayFabManager playFabManager = PlayFabManager.Instance;
                if (playFabManager != null && playFabManager.PlayerSettings != null && !playFabManager.PlayerSettings.Progress.TrainingCompleted)
                {
                    playFabManager.PlayerSettings.Progress.TrainingCompleted = true;
                    playFabManager.SetUserData("Progress", JsonConvert.SerializeObject(playFabManager.PlayerSettings.Progress), true);
                }

                gameObject.SetActive(false);

                if (OnCheckPopups != null)
                    OnCheckPopups();
            }
        }
    }
}
