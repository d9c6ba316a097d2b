/*
 * Ends a tournament session and returns to career mode. The career button moves the current
 * tournament id into lastTournament, marks results as pending, saves the tournament and possibly
 * loadout data, then sends user data and reloads the active scene.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentFinishedView : PopupView
    {
        [NonSerialized]
        public MainSceneConnection photonConnection;

        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public void OnCareerBtnClick()
        {
            PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
            if (settings != null)
            {
                // An existing lastTournament is kept, so a tournament whose results were not yet
                // shown is not overwritten by a newer one.
                if (!string.IsNullOrEmpty(settings.Tournament.currentTournament) && string.IsNullOrEmpty(settings.Tournament.lastTournament))
                {
                    settings.Tournament.lastTournament = settings.Tournament.currentTournament;
                }

                // PopupTournamentCompletedView sets this back to false when it is enabled.
                GameOnManager.resultsInProcess = true;
                settings.Tournament.currentTournament = string.Empty;

                // Loadouts are saved only when CheckItemsInLoadouts returns true.
                if (PlayFabManager.Instance.PlayFabStore.CheckItemsInLoadouts())
                    PlayFabManager.Instance.SetUserData("Loadouts", JsonConvert.SerializeObject(settings.Loadouts), false);

                PlayFabManager.Instance.SetUserData("Tournament", JsonConvert.SerializeObject(settings.Tournament), false);

                // With a connection, the reload waits behind the game-mode loading screen. In both
                // paths the scene reloads only after SendUserData calls back.
                if (photonConnection != null)
                {
                    photonConnection.ShowGameModeLoading(true);
                    photonConnection.WaitLoading(() => {
                        PlayFabManager.Instance.SendUserData(() =>
                        {
                            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                        });

                    });
                }
                else
                {
                    PlayFabManager.Instance.SendUserData(() =>
                    {
                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                    });
                }
            }
            else
            {
                // Without player settings nothing is saved, and the popup just closes.
                Close();
            }
        }
    }
}
