/*
 * Drives the first-run name screen shown before connecting to Photon. OnStart hides the main panel
 * and then either locks in an existing PlayFab display name or generates a random guest name and
 * submits it. Typed names are screened locally for bot names and forbidden words before
 * UpdateDisplayName is called. Verdicts arrive through OnUserNameChecked, which retries with a
 * fresh guest name when a generated one is refused. ToggleSignIn re-reads the server name after
 * each step and enables sign-in only when a name exists and no rejection is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Home;

namespace EvmeTra.UI.Menu.Popups.PlayerName
{
    public class PlayerNamePopupView : UIView
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private HomeController _homeController;
		/// <summary>
		/// Kept at alpha 0 while this popup is up and set back to 1 once sign-in starts the
		/// connection.
		/// </summary>
		[SerializeField]
		private CanvasGroup mainPanel;
		[SerializeField]
		InputField inputField;
		[Header("Sign In")]
		[SerializeField]
		GameObject signInButtonDisabledState;
		[SerializeField]
		GameObject signInButtonEnabledState;
		[Header("Hints")]
		[SerializeField]
		GameObject defaultHint;
		[SerializeField]
		GameObject approveHint;
		[SerializeField]
		GameObject rejectHint;

        #endregion INSPECTOR_FIELDS

        #region PUBLIC_AND_OVERRIDE_METHODS

        public HomeController HomeController
        {
            get { return _homeController; }
        }

        #endregion PUBLIC_AND_OVERRIDE_METHODS

        #region PROTECTED_AND_PRIVATE_METHODS

        /// <summary>
        /// ToggleSignIn runs first because it fills nickName from PlayFab. With an existing name
        /// the field is disabled, so it cannot be edited unless the unlockNickName console command
        /// re-enables it. Otherwise a guest name is generated and sent, and the field shows it.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            mainPanel.alpha = 0;
			ToggleSignIn();
            if (!string.IsNullOrEmpty(nickName))
            {
                inputField.text = nickName;
                inputField.enabled = false;
                approveHint.SetActive(true);
                rejectHint.SetActive(false);
                defaultHint.SetActive(false);
            }
            else
            {
                OnResetNickNameClick();
                inputField.text = newNickName;
            }
        }

		/// <summary>
		/// Pool of 36 uppercase letters and digits for the random part of guest names.
		/// </summary>
		private const string glyphs = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        
        /// <summary>
        /// Must contain {0} for string.Format. Formatted with an empty argument, it becomes the
        /// marker OnUserNameChecked uses to recognise generated names.
        /// </summary>
        [SerializeField]
        private string PlayerNamePrefix = "Guest {0}";

        /// <summary>
        /// Last display name read from PlayFab by ToggleSignIn; sign-in requires it to be
        /// non-empty.
        /// </summary>
        private string nickName = string.Empty;
        private string originalName = string.Empty;
        /// <summary>
        /// Name most recently generated or typed and sent to PlayFab.
        /// </summary>
        private string newNickName = string.Empty;
        /// <summary>
        /// The prefix's format placeholder takes random glyphs, as many as the prefix falls short
        /// of 15 characters; "Guest {0}" (9 chars) gives "Guest " and 6 glyphs. A prefix of 15
        /// characters or more gets none.
        /// </summary>
        private string CreatePlayerName()
        {
            string randomGlyphs = string.Empty;
            int length = 15 - PlayerNamePrefix.Length;
            for (int i = 0; i < length; i++)
                randomGlyphs += glyphs[Random.Range(0, glyphs.Length)];
            return string.Format(PlayerNamePrefix, randomGlyphs);
        }
        /// <summary>
        /// Works only while the field is enabled. A -2 from UpdateDisplayName counts as an
        /// immediate rejection: the reject hint shows, and the following ToggleSignIn then disables
        /// sign-in because that hint is active.
        /// </summary>
        public void OnResetNickNameClick()
        {
            if (inputField.enabled == true)
            {
                newNickName = CreatePlayerName();
                Debug.Log("Reset Nickname = " + newNickName);
                var res = PlayFabManager.Instance.PlayFabLogin.UpdateDisplayName(newNickName, false);
                if (res == -2)
                {
                    approveHint.SetActive(false);
                    rejectHint.SetActive(true);
                    defaultHint.SetActive(false);
                    ToggleSignIn();
                }
            }
        }
        public void OnLicenseAgreementClick()
        {
            Application.OpenURL("http://termsofuse.example/tou_deploy_and_destroy.html");
        }

        private bool ToggleSignIn()
        {
            nickName = PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo.TitleInfo.DisplayName;
            if (!string.IsNullOrEmpty(nickName) && !rejectHint.activeSelf)
            {
                inputField.text = nickName;
                signInButtonDisabledState.SetActive(false);
                signInButtonEnabledState.SetActive(true);
                return true;
            }
            else
            {
                signInButtonDisabledState.SetActive(true);
                signInButtonEnabledState.SetActive(false);
                return false;
            }
        }

        /// <summary>
        /// Hooks the name-check event and registers an unlockNickName console command that
        /// re-enables a locked field; OnDisable undoes both.
        /// </summary>
        void OnEnable()
        {
            PlayFabManager.Instance.PlayFabLogin.OnUserNameChecked += OnUserNameChecked;
            PribeZa.Debuger.Console.RegisterCommand(
                "unlockNickName",
                (c) => { return CMDUnlockNickName(); },
                "Unlock NickName");
        }

        void OnDisable()
        {
            if (PlayFabManager.IsAlive)
                PlayFabManager.Instance.PlayFabLogin.OnUserNameChecked -= OnUserNameChecked;
            
            PribeZa.Debuger.Console.UnRegisterCommand("unlockNickName");
        }

        string CMDUnlockNickName()
        {
            inputField.enabled = true;
            return "Unlock NickName : ok!";
        }

        /// <summary>
        /// When a name is refused and the field is empty or starts with the guest prefix, a new
        /// guest name is sent instead of a rejection showing, so a clash on a random name retries
        /// quietly; a -2 result still shows the reject hint. Refused typed names and any accepted
        /// name only update the hints and sign-in state.
        /// </summary>
        void OnUserNameChecked(bool available, bool changing)
        {
            if (!available)
            {
                if (inputField.text == string.Empty ||
                    inputField.text.StartsWith(string.Format(PlayerNamePrefix, string.Empty)))
                {
                    newNickName = CreatePlayerName();
                    Debug.Log("Retry Nickname = " + newNickName);
                    var res = PlayFabManager.Instance.PlayFabLogin.UpdateDisplayName(newNickName, false);
                    if (res == -2)
                    {
                        approveHint.SetActive(false);
                        rejectHint.SetActive(true);
                        defaultHint.SetActive(false);
                        ToggleSignIn();
                    }
                    return;
                }
            }
            approveHint.SetActive(available);
            rejectHint.SetActive(!available);
            defaultHint.SetActive(false);
            ToggleSignIn();
        }

        /// <summary>
        /// Ignored while the field is locked; otherwise it stores the text for a cancel, clears the
        /// field and resets the hints.
        /// </summary>
        public void OnNickNameTextPressed()
        {
            if (inputField.enabled == true)
            {
                originalName = inputField.text;
                inputField.text = string.Empty;
                approveHint.SetActive(false);
                rejectHint.SetActive(false);
                defaultHint.SetActive(true);
            }
        }

        /// <summary>
        /// A cancelled edit restores the stored text. Otherwise the trimmed text is checked for bot
        /// names, then forbidden words, and only then sent to PlayFab, because the ||
        /// short-circuits. A -2 from UpdateDisplayName also counts as a rejection.
        /// </summary>
        public void OnNickNameTextChanged()
        {
            if (inputField.wasCanceled)
            {
                inputField.text = originalName;
                return;
            }
            Debug.Log("Entered Nickname = " + inputField.text);
            newNickName = inputField.text.Trim();
            if (isBotName(newNickName) ||
                HasForbiddenWords(newNickName) ||
                PlayFabManager.Instance.PlayFabLogin.UpdateDisplayName(newNickName, false) == -2)
            {
                approveHint.SetActive(false);
                rejectHint.SetActive(true);
                defaultHint.SetActive(false);
                ToggleSignIn();
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against each configured bot name.
        /// </summary>
        private bool isBotName(string name)
        {
            BotSettingsData botSettingsData = PlayFabManager.Instance.PlayFabStore.BotSettings;
            foreach (BotSettingsData.BotsData botsData in botSettingsData.Bots)
            {
                if (botsData.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Fragments in several languages, matched with Contains, so an entry anywhere inside a
        /// name rejects it.
        /// </summary>
        private static string[] forbiddenWords = new[]
        {
            "dick", "whore", "slut", "cunt", "sissy", "prick", "cock", "fuck", "bitch", "shit", "fcuk",
            "бля", "хуй", "хуи", "пизд", "еби", "еба", "ебу", "трах", "шлюх", "муд",
            "putain", "salope", "salope", "merde",
            "cazzo", "puttana", "fica", "donnicciola", "puntura", "fanculo", "cagna", "merda",
            "schwanz", "hure", "schlampe", "fotze", "weichei", "stechen", "scheiße", "hündin", "scheisse",
            "polla", "puta", "coño", "marica", "pinchazo", "mierda", "perra", "mierda"            
        };

        /// <summary>
        /// Lower-cases the name with the current culture and reports whether any entry appears
        /// inside it, so a match written in capitals is still caught. An empty name matches none.
        /// The rename popup uses this check as well.
        /// </summary>
        public static bool HasForbiddenWords(string name)
        {
            string lowerCaseName = name.ToLower();
            for (int i = 0; i < forbiddenWords.Length; i++)
            {
                if (lowerCaseName.Contains(forbiddenWords[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing until nickName, refreshed by ToggleSignIn, holds a display name.
        /// </summary>
        public void OnSignInButtonClick()
        {
            if(!string.IsNullOrEmpty(nickName))
            {
                ConnectToPhoton();
            }
        }

		/// <summary>
		/// Expects a MainSceneConnection on the root of this hierarchy. After starting the
		/// connection it hides this popup and makes the main panel visible.
		/// </summary>
		private void ConnectToPhoton()
		{
			MainSceneConnection conn = transform.root.GetComponent<MainSceneConnection>();
			conn.ConnectPhoton();
			Close ();
			mainPanel.alpha = 1;
		}

		void Close()
		{
			gameObject.SetActive(false);
		}

        #endregion PROTECTED_AND_PRIVATE_METHODS
    }
}
