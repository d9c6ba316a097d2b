using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Menu.Friends
{
    /// <summary>
    /// The friends screen, opened from home. Opening it asks PlayFab for the friend list again, so
    /// the list, recent teams and search show current tags; back returns to home.
    /// </summary>
    public class FriendsController : UIController<FriendsView>
    {
        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnBackClickEvent += OnBackBtn;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetFriendsList(null, string.Empty, false);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
        }

        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            View.HomeController.gameObject.SetActive(true);
        }
    }
}
