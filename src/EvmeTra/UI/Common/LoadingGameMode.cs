/*
 * Activates itself and shows the tournament or the career loading visual, chosen by the player's
 * tournament-mode flag.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace EvmeTra.UI.Common
{
    public class LoadingGameMode : MonoBehaviour
    {
        [SerializeField] private GameObject careerGO;
        [SerializeField] private GameObject tournamentGO;

        private bool isTournament;

        public void ShowLoading()
        {
            gameObject.SetActive(true);

            PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // When player settings are not loaded yet, the flag counts as false, so the career
            // visual is shown.
            isTournament = data != null && data.Tournament.TournamentMode;
            careerGO.SetActive(!isTournament);
            tournamentGO.SetActive(isTournament);
        }
    }
}
