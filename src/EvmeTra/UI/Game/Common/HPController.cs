/*
 * Shows health as a four-digit label and a scaled bar, and turns label, bar and icon to zeroColor
 * at or below 10% health. It also tells an optional med-kit button which state to show, based on
 * regeneration and low health.
 */
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Game.GamePlayHUD;

namespace EvmeTra.UI.Game.Common
{
	public class HPController : MonoBehaviour
	{
		[SerializeField]
		private Text _lblCount;

        [SerializeField]
        private Image _progress;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private float maxProgress = 0.624f;

        [SerializeField]
        private Color normalColor = Color.white;

        [SerializeField]
        private Color zeroColor = Color.white;

        /// <summary>
        /// Starts at -1 so the first call redraws; later calls with an unchanged HP skip the
        /// redraw.
        /// </summary>
        float CurrentValue = -1;

        [SerializeField]
        MedKitButtonController medKitButtonController;

        public void SetHp(float currentHp, float maxHp, float regeneration)
        {
            if (CurrentValue != currentHp)
            {
                CurrentValue = currentHp;

                // Example: 10 of 100 gives 0.1, which counts as low.
                bool lowHP = currentHp / maxHp <= 0.1f;
                if (medKitButtonController != null)
                {
                    // Ongoing regeneration takes priority over the low-health prompt.
                    if (regeneration > 0.0f)
                    {
                        medKitButtonController.SwitchState(MedKitButtonController.MedKitButtonState.Active, regeneration);
                    }
                    else
                    {
                        if (lowHP)
                        medKitButtonController.SwitchState(MedKitButtonController.MedKitButtonState.NeedTouse, 0.0f);
                    else
                        medKitButtonController.SwitchState(MedKitButtonController.MedKitButtonState.Default, 0.0f);
                    }
                }             

                _lblCount.color = lowHP ? zeroColor : normalColor;
                _lblCount.text = Mathf.RoundToInt(currentHp).ToString("D4");
                // Example: 50 of 100 gives 0.5 * 0.624 = 0.312 with the default maxProgress.
                _progress.fillAmount = (1.0f - ((maxHp - currentHp) / maxHp)) * maxProgress;
                _progress.color = lowHP ? zeroColor : normalColor;
                _icon.color = lowHP ? zeroColor : normalColor;

            }
            else if (regeneration > 0.0f && medKitButtonController != null)
            {
                // With HP unchanged, an active regeneration still refreshes the button state on
                // each call.
                medKitButtonController.SwitchState(MedKitButtonController.MedKitButtonState.Active, regeneration);
            }

        }

    }
}
