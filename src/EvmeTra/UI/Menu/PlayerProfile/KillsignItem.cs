/*
 * Shows one kill sign in the list and reports clicks through the static OnItemClick, which every
 * item shares. UpdateView supplies the data, the selected, ready and locked flags and the preview
 * icons, and hooks the item into the controller's ready-changed delegate. When that delegate
 * fires, each item compares the chosen icon with its own and updates its ready and not-ready
 * ticks. The lock visuals are children named "locked" and "unlocked" under the ToggleButton's
 * active state.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;

namespace EvmeTra.UI.Menu.PlayerProfile
{
	/// <summary>
	/// The ToggleButton is required because selection, click events and lock visuals all go through
	/// it.
	/// </summary>
	[RequireComponent(typeof(ToggleButton))]
	public class KillsignItem : MonoBehaviour
	{
		public static System.Action<KillsignItem> OnItemClick = null;
		
		[SerializeField] private GameObject readyTick;
		[SerializeField] private List<GameObject> notReadyTick;
		[SerializeField] private GameObject uplockedState;

		private bool selectedItem;
		private bool lockedItem;
		private ToggleButton toggleButton;
		public KillsignInitSettings DataItem;
		private bool withNotification;
		public bool WithNotification
		{
			get
			{
				return withNotification;
			}
		}
		void Awake()
		{
			toggleButton = GetComponent<ToggleButton>();
			ToggleSelected();
		}

		/// <summary>
		/// Resets the toggle to off and turns it on only for the selected item; returns false when
		/// there is no toggle yet, so the caller can report the selection itself.
		/// </summary>
		private bool ToggleSelected()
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

		void OnEnable()
		{
			toggleButton.OnToggleButtonClick += OnToggleButtonClick;
			toggleButton.OnToggleButtonChanged += OnToggleButtonChanged;
		}

		void OnDisable()
		{
			toggleButton.OnToggleButtonClick -= OnToggleButtonClick;
			toggleButton.OnToggleButtonChanged -= OnToggleButtonChanged;
		}

		private void OnReadyChanged(KillsignItem item)
		{
			// Only the item whose icon matches the chosen one becomes ready; each of the others
			// shows its not-ready ticks.
			Ready = item.DataItem.PreviewIcon == DataItem.PreviewIcon ? true : false;
			notReadyTick.ForEach(go => go.SetActive(!Ready));
		}

		public bool Locked
		{
			get { return lockedItem; }
			set
			{
				lockedItem = value;
				if (toggleButton != null)
				{
					SwitchLocked(toggleButton.ActiveState.transform);
				}
			}
		}

		private void UpdateStates(KillsignInitSettings sett)
		{
			uplockedState.SetActive(false);
			withNotification = false;
		}

		public bool Ready
		{
			get { return readyTick.activeSelf; }
			set
			{
				// Activates the tick only when the state actually changes.
				if (readyTick.activeSelf != value)
				{
					readyTick.SetActive(value);
				}
			}
		}

		public void UpdateView(KillsignInitSettings sett, bool selected, bool ready, bool locked, ref System.Action<KillsignItem> onReady)
		{
			var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			DataItem = sett;
			UpdateStates(sett);
			notReadyTick.ForEach(go => go.SetActive(true));
			lockedItem = locked;
			selectedItem = selected;
			Ready = ready;
			onReady += OnReadyChanged;
			var previews = GetComponentsInChildren<PreviewIcon>(true);
			foreach (var preview in previews)
			{
				preview.UpdateView(sett.PreviewIcon, false);
			}
			// When the toggle cannot show the selection, the selected item reports itself through
			// OnItemClick so the controller still learns which item is active.
			if (!ToggleSelected() && selectedItem && OnItemClick != null)
			{
				OnItemClick(this);
			}
			if (toggleButton != null)
			{
				SwitchLocked(toggleButton.ActiveState.transform);
			}

		}

		private void SwitchLocked(Transform parent)
		{
			foreach (Transform child in parent)
			{
				// Names are compared in lower case, so "Locked" and "LOCKED" both match; any other
				// children are left alone.
				var childName = child.name.ToLower();
				if (childName == "locked")
				{
					child.gameObject.SetActive(lockedItem);
				}
				else if (childName == "unlocked")
				{
					child.gameObject.SetActive(!lockedItem);
				}
			}
		}

		private void OnToggleButtonChanged(bool isOn, GameObject activeObject)
		{
			// The active state object changes with the toggle, so the lock visuals are refreshed
			// on the new one.
			SwitchLocked(activeObject.transform);
			UpdateStates(DataItem);
		}

		private void OnToggleButtonClick(bool isOn, GameObject activeObject)
		{
			// Tracks the toggle state so that a later ToggleSelected restores it.
			selectedItem = isOn;
			SwitchLocked(activeObject.transform);
			if (OnItemClick != null)
			{
				OnItemClick(this);
			}
		}
	}
}
