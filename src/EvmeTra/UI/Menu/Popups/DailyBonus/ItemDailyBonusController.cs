/*
 * Drives one day tile of the daily bonus popup: while enabled it handles the view's three events,
 * which show Ready and hide NotReady, turn the FX object on, or restore NotReady with FX off.
 */
namespace EvmeTra.UI.Menu.Popups.DailyBonus
{
    public class ItemDailyBonusController : CytaVan.Common.UI.UIController<ItemDailyBonusView>
    {
        protected override void _OnEnable()
        {
            View.OnReadyStatusActivateEvent += ReadyStatusActivate;
            View.OnFxActivateEvent += FxActivate;
            View.OnResetItemEvent += ResetItem;
        }

        protected override void _OnDisable()
        {
            View.OnReadyStatusActivateEvent -= ReadyStatusActivate;
            View.OnFxActivateEvent -= FxActivate;
            View.OnResetItemEvent -= ResetItem;
        }

        private void ReadyStatusActivate()
        {
            // Status is indexed by ItemDailyBonusStatus, so the view needs at least two entries.
            View.Status[ItemDailyBonusStatus.Ready].SetActive(true);
            View.Status[ItemDailyBonusStatus.NotReady].SetActive(false);
        }
        private void FxActivate()
        {
            View.FX.SetActive(true);
        }
        private void ResetItem()
        {
            View.Status[ItemDailyBonusStatus.Ready].SetActive(false);
            View.Status[ItemDailyBonusStatus.NotReady].SetActive(true);

            View.FX.SetActive(false);
        }
    }
}
