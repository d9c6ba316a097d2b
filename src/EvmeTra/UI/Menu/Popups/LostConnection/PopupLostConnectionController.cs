/*
 * Drives the lost-connection popup. While enabled, it listens for the view's reconnect click and
 * shows the last disconnect cause as a numeric error code. On click, it asks MainSceneConnection
 * to reconnect and then closes the view.
 */
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Popups.LostConnection
{
    public class PopupLostConnectionController : UIController<PopupLostConnectionView>
    {
        public MainSceneConnection mainSceneConnection;

        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnBtnReconnectClickEvent += OnBtnReconnectClick;
            View.Title.text = string.Format("ERROR {0} .", (int)(MainSceneConnection.LastDisconnectCause));
        }
        protected override void _OnDisable()
        {
            base._OnDisable();

            // Unsubscribing here keeps repeated enables from adding the handler twice.
            View.OnBtnReconnectClickEvent -= OnBtnReconnectClick;
        }

        private void OnBtnReconnectClick()
        {
            mainSceneConnection.Reconnection();
            View.Close();
        }
    }
}
