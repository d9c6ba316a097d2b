/*
 * Index constants into ItemDailyBonusView.Status: Ready is slot 0 and NotReady is slot 1.
 */
namespace EvmeTra.UI.Menu.Popups.DailyBonus
{
    public class ItemDailyBonusStatus
    {
        public static int Ready = 0;
        public static int NotReady = 1;
    }
}
