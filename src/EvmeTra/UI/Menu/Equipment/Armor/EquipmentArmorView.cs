/*
 * Drives the armor equipment screen's view by forwarding button clicks to controller-assigned
 * Action fields and keeping scroll indicators in step with a ScrollRect. Each OnBtn…Click method
 * invokes its matching Action only when that field is non-null, so an unassigned event makes the
 * button do nothing. OnScrollChanged recomputes the arrow visibility, the nav button states and
 * the notification markers from the scroll position and from each CustomizationItem's
 * WithNotification flag; OnEnable runs it one frame after activation. ScrollTo brings an element
 * into view either through a ScrollSnap page change or by setting the normalized position
 * directly. The next and previous buttons push a velocity impulse instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvmeTra.Game.Player;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace EvmeTra.UI.Menu.Equipment.Armor {
    public class EquipmentArmorView : CytaVan.Common.UI.UIView {
        /// <summary>
        /// These are plain delegate fields rather than C# events, so assigning with = replaces any
        /// earlier handler, and any class holding the view can invoke or clear them.
        /// </summary>
        public Action OnBtnBackClickEvent;
        public Action OnBtnEquipClickEvent;
        public Action OnBtnTrialClickEvent;
        public Action OnBtnUnlockClickEvent;
        public Action OnBtnSwitchCharacterClickEvent;
        public Action OnBtnPacksClickEvent;
        public Action OnBtnTournamentClickEvent;
        public Action OnBtnTournamentInactiveClickEvent;

        [SerializeField] private EquipmentLoadoutController _loadOutController;
        public EquipmentLoadoutController EquipmentLoadoutController { get { return _loadOutController; } }
        [SerializeField] private NotificationPanel _notificationPanel;
        public NotificationPanel NotificationPanel { get { return _notificationPanel; } }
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
        [SerializeField] private ScrollRect scrollRect;

        [Header("Arrows")]
        [SerializeField] private GameObject leftArrow;
        [SerializeField] private GameObject rightArrow;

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
        
        public void OnBtnTournamentInactiveClick() {
            if (OnBtnTournamentInactiveClickEvent != null) {
                OnBtnTournamentInactiveClickEvent();
            }
        }

        public void OnBtnTournamentClick() {
            if (OnBtnTournamentClickEvent != null) {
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

        public void OnBtnBackClick() {
            if (OnBtnBackClickEvent != null) {
                OnBtnBackClickEvent();
            }
        }

        public void OnBtnEquipClick() {
            if (OnBtnEquipClickEvent != null) {
                OnBtnEquipClickEvent();
            }
        }

        public void OnBtnTrialClick()
        {
            if (OnBtnTrialClickEvent != null)
            {
                OnBtnTrialClickEvent();
            }
        }

        public void OnBtnSwitchCharacterClick()
        {
            if (OnBtnSwitchCharacterClickEvent != null)
            {
                OnBtnSwitchCharacterClickEvent();
            }
        }
        
        public void OnBtnUnlockClick() {
            if (OnBtnUnlockClickEvent != null) {
                OnBtnUnlockClickEvent();
            }
        }

        /// <summary>
        /// Deactivating the GameObject also stops any coroutine running on this view, such as a
        /// pending ScrollTo or SendScrollChanged.
        /// </summary>
        public void OnBtnHideClick() {
            gameObject.SetActive(false);
        }
        private void OnEnable() {
            // The indicators are refreshed one frame after enabling, through SendScrollChanged,
            // rather than during OnEnable itself.
            StartCoroutine(SendScrollChanged());
        }

        private IEnumerator SendScrollChanged() {
            yield return null;
            OnScrollChanged(scrollRect);
        }

        /// <summary>
        /// With fewer than 4 content children, the arrows are hidden and the nav buttons disabled
        /// whatever the position. Otherwise the 0.01 and 0.99 thresholds treat positions near
        /// either end as the end: at 0.995 the right arrow is hidden and the left one shown.
        /// </summary>
        public void OnScrollChanged(ScrollRect scroll) {
            if (rightArrow != null && leftArrow != null) {
                if (scroll.content.childCount < 4) {
                    rightArrow.SetActive(false);
                    leftArrow.SetActive(false);
                } else
                {
                    rightArrow.SetActive(scroll.horizontalNormalizedPosition < 0.99f);
                    leftArrow.SetActive(scroll.horizontalNormalizedPosition > 0.01f);
                }
            }

            if (btnPrevious != null && btnNext != null) {
                if (scroll.content.childCount < 4)
                {
                    btnPrevious.Enabled = false;
                    btnNext.Enabled = false;
                } else
                {
                    btnNext.Enabled = scroll.horizontalNormalizedPosition < 0.99f;
                    btnPrevious.Enabled = scroll.horizontalNormalizedPosition > 0.01f;

                    // A notified item's x is its anchoredPosition.x plus the content offset. Below
                    // 0 means it is off to the left, which sets hasPrevious; beyond the viewport
                    // width means it is off to the right, which sets hasNext. For example, an
                    // offset of -300 and an item at 100 give -200, so hasPrevious is set. Items
                    // inside the viewport set neither.
                    bool hasNext = false, hasPrevious = false;
                    var armorItems = scroll.content.GetComponentsInChildren<CustomizationItem>();
                    // The size and content offset come from the scrollRect field, not from the
                    // scroll argument, so both are assumed to be the same ScrollRect.
                    var rectSize = scrollRect.GetComponent<RectTransform>().rect.size;

                    foreach (var armorItem in armorItems) {
                        if (armorItem.WithNotification) {
                            var rect = armorItem.GetComponent<RectTransform>();
                            var pos = rect.anchoredPosition.x + scrollRect.content.anchoredPosition.x;

                            if (pos < 0) {
                                hasPrevious = true;
                            } else if (pos > rectSize.x) {
                                hasNext = true;
                            }
                        }
                    }
                    btnNext.EnabledNotification = hasNext;
                    btnPrevious.EnabledNotification = hasPrevious;
                }
            }

            // This block runs regardless of child count, and it is the vertical counterpart of the
            // nav check. The y value is negated because content lower down has more negative
            // anchored y. For example, an item at -600, a content y of 100 and a viewport height
            // of 400 give 500, which is more than 400, so hasBottom is set.
            if (topNotification != null && bottomNotification != null) {
                bool hasTop = false, hasBottom = false;
                var armorItems = scroll.content.GetComponentsInChildren<CustomizationItem>();
                var rectSize = scrollRect.GetComponent<RectTransform>().rect.size;

                foreach (var armorItem in armorItems) {
                    if (armorItem.WithNotification) {
                        var rect = armorItem.GetComponent<RectTransform>();
                        var pos = -rect.anchoredPosition.y - scrollRect.content.anchoredPosition.y;

                        if (pos < 0) {
                            hasTop = true;
                        } else if (pos > rectSize.y) {
                            hasBottom = true;
                        }
                    }
                }
                topNotification.SetActive(hasTop);
                bottomNotification.SetActive(hasBottom);
            }
        }

        /// <summary>
        /// The method waits one frame before measuring. With a ScrollSnap, it pages so the element
        /// is the last visible item: sibling index 5 with 3 items visible gives page 3, while index
        /// 1 gives -1, which is clamped to 0.
        /// </summary>
        public IEnumerator ScrollTo(RectTransform elem)
        {
            yield return null;
            var snap = scrollRect.GetComponent<ScrollSnap>();
            if (snap != null)
            {
                var last = elem.GetSiblingIndex() - snap.itemsVisibleAtOnce + 1;
                if (last < 0) last = 0;
                snap.ChangePage(last);
            }
            else
            {
                var rectSize = scrollRect.GetComponent<RectTransform>().rect.size;
                var contentholderSize = scrollRect.content.rect.size;
                // The element's anchored point is taken into world space through its parent and
                // then back into the content's local space, so nested elements are measured
                // against the content.
                var elemPosition = scrollRect.content.InverseTransformPoint(elem.parent.TransformPoint(elem.anchoredPosition));
                if (scrollRect.horizontal)
                {
                    // The x value is shifted left by half the element's width. For example, with
                    // content 1000 wide, a viewport 400 wide and an element at 350 that is 100
                    // wide, the result is 300 / 600 = 0.5.
                    elemPosition.x -= elem.rect.size.x * .5f;
                    // If the content is narrower than the viewport the divisor is negative and
                    // Clamp01 pins the result; at equal widths there is nothing to scroll.
                    var x = contentholderSize.x == rectSize.x ? 0f : Mathf.Clamp01(elemPosition.x / (contentholderSize.x - rectSize.x));
                    x = Mathf.Clamp01(x);
                    scrollRect.horizontalNormalizedPosition = x;
                }
                else
                {
                    // The y value moves up by half the element's height plus 24 and is then
                    // negated. For example, an element at -500 that is 100 tall gives 426; divided
                    // by 1200 - 400, that is 0.5325. The position is set to 1 - 0.5325 = 0.4675
                    // because 1 is the top.
                    elemPosition.y += elem.rect.size.y * .5f + 24f;
                    var y = Mathf.Clamp01((-elemPosition.y) / (contentholderSize.y - rectSize.y));
                    y = Mathf.Clamp01(y);
                    scrollRect.verticalNormalizedPosition = 1f - y;
                }
            }
        }
        /// <summary>
        /// The position is pulled just inside the 0 to 1 range before 1000 units per second of
        /// velocity are added. Horizontally, direction 1 (next) subtracts 1000 from x, moving the
        /// content left to reveal later items. Vertically, the sign is reversed, so next adds 1000
        /// to y.
        /// </summary>
        private void ScrollToNext(int direction)
        {
            if (scrollRect.horizontal)
            {
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition, .0001f, .9999f);
                var v = scrollRect.velocity;
                v.x -= direction * 1000;
                scrollRect.velocity = v;
            }
            else
            {
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, .0001f, .9999f);
                var v = scrollRect.velocity;
                v.y += direction * 1000;
                scrollRect.velocity = v;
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
