/*
 * Runs the on-screen combat buttons (fire, melee, grenade, rotate-to-attacker) of the player HUD.
 * It watches the app's input settings: when AutoAttack is on, the fire button is hidden and the
 * melee button is repositioned. When the local player spawns, the melee button's icon is set from
 * the current loadout's melee weapon. In Start, pointer events on the fire, grenade and melee
 * buttons are also sent to the aim touchpad, so pressing and dragging a button aims too, and the
 * name of the hovered button is recorded. The observer is added in Awake and removed in OnDestroy,
 * and the spawn event is subscribed in OnEnable and unsubscribed in OnDisable.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TouchControlsKit;
using UnityStandardAssets.CrossPlatformInput;
using EvmeTra.Settings;
using CytaVan.Common.Domain.Observer;
using EvmeTra.App;
using EvmeTra.UI.Menu.Equipment;

namespace EvmeTra.PlayerControls
{
    /// <summary>
    /// Receives InputSettings change notifications through IObserver.OnObjectChanged.
    /// </summary>
    public class PlayerControlsController : MonoBehaviour, IObserver
    {
        /// <summary>
        /// Button objects assigned in the inspector; their active flags are the visible state the
        /// properties below read and write.
        /// </summary>
        [SerializeField] GameObject _btnFire;
        [SerializeField] GameObject _btnRotateToAttacker;
        [SerializeField] GameObject _btnMeleeAttack;
        [SerializeField] GameObject _btnGrenade;

        /// <summary>
        /// Holds the ButtonHandler.Name of the wired button under the pointer, and is reset to
        /// empty on pointer exit.
        /// </summary>
        public string pointerOverButton = string.Empty;

        public bool CanRotateToAttacker
        {
            set
            {
                // Toggles only when the requested state differs from the current one, and does
                // nothing if no button is assigned.
                if (_btnRotateToAttacker != null && value != _btnRotateToAttacker.activeSelf)
                {
                    _btnRotateToAttacker.SetActive(value);
                }
            }

            // Reports false when no rotate button is assigned.
            get { return _btnRotateToAttacker != null ? _btnRotateToAttacker.activeSelf : false; }
        }

        /// <summary>
        /// Keeps no field of its own; the melee button's activeSelf is the state.
        /// </summary>
        public bool CanMeleeAttack
        {
            set
            {
                _btnMeleeAttack.SetActive(value);
            }

            get { return _btnMeleeAttack.activeSelf; }
        }

        #region Unity Events
        void OnEnable()
        {
            bl_EventHandler.OnLocalPlayerSpawn += OnLocalPlayerSpawn;
        }

        void Awake()
        {
            // Pairs with OnDestroy so OnObjectChanged gets InputSettings changes while this object
            // exists.
            DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AddObserver(this);
        }

        void OnDestroy()
        {
            // Removes the observer only while the AppController singleton is still alive.
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.RemoveObserver(this);
            }
        }

        void OnDisable()
        {
            bl_EventHandler.OnLocalPlayerSpawn -= OnLocalPlayerSpawn;
        }
        #endregion

        /// <summary>
        /// Looks up the melee id in the current loadout, finds the "Weapon" item with that GunID,
        /// and shows its PreviewIcon on the melee button. For example, with CurrentLoadout 1 it
        /// uses Loadouts[1].Melee.
        /// </summary>
        void OnLocalPlayerSpawn(string team)
        {
            var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

            if (playerSettings != null)
            {
                // Passing true lets the search find the icon even on an inactive child.
                var previewIcon = _btnMeleeAttack.GetComponentInChildren<PreviewIcon>(true);

                var gunInitSettings = new List<GunInitSettings>();
                // If the weapon settings can't be loaded, it logs a warning and returns, leaving
                // the icon as it was.
                if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunInitSettings))
                {
                    Debug.LogWarning("PlayerControlsController.OnLocalPlayerSpawn() can't load gunData");
                    return;
                }

                var meleeId = playerSettings.Loadouts[playerSettings.CurrentLoadout].Melee;

                var gunData = gunInitSettings.Find(g => g.GunID == meleeId);
                previewIcon.UpdateView(gunData.PreviewIcon, true);
            }

        }

        /// <summary>
        /// Adds listeners to the entries already set in the button's EventTrigger, keeping their
        /// existing callbacks. Down, up and drag are sent to the aim touchpad; enter and exit
        /// update pointerOverButton. An event type with no entry on the button gets no listener.
        /// </summary>
        void AddAimTouchpadTriggers(GameObject btn, TCKTouchpad aimTouchpad)
        {
            EventTrigger trigger = btn.GetComponent<EventTrigger>();

            foreach (EventTrigger.Entry entry in trigger.triggers)
            {
                if (entry.eventID == EventTriggerType.PointerDown)
                {
                    entry.callback.AddListener((data) =>
                    {
                        // The touchpad is checked when the event fires, because it may be missing.
                        if (aimTouchpad != null)
                        {
                            aimTouchpad.OnPointerDown(data);
                        }
                    });
                }

                if (entry.eventID == EventTriggerType.PointerUp)
                {
                    entry.callback.AddListener((data) =>
                    {
                        if (aimTouchpad != null)
                        {
                            aimTouchpad.OnPointerUp(data);
                        }
                    });
                }

                if (entry.eventID == EventTriggerType.PointerEnter)
                {
                    entry.callback.AddListener((data) => {
                        if (btn != null)
                        {
                            var btnHandler = btn.GetComponent<ButtonHandler>();
                            if (btnHandler != null)
                            {
                                pointerOverButton = btnHandler.Name;
                                Debug.Log("PointerEnter " + btnHandler.Name);
                            }
                        }
                    });
                }

                if (entry.eventID == EventTriggerType.PointerExit)
                {
                    entry.callback.AddListener((data) => {
                        if (btn != null)
                        {
                            var btnHandler = btn.GetComponent<ButtonHandler>();
                            if (btnHandler != null)
                            {
                                // Clears the name whichever button was entered last.
                                pointerOverButton = string.Empty;
                                Debug.Log("PointerExit " + btnHandler.Name);
                            }
                        }
                    });
                }
                if (entry.eventID == EventTriggerType.Drag)
                {
                    entry.callback.AddListener((data) =>
                    {
                        if (aimTouchpad != null)
                        {
                            aimTouchpad.OnDrag(data);
                        }
                    });
                }
            }
        }

        void Start()
        {
            // Defaults at start: melee button shown, rotate button hidden.
            CanMeleeAttack = true;
            CanRotateToAttacker = false;

            // The fire button is shown only when AutoAttack is off.
            _btnFire.SetActive(!DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAttack);

            var playerControls = bl_UtilityHelper.GetGameManager.GetComponent<bl_RoomMenu>().PlayerControls;

            // Uses the first TCKTouchpad found under the room menu's PlayerControls.
            var aimTouchpad = playerControls.GetComponentInChildren<TCKTouchpad>();
            AddAimTouchpadTriggers(_btnFire, aimTouchpad);
            AddAimTouchpadTriggers(_btnGrenade, aimTouchpad);
            AddAimTouchpadTriggers(_btnMeleeAttack, aimTouchpad);
            
            MeleeButtonAutoPosition meleeButtonAutoPosition = _btnMeleeAttack.GetComponent<MeleeButtonAutoPosition>();

            if (meleeButtonAutoPosition != null)
            {
                // Places the melee button for the current AutoAttack value, as OnObjectChanged
                // does on later changes.
                meleeButtonAutoPosition.UpdatePosition(DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAttack);
            }

            // Creates an EventSystem with a StandaloneInputModule if the scene has none, so the
            // EventTrigger callbacks above receive pointer events.
            EventSystem sceneEventSystem = FindObjectOfType<EventSystem>();
            if (sceneEventSystem == null)
            {
                GameObject eventSystem = new GameObject("EventSystem");
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
            }
        }

        /// <summary>
        /// Ignores anything but InputSettings and applies the same fire and melee layout as Start.
        /// </summary>
        public void OnObjectChanged(object observable)
        {
            if (observable is InputSettings)
            {
                InputSettings inputSettings = observable as InputSettings;
                _btnFire.SetActive(!inputSettings.AutoAttack);

                MeleeButtonAutoPosition meleeButtonAutoPosition = _btnMeleeAttack.GetComponent<MeleeButtonAutoPosition>();

                if (meleeButtonAutoPosition != null)
                {
                    meleeButtonAutoPosition.UpdatePosition(inputSettings.AutoAttack);
                }
            }
        }
    }
}
