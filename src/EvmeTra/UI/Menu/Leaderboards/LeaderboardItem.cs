/*
 * Renders one leaderboard row. SetData fills in the name, rating, rank or percentile and league
 * color right away, and the kill sign, level and avatar arrive later. Rows listen to two shared
 * broadcasts, other-player data from the PlayFab store and Facebook profile pictures, and keep
 * only the ones matching their own playFabId or avatar URL. CurrentStatus moves from Waiting after
 * SetData, through Loading in RequestData, to Loaded in the data callback; the local player's row
 * goes straight to Loaded from PlayerSettings.
 */
using System;

using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Core.Facebook;

using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Menu.PlayerProfile;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Leaderboards {
    public class LeaderboardItem : MonoBehaviour {
        [SerializeField] private RankInfo _RankInfo;

        [SerializeField] private Image killsign;
        [SerializeField] private GameObject photo;
        [SerializeField] private Image photoImg;
        [SerializeField] private Image leagueIcon;
        
        [SerializeField] private Text nickname;
        [SerializeField] private Text rating;
        [SerializeField] private Text currentLevel;
        
        [SerializeField] private GameObject bgMe;

        public Status CurrentStatus;
        public bool IsMe;

        private bool isSubscribed = false;
        private string playFabId = string.Empty;
        private string avatarUrl = string.Empty;

        /// <summary>
        /// Guarded by isSubscribed, so a row refilled through many SetData calls attaches its
        /// handlers only once.
        /// </summary>
        private void Subscribe() {
            if (!isSubscribed) {
                isSubscribed = true;
                PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded += OnAnotherUserDataLoaded;
                FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;
            }
        }

        /// <summary>
        /// Public and left to the caller. The static Facebook event is always detached, while the
        /// store handler is removed only while PlayFabManager.IsAlive is true, so Instance is not
        /// touched once that check fails.
        /// </summary>
        public void Unsubscribe() {
            if (isSubscribed) {
                isSubscribed = false;
                if(PlayFabManager.IsAlive)
                    PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded -= OnAnotherUserDataLoaded;
                FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;
            }
        }

        /// <summary>
        /// Does nothing until SetData has given the row a playFabId, or when no
        /// PopupPlayerProfileView is registered.
        /// </summary>
        public void OnMoreOptionsClick() {
            if(!string.IsNullOrEmpty(playFabId)) {
                PopupPlayerProfileView view = PopupManager.Instance.GetRegisteredPopup<PopupPlayerProfileView>();
                if(view != null) {
                    view.Show(playFabId);
                }
            }
        }

        /// <summary>
        /// Every row receives every load result, so the id comparison keeps other players' data
        /// out; an empty own id never matches.
        /// </summary>
        private void OnAnotherUserDataLoaded(string playFabId, AnotherPlayerInfo info) {
            if (info != null && !string.IsNullOrEmpty(this.playFabId) && playFabId == this.playFabId) {
                CurrentStatus = Status.Loaded;
                UpdateView(info.KillSign, info.KillSignColor, info.CurrentLevel);
            }
        }

        /// <summary>
        /// Filters by URL in the same way; a null picture leaves the kill sign showing, and a
        /// loaded photo replaces it.
        /// </summary>
        private void OnFBProfilePictureLoaded(string url, Sprite pic) {
            if(string.IsNullOrEmpty(avatarUrl) || avatarUrl != url) {
                return;
            }
            
            if (pic != null) {
                if (photoImg != null) {
                    photoImg.sprite = pic;
                }

                if (photo != null) {
                    photo.SetActive(true);
                }

                if (killsign != null) {
                    killsign.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts at most one request per SetData. Only another player's Waiting row with an id
        /// moves to Loading, and later calls return false until SetData resets the status. The
        /// return value is whatever GetAnotherPlayerInfo reports.
        /// </summary>
        public bool RequestData() {
            if (!IsMe && !string.IsNullOrEmpty(playFabId) && CurrentStatus == Status.Waiting) {
                CurrentStatus = Status.Loading;
                return PlayFabManager.Instance.PlayFabStore.GetAnotherPlayerInfo(playFabId, true);
            }
            return false;
        }

        /// <summary>
        /// IsMe must be set before this call, because it drives both the highlight and the
        /// PlayerSettings branch. position is zero-based: 0 shows rank 1, and from 25 (the 26th
        /// place) a percentile is shown instead.
        /// </summary>
        public void SetData(int position, string playFabId, string name, int ratingValue, string avatarUrl, int score100 = 0) {
            Subscribe();
            // Stored before the picture load starts, so OnFBProfilePictureLoaded can match the URL
            // even if the callback arrives during the load call.
            this.avatarUrl = avatarUrl;
            if(!string.IsNullOrEmpty(avatarUrl)) {
                FacebookController.Instance.LoadFacebookProfilePicture(avatarUrl, false, false);
            } else {
                if (photo != null) {
                    photo.SetActive(false);
                }
                if (killsign != null) {
                    killsign.gameObject.SetActive(true);
                }
            }
            
            this.playFabId = playFabId;
            CurrentStatus = Status.Waiting;

            rating.text = ratingValue.ToString();

            // Percentile is ratingValue over score100; for example, 450 over 600 gives 75. With
            // score100 left at 0, the row shows 100.
            if (position > 24)
            {
                int percentile = 100;
                if (score100 != 0)
                {
                    percentile = Mathf.RoundToInt((float)ratingValue / score100 * 100f);
                }
                _RankInfo.SetPercentile(percentile);
            }
            else
            {
                _RankInfo.SetRank(position + 1);
            }

            if (bgMe != null) {
                bgMe.SetActive(IsMe);
            }

            if (leagueIcon != null) {
                LeagueData league = PlayFabManager.Instance.TryGetLeague(ratingValue);
                if (league != null && leagueIcon != null) {
                    leagueIcon.color = bl_ColorHelper.HexToColor(league.Color);
                }
            }

            // Placeholder until UpdateView supplies the level.
            currentLevel.text = "--";

            nickname.text = name;
            if (IsMe) {
                CurrentStatus = Status.Loaded;

                PlayerSettingsData ps = PlayFabManager.Instance.PlayerSettings;

                if (ps != null) {
                    UpdateView(ps.Progress.KillSign, ps.Progress.KillSignColor, ps.Progress.CurrentLevel);
                }
            }
        }

        /// <summary>
        /// The kill sign is loaded from Resources by name; an unknown name leaves the sprite and
        /// color unchanged, and the color is applied only when a sprite is found. The level is
        /// padded to two digits, so 7 shows as 07.
        /// </summary>
        public void UpdateView(string killSign, string killSignColor, int level) {
            if (!string.IsNullOrEmpty(killSign)) {
                Sprite sprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + killSign);
                if (sprite != null) {
                    killsign.sprite = sprite;
                    if (!string.IsNullOrEmpty(killSignColor)) {
                        killsign.color = bl_ColorHelper.HexToColor(killSignColor);
                    }
                }
            }

            currentLevel.text = level.ToString("D2");
        }

        /// <summary>
        /// Request state read by RequestData and set by SetData and the data callback; None is the
        /// value before the first SetData.
        /// </summary>
        public enum Status : int {
            None = 0,
            Waiting = 1,
            Loading = 2,
            Loaded = 3,
        }

        [Serializable]
        public class RankInfoItem
        {
            public GameObject GameObject;
            public Text Text;
        }

        [Serializable]
        public class RankInfo
        {
            public RankInfoItem Position1;
            public RankInfoItem Position2;
            public RankInfoItem Position3;
            public RankInfoItem Position4_100;
            public RankInfoItem Percentile;
            public RankInfoItem None;

            /// <summary>
            /// Compares by reference and shows only the object passed in, hiding the other five.
            /// </summary>
            private void ActiveRankItem(GameObject item)
            {
                Position1.GameObject.SetActive(Position1.GameObject == item);
                Position2.GameObject.SetActive(Position2.GameObject == item);
                Position3.GameObject.SetActive(Position3.GameObject == item);
                Position4_100.GameObject.SetActive(Position4_100.GameObject == item);
                Percentile.GameObject.SetActive(Percentile.GameObject == item);
                None.GameObject.SetActive(None.GameObject == item);
            }

            /// <summary>
            /// 0 shows None, 1 to 3 show their own item, and 4 to 100 share one item. A negative
            /// rank or one above 100 changes nothing and leaves the previous presentation visible.
            /// </summary>
            public void SetRank(int rank)
            {
                switch (rank)
                {
                    case 0:
                        ActiveRankItem(None.GameObject);
                        break;
                    case 1:
                        Position1.Text.text = rank.ToString();
                        ActiveRankItem(Position1.GameObject);
                        break;
                    case 2:
                        Position2.Text.text = rank.ToString();
                        ActiveRankItem(Position2.GameObject);
                        break;
                    case 3:
                        Position3.Text.text = rank.ToString();
                        ActiveRankItem(Position3.GameObject);
                        break;
                    default:
                        if (rank >= 4 && rank <= 100)
                        {
                            Position4_100.Text.text = rank.ToString();
                            ActiveRankItem(Position4_100.GameObject);
                        }
                        break;
                }
            }

            /// <summary>
            /// Writes, for example, "75 %" and shows only the percentile item.
            /// </summary>
            public void SetPercentile(int percent)
            {
                Percentile.Text.text = percent + " %";
                ActiveRankItem(Percentile.GameObject);
            }
        }
    }
}
