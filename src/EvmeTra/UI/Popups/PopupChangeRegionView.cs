/*
 * Lets the player choose a Photon cloud region. On enable, it collects the ItemRegion buttons
 * under content and draws each with the preferred region and any known ping. It then pings the
 * regions in a coroutine while a loading panel disables the change button. Clicking a region only
 * records it in reg. The change button overrides the best server with reg, disconnects if
 * connected, reconnects through the root's MainSceneConnection, and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.ChangingRegion;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
	public class PopupChangeRegionView : PopupView
	{
		[SerializeField] private GameObject main;
		[SerializeField] private GameObject loading;

		[SerializeField] private Button changeButton;
		[SerializeField] private Transform content;

		[SerializeField] private Color greenColor = Color.green;
		[SerializeField] private Color yellowColor = Color.yellow;
		[SerializeField] private Color redColor = Color.red;

		private ItemRegion[] regions = new ItemRegion[0];
		private CloudRegionCode reg;
		private MainSceneConnection connection;

		public override void Close() { this.gameObject.SetActive(false); }

		private List<Region> AvailableRegions
		{
			// Never null: with no known regions it is empty, so Find returns null and the ping
			// shows as 0.
			get { return PhotonNetwork.networkingPeer.AvailableRegions ?? new List<Region>(); }
		}

		private void SwitchLoading(bool _loading)
		{
			main.SetActive(!_loading);
			loading.SetActive(_loading);
			changeButton.interactable = !_loading;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// The connection is looked up on the root; if it is missing, the change button does
			// nothing.
			connection = this.transform.root.GetComponent<MainSceneConnection>();
			reg = PhotonHandler.BestRegionCodeInPreferences;
			regions = content.GetComponentsInChildren<ItemRegion>();
			List<Region> available = AvailableRegions;

			for (int i = 0; i < regions.Length; i++)
			{
				ItemRegion region = regions[i];
				region.OnClickEvent = OnRegionButtonClick;
				Region availableRegion = available.Find(x => x.Code == region.Code);
				region.UpdateView(reg, availableRegion != null ? availableRegion.Ping : 0, greenColor, yellowColor, redColor);
			}

			StartCoroutine(PingAvailableRegions());
		}

		private void OnRegionButtonClick(CloudRegionCode region)
		{
			reg = region;
			Debug.Log("OnRegionButtonClick() reg = " + reg);
		}

		private IEnumerator PingAvailableRegions()
		{
			SwitchLoading(true);
			// Waits for PhotonHandler to finish pinging, then applies reg again as the best
			// server, so the preferred or clicked region stays selected.
			yield return PhotonHandler.SP.StartCoroutine(PhotonHandler.SP.PingAvailableRegionsCoroutine(false));
			PhotonNetwork.OverrideBestCloudServer(reg);
			List<Region> availableRegions = AvailableRegions;
			
			for (int i = 0; i < regions.Length; i++)
			{
				ItemRegion region = regions[i];
				Region availableRegion = availableRegions.Find(x => x.Code == region.Code);
				region.UpdatePing(availableRegion != null ? availableRegion.Ping : 0);
			}

			// The loading panel clears only when the coroutine finishes; disabling the object
			// stops the coroutine, and the next OnEnable starts a new one.
			SwitchLoading(false);
		}

		public void OnChangeButtonClick()
		{
			if (connection != null)
			{
				// The override is set before reconnecting, so ConnectPhoton uses the chosen
				// region.
				PhotonNetwork.OverrideBestCloudServer(reg);

				if (PhotonNetwork.connected)
				{
					PhotonNetwork.Disconnect();
				}

				connection.ConnectPhoton();
				Close();
			}
		}
	}
}
