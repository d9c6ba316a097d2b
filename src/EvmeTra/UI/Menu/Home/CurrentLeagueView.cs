/*
 * Shows the player's current league: its localized name, its color on the name and icon, and the
 * "Rating" statistic. It draws once in Start and again whenever the MainSceneConnection's
 * player-settings storage raises OnDataLoaded, subscribing only while enabled. Awake caches that
 * connection from the root object, and OnEnable and OnDisable rely on it.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Home {
  public class CurrentLeagueView : MonoBehaviour {
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private Text leagueName;
    [SerializeField]
    private Text ratingText;
    [SerializeField, TextArea(1, 5)]
    private string leagueNameFormat = "CURRENT LEAGUE \n{0}";

    private MainSceneConnection photonConnection;

    private void UpdateView(PlayerSettingsData playerSettings) {
      if(playerSettings != null) {
        // Nothing changes when settings are null or no league is returned.
        var league = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetLeague(-1);
        if(league != null) {
          ratingText.text = DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("Rating").ToString();
          var color = bl_ColorHelper.HexToColor(league.Color);
          if(leagueName != null) {
            // Example: a league named "Gold" yields the key "title_league_gold_xxx"; the Text
            // needs a LocalizationTextUI component.
            leagueName.GetComponent<LocalizationTextUI>().LocalizationKey = "title_league_" + league.Name.ToLower() + "_xxx";
            leagueName.color = color;
          }
          if(iconImage != null) {
            iconImage.color = color;
          }
        }
      }
    }

    private void Awake() {
      // Awake runs before OnEnable, so the connection is set before the subscription.
      photonConnection = transform.root.GetComponent<MainSceneConnection>();
    }

    private void Start() {
      UpdateView(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings);
    }

    private void OnEnable() {
      photonConnection._playerSettingsStorage.OnDataLoaded += UpdateView;
    }

    private void OnDisable() {
      photonConnection._playerSettingsStorage.OnDataLoaded -= UpdateView;
    }
  }
}
