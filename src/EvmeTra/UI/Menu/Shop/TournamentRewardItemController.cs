/*
 * Shows one tournament prize, with title, image, description and rank range, and rebuilds it
 * whenever the language changes. FillItem stores the data on the view so that RelocalizeItems,
 * subscribed in OnStart and removed on destroy, can rebuild from it. Hide and Show toggle the
 * object so the popup can reuse it.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class TournamentRewardItemController : UIController<TournamentRewardItemView>
    {
        protected override void OnCreate()
        {
            base.OnCreate();

        }

        protected override void OnStart()
        {
            base.OnStart();
            Localization.Instance.OnChangeLanguageEvent += RelocalizeItems;
        }
        void OnDestroy()
        {
            // The handler is removed only when Localization.IsAlive reports true.
            if (Localization.IsAlive)
            {
                Localization.Instance.OnChangeLanguageEvent -= RelocalizeItems;
            }
        }
        protected override void _OnEnable()
        {
            base._OnEnable();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
        }

        /// <summary>
        /// Title and plain description are set as localization keys. A set description is built as
        /// localized text: the "this_set_includes" header and then one localized catalog display
        /// name per line, so two items give three lines.
        /// </summary>
        public void FillItem(TournamentRewardData data)
        {
            View.Data = data;
            View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemName;
            // A null sprite leaves the previous image in place on a reused controller.
            if (data.itemSprite != null)
            {
                View.Image.sprite = data.itemSprite;
            }
            if (data.takeDescFromItems)
            {
                string description = string.Empty;

                description = Localization.Instance.GetValueByKey("this_set_includes") + "\n";
                foreach (string item in data.Items)
                {
                    // View.CatalogItem ends up holding the last item looked up.
                    View.CatalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item);

                    description += Localization.Instance.GetValueByKey(View.CatalogItem.DisplayName) + "\n";
                }
                View.Description.text = description;
            }
            else
            {
                View.Description.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemDesc;
            }
            // The rank range becomes "from-to", e.g. 1 and 10 give "1-10".
            View.Rank.text = data.rankFrom.ToString() + "-" + data.rankTo.ToString();
        }

        /// <summary>
        /// Repeats FillItem's steps from View.Data, and does nothing before the first fill. The
        /// built set description is plain text on the Text component, so it has to be rebuilt here
        /// in the new language.
        /// </summary>
        void RelocalizeItems()
        {
            if (View.Data == null) { return; }
            View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = View.Data.itemName;
            if (View.Data.itemSprite != null)
            {
                View.Image.sprite = View.Data.itemSprite;
            }
            if (View.Data.takeDescFromItems)
            {
                string description = string.Empty;

                description = Localization.Instance.GetValueByKey("this_set_includes") + "\n";
                foreach (string item in View.Data.Items)
                {
                    View.CatalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item);

                    description += Localization.Instance.GetValueByKey(View.CatalogItem.DisplayName) + "\n";
                }
                View.Description.text = description;
            }
            else
            {
                View.Description.GetComponent<LocalizationTextUI>().LocalizationKey = View.Data.itemDesc;
            }
            View.Rank.text = View.Data.rankFrom.ToString() + "-" + View.Data.rankTo.ToString();
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
        public void Show()
        {
            this.gameObject.SetActive(true);
        }
    }
}
