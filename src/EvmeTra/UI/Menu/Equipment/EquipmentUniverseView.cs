/*
 * Holds the universe panel's objects and its loadout controller reference, and forwards the battle
 * button click to OnBtnBattleClickEvent when that is set.
 */
using System;
using UnityEngine;

using CytaVan.Common.UI;

#pragma warning disable 0649

namespace EvmeTra.UI.Menu.Equipment
{

    public class EquipmentUniverseView : UIView
    {
        public GameObject Content;
        public GameObject SingleUniverse;
        
        public Action OnBtnBattleClickEvent;

        [SerializeField]
        private EquipmentLoadoutController _loadOutController;

        public GameObject BattleNow;

        public EquipmentLoadoutController EquipmentLoadoutController { get { return _loadOutController; } }
        
        public void OnBtnBattleClick()
        {
            if (OnBtnBattleClickEvent != null)
            {
                OnBtnBattleClickEvent();
            }
        }
    }
}
