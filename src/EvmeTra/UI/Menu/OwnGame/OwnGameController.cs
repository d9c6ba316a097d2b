/*
 * Runs the custom-game screen. It builds one MapItem per scene in mainSceneConnection.m_scenes,
 * tracks which map is ready, switches between game modes with a paginator of toggles, and starts
 * the match through mainSceneConnection.OwnGame. Enabling subscribes to the view's buttons and
 * MapItem.OnItemClick, rebuilds the tiles and refreshes the mode and lock state. Disabling
 * unsubscribes and clears the shared ready delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Menu.OwnGame
{
    public class OwnGameController : UIController<OwnGameView>
    {
        [SerializeField]
        private MainSceneConnection mainSceneConnection;

        /// <summary>
        /// The screen is locked while the player's current level is below this; for example, level
        /// 4 with a value of 5 stays locked.
        /// </summary>
        [SerializeField]
        private int levelToUnlock;

        [SerializeField]
        private MapItem MapItemPrefab;

        [SerializeField]
        [Header("Scroll Content")]
        private Transform Content;

        [SerializeField]
        [Header("Paginator")]
        private RectTransform paginatorParent;

        [SerializeField]
        private RectTransform paginatorButton;

        [SerializeField]
        private float paginatorOffset = 60;

        private MapItem activeMapItem;

        /// <summary>
        /// Passed by ref to every tile so that invoking it updates every tick at once.
        /// </summary>
        private System.Action<MapItem> OnReadyChanged;

        /// <summary>
        /// Index into m_scenes that is not reset on enable, so the last ready map is preselected
        /// next time; it starts at 0.
        /// </summary>
        private int readyMapId;

        private bool ownGameLocked;

        private GameMode currentMode = GameMode.FFA;

        /// <summary>
        /// Number of paginator toggles created; ModeId values 0 and 1 index them.
        /// </summary>
        private int numGameModes = 2;

        protected override void OnCreate()
        {
            base.OnCreate();

            for(int i =0; i < numGameModes; i++)
            {
                RectTransform paginatorButtonInstance = Instantiate<RectTransform>(paginatorButton, paginatorParent, false);
                // Centers the toggles around 0; with 2 modes and an offset of 60, i=0 sits at
                // (0-0.5)*60 = -30 and i=1 at +30.
                paginatorButtonInstance.anchoredPosition = new Vector2((i - (numGameModes - 1) / 2.0f) * paginatorOffset, 0);
                Toggle toggle = paginatorButtonInstance.GetComponent<Toggle>();
                // A shared ToggleGroup keeps only one toggle on at a time.
                toggle.group = paginatorParent.GetComponent<ToggleGroup>();
                toggle.onValueChanged.AddListener(OnPaginatorValueChanged);
            }
        }

        /// <summary>
        /// Reacts only to a toggle turning on. It then shows the Animator child of whichever toggle
        /// is on and hides it on the rest.
        /// </summary>
        private void OnPaginatorValueChanged(bool isOn)
        {
            if (isOn)
            {
                foreach (RectTransform paginator in paginatorParent)
                {
                    Animator activeObject = paginator.GetComponentInChildren<Animator>(true);
                    if(activeObject != null)
                    {
                        activeObject.gameObject.SetActive(paginator.GetComponent<Toggle>().isOn);
                    }
                }
            }
        }

        private void DestroyContentChildren(Transform content)
        {
            foreach (Transform instance in content)
            {
                // Destroy takes effect at the end of the frame, so the old tiles are still
                // children while the new ones are added.
                Destroy(instance.gameObject);
            }
        }

        /// <summary>
        /// Each tile's MapId is its list index, and the tile at readyMapId starts both selected and
        /// ready. If no index equals readyMapId, nothing is preselected and no scroll starts.
        /// </summary>
        private void FillContentWithItems(Transform content, ref List<MainSceneConnection.AllScenes> items)
        {
            DestroyContentChildren(content);
            RectTransform selectedRectTr = null;
            for (int i = 0; i < items.Count; i++)
            {
                MainSceneConnection.AllScenes item = items[i];
                MapItem sceneItem = Instantiate<MapItem>(MapItemPrefab, content);
                sceneItem.MapId = i;
                sceneItem.UpdateView(item, i == readyMapId, i == readyMapId, ref OnReadyChanged);
                if (i == readyMapId)
                {
                    selectedRectTr = sceneItem.GetComponent<RectTransform>();
                }
            }
            if (selectedRectTr != null)
            {
                StartCoroutine(View.ScrollTo(selectedRectTr));
            }
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnStartClickEvent += OnStartBtn;
            View.OnBtnUnlockClickEvent += OnUnlockBtn;
            View.OnBtnNextClickEvent += OnNextGameModeBtn;
            View.OnBtnPreviosClickEvent += OnPreviosGameModeBtn;
            // Subscribed before the fill so a tile that reports its selection from inside
            // UpdateView reaches OnItemClick.
            MapItem.OnItemClick += OnItemClick;
            FillContentWithItems(Content, ref mainSceneConnection.m_scenes);
            UpdateGameMode();
            PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            ownGameLocked = settings.Progress.CurrentLevel < levelToUnlock;
            View.Unlock(!ownGameLocked, levelToUnlock);
            // The lobby button shows a different localization key until training is completed.
            if(!settings.Progress.TrainingCompleted)
            {
                View.LobbyButtonLocTextUI.LocalizationKey = "btn_start";
            }
            else
            {
                View.LobbyButtonLocTextUI.LocalizationKey = "btn_match_lobby";
            }
        }

        /// <summary>
        /// Maps FFA to 0, TDM to 1 and any other mode to 2, for use as a paginator child index.
        /// </summary>
        private int ModeId
        {
            get
            {
                if(currentMode == GameMode.FFA)
                {
                    return 0;
                }
                else if(currentMode == GameMode.TDM)
                {
                    return 1;
                }
                return 2;
            }
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnStartClickEvent -= OnStartBtn;
            View.OnBtnUnlockClickEvent -= OnUnlockBtn;
            View.OnBtnNextClickEvent -= OnNextGameModeBtn;
            View.OnBtnPreviosClickEvent -= OnPreviosGameModeBtn;
            MapItem.OnItemClick -= OnItemClick;
            // Drops the subscriptions of this fill's tiles, which are destroyed on the next fill.
            OnReadyChanged = null;
        }

        private void OnItemClick(MapItem sender)
        {
            activeMapItem = sender;
            ChangeReadyMap();
        }

        private void ChangeReadyMap()
        {
            // Clicks on locked tiles leave the ready map unchanged.
            if (!activeMapItem.Locked)
            {
                readyMapId = activeMapItem.MapId;
                if (OnReadyChanged != null)
                {
                    OnReadyChanged(activeMapItem);
                }
            }
        }

        private void UpdateGameMode()
        {
            View.UpdateGameModeView(currentMode);
            // Turning the matching toggle on fires OnPaginatorValueChanged, which moves the
            // highlight.
            paginatorParent.GetChild(ModeId).GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Switches to FFA from TDM and to TDM from any other mode.
        /// </summary>
        private void OnPreviosGameModeBtn()
        {
            if(currentMode == GameMode.TDM)
            {
                currentMode = GameMode.FFA;
            }
            else
            {
                currentMode = GameMode.TDM;
            }
            UpdateGameMode();
        }

        private void OnNextGameModeBtn()
        {
            if (currentMode == GameMode.FFA)
            {
                currentMode = GameMode.TDM;
            }
            else
            {
                currentMode = GameMode.TDM;
            }
            UpdateGameMode();
        }

        /// <summary>
        /// Hides this screen and shows the home screen.
        /// </summary>
        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            View.HomeController.gameObject.SetActive(true);
        }

        private void OnStartBtn()
        {
            ApplyChanges();
        }

        private void OnUnlockBtn()
        {
            Debug.Log("TODO OwnGameController.OnUnlockBtn()");
        }

        /// <summary>
        /// Map ids are 0-based indices into m_scenes, while analytics and OwnGame both get the
        /// index plus one; for example, the third tile (2) is sent as 3.
        /// </summary>
        public void ApplyChanges()
        {
            DontDestroyMonoSingleton<CytaVan.Plugins.Analytics.AnalyticsManager>.Instance.TrackLevel(readyMapId + 1);

            mainSceneConnection.OwnGame(readyMapId + 1, currentMode);
        }
    }
}
