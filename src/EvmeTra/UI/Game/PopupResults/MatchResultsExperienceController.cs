/*
 * Runs the experience page of the results popup and keeps a persisted count of double-experience
 * ad rewards. DoubleExpData stores that count and the server time of the first reward as JSON in
 * PlayerPrefs, and clears both once more than a day has passed. The controller keeps the match
 * results passed to UpdateView and redraws league, experience and bonuses on enable or when the
 * level and league animators raise updates. A finished rewarded video bumps the counter, adds the
 * ad bonus to player progress, raises levels, saves through PlayFabManager and redraws.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using EvmeTra.Game;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class DoubleExpData
{
    /// <summary>
    /// Server time in seconds since 1970-01-01 when the first reward in the current window was
    /// counted. A value of 0 means none yet.
    /// </summary>
    public double timeFirstReward;
    int count;
    public static readonly int MaxCount = 10000000;

    public int Count
    {
        get { return count; }
        set
        {
            count = value;
            // The time is stamped only when the count becomes 1 and no time is stored, so the
            // one-day window starts at the first reward.
            if (count == 1 && timeFirstReward == 0)
            {
                timeFirstReward = CurrentTime;
            }
        }
    }

    private static double CurrentTime
    {
        get
        {
            return DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime.Subtract(new DateTime(1970,1,1)).TotalSeconds;
        }
    }

    public void Save()
    {
        PlayerPrefs.SetString("DoubleExpData", JsonConvert.SerializeObject(this));
    }

    public static DoubleExpData Load()
    {
        DoubleExpData data = JsonConvert.DeserializeObject<DoubleExpData>(PlayerPrefs.GetString("DoubleExpData"));
        if (data == null)
        {
            data = new DoubleExpData();
        }
        else
        {
            double diff = CurrentTime - data.timeFirstReward;
            // 86400 is the number of seconds in a day. A gap of 90000 s gives about 1.04 and
            // resets the count and time; a gap of exactly 86400 s gives 1 and keeps them.
            if ((diff / 86400) > 1)
            {
                data.timeFirstReward = data.count = 0;
            }
        }
        return data;
    }

}

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsExperienceController : UIController<MatchResultsExperienceView>
    {
        #region fields

        /// <summary>
        /// Set by UpdateView from MatchResultsController. Until then it is null, and the enable and
        /// animator handlers draw nothing.
        /// </summary>
        MatchResultsInfo mri;
        #endregion fields

        #region Called Methods

        protected override void _OnEnable()
        {
            base._OnEnable ();

            View.OnBtnDoubleExpClickEvent += OnBtnDoubleExpClick;
            View.NewLeagueAnimator.OnUpdateEvent += OnLeagueUpdate;
            View.NewLevelAnimator.OnUpdateEvent += OnExpUpdate;

            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;

            if (mri != null)
            {
                View.UpdateLeagueView(mri.Rating);
                // UpdateEXP's return value is stored back into OldEXP, and later redraws start
                // from it.
                mri.OldEXP = View.UpdateEXP(mri.OldEXP, mri.OldLevel, 1.2f);
                View.UpdateBonuses(mri.EXP, mri.BoostEXP, mri.AdEXP, true);
            }
        }

        private void OnLeagueUpdate()
        {
            if (mri != null)
            {
                View.UpdateLeagueView(mri.Rating);
            }
        }

        private void OnExpUpdate()
        {
            if (mri != null)
            {
                // On the level-up animation update, the bar is redrawn starting from zero
                // experience.
                mri.OldEXP = View.UpdateEXP(0, mri.OldLevel, 3.0f);
            }
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnDoubleExpClickEvent -= OnBtnDoubleExpClick;
            View.NewLeagueAnimator.OnUpdateEvent -= OnLeagueUpdate;
            View.NewLevelAnimator.OnUpdateEvent -= OnExpUpdate;

            // The ads singleton may already be gone when this runs, so the handlers are removed
            // only while it is alive.
            if ( DontDestroyMonoSingleton<AdsManager>.IsAlive )
            {
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            }
        }

        #endregion Called Methods

        #region Public Methods

        public void UpdateView(MatchResultsInfo matchResults)
        {
            mri = matchResults;
        }

        #endregion Public Methods

        #region Animation Event

        public void OnFadeOut()
        {
            gameObject.SetActive(false);
        }

        #endregion Animation Event

        #region Callbacks

        private void OnBtnDoubleExpClick()
        {
            // No video is offered once the count has reached MaxCount.
            if (View.DoubleExpData.Count == DoubleExpData.MaxCount)
            {
                return;
            }

            if (DontDestroyMonoSingleton<AdsManager>.IsAlive)
            {
                DontDestroyMonoSingleton<AdsManager>.Instance.ShowRewardedVideo();             
            }
        }

        private void OnRewardedVideoFinished()
        {
            // The increment goes through the Count setter, which may stamp the first-reward time,
            // before the data is saved.
            View.DoubleExpData.Count++;
            View.DoubleExpData.Save();

            GetDoubleExperience(true);
        }

        void GetDoubleExperience(bool isAds = false)
        {
            if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings != null)
            {
                PlayerSettingsData.PlayerProgress progress = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.Progress;
                mri.OldEXP = progress.Experience;
                if (isAds)
                {
                    // The ad bonus grows by EXP plus BoostEXP. For example, with EXP 100, BoostEXP
                    // 50 and AdEXP 0, AdEXP becomes 150 and player experience rises by 150.
                    mri.AdEXP += mri.EXP + mri.BoostEXP;
                    progress.Experience += mri.AdEXP;
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackAdWatch("Exp Doubling");
                }
                else
                {
                    // The boost grows by the late-activation amount minus EXP. For example, 300
                    // late and EXP 100 adds 200.
                    mri.BoostEXP += mri.BoostExperienceLateActivation - mri.EXP;
                    progress.Experience += mri.BoostEXP;
                }

                List<long> scoresToLevel = new List<long>();
                // Keeps raising the level while a threshold for the next level can be fetched and
                // the experience meets it, so one reward can cross several levels.
                while (DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetScoresToLevelUp(new int[] { progress.CurrentLevel + 1 }, ref scoresToLevel) &&
                    progress.Experience >= scoresToLevel[0])
                {
                    progress.CurrentLevel += 1;
                    scoresToLevel.Clear();
                }

                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Progress", JsonConvert.SerializeObject(progress), true);

                if (mri.OldLevel == progress.CurrentLevel)
                {
                    // -1 tells the main scene that no level was gained. Otherwise it receives the
                    // level from before the reward.
                    MainSceneConnection.oldLevelNumber = -1;
                }
                else
                {
                    MainSceneConnection.oldLevelNumber = mri.OldLevel;
                }

                mri.OldEXP = View.UpdateEXP(mri.OldEXP, mri.OldLevel, 1.2f);
                View.UpdateBonuses(mri.EXP, mri.BoostEXP, mri.AdEXP, false);

                // The double button is hidden once the reward has been applied.
                View.BtnDoubleExp.SetActive(false);
            }
        }

        private void OnRewardedVideoIsNotReady()
        {
            string text = Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");
            AndroidMessage.Create(string.Empty, text);
        }
        #endregion Callbacks
    }
}
