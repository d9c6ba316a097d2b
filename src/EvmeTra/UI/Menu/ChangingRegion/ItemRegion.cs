/*
 * Displays one cloud region in a region list: its upper-case code, a localized title, a colored
 * ping readout, and a toggle marking whether it is the active region. UpdateView stores the
 * colors, fills the texts and sets the selection, which ToggleSelected then pushes to the toggle
 * button. A click on the toggle records the new state and reports the region through OnClickEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;

namespace EvmeTra.UI.Menu.ChangingRegion
{
    public class ItemRegion : MonoBehaviour 
    {
        [SerializeField]
        private CloudRegionCode region;

        [SerializeField]
        private Text regionCode;

        [SerializeField]
        private Text regionTitle;

        [SerializeField]
        private Text regionPing;

        private ToggleButton toggleButton;

        public Action<CloudRegionCode> OnClickEvent;

        private bool selectedItem = false;

		/// <summary>
		/// Defaults used until UpdateView supplies colors, so calling UpdatePing before UpdateView
		/// gives plain green, yellow and red.
		/// </summary>
		private Color greenColor = Color.green;
		private Color yellowColor = Color.yellow;
		private Color redColor = Color.red;

		public CloudRegionCode Code { get { return region; } }

        void Awake()
        {
            toggleButton = GetComponent<ToggleButton>();
            // Sets the toggle's starting state, which is off because selectedItem starts false.
            ToggleSelected();
        }

        /// <summary>
        /// Forces the button off and toggles it on only when selected, so the shown state matches
        /// selectedItem; returns false when no ToggleButton was found.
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
        }

        void OnDisable()
        {
            toggleButton.OnToggleButtonClick -= OnToggleButtonClick;
        }
		
		public void UpdatePing(int ping){
			// A zero or negative ping shows as unknown in red. Otherwise 150 or less is green, 151
			// to 224 is yellow, and 225 or more is red; for example, 180 MS is yellow.
			if (ping > 0) {
				regionPing.text = ping + " MS";
				if (ping <= 150)
				{
					regionPing.color = greenColor;
				}
				else if (ping > 150 && ping < 225)
				{
					regionPing.color = yellowColor;
				}
				else if (ping >= 225)
				{
					regionPing.color = redColor;
				}
			}
			else {
				regionPing.text = "-- MS";
				regionPing.color = redColor;
			}

		}

        public void UpdateView(CloudRegionCode activeRegion, int ping, Color green, Color yellow, Color red)
        {
			greenColor = green;
			yellowColor = yellow;
			redColor = red;

			regionCode.text = region.ToString().ToUpper();

			// The title key is region_ followed by the enum name, so each region code needs a
			// matching localization entry.
			string regionStr = MonoSingleton<Localization>.Instance.GetValueByKey("region_"+region.ToString());
			regionTitle.text = regionStr;

			UpdatePing(ping);

            if (activeRegion == region)
            {
                selectedItem = true;
            }
            else
            {
                selectedItem = false;
            }           

            ToggleSelected();
        }

        private void OnToggleButtonClick(bool isOn, GameObject activeObject)
        {
            selectedItem = isOn;
            if (OnClickEvent != null)
            {
                OnClickEvent(region);
            }            
        }
    }
}
