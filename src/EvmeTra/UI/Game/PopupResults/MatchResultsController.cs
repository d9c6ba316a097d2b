/*
 * Drives the end-of-match results popup. OnCreate works out the mode from the player settings and
 * the room: tournament, ED, or regular. It builds one paginator toggle per page, sets the
 * scoreboard's backgrounds and titles from the player's status, and passes the room's match
 * results to the controllers of the other pages. Navigation moves curPage and previosPage and
 * reruns the UpdateView coroutine, which fires animator triggers to slide pages in and out. The
 * quit buttons depend on flags shared with SwitchQuitButton and the rewards controller's events.
 * The class also flags armor and weapons unlocked between two levels and shares a screenshot.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using static EvmeTra.Game.Player.Customization;
using EvmeTra.UI.Game.PopupResults;
using EvmeTra.UI.Menu.Equipment;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;








namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsController : UIController<MatchResultsView>
    {
        #region Fields
        /// <summary>
        /// Localization keys that OnCreate assigns to the main title and the small titles, chosen
        /// by player status and game mode.
        /// </summary>
        public string BigTitleWinText = "title_game_victory";
        public string BigTitleLoseText = "title_game_defeat";
        public string BigTitleNoOneText = "title_game_not_victory";
        public string BigTitleTheEndText = "title_game_the_end";
        public string BigTitleMatchCompleted = "title_game_match_completed";

        /// <summary>
        /// curPage indexes both the paginator children and the switch in UpdateView. previosPage
        /// remembers the page being left, so the outgoing page's animator gets its exit trigger.
        /// </summary>
        private int curPage = 0;
        private int previosPage = 0;
        /// <summary>
        /// Three pages in regular mode: scoreboard, experience and rewards. OnCreate lowers this to
        /// two (scoreboard plus the tournament or ED page) before it instantiates the toggles.
        /// </summary>
        private int numPages = 3;
        /// <summary>
        /// Becomes true once the last page has been reached or a box has been opened. It gates the
        /// quit buttons.
        /// </summary>
        private bool lastPageWasShown = false;
        /// <summary>
        /// Set through the rewards controller's OnShowGreenQuitButton event. It makes
        /// SwitchQuitButton show the green quit button instead of the regular one.
        /// </summary>
        private bool showGreenQuitButton = false;
        /// <summary>
        /// Becomes true in SwitchQuitButton when the rewards controller reports zero available
        /// boxes, and nothing here resets it. It hides Next and makes the quit buttons clickable.
        /// </summary>
        private bool boxesInavailable = false;

        private bool isTournament = false;
        private bool isDeaditeMode = false;
        private bl_GameManager gameManager;
        private bl_RoomMenu roomMenu;
        private bool playerStatusIsLoser;

        // контроллеры всех анимаций трех страниц
        private MatchResultsRewardsController rewardsController;
        private MatchResultsTournamentController tournamentController;
        private MatchResultEvilDeadController evilDeadController;
        #endregion Fields

        /// <summary>
        /// Lazy lookups of each page's controller on its animator object. Because GetComponent
        /// yields null when the component is absent, the lookup repeats on every access until one
        /// is found.
        /// </summary>
        private MatchResultsRewardsController RewardsController
        {
            get
            {
                if (rewardsController == null)
                {
                    rewardsController = View.RewardsAnimator.GetComponent<MatchResultsRewardsController>();
                }
                return rewardsController;
            }
        }

        private MatchResultsTournamentController TournamentController
        {
            get
            {
                if (tournamentController == null)
                {
                    tournamentController = View.TournamentAnimator.GetComponent<MatchResultsTournamentController>();
                }
                return tournamentController;
            }
        }

        private MatchResultEvilDeadController EvilDeadController
        {
            get
            {
                if (evilDeadController == null)
                {
                    evilDeadController = View.EvilDeadAnimator.GetComponent<MatchResultEvilDeadController>();
                }
                return evilDeadController;
            }
        }

        #region UIController

        protected override void OnCreate ()
        {
            base.OnCreate ();

            lastPageWasShown = false;

            // инициализируем менеджеры, нужные для установления режима игры
            gameManager = bl_UtilityHelper.GetGameManager;

            if ( gameManager != null)
            {
                roomMenu = gameManager.GetComponent<bl_RoomMenu>();
            }

            // устанавливаем режим по параметрам игры
            PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // Missing player settings count as not a tournament.
            isTournament = data != null && data.Tournament.TournamentMode;
            isDeaditeMode = roomMenu != null && roomMenu.GetGameMode == GameMode.ED;

            if (isTournament || isDeaditeMode)
            {
                // Must happen before the toggle loop, since the page count sets how many toggles
                // exist and how they are positioned.
                numPages = 2;
            }

            for (int i = 0; i < numPages; i++)
            {
                RectTransform page = Instantiate(View.PaginatorPage, View.PaginatorParent, false);
                // Centers the row of toggles on the parent. With 3 pages, i = 0, 1, 2 gives
                // offsets of -1, 0 and +1 times PaginatorOffset. With 2 pages it gives -0.5 and
                // +0.5.
                page.anchoredPosition = new Vector2((i - (numPages - 1) / 2.0f) * View.PaginatorOffset, 0.0f);

                Toggle toggle = page.GetComponent<Toggle>();
                // Sharing one ToggleGroup keeps exactly one page toggle on at a time. Each change
                // is routed to OnPaginatorValueChanged.
                toggle.group = View.PaginatorParent.GetComponent<ToggleGroup>();
                toggle.onValueChanged.AddListener(OnPaginatorValueChanged);
            }

            // инициализуем все страницы с результатами

            // страница со скорбордом
            PopupResultsController scoreboardController = View.ScoreboardAnimator.GetComponent<PopupResultsController>();
            if (scoreboardController != null)
            {
                // обновляем результаты на общей табличке 
                PopupResultsController.PlayerStatus playerStatus = scoreboardController.UpdateView();
                playerStatusIsLoser = playerStatus == PopupResultsController.PlayerStatus.Loser;

                // обновляем цвета заднего фона и левого заголовка в зависимости от результата матча
                switch (playerStatus)
                {
                    // Boss is the winning status. In FFA mode the main title reads "match
                    // completed" and the small titles read "the end" instead of "victory".
                    case PopupResultsController.PlayerStatus.Boss:
                        View.BgLose.SetActive(false);
                        View.BgNoOne.SetActive(false);
                        View.BgWin.SetActive(true);
                        View.TitleBgLose.SetActive(false);
                        View.TitleBgWin.SetActive(true);
                        if (roomMenu != null && roomMenu.GetGameMode == GameMode.FFA)
                        {
                            View.BigTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleMatchCompleted;

                            foreach (var bigTitle in View.BigTitles)
                            {
                                bigTitle.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleTheEndText;
                            }
                        }
                        else
                        {
                            View.BigTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleWinText;

                            foreach (var bigTitle in View.BigTitles)
                            {
                                bigTitle.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleWinText;
                            }
                        }
                        break;
                    // In ED mode a loss shows the "the end" background, title background and text
                    // instead of the defeat ones.
                    case PopupResultsController.PlayerStatus.Loser:
                        View.BgNoOne.SetActive(false);
                        View.BgWin.SetActive(false);
                        View.BgLose.SetActive(!isDeaditeMode);
                        View.TitleBgLose.SetActive(!isDeaditeMode);
                        View.BgTheEnd.SetActive(isDeaditeMode);
                        View.TitleBgTheEnd.SetActive(isDeaditeMode);
                        View.TitleBgWin.SetActive(false);

                        if (isDeaditeMode)
                        {
                            View.BigTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleTheEndText;
                        }
                        else
                        {
                            View.BigTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleLoseText;
                        }

                        foreach (var bigTitle in View.BigTitles)
                        {
                            if (isDeaditeMode)
                            {
                                bigTitle.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleTheEndText;
                            }
                            else
                            {
                                bigTitle.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleLoseText;
                            }
                        }
                        break;
                    // Any status other than Boss or Loser shows the no-winner background and text,
                    // but keeps the win-style title background.
                    default:
                        View.BgLose.SetActive(false);
                        View.BgWin.SetActive(false);
                        View.BgNoOne.SetActive(true);
                        View.TitleBgLose.SetActive(false);
                        View.TitleBgWin.SetActive(true);
                        View.BigTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleNoOneText;

                        foreach (var bigTitle in View.BigTitles)
                        {
                            bigTitle.GetComponent<LocalizationTextUI>().LocalizationKey = BigTitleNoOneText;
                        }
                        break;
                }
            }

            // страница с результатами из предыдущих 4ех карт (для турнира) и с результатом только текущего матча (для остальных)
            if (isTournament || isDeaditeMode)
            {
                // Shows the notice that everyone left when the match was force-finished.
                View.AllPlayersLeft.SetActive(roomMenu.MatchResults.forceFinish);

                // нужно только обновить вью
                if (isTournament && TournamentController != null && roomMenu != null)
                {
                    TournamentController.UpdateView(roomMenu.MatchResults);
                }
                else if (isDeaditeMode && EvilDeadController != null && roomMenu != null)
                {
                    EvilDeadController.UpdateView(roomMenu.MatchResults);
                }

                // Both quit buttons start hidden but clickable, since no box gate applies in these
                // modes. UpdateView shows the green one after page 1 has been visited.
                View.QuitButton.SetActive(false);
                View.GreenQuitButton.SetActive(false);
                View.QuitButton.GetComponent<Button>().interactable = true;
                View.GreenQuitButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                // обновляем вью для анимашки с наработкой нового опыта
                MatchResultsExperienceController expController = View.ExperienceAnimator.GetComponent<MatchResultsExperienceController>();
                // In regular mode the experience and rewards pages get the results instead. The
                // scoreboard was already filled above.
                if (expController != null && roomMenu != null)
                {
                    expController.UpdateView(roomMenu.MatchResults);
                }
                // обновляем вью для страницы с наградами
                if (RewardsController != null && roomMenu != null)
                {
                    RewardsController.UpdateView(roomMenu.MatchResults);
                }
            }
        }

        /// <summary>
        /// Reacts only to a toggle turning on, so the off events the ToggleGroup sends are ignored.
        /// It then activates the page animator under the toggle that is on and deactivates the
        /// rest; the lookup includes inactive children.
        /// </summary>
        private void OnPaginatorValueChanged(bool isOn)
        {
            if (isOn)
            {
                foreach (RectTransform page in View.PaginatorParent.transform)
                {
                    Animator anim = page.GetComponentInChildren<Animator>(true);

                    if (anim != null)
                    {
                        anim.gameObject.SetActive(page.GetComponent<Toggle>().isOn);
                    }
                }
            }
        }

        /// <summary>
        /// Entry point after the intro animation. It leaves the room first, then shows page 0,
        /// since curPage still holds its starting value.
        /// </summary>
        public void OnStartAnimationFinished()
        {
            if (roomMenu != null)
            {
                roomMenu.LeftOfRoom();
            }

            StartCoroutine(UpdateView());
        }

        /// <summary>
        /// Selects the toggle for curPage, locks every navigation control, sets the buttons and
        /// animator triggers for the page, then waits 0.3 s before unlocking. For example, with
        /// numPages = 2 and curPage = 1, Previous ends up enabled and Next disabled.
        /// </summary>
        IEnumerator UpdateView()
        {
            // Turning the toggle on goes through OnPaginatorValueChanged, which activates only
            // this page's animator object.
            View.PaginatorParent.GetChild(curPage).GetComponent<Toggle>().isOn = true;

            View.PreviosNavButton.Enabled = false;
            View.NextNavButton.Enabled = false;
            View.NextButton.GetComponent<Button>().interactable = false;
            View.PrevButton.GetComponent<Button>().interactable = false;

            switch (curPage)
            {
                case 0:
                    // In tournament or ED mode, page 0 shows the green quit button only after page
                    // 1 has been seen, and shows Next until then.
                    if (isTournament || isDeaditeMode)
                    {
                        View.GreenQuitButton.SetActive(lastPageWasShown);
                        View.NextButton.SetActive(!lastPageWasShown);
                    }
                    else
                    {
                        // In regular mode, Next stays hidden once no boxes remain.
                        SwitchQuitButton();
                        View.NextButton.SetActive(!boxesInavailable);
                    }

                    View.PrevButton.SetActive(false);

                    View.ShareButton.SetActive(true);

                    View.ScoreboardAnimator.gameObject.SetActive(true);
                    View.ScoreboardAnimator.SetTrigger("LeftIn");

                    // Coming back from page 1, the mode's own second page slides out to the right.
                    if (previosPage == 1)
                    {
                        if (isTournament)
                        {
                            View.TournamentAnimator.SetTrigger("RightOut");
                        }
                        else if (isDeaditeMode)
                        {
                            View.EvilDeadAnimator.SetTrigger("RightOut");
                        }
                        else
                        {
                            View.ExperienceAnimator.SetTrigger("RightOut");
                        }   
                    }
                    break;
                case 1:
                    if (isTournament || isDeaditeMode)
                    {
                        // показываем зеленую кнопку выхода
                        // показываем активную кнопку назад
                        // скрываем кнопку вперед
                        // скрываем кнопку поделиться
                        lastPageWasShown = true;
                        View.GreenQuitButton.SetActive(lastPageWasShown);

                        View.NextButton.SetActive(false);
                        View.PrevButton.SetActive(true);

                        View.ShareButton.SetActive(false);

                        // направляем анимцию
                        if (isTournament)
                        {
                            View.TournamentAnimator.gameObject.SetActive(true);
                            View.TournamentAnimator.SetTrigger("RightIn");
                        }
                        else if (isDeaditeMode)
                        {
                            View.EvilDeadAnimator.gameObject.SetActive(true);
                            View.EvilDeadAnimator.SetTrigger("RightIn");
                        }

                        if (previosPage == 0)
                        {
                            View.ScoreboardAnimator.SetTrigger("LeftOut");
                        }
                    }
                    else
                    {
                        // показываем информацию о наработке нового опыта
                        // если результаты игры не были видны, то следует показать кнопку квитания
                        SwitchQuitButton();

                        // показываем кнопку перехода к наградам
                        View.NextButton.SetActive(!boxesInavailable);

                        // показываем кнопку возврата к предыдущей странице
                        View.PrevButton.SetActive(true);

                        // скрываем кнопку шеринга
                        View.ShareButton.SetActive(false);

                        View.ExperienceAnimator.gameObject.SetActive(true);
                        // The direction depends on where the user came from. From page 0,
                        // experience enters from the right and the scoreboard leaves left. From
                        // page 2, experience enters from the left and rewards leave right.
                        if (previosPage == 0)
                        {
                            View.ExperienceAnimator.SetTrigger("RightIn");
                            View.ScoreboardAnimator.SetTrigger("LeftOut");
                        }
                        else if (previosPage == 2)
                        {
                            View.ExperienceAnimator.SetTrigger("LeftIn");
                            View.RewardsAnimator.SetTrigger("RightOut");
                        }
                    }
                    break;
                case 2:
                    // Page 2 is the last regular page. Reaching it sets lastPageWasShown and
                    // refreshes the quit buttons.
                    ShowRewardsBottomButton();

                    View.NextButton.SetActive(false);
                    View.PrevButton.SetActive(true);

                    View.ShareButton.SetActive(false);

                    View.RewardsAnimator.gameObject.SetActive(true);
                    View.RewardsAnimator.SetTrigger("RightIn");

                    if (previosPage == 1)
                    {
                        View.ExperienceAnimator.SetTrigger("LeftOut");
                    }
                    break;
            }

            // Подождать времени, нужное для окончания анимаций из предыдущего стейта
            yield return new WaitForSeconds(0.3f);

            // Navigation is re-enabled only inside the page range, which is what OnBtnPreviosClick
            // and OnBtnNextClick check before they move.
            View.PreviosNavButton.Enabled = curPage > 0;
            View.NextNavButton.Enabled = curPage < (numPages - 1);

            View.NextButton.GetComponent<Button>().interactable = true;
            View.PrevButton.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// Also subscribed to the rewards controller's box-opened event, so opening a box counts as
        /// having seen the last page.
        /// </summary>
        private void ShowRewardsBottomButton()
        {
            lastPageWasShown = true;
            SwitchQuitButton();
        }

        private void SwitchQuitButton()
        {
            // кнопка "to menu": 
            // - не показываем ее, если ящик все еще не открылся
            // - не показываем ее, если мы не на последней странице
            // - показываем зеленую кнопку ее место, если флаг стоит
            if (!boxesInavailable && curPage != 2)
            {
                // ящик еще не открыл. Скрываем кнопку и не трогаем лист боксов.
                View.QuitButton.SetActive(false);
                View.GreenQuitButton.SetActive(false);
            }
            else
            {
                // кнопка выхода видна только, если это последняя страница 
                // и если юзер еще не увидел результаты (не перепрыгнул на эту страницу)
                View.QuitButton.SetActive(lastPageWasShown && !showGreenQuitButton);
                View.GreenQuitButton.SetActive(lastPageWasShown && showGreenQuitButton);
            }

            // кнопка выхода активна, если юзер увидел, что удалось выиграть за матч
            // проверку условия видимости кнопки с триггером лучше не совмещать
            if (RewardsController != null)
            {
                // Visibility above uses boxesInavailable as it was before this check, and the
                // check then sets interactability. For example, on page 2 with lastPageWasShown
                // true, showGreenQuitButton false and boxes left, the regular quit button is
                // visible but not clickable until AvailableBoxes reaches 0.
                if (RewardsController.AvailableBoxes == 0)
                {
                    boxesInavailable = true;
                }

                View.QuitButton.GetComponent<Button>().interactable = boxesInavailable;
                View.GreenQuitButton.GetComponent<Button>().interactable = boxesInavailable;
            }
        }

        /// <summary>
        /// Subscribes to the view's button events and the rewards events; _OnDisable removes the
        /// same handlers. Navigation stays locked until UpdateView runs.
        /// </summary>
        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnBtnPreviosClickEvent += OnBtnPreviosClick;
            View.OnBtnNextClickEvent += OnBtnNextClick;
            View.OnBtnQuitClickEvent += OnBtnQuitClick;
            View.OnBtnNextMatchClickEvent += OnBtnNextMatchClick;

            if (RewardsController != null)
            {
                RewardsController.OnAwardBoxOpenedEvent += ShowRewardsBottomButton;
                RewardsController.OnShowGreenQuitButton += OnShowGreenQuitButton;
            }

            View.PreviosNavButton.Enabled = false;
            View.NextNavButton.Enabled = false;

            // запускаем обучение если игра не в режиме турнира или ED
            if (!isTournament && !isDeaditeMode)
            {
                // Asks the main scene to show the training popup, but only after regular matches.
                MainSceneConnection.showTrainingPopup = true;
            }
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnPreviosClickEvent -= OnBtnPreviosClick;
            View.OnBtnNextClickEvent -= OnBtnNextClick;
            View.OnBtnQuitClickEvent -= OnBtnQuitClick;
            View.OnBtnNextMatchClickEvent -= OnBtnNextMatchClick;

            if (RewardsController != null)
            {
                RewardsController.OnAwardBoxOpenedEvent -= ShowRewardsBottomButton;
                RewardsController.OnShowGreenQuitButton -= OnShowGreenQuitButton;
            }
        }

        private void OnShowGreenQuitButton()
        {
            showGreenQuitButton = true;
            SwitchQuitButton();
        }
        #endregion UIController

        #region Callbacks

        /// <summary>
        /// Clicks act only while the matching nav button is enabled, so they are ignored during the
        /// 0.3 s transition and at the first page. previosPage is stored before curPage changes so
        /// UpdateView knows which page to animate out.
        /// </summary>
        public void OnBtnPreviosClick()
        {
            if (View.PreviosNavButton.Enabled)
            {
                previosPage = curPage;
                curPage--;
                StartCoroutine(UpdateView());
            }
        }

        public void OnBtnNextClick()
        {
            if (View.NextNavButton.Enabled)
            {
                previosPage = curPage;
                curPage++;
                StartCoroutine(UpdateView());
                // Reports the new page index, after the increment.
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackBtnNext(curPage);
            }
        }

        /// <summary>
        /// Returns true when any armor or weapon has LevelToUnlock in the range (oldLevel,
        /// curLevel], and flags the matching items. For example, oldLevel 4 and curLevel 6 match
        /// items at levels 5 and 6 but not 4. It always returns false in tournament or ED mode.
        /// </summary>
        public bool MarkJustUnlocked(int oldLevel, int curLevel)
        {
            if (isTournament || isDeaditeMode)
            {
                return false;
            }

            // нужно определить предметы, доступные к получению для текущего прайз уровня
            List<CustomizationCharacter.BodyPart.BodyPartItem> curLevelBodyAmourItems = new List<CustomizationCharacter.BodyPart.BodyPartItem>();
            Predicate<CustomizationCharacter.BodyPart.BodyPartItem> searchPatternItems = itm => { return itm.LevelToUnlock <= curLevel && itm.LevelToUnlock > oldLevel; };

            // обработку case для старого уровня от 0 можно и не выполнять, т.к. предметов с уровнем доступа до 0 быть не должно

            // по сути мы просто должны найти только тогда предметы, если player level обновился и их можно получить у конкретного персонажа
            foreach (CustomizationCharacter character in CharacterData.Characters)
            {
                // Only each character's body and leg armor lists are searched.
                curLevelBodyAmourItems.AddRange(character.BodyArmor.Items.FindAll(searchPatternItems));
                curLevelBodyAmourItems.AddRange(character.LegsArmor.Items.FindAll(searchPatternItems));
            }

            PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // теперь выставим флаг JustUnlocked, если он подходит
            foreach (CustomizationCharacter.BodyPart.BodyPartItem bodyPartItem in curLevelBodyAmourItems)
            {
                ItemState itemState;
                // A missing state entry is created, with its provider id taken from the Uid. A Uid
                // containing "BodyArmor::" gets "BodyArmor", and any other Uid gets "LegsArmor".
                if (!data.Items.TryGetValue(bodyPartItem.Uid, out itemState))
                {
                    string itemProviderId = bodyPartItem.Uid.Contains("BodyArmor::") ? "BodyArmor" : "LegsArmor";
                    itemState = new ItemState(itemProviderId);
                    data.Items.Add(bodyPartItem.Uid, itemState);
                }

                // JustUnlocked is set only for items with a UniverseName, and only when they are
                // not already assembled. Items without one still get a state entry and still count
                // toward the result.
                if (!string.IsNullOrEmpty(bodyPartItem.UniverseName))
                {
                    itemState.JustUnlocked = !itemState.Assembled;
                }
            }

            if (curLevelBodyAmourItems.Count > 0)
            {
                // Saves the whole Items dictionary under "Items", only when some armor matched.
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(data.Items));
            }

            // далее, определим предметы, доступные к получению для текущего прайз уровня
            bool unlockedWeapon = false;
            List<GunInitSettings> gunData = new List<GunInitSettings>();
            // If the weapon settings can't be loaded, weapons are skipped and the result rests on
            // armor alone.
            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Weapon", out gunData))
            {
                Debug.LogWarning("MatchResultsController.MarkJustUnlocked() can't load gunData");
            }
            else
            {
                foreach (GunInitSettings itm in gunData)
                {
                    if (itm.LevelToUnlock <= curLevel && itm.LevelToUnlock > oldLevel)
                    {
                        // Weapon states are matched by GunID, and a new one is appended when none
                        // exists.
                        WeaponState gunState = data.Weapons.Find(g => g.GunID == itm.GunID);

                        if (gunState == null)
                        {
                            gunState = new WeaponState();
                            gunState.GunID = itm.GunID;
                            data.Weapons.Add(gunState);
                        }

                        if (!string.IsNullOrEmpty(itm.UniverseName))
                        {
                            gunState.JustUnlocked = !gunState.Assembled;
                        }
                        unlockedWeapon = true;
                    }
                }

                if (unlockedWeapon)
                {
                    // Saves the whole weapon list under "Weapons", only when a weapon matched.
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(data.Weapons));
                }
            }

            // по сути мы выставелим флаг только тогда, если хоть что-то новое разблокировано
            if (unlockedWeapon || curLevelBodyAmourItems.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks a second share from starting while a capture is still running.
        /// </summary>
        private bool takingShare = false;

        IEnumerator TakeSSAndShare()
        {
            takingShare = true;
            // Waits for the end of the frame so that ReadPixels captures the fully rendered
            // screen, popup included.
            yield return new WaitForEndOfFrame();
            
            // The texture covers the whole screen in RGB24 without mipmaps, and Apply uploads the
            // read pixels before encoding.
            Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenshot.Apply();
           
            string filename = "D&D_" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + ".png";
            // The PNG is written to the temporary cache folder, and that file path is what gets
            // handed to the share sheet.
            string filePath = Path.Combine(Application.temporaryCachePath, filename );
            File.WriteAllBytes( filePath, screenshot.EncodeToPNG() );	

            // To avoid memory leaks
            Destroy( screenshot );
            
            // The share subject is the localized value of "product_name".
            var product_name = MonoSingleton<Localization>.Instance.GetValueByKey("product_name");
            new NativeShare().AddFile( filePath ).SetSubject( product_name ).SetText( "My awesome results!" ).Share();

            takingShare = false;
        }

        public void OnBtnShareClick()
        {
            if (!takingShare)
            {
                StartCoroutine(TakeSSAndShare());
            }
        }

        /// <summary>
        /// Quitting does nothing without a room menu. Otherwise it records analytics and runs the
        /// room menu's fade-out coroutine on this controller.
        /// </summary>
        public void OnBtnQuitClick()
        {
            if (roomMenu != null)
            {
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackBtnComplete();

                StartCoroutine(roomMenu.FadeOut(true, this));
            }
        }

        public void OnBtnNextMatchClick()
        {
            // Stores the current match id as the next one, then takes the same path as Quit.
            MainSceneConnection.nextMatchId = MainSceneConnection.currentMatchId;
            OnBtnQuitClick();
        }
        #endregion Callbacks
    }
}
