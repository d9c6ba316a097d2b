/*
 * Shows the player's rating, the league it falls in and progress toward the next league. On each
 * enable it reads the Rating statistic, colours the title, name, bar and icon with the league
 * colour, and sets a localized league title. The bar's fill comes from the league table in the
 * PlayFab settings.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Leaderboards
{
    public class LeagueStatusView : MonoBehaviour
    {
        [SerializeField] private Text title;
        [SerializeField] private Text leagueName;
        [SerializeField] private Image progress;
        [SerializeField] private Image icon;
        [SerializeField] private Text rating;

        private void OnEnable()
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Without a matching league, only the rating text is updated; the colours, title and
            // bar keep their previous values.
            int myRating = PlayFabManager.Instance.GetStatistics("Rating");
            rating.text = myRating.ToString();

            LeagueData currentLeague = PlayFabManager.Instance.TryGetLeague(myRating);
            if (currentLeague != null)
            {
                Color color = bl_ColorHelper.HexToColor(currentLeague.Color);

                var comp = leagueName.GetComponent<LocalizationTextUI>();
                comp.LocalizationKey = "title_league_" + currentLeague.Name.ToLower() + "_xxx";

                title.color = color;
                leagueName.color = color;
                progress.color = color;
                icon.color = color;
                
                progress.fillAmount = 0.9f;

                UpdateLeagueProgress(currentLeague, myRating);
            }
        }


        /// <summary>
        /// The fill is the share of the current league's rating span already covered, scaled to at
        /// most 0.75 of the bar. Example: the current league starts at 1000 and the next at 1500,
        /// so the span ends at 1499; a rating of 1250 gives 250/499 ≈ 0.50, a fill of about 0.376.
        /// The top league fills 0.75, and missing settings leave the fill at 0.
        /// </summary>
        private void UpdateLeagueProgress(LeagueData current, long rating)
        {
            float prg = 0;

            List<List<LeagueData>> leagueRange = null;
            if (!PlayFabManager.Instance.TryGetItemInitSettings<List<LeagueData>>("RangeOfLeague", out leagueRange))
            {
                Debug.LogWarning("LeaguesController._OnEnable() can't load RangeOfLeague");
            }
            else if (leagueRange.Count > 0)
            {
                List<LeagueData> myLeagues = leagueRange[0];
                // Only the first range is searched. If current is not in it, IndexOf returns -1
                // and the first league is used as the next one.
                int leagueIndex = myLeagues.IndexOf(current);
                int maxLeageIndex = leagueIndex + 1;
                if (maxLeageIndex < myLeagues.Count)
                {
                    LeagueData next = myLeagues[maxLeageIndex];
                    long maxRating = next.InitialRating - 1;
                    prg = (float)(rating - current.InitialRating) / (maxRating - current.InitialRating);
                    // Ratings below the league start are clamped to 0; there is no upper clamp.
                    if (prg < 0)
                    {
                        prg = 0;
                    }
                }
                else
                {
                    prg = 1;
                }
            }
            progress.fillAmount = prg * 0.75f;
        }
    }
}
