using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Facebook;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    public class SocialPlatformManager : MonoBehaviour
    {
        [SerializeField]
        LinkSocialButton FacebookButton;

        private void OnEnable()
        {
            //При логине могут была привязаны внешние аккаунты и их нужно визуально отметить
            PlayFabManager.Instance.PlayFabLogin.OnLinkSuccess += OnLinkSuccess;
            FacebookController.OnLoggedIn += OnFacebookLoggedIn;

            FacebookButton.gameObject.SetActive(true);
            FacebookButton.Enabled = true;

            bool loggedIn = FacebookController.Instance.IsLoggedIn();

            if (loggedIn && PlayFabManager.Instance.PlayFabLogin.FacebookLoggedIn)
            {
                FacebookButton.Toggle(true);
            }
            else
            {
                PlayFabManager.Instance.PlayFabLogin.FacebookLoggedIn = false;
                FacebookButton.Toggle(false);
            }
        }

        private void OnDisable()
        {
            if (PlayFabManager.IsAlive) PlayFabManager.Instance.PlayFabLogin.OnLinkSuccess -= OnLinkSuccess;
            FacebookController.OnLoggedIn -= OnFacebookLoggedIn;
        }

        private void OnLinkSuccess(string platform)
        {
            if (platform == "Facebook")
            {
                FacebookButton.Toggle(true);
                FacebookButton.Enabled = true;
                CanRelinkFacebook = false;

                PlayFabManager.Instance.SendUserData(null);
            }
            
            Debug.Log("SocialPlatformManager.OnLinkSuccess() " + platform);
        }

        private void OnFacebookLoggedIn()
        {
            Debug.Log("SocialPlatformManager.OnFacebookLoggedIn()");
            CheckFacebookForLogin();
        }

        private bool CanRelinkFacebook
        {
            set
            {
                PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;

                if (settings.Progress.CanRelinkFacebook != value)
                {
                    settings.Progress.CanRelinkFacebook = value;
                    PlayFabManager.Instance.SetUserData("Progress", JsonConvert.SerializeObject(settings.Progress), false);
                }
            }
        }

        private void CheckFacebookForLogin()
        {
            string userId = FacebookController.Instance.GetUserID();
            PlayFabManager.Instance.PlayFabLogin.CheckFacebook (userId, (result) =>
                {
                    Debug.Log("SocialPlatformManager.CheckFacebookForLogin() result = " + result);

                    PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
                    if (result == true && settings.Progress.CanRelinkFacebook == false)
                    {
                        // Связка разрешена, можно логиниться
                        ReloadScene();
                    }
                    else
                    {
                        // Если аккаунт существует, нас перенесут туда, иначе нас привяжут к текущему
                        string accessToken = FacebookController.Instance.GetAccessToken();
                        PlayFabManager.Instance.PlayFabLogin.LinkFacebook(accessToken);
                    }
                }
            );
        }

        private void LoginFacebook()
        {
            bool loggedIn = FacebookController.Instance.IsLoggedIn();
            Debug.Log("SocialPlatformManager.LoginFacebook() loggedIn = " + loggedIn);
            if (!loggedIn)
            {
                FacebookController.Instance.Login2();
            }
            else
            {
                CheckFacebookForLogin();
            }
        }

        public void OnLoginFacebookButtonClick()
        {
            if (FacebookButton.Enabled)
            {
                FacebookButton.Enabled = false;
                LoginFacebook();
            }
        }

        public void OnLogoutFacebookButtonClick()
        {
            if (FacebookButton.Enabled)
            {
                FacebookButton.Enabled = false;

                CanRelinkFacebook = true;
                PlayFabManager.Instance.SendUserData(
                    () =>
                    {
                        FacebookController.Instance.Logout();
                        ReloadScene();
                    }
                );
            }
        }

        private void ReloadScene()
        {
            PhotonNetwork.playerName = " ";
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
            PlayFabManager.Instance.PlayFabLogin.ReloginNeeded = true;
#if UNITY_ANDROID
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
#endif
            FacebookController.Instance.RemoveMyProfilePicture();
            PlayFabManager.Instance.PlayFabStore.Reset();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
