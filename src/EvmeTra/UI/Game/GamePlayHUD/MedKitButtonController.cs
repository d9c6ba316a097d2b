/*
 * Drives the HUD medkit button: while the disable object is hidden, it shows exactly one of three
 * state objects (default, need-to-use, active) and carries the medkit count shown by a child
 * SlotView across each swap. Switching with a positive regeneration time starts the shared timer,
 * and no further switch is accepted while that timer is running. When the timer times out,
 * OnTimerTimeout resets the tracked state to Default and pushes the saved count back into the
 * SlotView. The timer callback is attached only while the component is enabled.
 */
using UnityEngine;
using EvmeTra.Game.Player;
using EvmeTra.App;
using ExitGames.Client.Photon;

namespace EvmeTra.UI.Game.GamePlayHUD
{
    public class MedKitButtonController : MonoBehaviour
    {
        /// <summary>
        /// The enum's first member, Default, is also the value an unset field holds.
        /// </summary>
        public enum MedKitButtonState { Default, NeedTouse, Active }

        [Header("States")]
        [SerializeField]
        private GameObject disableState;
        [SerializeField]
        private GameObject defaultState;
        [SerializeField]
        private GameObject needtouseState;
        [SerializeField]
        private GameObject activeState;
        [SerializeField]
        private GameplayTimer activeStateTimer;

        /// <summary>
        /// Starts as Default because that is the enum's zero value, so a first SwitchState(Default)
        /// call is ignored and leaves whichever state objects the scene enabled.
        /// </summary>
        MedKitButtonState currentState;
        /// <summary>
        /// Medkit count captured from the SlotView just before the state objects are swapped; it is
        /// reapplied after the swap and again when the timer times out.
        /// </summary>
        int lastValue;

        /// <summary>
        /// Only resets the tracked state and reapplies the saved count; it does not toggle any
        /// state object itself.
        /// </summary>
        private void OnTimerTimeout()
        {
            currentState = MedKitButtonState.Default;
            // GetComponentInChildren without includeInactive returns a component only from an
            // active child, so this finds the SlotView of whichever state object is showing now.
            SlotView slotView = gameObject.GetComponentInChildren<SlotView>();
            slotView.OnUpdateSlot("MedKit", lastValue);
        }

        private void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable keeps a disabled button from
            // reacting to the timer.
            activeStateTimer.OnTimerTimeout += OnTimerTimeout;
        }

        private void OnDisable()
        {
            activeStateTimer.OnTimerTimeout -= OnTimerTimeout;
        }

        /// <summary>
        /// Ignored when the disable object is active, when the state is already current, or while
        /// the timer runs. Example: SwitchState(Active, 5) shows the active object, re-sends the
        /// count and calls Init(5, defaultState); every later call is dropped until the timer stops
        /// reporting Activated.
        /// </summary>
        public void SwitchState(MedKitButtonState state, float regeneration = 0)
        {
            if(!disableState.activeSelf)
            {
                if (currentState != state)
                {
                    if (!activeStateTimer.Activated)
                    {
                        // Reads the count from the SlotView of the state object that is still
                        // active, before it is hidden.
                        SlotView slotView = gameObject.GetComponentInChildren<SlotView>();
                        int lastValue = slotView.CurrentValue;
                        this.lastValue = lastValue;

                        currentState = state;
                        defaultState.SetActive(state == MedKitButtonState.Default);
                        needtouseState.SetActive(state == MedKitButtonState.NeedTouse);
                        activeState.SetActive(state == MedKitButtonState.Active);

                        // Fetched again because the SetActive calls above change which child is
                        // active, and the newly shown state's SlotView must receive the count.
                        slotView = gameObject.GetComponentInChildren<SlotView>();
                        slotView.OnUpdateSlot("MedKit", lastValue);

                        // The default regeneration of 0 switches the state without starting a
                        // timer.
                        if (regeneration > 0)
                        {
                            activeStateTimer.Init(regeneration, defaultState);
                        }
                    }
                }
            }
        }
    }
}
