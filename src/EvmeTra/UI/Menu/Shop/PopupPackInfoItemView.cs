/*
 * Holds a pack-info row's UI references and three alternative layouts (killsign, equipment and
 * skin), each a RewardItemData, with CurItemData pointing at the one the pack-info controller
 * picked. HideAllItemDatas hides all three, so the controller can then reactivate only the current
 * layout.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
	public class PopupPackInfoItemView : UIView
	{
		[SerializeField] private Text _title;
		[SerializeField] private Text _universeName;
		[SerializeField] private Text _count;
		[SerializeField] private Image _image;

		[SerializeField] private RewardItemData _curItemData;
		public RewardItemData ItemKillsignData;
		public RewardItemData ItemEquipmentData;
		public RewardItemData ItemSkinData;

		public Text Title
		{
			get { return _title; }
		}

		public Text UniverseName
		{
			get { return _universeName; }
		}

		public Text Count
		{
			get { return _count; }
		}

		public Image Image
		{
			get { return _image; }
		}

		public RewardItemData CurItemData
		{
			get { return _curItemData; }
			set { _curItemData = value; }
		}

		/// <summary>
		/// All three public layouts must be assigned, because each one is dereferenced here.
		/// </summary>
		public void HideAllItemDatas()
		{
			ItemKillsignData.gameObject.SetActive(false);
			ItemEquipmentData.gameObject.SetActive(false);
			ItemSkinData.gameObject.SetActive(false);
		}
	}
}
