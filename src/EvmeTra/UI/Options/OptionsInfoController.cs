/*
 * Controller for the info page. While it is enabled, the main options panel is hidden and the
 * view's back event closes the page. Disabling it shows the main panel again and drops the back
 * subscription.
 */
using CytaVan.Common.UI;

namespace EvmeTra.UI.Options
{
    public class OptionsInfoController : UIController<OptionsInfoView>
    {
        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OptionsMainController.View.gameObject.SetActive(false);

            View.OnBtnBackClickEvent += OnBtnBackClick;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OptionsMainController.View.gameObject.SetActive(true);
            View.OnBtnBackClickEvent -= OnBtnBackClick;
        }

        private void OnBtnBackClick()
        {
            this.Close();
        }

        private void Close()
        {
            this.gameObject.SetActive(false);
        }
    }
}
