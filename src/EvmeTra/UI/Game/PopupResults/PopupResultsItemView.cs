/*
 * Displays one scoreboard row. Write-only properties push values into its texts and objects and
 * null-check the optional ones. UpdateView chooses between a kill sign and a Facebook avatar. When
 * there is an avatar URL it starts a load, and the result arrives through FacebookController's
 * static OnProfilePictureLoaded event. Every row receives that event and filters it by its stored
 * URL. The subscription is added in Awake and removed in OnDestroy. OnMoreOptionsClick opens the
 * player profile popup for the stored PlayFab id.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Facebook;
using EvmeTra.UI.Menu.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.PopupResults
{
    public class PopupResultsItemView : UIView
    {
        /// <summary>
        /// Set by PopupResultsController: 0 for FFA rows, and 1 or 2 for team rows. UpdateItems
        /// uses it to skip rows of another team.
        /// </summary>
        private int _team;

        [SerializeField]
        private Text _posNumber;

        [SerializeField]
        private Text _name;

        [SerializeField]
        private Text _curLevel;

        [SerializeField]
        private Image _killSign;

        [SerializeField]
        private Image _fbImage;

        [SerializeField]
        private GameObject _fbMask;

        [SerializeField]
        private Text _kills;

        /// <summary>
        /// Kept alongside the text so that Kills can be read back as a number.
        /// </summary>
        private int _intKills;

        [SerializeField]
        private Text _deaths;

        [SerializeField]
        private Text time;

        [SerializeField]
        private Text wave;

        [SerializeField]
        private Text _score;

        [SerializeField]
        private Text _assistScore;

        public GameObject _youGO;

        public GameObject BadgeMVP;

        private bool _you;

        private string AvatarUrl = string.Empty;

        private string PlayFabId = string.Empty;

        public int Team
        {
            get
            {
                return _team;
            }
            set
            {
                _team = value;
            }
        }

        public string PosNumber
        {
            set
            {
                _posNumber.text = value;
            }
        }

        public string Name
        {
            set
            {
                _name.text = value;
            }
        }

        /// <summary>
        /// A negative value hides the level text, and 0 or more shows it. The text is written
        /// either way, so 7 becomes "07" and -1 becomes "-01".
        /// </summary>
        public int CurLevel
        {
            set
            {
                if (_curLevel != null)
                {
                    // Changes the active state only when it differs from the requested one.
                    if (value >= 0 && !_curLevel.gameObject.activeSelf)
                    {
                        _curLevel.gameObject.SetActive(true);
                    }
                    else if (value < 0 && _curLevel.gameObject.activeSelf)
                    {
                        _curLevel.gameObject.SetActive(false);
                    }
                    _curLevel.text = value.ToString("D2");
                }
            }
        }

        /// <summary>
        /// Stores the URL and id first, so the picture callback and OnMoreOptionsClick can use
        /// them. With no URL, the kill sign shows and the avatar mask hides. With a URL, that
        /// visibility is decided later by OnFBProfilePictureLoaded.
        /// </summary>
        public void UpdateView(string killSign, string killSignColor, string avatarURL, string playFabId)
        {
            AvatarUrl = avatarURL;
            PlayFabId = playFabId;
            if (!string.IsNullOrEmpty(avatarURL))
            {
                DontDestroyMonoSingleton<FacebookController>.Instance.LoadFacebookProfilePicture(avatarURL, false, false);
            }
            else
            {
                _killSign.gameObject.SetActive(true);
                _fbMask.gameObject.SetActive(false);
            }
            if (string.IsNullOrEmpty(killSignColor))
            {
                // An empty color falls back to the hex value for white.
                killSignColor = "FFFFFF";
            }
            if (string.IsNullOrEmpty(killSign))
            {
                // An empty sign falls back to the default kill sign sprite name.
                killSign = "image_killsign_00";
            }
            // If the sprite is not found under this Resources path, the previous sprite and color
            // stay as they were.
            Sprite sprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + killSign);
            if (sprite != null)
            {
                _killSign.sprite = sprite;
                _killSign.color = bl_ColorHelper.HexToColor(killSignColor);
            }
        }

        public int Kills
        {
            get
            {
                return _intKills;
            }
            set
            {
                _kills.text = value.ToString();
                _intKills = value;
            }
        }

        public string Deaths
        {
            set
            {
                if (_deaths != null)
                {
                    _deaths.text = value;
                }
            }
        }

        public string Time
        {
            set
            {
                if (time != null)
                {
                    time.text = value;
                }
            }
        }

        public string Wave
        {
            set
            {
                if (wave != null)
                {
                    wave.text = value;
                }
            }
        }

        public string Score
        {
            set
            {
                _score.text = value;
            }
        }

        public string AssistScore
        {
            set
            {
                if (_assistScore != null)
                {
                    _assistScore.text = value;
                }
            }
        }

        public bool You
        {
            set
            {
                _you = value;
                if (_youGO != null)
                {
                    _youGO.SetActive(_you);
                }
            }
        }

        /// <summary>
        /// Every row gets every loaded picture, so the URL check keeps only its own. A null picture
        /// shows the kill sign instead. The gameObject == null test uses Unity's overloaded
        /// comparison, which is also true for a destroyed object.
        /// </summary>
        private void OnFBProfilePictureLoaded(string url, Sprite pic)
        {
            if (!(base.gameObject == null) && !string.IsNullOrEmpty(AvatarUrl) && !(AvatarUrl != url))
            {
                _killSign.gameObject.SetActive(pic == null);
                _fbMask.gameObject.SetActive(pic != null);
                if (pic != null)
                {
                    _fbImage.sprite = pic;
                }
            }
        }

        private void Awake()
        {
            FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;
        }

        private void OnDestroy()
        {
            FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;
        }

        /// <summary>
        /// Without a PlayFab id it shows an alert. If no PopupPlayerProfileView is registered, the
        /// click does nothing.
        /// </summary>
        public void OnMoreOptionsClick()
        {
            if (!string.IsNullOrEmpty(PlayFabId))
            {
                PopupPlayerProfileView registeredPopup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupPlayerProfileView>();
                if (registeredPopup != null)
                {
                    registeredPopup.Show(PlayFabId);
                }
            }
            else
            {
                PlatformUtil.ShowAlert(string.Empty, "Player profile is unavailable now.");
            }
        }
    }
}
