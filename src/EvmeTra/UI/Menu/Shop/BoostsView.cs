/*
 * Holds the boost shop's templates, its layout rows, its popup flag and its cache of cloned item
 * controllers. The back-button event fires into BoostsController, which subscribes to it while
 * enabled.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BoostsView : UIView
    {
        /// <summary>
        /// A public delegate field; BoostsController adds and removes its handler on enable and
        /// disable.
        /// </summary>
        public Action OnShopBtnBackClickEvent;

        /// <summary>
        /// Pack, experience and damage controllers: the pack is filled in place, the other two are
        /// cloned.
        /// </summary>
        [UnityEngine.SerializeField]
        private BoostsItemController _boostsItemPack;
        public BoostsItemController BoostsItemPack
        {
            get { return _boostsItemPack; }
        }

        [UnityEngine.SerializeField]
        private BoostsItemController _boostsItemExp;
        public BoostsItemController BoostsItemExp
        {
            get { return _boostsItemExp; }
        }

        [UnityEngine.SerializeField]
        private BoostsItemController _boostsItemDmg;
        public BoostsItemController BoostsItemDmg
        {
            get { return _boostsItemDmg; }
        }

        [UnityEngine.SerializeField]
        private Dictionary<string, BoostsItemController> _boostsItemControllers;
        public Dictionary<string, BoostsItemController> BoostsItemControllers
        {
            // Unity does not serialize Dictionary fields, so this cache is normally created here
            // on first access.
            get { if (_boostsItemControllers == null) _boostsItemControllers = new Dictionary<string, BoostsItemController>(); return _boostsItemControllers; }
        }

        [UnityEngine.SerializeField]
        private ContentRows _contentRows;
        public ContentRows ContentRows
        {
            get { return _contentRows; }
        }

        /// <summary>
        /// Chooses the single-row, experience-only popup layout instead of the full shop.
        /// </summary>
        public bool IsPopup;

        public void OnShopBtnHideClick()
        {
            gameObject.SetActive(false);
        }
    }
}
