/*
 * Drives the experience and league sections of the match-results screen from the PlayFabManager
 * player data. UpdateEXP fills the level labels and animates the progress bar through
 * UpdateProgressScrollValue. UpdateBonuses counts the match and total experience up with
 * ExpAnimation and switches the boost and ad-bonus widgets. UpdateLeagueView recolours the league
 * widgets, sets the league fill through UpdateLeagueProgress and counts the rating change with
 * LeagueLocalRatingAnimation. A level or league change is detected only once per view: that first
 * call shows the pre-match level or league and starts an animation coroutine, and the coroutine
 * clears the pending flag so later calls show current values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvmeTra.UI.Menu.Leagues;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils;
using Newtonsoft.Json;

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsExperienceView : UIView
    {
        /// <summary>
        /// Raised by OnBtnDoubleExpClick when it has subscribers.
        /// </summary>
        public Action OnBtnDoubleExpClickEvent;

        public Text LeagueName;
        public Text LeaguePosRatingText;
        public Text LeagueNegRatingText;
        public Text LeagueTotalRatingText;
        public LeagueInfoUpdater NewLeagueAnimator;
        public GameObject LeagueBgVictory;
        public GameObject LeagueBgDefeat;
        [Header("League")]
        public List<Text> LeagueTextColors = new List<Text>();
        public List<Image> LeagueImageColors = new List<Image>();
        public Image ProgressImage;

        [Header("EXP")]
        public Text CurTotalProgressText;
        public Text NeededTotalProgressText;
        public Text CurLevelText;
        public Text NextLevelText;
        public Text CurProgressText;
        public Scrollbar progressBar;
        public GameObject BtnDoubleExp;
        public LeagueInfoUpdater NewLevelAnimator;

        [Header("Bonuses")]
        public Text MatchBonusText;
        public GameObject Boost;
        public GameObject BoostInactive;
        public Text BoostBonusText;
        public GameObject Advertising;
        public GameObject AdvertisingInactive;
        public Text AdvertisingBonusText;
        public GameObject AdvertisingDisabled;

        /// <summary>
        /// Each ...Updated flag marks a change as already detected so it is never detected twice.
        /// The matching ...UpdateNeeded flag stays true from detection until the animation
        /// coroutine starts. While it is true the view shows pre-match values.
        /// </summary>
        private bool leagueInfoUpdateNeeded;
        private bool leagueInfoUpdated;
        private bool expInfoUpdateNeeded;
        private bool expInfoUpdated;

        /// <summary>
        /// Loaded on the first UpdateBonuses call, so the DoubleExpData property returns null
        /// before that call.
        /// </summary>
        private DoubleExpData doubleExpData;

        public DoubleExpData DoubleExpData
        {
            get { return doubleExpData; }
        }

        /// <summary>
        /// Both flags are cleared after the first update of their section, so only that first
        /// update plays the count-up from zero.
        /// </summary>
        private bool animateExp = true;
        private bool animateLeague = true;

        /// <summary>
        /// Returns the current total experience, or 0 when no player settings are loaded. The delay
        /// is forwarded to the progress-bar coroutine.
        /// </summary>
        public long UpdateEXP(long oldEXP, int oldLevel, float delay = 1.2f)
        {
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                if (!expInfoUpdated)
                    if (oldLevel != playerSettings.Progress.CurrentLevel)
                    {
                        expInfoUpdated = true;
                        expInfoUpdateNeeded = true;
                    }

                // While a level-up is pending, the old level is shown so the bar can finish
                // filling it. For example, oldLevel 4 with current level 5 gives labels "04" and
                // "05" and a bar filled to 1.
                var curProgressLevel = expInfoUpdateNeeded ? oldLevel : playerSettings.Progress.CurrentLevel;
                var curProgressTotal = (long)playerSettings.Progress.Experience;

                // The next-level label is capped at 100.
                var levelMinScore = Mathf.Min(curProgressLevel + 1, 100);

                // "D2" pads to two digits, so 7 becomes "07".
                CurLevelText.text = curProgressLevel.ToString("D2");
                NextLevelText.text = levelMinScore.ToString("D2");

                var scores = new List<long>();
                // scores[0] is used as the start of the shown level and scores[1] as its end and
                // as the needed-total label.
                if (PlayFabManager.Instance.TryGetScoresToLevelUp(new[] { curProgressLevel, levelMinScore }, ref scores))
                {
                    NeededTotalProgressText.text = scores[1].ToString();

                    var dif = scores[1] - scores[0];
                    // Both ends are clamped to 0..1. For example, scores 1000 and 2000 with oldEXP
                    // 1250 and current experience 1800 give start 0.25 and end 0.8.
                    var start = Mathf.Clamp01((oldEXP - scores[0]) / (float)dif);
                    var end = Mathf.Clamp01((curProgressTotal - scores[0]) / (float)dif);

                    StartCoroutine(UpdateProgressScrollValue(progressBar, start,
                            expInfoUpdateNeeded ? 1f : end, delay));
                }

                CurTotalProgressText.text = curProgressTotal.ToString();

                // The coroutine clears expInfoUpdateNeeded before its first yield, so the next
                // UpdateEXP already shows the new level.
                if (expInfoUpdateNeeded)
                    StartCoroutine(PlayNewLevelAnimation(true));

                return playerSettings.Progress.Experience;
            }

            return 0;
        }

        /// <summary>
        /// Clears the pending flag at once, then fires the animator's Upgrade trigger after 3
        /// seconds.
        /// </summary>
        private IEnumerator PlayNewLevelAnimation(bool upgrade)
        {
            expInfoUpdateNeeded = false;
            yield return new WaitForSeconds(3.0f);

            NewLevelAnimator.Animator.SetTrigger("Upgrade");
        }

        /// <summary>
        /// The first phase counts MatchBonusText and CurProgressText from 0 to exp in steps of 100,
        /// then 10, then 1, so large numbers finish quickly. For exp 257 it shows 0, 100, 200, 210
        /// … 250, 251 … 257. The second phase continues only CurProgressText from exp toward add in
        /// the same stepped way.
        /// </summary>
        private IEnumerator ExpAnimation(int exp, int add)
        {
            var shown = 0;
            // animateExp is read before the first yield, and StartCoroutine runs the routine up to
            // that point at once. So the first UpdateBonuses call still sees true even though it
            // clears the flag right after starting the routine.
            if (animateExp)
            {
                MatchBonusText.text = "" + 0;
                CurProgressText.text = "" + 0;
                yield return new WaitForSeconds(1.2f);

                if (exp > 100)
                {
                    while (shown <= exp - 100)
                    {
                        MatchBonusText.text = "" + shown;
                        CurProgressText.text = MatchBonusText.text;
                        yield return new WaitForSeconds(0.01f);
                        shown += 100;
                    }
                }

                if (exp > 10)
                {
                    while (shown <= exp - 10)
                    {
                        MatchBonusText.text = "" + shown;
                        CurProgressText.text = MatchBonusText.text;
                        yield return new WaitForSeconds(0.05f);
                        shown += 10;
                    }
                }

                while (shown <= exp)
                {
                    MatchBonusText.text = "" + shown;
                    CurProgressText.text = MatchBonusText.text;
                    yield return new WaitForSeconds(0.1f);
                    shown++;
                }
            }
            else
                yield return new WaitForSeconds(0.8f);

            var dif = add - exp;
            shown = exp;
            if (dif > 100)
            {
                while (shown <= add - 100)
                {
                    CurProgressText.text = "" + shown;
                    yield return new WaitForSeconds(0.01f);
                    shown += 100;
                }
            }

            if (dif > 10)
            {
                while (shown <= add - 10)
                {
                    CurProgressText.text = "" + shown;
                    yield return new WaitForSeconds(0.05f);
                    shown += 10;
                }
            }

            while (shown <= add)
            {
                CurProgressText.text = "" + shown;
                yield return new WaitForSeconds(0.1f);
                shown++;
            }
        }

        /// <summary>
        /// shown = true stops a later call from restarting the count after the first animation.
        /// adExp drives the ad widgets: with exp above 1, a positive adExp shows Advertising. A
        /// zero adExp shows AdvertisingInactive while Count is below MaxCount, and
        /// AdvertisingDisabled once Count reaches it.
        /// </summary>
        public void UpdateBonuses(int exp, int boostExp, int adExp, bool shown = false)
        {
            if (doubleExpData == null)
                doubleExpData = DoubleExpData.Load();
            if (animateExp || !shown)
                StartCoroutine(ExpAnimation(exp, exp + boostExp + adExp));

            animateExp = false;
            Boost.SetActive(boostExp > 0);
            BoostInactive.SetActive(boostExp <= 0);
            BoostBonusText.text = "" + boostExp;

            AdvertisingDisabled.SetActive((exp <= 1 || doubleExpData.Count == DoubleExpData.MaxCount) && adExp <= 0);
            Advertising.SetActive(exp > 1 && adExp > 0);
            AdvertisingInactive.SetActive(exp > 1 && adExp <= 0 && doubleExpData.Count < DoubleExpData.MaxCount);
            if (AdvertisingBonusText != null)
                AdvertisingBonusText.text = "" + adExp;
        }

        /// <summary>
        /// Only growth is animated. The size rises by 0.3 per second after the delay, so 0.25 to
        /// 0.8 takes about 1.8 seconds. When value is at least toValue the size just jumps to
        /// value. The scrollbar is re-disabled one frame later.
        /// </summary>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value, float toValue, float delay)
        {
            scroll.enabled = true;
            scroll.size = value;

            if (value < toValue)
            {
                yield return new WaitForSeconds(delay);

                for (var t = value; t < toValue;)
                {
                    scroll.size = t;
                    yield return null;
                    t += Time.deltaTime * 0.3f;
                }
                scroll.size = toValue;
            }

            yield return null;
            scroll.enabled = false;
        }

        /// <summary>
        /// After 1.2 seconds it counts up one step per 0.1 second. A negative rating shows its
        /// magnitude, so -3 displays 0, 1, 2, 3 in LeagueNegRatingText. Zero does nothing.
        /// </summary>
        private IEnumerator LeagueLocalRatingAnimation(int localRating)
        {
            var shown = 0;
            if (localRating > 0)
            {
                LeaguePosRatingText.text = "" + 0;
                yield return new WaitForSeconds(1.2f);

                while (shown <= localRating)
                {
                    LeaguePosRatingText.text = "" + shown;
                    yield return new WaitForSeconds(0.1f);
                    shown++;
                }
            }
            else if (localRating < 0)
            {
                LeagueNegRatingText.text = "" + 0;
                yield return new WaitForSeconds(1.2f);

                while (shown >= localRating)
                {
                    LeagueNegRatingText.text = "" + -shown;
                    yield return new WaitForSeconds(0.1f);
                    shown--;
                }
            }
        }

        /// <summary>
        /// The pre-match rating is rating minus localRating. For example, 1520 after a +30 match
        /// looks up the league for 1490. If the two leagues differ on the first call, colour and
        /// progress come from the old league, while the total-rating label and league name already
        /// use current values.
        /// </summary>
        public void UpdateLeagueView(int localRating)
        {
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                var rating = PlayFabManager.Instance.GetStatistics("Rating");
                var oldLeague = PlayFabManager.Instance.TryGetLeague(rating - localRating);
                var curLeague = PlayFabManager.Instance.TryGetLeague(rating);
                if (curLeague != null && oldLeague != null)
                {
                    if (!leagueInfoUpdated)
                    {
                        if (oldLeague.Name != curLeague.Name)
                        {
                            leagueInfoUpdated = true;
                            leagueInfoUpdateNeeded = true;
                        }
                    }

                    var league = leagueInfoUpdateNeeded ? oldLeague : curLeague;

                    var totalRating = leagueInfoUpdateNeeded ? (rating - localRating) : (long)rating;

                    LeagueTotalRatingText.text = "" + rating;
                    // The localization key is built from the current league's name in lower case.
                    LeagueName.GetComponent<LocalizationTextUI>().LocalizationKey = "title_league_" + curLeague.Name.ToLower() + "_xxx";

                    var curColor = bl_ColorHelper.HexToColor(league.Color);
                    foreach (var text in LeagueTextColors)
                    {
                        // Only RGB is replaced; each text's and shadow's own alpha is kept.
                        text.color = new Color(curColor.r, curColor.g, curColor.b, text.color.a);
                        var shadow = text.GetComponent<Shadow>();
                        if (shadow != null)
                        {
                            shadow.effectColor = new Color(curColor.r, curColor.g, curColor.b, shadow.effectColor.a);
                        }
                    }

                    foreach (var image in LeagueImageColors)
                    {
                        image.color = new Color(curColor.r, curColor.g, curColor.b, image.color.a);
                    }

                    UpdateLeagueProgress(league, totalRating);

                    // A zero change takes the victory branch and is shown as "0" without
                    // animation.
                    if (localRating >= 0)
                    {
                        LeagueBgVictory.SetActive(true);
                        LeagueBgDefeat.SetActive(false);
                        LeaguePosRatingText.transform.parent.gameObject.SetActive(true);
                        LeagueNegRatingText.transform.parent.gameObject.SetActive(false);

                        if (animateLeague && localRating != 0)
                            StartCoroutine(LeagueLocalRatingAnimation(localRating));
                        else
                            LeaguePosRatingText.text = "" + localRating;

                        if (leagueInfoUpdateNeeded)
                        {
                            // The new league is recorded once with false, and the whole Progress
                            // object is saved as JSON under the "Progress" user-data key. Repeated
                            // calls do not save again.
                            if (!playerSettings.Progress.LeagueWasOpened.ContainsKey(curLeague.Name))
                            {
                                playerSettings.Progress.LeagueWasOpened.Add(curLeague.Name, false);
                                PlayFabManager.Instance.SetUserData("Progress", JsonConvert.SerializeObject(playerSettings.Progress), true);
                            }
                            StartCoroutine(PlayNewLeagueAnimation(true));
                        }
                    }
                    else
                    {
                        LeagueBgVictory.SetActive(false);
                        LeagueBgDefeat.SetActive(true);
                        LeagueNegRatingText.transform.parent.gameObject.SetActive(true);
                        LeaguePosRatingText.transform.parent.gameObject.SetActive(false);

                        if (animateLeague)
                            StartCoroutine(LeagueLocalRatingAnimation(localRating));
                        else
                            LeagueNegRatingText.text = "" + -localRating;

                        if (leagueInfoUpdateNeeded)
                            StartCoroutine(PlayNewLeagueAnimation(false));
                    }

                    // Cleared only after both leagues were found, so a call without league data
                    // leaves the first-call animation pending.
                    animateLeague = false;
                }
            }
        }

        /// <summary>
        /// Uses the first list in the "RangeOfLeague" settings. Progress runs from
        /// current.InitialRating to one below the next league's InitialRating; the last league
        /// shows 1, and a failed load or empty list shows 0. For example, InitialRating values 1000
        /// and 1500 with rating 1250 give 250/499 ≈ 0.50 and a fill of about 0.376.
        /// </summary>
        private void UpdateLeagueProgress(LeagueData current, long rating)
        {
            var progress = 0f;

            List<List<LeagueData>> listOfLeaguesForRange;

            if (!PlayFabManager.Instance.TryGetItemInitSettings("RangeOfLeague", out listOfLeaguesForRange))
            {
                Debug.LogWarning("LeaguesController._OnEnable() can't load RangeOfLeague");
            }
            else
            {
                if (listOfLeaguesForRange.Count > 0)
                {
                    var range = listOfLeaguesForRange[0];
                    var nextLeagueIndex = range.IndexOf(current) + 1;

                    if (nextLeagueIndex < range.Count)
                    {
                        var nextLeagueRating = (long)(range[nextLeagueIndex].InitialRating - 1);

                        progress = (float)(rating - current.InitialRating) / (nextLeagueRating - current.InitialRating);
                        if (progress < 0) progress = 0;
                    }
                    else
                    {
                        progress = 1;
                    }
                }
            }

            // A full league is drawn as a 0.75 fill, not a complete circle.
            ProgressImage.fillAmount = progress * 0.75f;
        }

        /// <summary>
        /// Clears the pending flag at once, then after 2 seconds fires Upgrade or Downgrade.
        /// </summary>
        private IEnumerator PlayNewLeagueAnimation(bool upgrade)
        {
            leagueInfoUpdateNeeded = false;

            yield return new WaitForSeconds(2.0f);

            NewLeagueAnimator.Animator.SetTrigger(upgrade ? "Upgrade" : "Downgrade");
        }

        public void OnBtnDoubleExpClick()
        {
            if (OnBtnDoubleExpClickEvent != null)
            {
                OnBtnDoubleExpClickEvent();
            }
        }
    }
}
