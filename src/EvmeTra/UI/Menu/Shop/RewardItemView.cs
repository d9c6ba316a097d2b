/*
 * Holds the six reward panel variants that RewardItemController chooses between. It also holds the
 * count text, current and maximum counters and progress bar that all panels share. HideRewards
 * deactivates every assigned panel before one is chosen and shown.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;


namespace EvmeTra.UI.Menu.Shop
{
	public class RewardItemView : UIView
	{
		public RewardItemData RewardItemCurrency;
        public RewardItemData RewardItemConsumables;
        public RewardItemData RewardItemGrenadesAndMedikits;
        public RewardItemData RewardItemKillsign;
		public RewardItemData RewardItemEquipment;
		public RewardItemData RewardItemSkin;

		/// <summary>
		/// Shared across panels: it is written on every fill, whatever the reward type.
		/// </summary>
		[SerializeField]
		private Text _count;
		public Text Count {
			get {
				return _count;
			}
		}

		[SerializeField]
		private Text _сurrentCount;
		public Text CurrentCount {
			get {
				return _сurrentCount;
			}
		}

		[SerializeField]
		private Text _maxCount;
		public Text MaxCount {
			get {
				return _maxCount;
			}
		}

		[SerializeField]
		private Scrollbar _progress;
		public Scrollbar Progress {
			get {
				return _progress;
			}
		}

		/// <summary>
		/// Unassigned panels are skipped, so a view set up with fewer variants still hides cleanly.
		/// </summary>
		public void HideRewards()
		{
			if (RewardItemCurrency != null)
			{
				RewardItemCurrency.gameObject.SetActive(false);
			}

            if (RewardItemConsumables != null)
            {
                RewardItemConsumables.gameObject.SetActive(false);
            }

            if (RewardItemGrenadesAndMedikits != null)
            {
                RewardItemGrenadesAndMedikits.gameObject.SetActive(false);
            }

            if (RewardItemKillsign != null)
            {
                RewardItemKillsign.gameObject.SetActive(false);
            }

			if (RewardItemEquipment != null)
			{
				RewardItemEquipment.gameObject.SetActive(false);
			}

			if (RewardItemSkin != null)
			{
				RewardItemSkin.gameObject.SetActive(false);
			}
		}
	}
}
