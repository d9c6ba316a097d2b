/*
 * A map tile in the custom-game list that shows a scene's name and preview and a ready tick, and
 * reports clicks through the static OnItemClick. The owner passes one shared delegate into
 * UpdateView, and every tile subscribes to it. Invoking it with one tile turns that tile's tick on
 * and every other tile's tick off. The selected flag is mirrored into the ToggleButton.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.OwnGame
{
    [RequireComponent(typeof(ToggleButton))]
    public class MapItem : MonoBehaviour
    {
        /// <summary>
        /// Shared by all tiles; each listener gets the tile that was clicked or reported as
        /// selected.
        /// </summary>
        public static System.Action<MapItem> OnItemClick = null;

        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Image previewIcon;

        [SerializeField]
        private GameObject readyTick;

        private bool selectedItem;

        private bool lockedItem;

        private ToggleButton toggleButton;

        public string Title
        {
            get
            {
                return titleText.text;
            }
        }

        public bool Locked
        {
            get
            {
                return lockedItem;
            }
        }

        public int MapId;

        /// <summary>
        /// Forces the toggle off and then toggles it once when selected, so it ends matching
        /// selectedItem. Returns false when there is no ToggleButton.
        /// </summary>
        bool ToggleSelected()
        {
            if (toggleButton != null)
            {
                toggleButton.IsOn = false;
                if (selectedItem)
                {
                    toggleButton.Toggle();
                }
                return true;
            }
            return false;
        }

        private void Awake()
        {
            toggleButton = GetComponent<ToggleButton>();
            // selectedItem is still false here, so the toggle is simply turned off.
            ToggleSelected();
        }

        private void OnEnable()
        {
            toggleButton.OnToggleButtonClick += OnToggleButtonClick;
        }

        private void OnDisable()
        {
            toggleButton.OnToggleButtonClick -= OnToggleButtonClick;
        }

        /// <summary>
        /// Every subscribed tile receives the same tile, and only that tile turns its tick on.
        /// </summary>
        private void OnReadyChanged(MapItem item)
        {
            Ready = item.Equals(this);
        }

        private bool Ready
        {
            get
            {
                return readyTick.activeSelf;
            }
            set
            {
                if(readyTick.activeSelf != value)
                {
                    readyTick.SetActive(value);
                }
            }
        }

        /// <summary>
        /// onReady is passed by ref because += builds a new delegate. Without ref, the subscription
        /// would land on a copy and the caller's field would never include this tile.
        /// </summary>
        public void UpdateView(MainSceneConnection.AllScenes mapInfo, bool selected, bool ready, ref System.Action<MapItem> onReady)
        {
            if (titleText != null)
            {
                titleText.text = mapInfo.m_name;
            }
            previewIcon.sprite = mapInfo.m_Preview;
            lockedItem = false;
            selectedItem = selected;
            Ready = ready;
            onReady += OnReadyChanged;
            // Without a ToggleButton, a selected tile reports itself through OnItemClick so the
            // owner still learns which map is chosen.
            if (!ToggleSelected())
            {
                if (selectedItem && OnItemClick != null)
                {
                    OnItemClick(this);
                }
            }
        }

        private void OnToggleButtonClick(bool isOn, GameObject activeObject)
        {
            selectedItem = isOn;
            // Children named "locked" (any case) are shown only when the tile is locked, and every
            // other child only when it is unlocked.
            foreach(Transform child in activeObject.transform)
            {
                if(child.name.ToLower() == "locked")
                {
                    child.gameObject.SetActive(lockedItem);
                }
                else
                {
                    child.gameObject.SetActive(!lockedItem);
                }
            }
            if(OnItemClick != null)
            {
                OnItemClick(this);
            }

        }
    }
}
