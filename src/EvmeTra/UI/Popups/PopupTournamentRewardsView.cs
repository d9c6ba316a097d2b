/*
 * Tournament rewards popup: on each enable it lists PrizeBundles with one
 * TournamentRewardItemController per bundle title. Each controller is filled from the container
 * whose ItemId equals that title. Container definitions come from the "GameOnContainers" list in
 * the PlayFab store's item init settings, which are fetched lazily. Controllers are cloned from a
 * template once per title and kept for reuse. All of them are hidden before the rebuild, so only
 * bundles with a matching container end up shown.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Shop;
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentRewardsView : PopupView
    {
        public GameObject ContentObject;
        public List<PrizeBundle> PrizeBundles;
        #region Container
        [SerializeField] Dictionary<string, List<object>> _itemInitSettings;
        public Dictionary<string, List<object>> ItemInitSettings
        {
            get
            {
                // The settings are fetched again whenever the cached dictionary is null or empty.
                if (_itemInitSettings == null || _itemInitSettings.Count == 0)
                {
                    _itemInitSettings = PlayFabManager.Instance.PlayFabStore.ItemInitSettings;
                }
                return _itemInitSettings;
            }
        }
        [SerializeField] List<ContainerInitSettings> _containers;
        public List<ContainerInitSettings> Containers
        {
            get
            {
                // The list is rebuilt on every read. Each element of "GameOnContainers" is cast to
                // ContainerInitSettings, and a dictionary without that key throws
                // KeyNotFoundException.
                _containers = new List<ContainerInitSettings>();
                if (ItemInitSettings != null)
                {
                    foreach (ContainerInitSettings versions in ItemInitSettings["GameOnContainers"])
                    {
                        _containers.Add(versions);
                    }
                }
                return _containers;
            }
        }
        #endregion
        [SerializeField] TournamentRewardItemController _rewardItemController;
        public TournamentRewardItemController RewardItemController
        {
            get
            {
                return _rewardItemController;
            }
        }
        /// <summary>
        /// Keyed by prize bundle title; entries are created on demand and never removed.
        /// </summary>
        [SerializeField] Dictionary<string, TournamentRewardItemController> _rewardItemControllers;
        public Dictionary<string, TournamentRewardItemController> RewardItemControllers
        {
            get
            {
                if (_rewardItemControllers == null)
                {
                    _rewardItemControllers = new Dictionary<string, TournamentRewardItemController>();
                }
                return _rewardItemControllers;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CreateRewards();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Only deactivates the object, and only when it is active.
        /// </summary>
        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With null PrizeBundles it returns before HideRewards, so controllers from an earlier
        /// enable stay as they were.
        /// </summary>
        void CreateRewards()
        {
            if (PrizeBundles == null)
            {
                return;
            }
            Vector3 originalPosition = ContentObject.transform.localPosition;
            HideRewards();
            foreach (PrizeBundle rewardItemController in PrizeBundles)
            {
                CreateReward(rewardItemController);
            }
        }

        void CreateReward(PrizeBundle item)
        {
            GameObject content = ContentObject;
            Transform rewardItemControllerTransform = this.RewardItemController.transform;
            TournamentRewardItemController rewardItemController;
            // Bundles that share a title share one controller, and the later bundle's FillItem
            // overwrites the earlier one.
            if (item != null && !RewardItemControllers.ContainsKey(item.title))
            {
                rewardItemController = Instantiate(this.RewardItemController);
                rewardItemController.transform.SetParent(content.transform);
                rewardItemController.transform.localScale = rewardItemControllerTransform.localScale;
                Vector3 correctPos = new Vector3(rewardItemController.transform.localPosition.x, rewardItemController.transform.localPosition.y, 0);
                rewardItemController.transform.localPosition = correctPos;
                RewardItemControllers.Add(item.title, rewardItemController);
            }
            else
            {
                RewardItemControllers.TryGetValue(item.title, out rewardItemController);
            }
            if (rewardItemController != null)
            {
                // Containers is rebuilt for every bundle, and the first matching container is
                // used. A bundle without a match leaves its controller hidden.
                foreach (ContainerInitSettings container in Containers)
                {
                    if (container.ItemId == item.title)
                    {
                        TournamentRewardData rewardData = new TournamentRewardData();
                        rewardData.itemID = container.ItemId;
                        rewardData.ItemSpriteName = container.PreviewIcon;
                        rewardData.itemName = container.DisplayName;
                        rewardData.itemDesc = container.Description;
                        rewardData.takeDescFromItems = container.takeDescFromItems;
                        rewardData.rankFrom = item.rankFrom;
                        rewardData.rankTo = item.rankTo;
                        rewardData.Items = container.Items;
                        rewardItemController.FillItem(rewardData);
                        rewardItemController.Show();
                        break;
                    }
                }
            }
        }

        void HideRewards()
        {
            foreach (var rew in RewardItemControllers)
            {
                rew.Value.Hide();
            }
        }
    }
}
