/*
 * Drives the weapon equipment screen's view. It exposes the scene's buttons, labels and badges as
 * fields, and forwards each button click to a matching public Action that a controller assigns. It
 * also keeps the list's edge arrows, previous/next nav buttons and off-screen notification markers
 * in step with the scroll position through OnScrollChanged. That method runs one frame after the
 * view is enabled and is public for other callers. ScrollTo brings a given item into view, either
 * through a ScrollSnap page change or by setting the normalized position directly. The
 * previous/next buttons move the list by adding velocity to the ScrollRect.
 */
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using EvmeTra.UI.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    public class EquipmentWeaponView : UIView
    {
        /// <summary>
        /// Assigned by the controlling code; each On...Click method below invokes its matching
        /// Action after a null check, so a click with no subscriber does nothing.
        /// </summary>
        public System.Action OnBtnBackClickEvent;
        public System.Action OnBtnEquipClickEvent;
        public System.Action OnBtnTrialClickEvent;
        public System.Action OnBtnUnlockClickEvent;
        public System.Action OnBtnSwitchCharacterClickEvent;
        public System.Action OnBtnPacksClickEvent;
        public System.Action OnBtnTournamentClickEvent;
        public System.Action OnBtnTournamentInactiveClickEvent;

        [SerializeField]
        private EquipmentLoadoutController _loadOutController;
        public EquipmentLoadoutController EquipmentLoadoutController
        {
            get { return _loadOutController; }
        }

        public GameObject trialHint;
        public Text trialHintCountdown;
        public GameObject hint;

        [Header("Bottom buttons")]
        public GameObject btnReady;
        public GameObject btnEquip;
        public GameObject btnTrial;
        public Text TrialButtonPrice;
        public GameObject btnLocked;
        public GameObject btnPacks;
        public GameObject btnSwitchCharacter;
        public GameObject btnTournament;
        public GameObject btnEmpty;

        [Header("Tournament")]
        public Text nextEventInTimeText;

        public Text currentEventTimeText;
        
        public GameObject gameModeBadgeUpcoming;
        public GameObject gameModeBadgeLive;

        [Space(10)]
        [SerializeField]
        private ScrollRect scrollRect;

        [Header("Arrows")]
        [SerializeField]
        private GameObject leftArrow;

        [SerializeField]
        private GameObject rightArrow;

        [Header("Nav buttons")]
        public NavButton btnPrevious;

        public NavButton btnNext;

        [Space(10)]
        public GameObject topNotification;
        public GameObject bottomNotification;

        public Button InfoToggleButton;
        public Button SkinsToggleButton;

        [Header("Available Only For")]
        public GameObject AvailableOnlyFor;

        public Image AvailableOnlyFor_Image;
        public Text AvailableOnlyFor_Text;

        public void OnBtnTournamentInactiveClick()
        {
            if (OnBtnTournamentInactiveClickEvent != null)
            {
                OnBtnTournamentInactiveClickEvent();
            }
        }
        
        public void OnBtnTournamentClick()
        {
            if (OnBtnTournamentClickEvent != null)
            {
                OnBtnTournamentClickEvent();
            }
        }

        public void OnBtnPacksClick()
        {
            if (OnBtnPacksClickEvent != null)
            {
                OnBtnPacksClickEvent();
            }
        }

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }

        public void OnBtnEquipClick()
        {
            if (OnBtnEquipClickEvent != null)
            {
                OnBtnEquipClickEvent();
            }
        }

        public void OnBtnSwitchCharacterClick()
        {
            if (OnBtnSwitchCharacterClickEvent != null)
            {
                OnBtnSwitchCharacterClickEvent();
            }
        }

        public void OnBtnTrialClick()
        {
            if (OnBtnTrialClickEvent != null)
            {
                OnBtnTrialClickEvent();
            }
        }

        public void OnBtnUnlockClick()
        {
            if (OnBtnUnlockClickEvent != null)
            {
                OnBtnUnlockClickEvent();
            }
        }

        /// <summary>
        /// Only deactivates this view's GameObject; no Action is invoked, so the controller
        /// receives no notification.
        /// </summary>
        public void OnBtnHideClick()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Started as a coroutine so that the scroll check reads sizes and positions one frame
        /// after enabling, rather than on the enabling frame itself.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(SendScrollChanged());
        }

        IEnumerator SendScrollChanged()
        {
            yield return null;
            OnScrollChanged(scrollRect);
        }

        /// <summary>
        /// Arrow and nav-button states depend only on the horizontal normalized position. With
        /// fewer than 4 children everything is switched off. Otherwise the right/next control shows
        /// while the position is below 0.99 and the left/previous one while it is above 0.01, so at
        /// 0.5 both show and at 1.0 only the left/previous one does.
        /// </summary>
        public void OnScrollChanged(ScrollRect scroll)
        {
            if (rightArrow != null && leftArrow != null)
            {
                if (scroll.content.childCount < 4) // 4 - limit
                {
                    rightArrow.SetActive(false);
                    leftArrow.SetActive(false);
                }
                else
                {
                    rightArrow.SetActive(scroll.horizontalNormalizedPosition < 0.99f);
                    leftArrow.SetActive(scroll.horizontalNormalizedPosition > 0.01f);
                }
            }

            if (btnPrevious != null && btnNext != null)
            {
                if (scroll.content.childCount < 4) // 4 - limit
                {
                    btnPrevious.Enabled = false;
                    btnNext.Enabled = false;
                }
                else
                {
                    btnNext.Enabled = scroll.horizontalNormalizedPosition < 0.99f;
                    btnPrevious.Enabled = scroll.horizontalNormalizedPosition > 0.01f;

                    // Each flagged WeaponItem's x within the viewport is its anchored x plus the
                    // content's anchored x. Below 0 the item lies off the left edge and marks the
                    // previous button; beyond the view width it lies off the right edge and marks
                    // the next button. Items inside the view mark neither.
                    bool next = false;
                    bool prev = false;
                    var weaponItems = scroll.content.GetComponentsInChildren<WeaponItem>();
                    Vector2 scrollViewSize = scrollRect.GetComponent<RectTransform>().rect.size;

                    foreach (WeaponItem weaponItem in weaponItems)
                    {
                        if (weaponItem.WithNotification)
                        {
                            RectTransform weaponItemRect = weaponItem.GetComponent<RectTransform>();
                            float xPos = weaponItemRect.anchoredPosition.x + scrollRect.content.anchoredPosition.x;
                            
                            if (xPos < 0)
                            {
                                prev = true;
                            }
                            else if (xPos > scrollViewSize.x)
                            {
                                next = true;
                            }
                        }
                    }

                    btnNext.EnabledNotification = next;
                    btnPrevious.EnabledNotification = prev;
                }
            }

            // This vertical pass runs whatever the child count. yPos turns the item's downward
            // offset into a distance from the view's top: an item at y -500 in content scrolled to
            // y 100 gives 400, which in a 300-high view lies past the bottom edge and lights the
            // bottom marker. A negative value lights the top marker.
            if (topNotification != null && bottomNotification != null)
            {
                bool next = false;
                bool prev = false;
                var weaponItems = scroll.content.GetComponentsInChildren<WeaponItem>();
                Vector2 scrollViewSize = scrollRect.GetComponent<RectTransform>().rect.size;

                foreach (WeaponItem weaponItem in weaponItems)
                {
                    if (weaponItem.WithNotification)
                    {
                        RectTransform weaponItemRect = weaponItem.GetComponent<RectTransform>();
                        float yPos = -weaponItemRect.anchoredPosition.y - scrollRect.content.anchoredPosition.y;

                        if (yPos < 0)
                        {
                            prev = true;
                        }
                        else if (yPos > scrollViewSize.y)
                        {
                            next = true;
                        }
                    }
                }

                topNotification.SetActive(prev);
                bottomNotification.SetActive(next);
            }
        }

        /// <summary>
        /// Waits one frame before reading layout, so it must be started as a coroutine. With a
        /// ScrollSnap, the target page is the item's sibling index minus itemsVisibleAtOnce plus
        /// one, clamped at 0: item 5 with 3 visible gives page 3, and item 1 gives page 0. Without
        /// a ScrollSnap, the item's position is converted into content space and normalized against
        /// the scrollable length.
        /// </summary>
        public IEnumerator ScrollTo(RectTransform elem)
        {
            yield return null;

            var snap = scrollRect.GetComponent<ScrollSnap>();
            if (snap != null)
            {
                int idx = elem.GetSiblingIndex() - snap.itemsVisibleAtOnce + 1;
                if (idx < 0)
                {
                    idx = 0;
                }
                snap.ChangePage(idx);
            }
            else
            {
                Vector2 scrollViewSize = scrollRect.GetComponent<RectTransform>().rect.size;
                Vector2 scrollContentSize = scrollRect.content.rect.size;
                Vector2 itemPos = scrollRect.content.InverseTransformPoint(elem.parent.TransformPoint(elem.anchoredPosition));

                if (scrollRect.horizontal)
                {
                    itemPos.x -= elem.rect.size.x * 0.5f;
                    // Normalizes the item's left edge over the scrollable range. If content is
                    // narrower than the view the divisor is negative and the clamp keeps the
                    // result within 0..1; at equal widths there is nothing to scroll.
                    float xPos = scrollContentSize.x == scrollViewSize.x ? 0f : Mathf.Clamp01(itemPos.x / (scrollContentSize.x - scrollViewSize.x));
                    xPos = Mathf.Clamp01(xPos);

                    scrollRect.horizontalNormalizedPosition = xPos;
                }
                else
                {
                    // Offsets by half the item height plus a fixed 24 units, then normalizes the
                    // downward distance. A ScrollRect's verticalNormalizedPosition is 1 at the
                    // top, hence 1 - yPos.
                    itemPos.y += elem.rect.size.y * 0.5f + 24;
                    float yPos = Mathf.Clamp01(-itemPos.y / (scrollContentSize.y - scrollViewSize.y));
                    yPos = Mathf.Clamp01(yPos);

                    scrollRect.verticalNormalizedPosition = 1 - yPos;
                }
            }
        }

        /// <summary>
        /// direction is -1 for previous and 1 for next. The position is first held just inside
        /// 0..1, then 1000 units of velocity are added along the scroll axis. For next, a negative
        /// x velocity moves content left to reveal items on the right, and a positive y velocity
        /// moves it up to reveal items below.
        /// </summary>
        private void ScrollToNext(int direction)
        {
            if (scrollRect.horizontal)
            {
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition, 0.0001f, 0.9999f);
                var targetVeloctiy = scrollRect.velocity;
                targetVeloctiy.x -= direction * 1000;
                scrollRect.velocity = targetVeloctiy;
            }
            else
            {
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0.0001f, 0.9999f);
                var targetVeloctiy = scrollRect.velocity;
                targetVeloctiy.y += direction * 1000;
                scrollRect.velocity = targetVeloctiy;
            }
        }

        public void OnBtnPreviosClick()
        {
            ScrollToNext(-1);
        }

        public void OnBtnNextClick()
        {
            ScrollToNext(1);
        }
    }
}
