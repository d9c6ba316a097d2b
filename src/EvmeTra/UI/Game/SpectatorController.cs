/*
 * Fills the spectator panel with details about one player: name, kill sign, level, league, weapon,
 * live score and, when available, a profile picture. Show resets the panel and then either starts
 * a countdown timer or, in ED, shows a watching overlay whose greyscale effect drains saturation
 * in Update. The ten-argument Show and ChangeFollowInfo both end in UpdatePlayerInfo. Profile
 * pictures arrive later through a static FacebookController event and are matched against the last
 * requested URL kept in AvatarUrl. Player data comes from the room menu's player lists and each
 * player's custom properties.
 */
namespace EvmeTra.UI.Game
{
    using CytaVan.Common.UI;
    using CytaVan.Common.Utils;
    using CytaVan.Common.Utils.PlayFab;
    using CytaVan.Common.Utils.Singleton;
    using CytaVan.Core;
    using CytaVan.Core.Facebook;
    using EvmeTra.Game;
    using EvmeTra.UI.Game.GamePlayHUD;
    using EvmeTra.UI.ReplayKit;
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using EvmeTra.UI.Menu.Equipment;

    public class SpectatorController : UIController<SpectatorView>
    {
        /// <summary>
        /// Countdown used outside ED; its parent object is hidden in ED.
        /// </summary>
        [SerializeField]
        private GameplayTimer timer;

        /// <summary>
        /// Null when no game manager exists; in that case scores are never refreshed and
        /// ChangeFollowInfo sends only defaults.
        /// </summary>
        private bl_RoomMenu m_roomMenu;

        /// <summary>
        /// Read once in Awake, so later changes to the tournament setting are not seen.
        /// </summary>
        private bool isTournament;

        /// <summary>
        /// URL of the last requested profile picture; the picture event is applied only when it
        /// reports this URL.
        /// </summary>
        private string AvatarUrl = string.Empty;
        /// <summary>
        /// Shader saturation, where 1 is full colour; Show resets it and ED lowers it toward 0.
        /// </summary>
        private float saturate = 1;

        private void Awake()
        {
            bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
            if (gameManager != null)
                m_roomMenu = gameManager.GetComponent<bl_RoomMenu>();

            var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // Null player settings count as non-tournament.
            isTournament = playerSettings != null && playerSettings.Tournament.TournamentMode;
			View.tournamentGO.SetActive (isTournament);
			View.careerGO.SetActive (!isTournament);
            // The event is static, so removing the handler in OnDestroy is what stops it calling
            // into this instance after destruction.
            CytaVan.Core.Facebook.FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;
        }

        private void OnDestroy()
        {
            CytaVan.Core.Facebook.FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;
        }

        private void OnFBProfilePictureLoaded(string url, Sprite pic)
        {
			// Every picture load raises the shared event, so results for any URL other than the
			// last requested one are dropped. A late picture for a previously shown player cannot
			// replace the current one, and an empty AvatarUrl drops every result.
			if (gameObject == null || string.IsNullOrEmpty(AvatarUrl) || AvatarUrl != url)
            {
                return;
            }

            if (View.fbMask != null && View.fbImage != null)
            {
                // A null picture keeps the kill-sign icon; a loaded one hides the icon and shows
                // the masked picture.
                View.KillerIcon.gameObject.SetActive(pic == null);
                View.fbMask.gameObject.SetActive(pic != null);

                if (pic != null)
                {
                    View.fbImage.sprite = pic;
                }
            }
        }

        public void ShowSwitchButton(bool show)
        {
            // Only interactability changes; the button stays visible.
            View.switchButton.interactable = show;
        }

        /// <summary>
        /// Finds the player whose nickname equals follow and reads that player's properties. A
        /// missing key or player leaves defaults of 0 and empty strings, which UpdatePlayerInfo
        /// still applies.
        /// </summary>
        public void ChangeFollowInfo(string follow)
        {
            long rating = 0L;
            int level = 0;
            string killSign = string.Empty;
            string killSignColor = string.Empty;
            string avatarUrl = string.Empty;
            string weaponKey = string.Empty;
            int weaponLevel = 0;
            int weaponRarity = 0;

            if (m_roomMenu != null)
            {
                var playerList = new List<PhotonPlayer>();
                // FFA and ED use the single list and TDM searches both team lists together; any
                // other mode searches nothing.
                if (m_roomMenu.GetGameMode == GameMode.FFA || m_roomMenu.GetGameMode == GameMode.ED)
                    playerList.AddRange(m_roomMenu.Playerlist);
                else if (m_roomMenu.GetGameMode == GameMode.TDM)
                {
                    playerList.AddRange(m_roomMenu.Playerlist1);
                    playerList.AddRange(m_roomMenu.Playerlist2);
                }

                foreach (var player in playerList)
                {
                    if (player.NickName == follow)
                    {
                        // Each cast unboxes, so stored types must match exactly: Rating is a long,
                        // Level and the weapon values are ints, and the rest are strings.
                        if (player.CustomProperties.ContainsKey("Rating"))
                        {
                            rating = (long)player.CustomProperties["Rating"];
                        }

                        if (player.CustomProperties.ContainsKey("Level"))
                        {
                            level = (int)player.CustomProperties["Level"];
                        }

                        if (player.CustomProperties.ContainsKey("KillSign"))
                        {
                            killSign = (string)player.CustomProperties["KillSign"];
                        }

                        if (player.CustomProperties.ContainsKey("KillSignColor"))
                        {
                            killSignColor = (string)player.CustomProperties["KillSignColor"];
                        }

                        if (player.CustomProperties.ContainsKey("AvatarUrl"))
                        {
                            avatarUrl = (string)player.CustomProperties["AvatarUrl"];
                        }

                        if (player.CustomProperties.ContainsKey("WeaponKey"))
                        {
                            weaponKey = (string)player.CustomProperties["WeaponKey"];
                        }

                        if (player.CustomProperties.ContainsKey("WeaponLevel"))
                        {
                            weaponLevel = (int)player.CustomProperties["WeaponLevel"];
                        }

                        if (player.CustomProperties.ContainsKey("WeaponRarity"))
                        {
                            weaponRarity = (int)player.CustomProperties["WeaponRarity"];
                        }

                        // If nicknames repeat, the first match wins.
                        break;
                    }
                }
            }

            UpdatePlayerInfo(follow, weaponKey, weaponRarity, weaponLevel, rating, level, killSign, killSignColor, avatarUrl);
        }

        /// <summary>
        /// Applies the given details to the view. The kill sign and league keep earlier values when
        /// no new data is found, as noted below.
        /// </summary>
        private void UpdatePlayerInfo(string killer, string weapon, int weaponRarity, int weaponLevel, long killerRating, int killerLevel, string killSign, string killSignColor, string avatarUrl)
        {
            // Resets to the kill-sign icon with the picture mask hidden until
            // OnFBProfilePictureLoaded delivers a picture.
            View.KillerIcon.gameObject.SetActive(true);
            if (View.fbMask != null)
            {
                View.fbMask.gameObject.SetActive(false);
            }
            //Load profile picture
            AvatarUrl = avatarUrl;
            // AvatarUrl was stored just above even when empty, so the event filter compares
            // against this player; an empty URL makes any pending picture be ignored.
            if (!string.IsNullOrEmpty(avatarUrl))
            {
				DontDestroyMonoSingleton<FacebookController>.Instance.LoadFacebookProfilePicture(avatarUrl, false, false);
            }
            //name
            View.KillerName.text = killer;
            //kill sign
            if (!string.IsNullOrEmpty(killSign))
            {
                // The sprite is loaded by name from Resources; a missing sprite or an empty kill
                // sign leaves the icon's previous sprite and colour in place.
                var killSignSprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + killSign);
                if (killSignSprite != null)
                {
                    View.KillerIcon.sprite = killSignSprite;

                    if (!string.IsNullOrEmpty(killSignColor))
                    {
                        View.KillerIcon.color = bl_ColorHelper.HexToColor(killSignColor);
                    }
                }
            }
            //player level
            View.KillerLevel.text = killerLevel.ToString("D2");
            //league name
            LeagueData killerLeague = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetLeague(killerRating);
            // The level above is padded by D2, so 7 shows as 07 and 123 as 123. A null league for
            // the rating leaves the previous league name and colour.
            if (killerLeague != null)
            {
                // The key is built from the lowercased league name; for example, a name Alpha
                // gives title_league_alpha.
                View.LeagueName.GetComponent<LocalizationTextUI>().LocalizationKey = "title_league_" + killerLeague.Name.ToLower();
                View.LeagueIcon.color = bl_ColorHelper.HexToColor(killerLeague.Color);
            }
            //weapon icon
            if (string.IsNullOrEmpty(weapon))
            {
                // An empty weapon key shows the placeholder image instead of a gun preview.
                View.WeaponIcon.sprite = Resources.Load<Sprite>("Textures/GUI/Images_Items/image_empty");
            }
            else
            {
                View.WeaponIcon.sprite = WeaponFactory.GetPreviewGunSprite(weapon);
            }
            //weapon level
            View.WeaponLevel.text = weaponLevel.ToString();
            //weapon rarity
            View.WeaponRarity.UpdateView(weaponRarity);
            // The weapon level's parent row is hidden in tournament mode.
            View.WeaponLevel.transform.parent.gameObject.SetActive(isTournament ? false : true);
        }

        /// <summary>
        /// Resets the panel for a new spectating session: score 0, full saturation, and the
        /// mode-specific parts.
        /// </summary>
        public void Show(float time, bool suicide)
        {
            View.ReplayKitIndicator.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording || DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);
            View.Panels.gameObject.SetActive(true);
            View.Score.text = "0";

            bool isEvelDead = m_roomMenu != null && m_roomMenu.GetGameMode == GameMode.ED;
            // ED shows the bottom buttons and the watching overlay; other modes show the timer,
            // the eliminated object and the left menu button.
            View.bottomMenuButtons.SetActive(isEvelDead);


            saturate = 1;
            View.greyscaleFX.material.SetFloat("_Saturate", saturate);

            timer.transform.parent.gameObject.SetActive(!isEvelDead);
            View.watchingGO.SetActive(isEvelDead);
            View.eliminatedGO.SetActive(!isEvelDead);
            View.leftPanelMenuButtonGO.SetActive(!isEvelDead);
            if (!isEvelDead)
            {
                // The time is truncated, so 9.8 starts the timer at 9.
                timer.InitialValue = (int)time;
                timer.Init(-1);
            }

            // suicideGO and playerGO are never active together.
            View.suicideGO.SetActive(suicide);
            View.playerGO.SetActive(!suicide);
        }

        public void Show(string killer, string weapon, int weaponRarity, int weaponLevel, float time, long killerRating, int killerLevel, string killSign, string killSignColor, string avatarUrl)
        {
            // The kill counts as a suicide when the killer's nickname equals the local player's
            // nickname.
            Show(time, killer == PhotonNetwork.player.NickName);
            UpdatePlayerInfo(killer, weapon, weaponRarity, weaponLevel, killerRating, killerLevel, killSign, killSignColor, avatarUrl);
        }

        /// <summary>
        /// Each frame, looks up the player whose name is in KillerName and copies that player's
        /// Score. The text keeps its last value if the player or the key is missing.
        /// </summary>
        void Update()
        {
            if (m_roomMenu != null)
            {
                string shownName = View.KillerName.text;

                if (m_roomMenu.GetGameMode == GameMode.FFA || m_roomMenu.GetGameMode == GameMode.ED)
                {
                    if(m_roomMenu.GetGameMode == GameMode.ED)
                    {
                        if(saturate > 0)
                        {
                            // Saturation drains at 0.05 per second, so full colour reaches
                            // greyscale after 20 seconds; the clamp stops at 0, and the check then
                            // skips further shader writes.
                            saturate -= (Time.deltaTime * 0.05f);
                            saturate = Mathf.Clamp01(saturate);
                            View.greyscaleFX.material.SetFloat("_Saturate", saturate);
                        }                      
                                             
                    }
                    foreach (var player in m_roomMenu.Playerlist)
                    {
                        if(player.NickName == shownName)
                        {
                            if(player.CustomProperties.ContainsKey("Score"))
                            {
                                View.Score.text = ((int)player.CustomProperties["Score"]).ToString();
                            }
                            break;
                        }
                    }
                }
                else if (m_roomMenu.GetGameMode == GameMode.TDM)
                {
                    // Team 2 is searched first, then team 1. done becomes true only when a score
                    // was written, so a name found in team 2 without a Score still triggers the
                    // team 1 search.
                    bool done = false;
                    foreach (var player in m_roomMenu.Playerlist2)
                    {
                        if (player.NickName == shownName)
                        {
                            if (player.CustomProperties.ContainsKey("Score"))
                            {
                                View.Score.text = ((int)player.CustomProperties["Score"]).ToString();
                                done = true;
                            }
                            break;
                        }
                    }

                    if (!done)
                    {
                        foreach (var player in m_roomMenu.Playerlist1)
                        {
                            if (player.NickName == shownName)
                            {
                                if (player.CustomProperties.ContainsKey("Score"))
                                {
                                    View.Score.text = ((int)player.CustomProperties["Score"]).ToString();
                                    done = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the Panels object is hidden; other state waits for the next Show.
        /// </summary>
        public void Hide()
        {
            View.Panels.gameObject.SetActive(false);
        }

        /// <summary>
        /// The Continue subscription exists only while the component is enabled and is removed in
        /// _OnDisable.
        /// </summary>
        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnContinueClickEvent += OnBtnContinueClick;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnContinueClickEvent -= OnBtnContinueClick;
        }

        private void OnBtnContinueClick()
        {
            // Continue ends the round at once when the room menu has a round timer; otherwise the
            // click does nothing.
            if(m_roomMenu != null && m_roomMenu.RoundTime != null)
            {
                m_roomMenu.RoundTime.FinishRoundNow();
            }
        }
    }
}
