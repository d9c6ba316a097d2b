/*
 * Holds the home menu's scene references and turns its button presses into callbacks. Each public
 * click method checks its matching Action field and invokes it when something has assigned it, so
 * the real logic lives in whichever code sets those fields. The serialized controllers, character
 * objects and background are handed out through read-only properties. SetTournamentLeaderboardRank
 * switches the tournament rank badges between a fixed place, a percentile and a no-rank state.
 * UpdateNotificationView checks the player's weapons and body-part items against their PlayFab
 * item settings to decide whether the customize notification is shown, and reports to analytics
 * when it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using CytaVan.Core;
using CytaVan.Common.Utils;
using CytaVan.Common.UI;

using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;
using CytaVan.Core.Facebook;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.OwnGame;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Menu.Leaderboards;
using EvmeTra.UI.Menu.Leagues;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.LeaderboardsTournament;

namespace EvmeTra.UI.Menu.Home
{
    /// <summary>
    /// Keeps no state between calls apart from the assigned callbacks and the inspector references;
    /// everything happens when a caller or a button invokes one of its public methods.
    /// </summary>
    public class HomeView : UIView
    {
        /// <summary>
        /// Callbacks for the Equipment, OwnGame, Leagues and Region buttons; each stays null until
        /// assigned and is invoked only by its matching click method further down.
        /// </summary>
        public Action OnEquipmentBtnClickEvent;
        public Action OnOwnGameBtnClickEvent;
        public Action OnLeaguesBtnClickEvent;
        public Action OnRegionBtnClickEvent;
        
        public Action OnEquipmentBtnHideClickEvent;
        public Action OnOwnGameBtnHideClickEvent;
        public Action OnLeaguesBtnHideClickEvent;
        
        /// <summary>
        /// Callbacks for the daily bonus, friends, game mode and what's-new buttons; the inactive
        /// game-mode button has its own callback, separate from the active one.
        /// </summary>
        public Action OnBtnDailyBonusClickEvent;
        public Action OnBtnFriendsClickEvent;
        public Action OnGameModeBtnClickEvent;
        public Action OnGameModeInactiveBtnClickEvent;
        public Action OnBtnWhatIsNewClickEvent;
        
        public Action OnTournamentInfoBtnClickEvent;
        public Action OnTournamentLeaderboardBtnClickEvent;
        public Action OnTournamentRewardsBtnClickEvent;
        
        public  Action OnBtnDeaditesModeClickEvent;

        /// <summary>
        /// Private for the inspector and exposed read-only through BtnDeaditesMode, so callers can
        /// reach the button but cannot replace the reference.
        /// </summary>
        [SerializeField] private Button btnDeaditesMode;

        public Button BtnDeaditesMode { get { return btnDeaditesMode; } }
        
        /// <summary>
        /// Controller references can only be set in the inspector; the properties that follow hand
        /// them out read-only.
        /// </summary>
        [SerializeField] private LeaderboardsController leaderboardsSurvivalController;
        [SerializeField] private EquipmentLoadoutController _loadOutController;
        [SerializeField] private OwnGameController _ownGameController;
        [SerializeField] private MainSceneConnection mainSceneConnection;
        [SerializeField] private LeaguesController _leaguesController;
        [SerializeField] private FriendsController _friendsController;

        [SerializeField] private GameObject _characterMain;
        [SerializeField] private GameObject _characterOnLevel;
        [SerializeField] private GameObject _characterOnLevelCamera;
        [SerializeField] private BackgroundController _backgroundCanvas;

        /// <summary>
        /// Public rather than serialized-private, so any caller can write the region label
        /// directly.
        /// </summary>
        public Text regionText;

        public LeaderboardsController LeaderboardsSurvivalController { get { return leaderboardsSurvivalController; } }
        public EquipmentLoadoutController EquipmentLoadoutController { get { return _loadOutController; } }
        public OwnGameController OwnGameController { get { return _ownGameController; } }
        public MainSceneConnection MainSceneConnection { get { return mainSceneConnection; } }

        public LeaguesController LeaguesController { get { return _leaguesController; } }
        public FriendsController FriendsController { get { return _friendsController; } }
        
        public GameObject CharacterMain { get { return _characterMain; } }
        public GameObject CharacterOnLevel { get { return _characterOnLevel; } }
        public GameObject CharacterOnLevelCamera { get { return _characterOnLevelCamera; } }
        public BackgroundController BackgroundCanvas { get { return _backgroundCanvas; } }

        
        [Header("Customize")]
        [SerializeField] public GameObject notification;

        [Header("Friends")]
        [SerializeField] public GameObject friendsNotification;

        [Header("Tournament")]
        public GameObject GameModeActiveButton;
        public GameObject GameModeInactiveButton;
        public GameObject GameModeBadgeUpcoming;
        public GameObject GameModeBadgeLive;
        
        public Text GameModeActiveUpcomingTime;
        public Text GameModeActiveLiveTime;
        
        public LeaderboardsTournamentController LeaderboardsTournamentController;
        [Space(10)]
        public GameObject CareerGO;
        public GameObject TournamentGO;

        public Text BattleNowLiveTime;
        public Text PopupPrizesLiveTime;
        public Text PopupTournamentInfoLiveTime;
        public Text BattleNowPlayerScore;

        public Text TournamentName;

        [Header("Leaderboard Rank")]
        public GameObject leaderboardRankNone;

        public GameObject leaderboardRank1;
        public GameObject leaderboardRank2;
        public GameObject leaderboardRank3;
        public GameObject leaderboardRank4_100;
        public GameObject leaderboardRankPercent;

        public Text leaderboardRank1_100Text;
        public Text leaderboardRankPercentText;

        /// <summary>
        /// Shows one rank presentation. Ranks 1, 2 and 3 light their own badge, 4 to 25 light the
        /// shared numbered badge, and any rank above 25 shows score divided by score100 as a
        /// rounded percentage. A rank of zero or below shows the none badge. The top-three badges
        /// are set first for every rank, so they are off in both the percentile and the none cases.
        /// </summary>
        public void SetTournamentLeaderboardRank(int rank, int score = 1, int score100 = 1)
        {
            leaderboardRank1.SetActive(rank == 1);
            leaderboardRank2.SetActive(rank == 2);
            leaderboardRank3.SetActive(rank == 3);

            // Ranks above 25 become a percentile; LeaderboardItem uses the same cut-off through
            // its zero-based position > 24 check.
            if (rank > 25)
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(true);

                // The float cast stops integer division from truncating the ratio to 0 or 1. For
                // example, score 300 and score100 400 give 75, and the defaults of 1 and 1 give
                // 100.
                int percentile = Mathf.RoundToInt((float)score / score100 * 100f);
                leaderboardRankPercentText.text = percentile.ToString();
            }
            else if (rank > 0)
            {
                leaderboardRankNone.SetActive(false);
                // Ranks 1 to 3 already have their own badge, so the shared badge only appears from
                // rank 4, although its text is still written for 1 to 3.
                leaderboardRank4_100.SetActive(rank > 3);
                leaderboardRankPercent.SetActive(false);

                leaderboardRank1_100Text.text = rank.ToString();
            }
            else
            {
                leaderboardRankNone.SetActive(true);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(false);
            }
        }

        /// <summary>
        /// Decides whether the customize notification should be on. Any one reason turns it on, and
        /// nothing turns it back off within a call: a weapon or item just unlocked, enough
        /// blueprints to assemble an unassembled one, or an assembled one that is idle and whose
        /// next upgrade the player can afford. In tournament mode the badge is hidden straight
        /// away, with no item checks and no analytics.
        /// </summary>
        public void UpdateNotificationView(PlayerSettingsData ps)
        {
            if (notification != null)
            {
                bool showHasAvailableItemsIcon = false;
                if (ps.Tournament.TournamentMode)
                {
                    notification.SetActive(showHasAvailableItemsIcon);
                    return;
                }

                //weapons
                List<GunInitSettings> gunInitSettingses = new List<GunInitSettings>();
                // If the weapon settings cannot be read, weapons are skipped with a warning, but
                // body parts are still checked.
                if (!PlayFabManager.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunInitSettingses))
                {
                    Debug.LogWarning("HomeView.UpdateNotificationView() can't load gunData");
                }
                else
                {
                    foreach (WeaponState st in ps.Weapons)
                    {
                        // For weapons, JustUnlocked counts even when the weapon has no matching
                        // settings entry, unlike body parts below.
                        if (st.JustUnlocked)
                            showHasAvailableItemsIcon = true;

                        GunInitSettings gs = gunInitSettingses.Find(g => g.GunID == st.GunID);
                        if (gs != null)
                        {
                            // Not yet assembled and needing blueprints: the flag is set once the
                            // collected count reaches the requirement, for example 10 of 10.
                            if (gs.BlueprintsNeeded > 0 && !st.Assembled) //part or carcas
                            {
                                if (st.Blueprints >= gs.BlueprintsNeeded)
                                    showHasAvailableItemsIcon = true;
                            }
                            else if (st.Assembled || gs.BlueprintsNeeded == 0) //full weapon
                            {
                                // A Timestamp of zero with WaitingForUpgrade false is treated as
                                // no upgrade in progress; only then is the next level considered.
                                if (st.Timestamp == 0 && !st.WaitingForUpgrade)
                                {
                                    // UpgradeLevel is the current level, so Upgrade[UpgradeLevel]
                                    // holds the next step's costs. With UpgradeLevel 2 and three
                                    // entries, Upgrade[2] is checked; at UpgradeLevel 3,
                                    // upgradeLevel 4 exceeds Count and nothing is flagged. The > 0
                                    // test also rejects a negative stored level.
                                    int upgradeLevel = st.UpgradeLevel + 1;
                                    if (upgradeLevel > 0 && upgradeLevel <= gs.Upgrade.Count &&
                                        ps.Progress.WeaponKits >= gs.Upgrade[upgradeLevel - 1].WeaponKits &&
                                        ps.Progress.Parts >= gs.Upgrade[upgradeLevel - 1].Parts &&
                                        gs.Upgrade[upgradeLevel - 1].MasteryScore <= st.MasteryScore)
                                    {
                                        // gun can be upgraded
                                        if (gs.InPack) //has to be in inventory
                                        {
                                            // Pack weapons are looked up in the inventory by
                                            // ItemID, whereas body parts use their Uid.
                                            if (PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(gs.ItemID))
                                            {
                                                showHasAvailableItemsIcon = true;
                                            }
                                        }
                                        else //no need to have it in inventory
                                        {
                                            showHasAvailableItemsIcon = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //bodyparts
                List<BodyPartItem> bpItems = new List<BodyPartItem>();
                if (!PlayFabManager.Instance.TryGetItemInitSettings<BodyPartItem>("BodyPartItem", out bpItems))
                {
                    Debug.LogWarning("HomeView.UpdateNotificationView() can't load bodyPartItems");
                }
                else
                {
                    // ps.Items is keyed by item Uid; entries without matching BodyPartItem
                    // settings are ignored entirely, including their JustUnlocked flag.
                    foreach (var st in ps.Items)
                    {
                        BodyPartItem bpItem = bpItems.Find(itm => itm.Uid == st.Key);
                        if (bpItem != null)
                        {
                            if (st.Value.JustUnlocked)
                                showHasAvailableItemsIcon = true;

                            if(bpItem.BlueprintsNeeded > 0 && !st.Value.Assembled) //part or carcas
                            {
                                if (st.Value.Blueprints >= bpItem.BlueprintsNeeded)
                                    showHasAvailableItemsIcon = true;
                            }
                            else if (st.Value.Assembled || bpItem.BlueprintsNeeded == 0) //full item
                            {
                                if (st.Value.Timestamp == 0 && !st.Value.WaitingForUpgrade)
                                {
                                    int upgradeLevel = st.Value.UpgradeLevel + 1;
                                    // Same next-level indexing as for weapons, but body-part
                                    // upgrades check only ArmorKits and Parts, with no mastery
                                    // requirement.
                                    if (upgradeLevel > 0 && upgradeLevel <= bpItem.Upgrade.Count)
                                    {
                                        BodyPartItem.BodyPartItemUpgrade itemUpgrade = bpItem.Upgrade[upgradeLevel - 1];
                                        if (ps.Progress.ArmorKits >= itemUpgrade.ArmorKits &&
                                            ps.Progress.Parts >= itemUpgrade.Parts)
                                        {
                                            //item can be upgraded
                                            if (bpItem.InPack) //has to be in inventory
                                            {
                                                if (PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(bpItem.Uid))
                                                {
                                                    showHasAvailableItemsIcon = true;
                                                }
                                            }
                                            else //no need to have it in inventory
                                            {
                                                showHasAvailableItemsIcon = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Analytics is reported on every call that ends with the badge on, not only when
                // the badge turns from off to on.
                if (showHasAvailableItemsIcon)
                {
                    AnalyticsManager.Instance.TrackNewSignalCustomize();
                }

                notification.SetActive(showHasAvailableItemsIcon);
            }
        }

        /// <summary>
        /// This and the click methods below only forward to their callback; with nothing assigned,
        /// a click is silently ignored. The field is read at click time, so reassigning an Action
        /// takes effect on the next click.
        /// </summary>
        public void OnTournamentLeaderboardBtnClick()
        {
            if (OnTournamentLeaderboardBtnClickEvent != null)
            {
                OnTournamentLeaderboardBtnClickEvent();
            }
        }

        public void OnTournamentInfoBtnClick()
        {
            if (OnTournamentInfoBtnClickEvent != null)
            {
                OnTournamentInfoBtnClickEvent();
            }
        }

        public void OnTournamentRewardsBtnClick()
        {
            if (OnTournamentRewardsBtnClickEvent != null)
            {
                OnTournamentRewardsBtnClickEvent();
            }
        }

        public void OnBtnDeaditesModeClick()
        {
            if (OnBtnDeaditesModeClickEvent != null)
            {
                OnBtnDeaditesModeClickEvent();
            }
        }

        public void OnGameModeBtnClick()
        {
            if (OnGameModeBtnClickEvent != null)
            {
                OnGameModeBtnClickEvent();
            }
        }

        public void OnGameModeInactiveBtnClick()
        {
            if (OnGameModeInactiveBtnClickEvent != null)
            {
                OnGameModeInactiveBtnClickEvent();
            }
        }

        public void OnBtnDailyBonusClick()
        {
            if (OnBtnDailyBonusClickEvent != null)
            {
                OnBtnDailyBonusClickEvent();
            }
        }

        public void OnBtnFriendsClick()
        {
            if (OnBtnFriendsClickEvent != null)
            {
                OnBtnFriendsClickEvent();
            }
        }

        public void OnEquipmentBtnClick()
        {
            if (OnEquipmentBtnClickEvent != null)
            {
                OnEquipmentBtnClickEvent();
            }
        }
        
        public void OnOwnGameBtnClick()
        {
            if (OnOwnGameBtnClickEvent != null)
            {
                OnOwnGameBtnClickEvent();
            }
        }
        
        public void OnLeaguesBtnClick()
        {
            if (OnLeaguesBtnClickEvent != null)
            {
                OnLeaguesBtnClickEvent();
            }
        }
        
        public void OnRegionBtnClick()
        {
            if (OnRegionBtnClickEvent != null)
            {
                OnRegionBtnClickEvent();
            }
        }
        
        /// <summary>
        /// Raises OnEquipmentBtnHideClickEvent; the word order in the field's name differs from
        /// this method's, and the same holds for the two hide methods below.
        /// </summary>
        public void OnEquipmentHideBtnClick()
        {
            if (OnEquipmentBtnHideClickEvent != null)
                OnEquipmentBtnHideClickEvent();
        }

        public void OnOwnGameHideBtnClick()
        {
            if (OnOwnGameBtnHideClickEvent != null)
                OnOwnGameBtnHideClickEvent();
        }
        
        public void OnLeaguesHideBtnClick()
        {
            if (OnLeaguesBtnHideClickEvent != null)
                OnLeaguesBtnHideClickEvent();
        }

        public void OnBtnWhatIsNewClick()
        {
            if (OnBtnWhatIsNewClickEvent != null)
            {
                OnBtnWhatIsNewClickEvent();
            }
        }
    }
}
