/*
 * A view that holds serialized references to the menu HUD controller, an options controller and
 * five toggle buttons, and exposes each one through a read-only property. Each public click method
 * is an entry point that invokes the matching Action field, if one is assigned. This lets an
 * external controller supply the behaviour by assigning handlers, while the view itself holds no
 * recording or broadcast logic.
 */
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Options;
using EvmeTra.UI.Popups;
using CytaVan.Common.UI;
using System;
using UnityEngine;

namespace EvmeTra.UI.Menu.ReplayKit
{
    public class ReplayKitView : UIView
    {
        [SerializeField] private MenuHUDController menuHUDController;

        [SerializeField] private ToggleButton manualRecordToggle;
        [SerializeField] private ToggleButton broadcastToggle;

        [SerializeField] private ToggleButton autoRecorToggle;
        [SerializeField] private ToggleButton recordToggle;
        [SerializeField] private ToggleButton recordMicrophoneToggle;
        [SerializeField] private OptionsMainController optionsMainController;

        /// <summary>
        /// These are plain public Action fields, not events, so any holder can assign, replace or
        /// clear them with = as well as add handlers with += and -=. A null field means no handler
        /// is attached.
        /// </summary>
        public Action OnToggleManualRecordClickEvent;
        public Action OnToggleBroadcastClickEvent;

        public Action OnToggleAutoRecordClickEvent;
        public Action OnToggleTurnOffRecordClickEvent;
        public Action OnToggleRecordMicrophoneClickEvent;
        public Action OnBtnBackClickEvent;
        public Action OnUpdateViewEvent;

        public MenuHUDController MenuHUDController { get { return menuHUDController; } }
        public ToggleButton ManualRecordToggle { get { return manualRecordToggle; } }
        public ToggleButton BroadcastToggle { get { return broadcastToggle; } }

        public ToggleButton AutoRecordToggle { get { return autoRecorToggle; } }
        public ToggleButton RecordToggle { get { return recordToggle; } }
        public ToggleButton RecordMicrophoneToggle { get { return recordMicrophoneToggle; } }

        public OptionsMainController OptionsMainController { get { return optionsMainController; } }

        /// <summary>
        /// The null check lets a click arrive before any controller has attached a handler. If
        /// several handlers are combined, they run in order, and an exception in one skips the
        /// rest.
        /// </summary>
        public void OnToggleManualRecordClick()
        {
            if (OnToggleManualRecordClickEvent != null)
            {
                OnToggleManualRecordClickEvent();
            }
        }

        public void OnToggleBroadcastClick()
        {
            if (OnToggleBroadcastClickEvent != null)
            {
                OnToggleBroadcastClickEvent();
            }
        }

        public void OnToggleAutoRecordClick()
        {
            if (OnToggleAutoRecordClickEvent != null)
            {
                OnToggleAutoRecordClickEvent();
            }
        }

        public void OnToggleTurnOffRecordClick()
        {
            if (OnToggleTurnOffRecordClickEvent != null)
            {
                OnToggleTurnOffRecordClickEvent();
            }
        }

        public void OnToggleRecordMicrophoneClick()
        {
            if (OnToggleRecordMicrophoneClickEvent != null)
            {
                OnToggleRecordMicrophoneClickEvent();
            }
        }

        /// <summary>
        /// This method is tied to no toggle. It only forwards to OnUpdateViewEvent, so whoever
        /// holds the view can trigger the attached refresh handler.
        /// </summary>
        public void OnUpdateView()
        {
            if (OnUpdateViewEvent != null)
            {
                OnUpdateViewEvent();
            }
        }

        /// <summary>
        /// Forwards the back action to OnBtnBackClickEvent, if assigned, in the same way as the
        /// toggle methods.
        /// </summary>
        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }

    }
}
