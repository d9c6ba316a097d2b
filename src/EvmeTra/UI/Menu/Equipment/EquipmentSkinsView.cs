/*
 * Holds the skin picker's bottom buttons, price label and tournament hint, forwards each button
 * click to an Action the controller assigns, and shows scroll arrows. On enable it scrolls to the
 * top and evaluates the arrows one frame later, after the content has been laid out.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;

using CytaVan.Common.UI;

#pragma warning disable 0649

namespace EvmeTra.UI.Menu.Equipment
{
    using Weapon;

    public class EquipmentSkinsView : UIView
    {
        public Action OnBtnApplyClickEvent;
        public Action OnBtnGetInPackClickEvent;
        public Action OnBtnUnlockClickEvent;

        [Header("Bottom buttons")]
        public GameObject btnApplied;
        public GameObject btnApply;
        public GameObject btnGetInPack;
        public GameObject btnUnlock;
        public Text UnlockPrice;

        public GameObject tournamentSkinHint;

        [Space(10)]
        [SerializeField]
        private ScrollRect scrollRect;

        [Header("Arrows")]
        [SerializeField]
        private GameObject upArrow;
        [SerializeField]
        private GameObject downArrow;

        public void OnBtnApplyClick()
        {
            if (OnBtnApplyClickEvent != null)
            {
                OnBtnApplyClickEvent();
            }                
        }                

        public void OnBtnGetInPackClick()
        {
            if (OnBtnGetInPackClickEvent != null)
            {
                OnBtnGetInPackClickEvent();
            }
        }

        public void OnBtnUnlockClick()
        {
            if (OnBtnUnlockClickEvent != null)
            {
                OnBtnUnlockClickEvent();
            }
        }

        void OnEnable()
        {
            StartCoroutine(SendScrollChanged());
            // For a vertical ScrollRect, a normalized position of 1 is the top.
            scrollRect.verticalNormalizedPosition = 1;
        }

        IEnumerator SendScrollChanged()
        {
            yield return null;
            OnScrollChanged(scrollRect);
        }

        /// <summary>
        /// Hides both arrows when the content is less than one unit taller than the viewport.
        /// Otherwise it shows the up arrow unless the position is near 1 (top) and the down arrow
        /// unless the position is near 0 (bottom); e.g. a position of 0.5 shows both.
        /// </summary>
        public void OnScrollChanged(ScrollRect scroll)
        {
            if (upArrow != null && downArrow != null)
            {
                if ((scroll.content.sizeDelta.y - scroll.GetComponent<RectTransform>().rect.height) < 1)
                {
                    upArrow.SetActive(false);
                    downArrow.SetActive(false);
                }
                else
                {
                    upArrow.SetActive(scroll.verticalNormalizedPosition < 0.99f);
                    downArrow.SetActive(scroll.verticalNormalizedPosition > 0.01f);
                }
            }
        }
    }
}
