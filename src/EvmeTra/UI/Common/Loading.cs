/*
 * Loading screen whose fill bar animates over a random duration after an initial pause. On enable
 * it disables itself if the connection is down or a game-mode loading screen is flagged. Otherwise
 * it shows the additional view while a purchase, ad or recording is under way, and the main view
 * in other cases. While it is shown it makes the pending popup invisible and keeps the screen
 * awake, and OnDisable undoes both. Update steps through three animation states.
 */
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.InAppPurchases;
using EvmeTra.UI.ReplayKit;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Common
{
    public class Loading : MonoBehaviour
    {
        [SerializeField] private Image progressImage;
        [SerializeField] private GameObject _main;
        [SerializeField] private GameObject _additional;

        [SerializeField] private float startAnimationTime = 1.5f;
        [SerializeField] private float duration = 2f;
        [SerializeField] private float scatter = 0.5f;
        /// <summary>
        /// Chosen again on every enable, so each appearance of the bar runs at a slightly different
        /// speed.
        /// </summary>
        private float currentDuration = 1f;
        private float time;
        private int animationState;

        private const int ANIMATION_START = 0; // beginning of the animation
        private const int ANIMATION_INIT = 1; // animation in process
        private const int ANIMATION_COMPLETE = 2; // animation is complete

        private void OnEnable()
        {
            if (MainSceneConnection.IsDisconnected || MainSceneConnection.showGameModeLoading)
            {
                // Deactivating inside OnEnable triggers OnDisable, which only resets the popup
                // alpha and sleep timeout to their normal values.
                gameObject.SetActive(false);
                return;
            }

            time = 0f;
            animationState = ANIMATION_START;
            _main.SetActive(false);
            _additional.SetActive(false);

            if (DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.IsPurchasingDelay || DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.IsPurchasing() || DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing || DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsStartsRecording)
            {
                _additional.SetActive(true);
            }
            else
            {
                _main.SetActive(true);
            }

            // For example, duration 2 and scatter 0.5 pick 1.5 to 2.5 seconds. The 0.1 floor keeps
            // the divisor in Update positive even if scatter reaches duration.
            currentDuration = Mathf.Max(Random.Range(duration - scatter, duration + scatter), 0.1f);
            progressImage.fillAmount = 0f;

            // The popup keeps running but is hidden through its CanvasGroup alpha while loading is
            // shown.
            Menu.Popups.PopupPending popupPending = DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<Menu.Popups.PopupPending>();
            if (popupPending != null)
            {
                CanvasGroup canvasGroup = popupPending.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                }
            }


            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        private void OnDisable()
        {
            Menu.Popups.PopupPending popupPending = DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<Menu.Popups.PopupPending>();
            if (popupPending != null)
            {
                CanvasGroup canvasGroup = popupPending.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// Lets a caller override the main/additional choice made in OnEnable.
        /// </summary>
        public void ShowLoading(bool isMain)
        {
            _main.SetActive(isMain);
            _additional.SetActive(!isMain);
        }

        private void Update()
        {
            time += Time.deltaTime;

            // The bar holds at 0 for startAnimationTime seconds. time is then reset so progress
            // counts from the start of the fill.
            if (animationState == ANIMATION_START && time >= startAnimationTime)
            {
                animationState = ANIMATION_INIT;
                time = 0f;
            }

            if (animationState == ANIMATION_INIT)
            {
                // For example, time 0.5 with currentDuration 2 gives 0.25. Once complete, the bar
                // stays full and Update only adds to time.
                float progress = time / currentDuration;

                if (progress >= 1f)
                {
                    progress = 1f;
                    animationState = ANIMATION_COMPLETE;
                }

                progressImage.fillAmount = progress;
            }
        }
    }
}
