/*
 * Lets a signed-in player rename their PlayFab display name from a popup. Edited text goes through
 * OnNickNameTextChanged to CheckNickname, which rejects bot names, forbidden words and names the
 * login helper scores below zero. The change button asks CanChangeNickname whether the rename is
 * free, paid or unaffordable before ChangeNickname sends it. Answers come back through the
 * OnUserNameChecked and OnVirtualCurrencyChangingFailed events, which OnEnable subscribes and
 * OnDisable drops. The busy state is written through the ChangingNickname setter, which locks the
 * field and buttons, and Close reloads the scene once the display name differs from the one seen
 * on opening.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CytaVan.Common;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Shop;

namespace EvmeTra.UI.Menu.Popups.PlayerName
{
    public class ChangePlayerNamePopupView : PopupView
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private InputField inputField;
        [SerializeField]
        [Header("Hints")]
        private GameObject defaultHint;
        [SerializeField]
        private GameObject approveHint;
        [SerializeField]
        private GameObject rejectHint;
        [SerializeField]
        private GameObject warning;
        [SerializeField]
        [Header("Buttons")]
        private Button changeButton;
        [SerializeField]
        private Button premiumChangeButton;
        [SerializeField]
        private Text premiumChangePriceText;
        /// <summary>
        /// Gold cost of a paid rename. OnEnable shows it on the price label, and it is used to work
        /// out the shortfall passed to the not-enough-currency popup.
        /// </summary>
        [SerializeField]
        private int premiumChangePrice;

        #endregion INSPECTOR_FIELDS

        #region PRIVATE_AND_PROTECTED_FIELDS

        /// <summary>
        /// True while a check or rename is pending. While it is set, Close refuses to hide the
        /// popup and OnChangeButtonClick ignores clicks. Write it through the ChangingNickname
        /// property so the controls follow it.
        /// </summary>
        private bool changingNickname;
        /// <summary>
        /// Text the field held before a tap cleared it, put back when the edit is cancelled.
        /// </summary>
        private string originalName = string.Empty;
        /// <summary>
        /// Display name captured in OnEnable; Close compares the current name against it to detect
        /// a completed rename.
        /// </summary>
        private string initialName = string.Empty;

        #endregion PRIVATE_AND_PROTECTED_FIELDS


        #region PROPERTIES

        /// <summary>
        /// Walks the PlayFab login chain and yields the title display name, or an empty string when
        /// the manager is not alive or any link in the chain is null.
        /// </summary>
        private string PlayFabDisplayName
        {
            get
            {
                if (PlayFabManager.IsAlive && PlayFabManager.Instance.PlayFabLogin != null &&
                   PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo != null &&
                   PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo.TitleInfo != null)
                    return PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo.TitleInfo.DisplayName;
                return string.Empty;
            }
        }

        #endregion PROPERTIES

        #region PUBLIC_AND_OVERRIDE_METHODS

        /// <summary>
        /// Acts only while the popup is visible and no request is pending. If the display name
        /// changed since opening, the Photon player name is set to a single space and the active
        /// scene is reloaded by its build index.
        /// </summary>
        public override void Close()
        {
            if (gameObject.activeSelf && !changingNickname)
            {
                gameObject.SetActive(false);
                if (PlayFabDisplayName != initialName)
                {
                    PhotonNetwork.playerName = " ";
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }
            }
        }

        #endregion PUBLIC_AND_OVERRIDE_METHODS

        #region PROTECTED_AND_PRIVATE_METHODS

        /// <summary>
        /// Subscribes to the login and store events, fills the field with the current name and
        /// resets the hints to the default one. Because the field now equals the current name,
        /// clearing the busy state leaves both change buttons non-interactable until the text
        /// differs.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            PlayFabManager.Instance.PlayFabLogin.OnUserNameChecked += OnUserNameChecked;
            PlayFabManager.Instance.PlayFabStore.OnVirtualCurrencyChangingFailed += OnVirtualCurrencyChangingFailed;

            initialName = PlayFabDisplayName;
            inputField.text = initialName;

            approveHint.SetActive(false);
            rejectHint.SetActive(false);
            defaultHint.SetActive(true);

            ChangingNickname = false;

            premiumChangePriceText.text = premiumChangePrice.ToString();
            // PlayerSettings may be null, and then the free change button shows. Once
            // Progress.NicknameChanged is set, the paid button replaces it.
            var playerSettingsData = PlayFabManager.Instance.PlayerSettings;
            SwitchChangeNicknameButtons(playerSettingsData != null &&
                                        playerSettingsData.Progress.NicknameChanged);
        }

        /// <summary>
        /// Skips unsubscribing when the PlayFab manager is no longer alive.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (PlayFabManager.IsAlive)
            {
                PlayFabManager.Instance.PlayFabLogin.OnUserNameChecked -= OnUserNameChecked;
                PlayFabManager.Instance.PlayFabStore.OnVirtualCurrencyChangingFailed -= OnVirtualCurrencyChangingFailed;
            }
        }

        /// <summary>
        /// Serves both the login helper's event and the local rejection in CheckNickname. available
        /// picks the hint, and changing marks the answer to an actual rename. The busy state is
        /// cleared first so that Close is not blocked. After a successful rename the field shows
        /// the new server name, the paid button takes over, and Close then reloads the scene
        /// because the name now differs from initialName. A failed rename or a rejected check puts
        /// the server name back in the field.
        /// </summary>
        private void OnUserNameChecked(bool available, bool changing)
        {
            approveHint.SetActive(available);
            rejectHint.SetActive(!available);
            defaultHint.SetActive(false);

            ChangingNickname = false;
            if (changing)
            {
                inputField.text = PlayFabDisplayName;
                if (available)
                {
                    SwitchChangeNicknameButtons(true);
                    Close();
                }
            }
            else if(!available)
            {
                inputField.text = PlayFabDisplayName;
                // Applied again for the name shown now, so the buttons stay off on the current name.
                ChangingNickname = false;
            }
        }

        /// <summary>
        /// changed true means the free rename has been used, so only the paid button shows and the
        /// warning hides; false shows the free button and the warning.
        /// </summary>
        private void SwitchChangeNicknameButtons(bool changed)
        {
            changeButton.gameObject.SetActive(!changed);
            premiumChangeButton.gameObject.SetActive(changed);
            warning.SetActive(!changed);
        }

        /// <summary>
        /// Runs when the field is tapped: it saves the text for a later cancel and empties the
        /// field for fresh typing.
        /// </summary>
        public void OnNickNameTextPressed()
        {
            originalName = inputField.text;
            inputField.text = string.Empty;
        }

        /// <summary>
        /// A failed currency change ends the pending request so the controls unlock.
        /// </summary>
        private void OnVirtualCurrencyChangingFailed(string msg)
        {
            ChangingNickname = false;
        }

        /// <summary>
        /// Any typing drops the previous verdict and shows the default hint again.
        /// </summary>
        public void OnNickNameTextChanging()
        {
            approveHint.SetActive(false);
            rejectHint.SetActive(false);
            defaultHint.SetActive(true);
        }

        /// <summary>
        /// A cancelled edit restores the text saved in OnNickNameTextPressed without any check;
        /// otherwise the text is validated.
        /// </summary>
        public void OnNickNameTextChanged()
        {
            if (inputField.wasCanceled)
            {
                inputField.text = originalName;
                return;
            }
            CheckNickname();
        }

        /// <summary>
        /// Locks the controls, then validates the trimmed text. A rejection runs
        /// OnUserNameChecked(false, false), which shows the reject hint, unlocks and restores the
        /// server name. If all three checks pass, the controls stay locked until OnUserNameChecked
        /// or OnVirtualCurrencyChangingFailed runs.
        /// </summary>
        private void CheckNickname()
        {
            ChangingNickname = true;
            Debug.Log("Entered Nickname = " + inputField.text);
            string newNickName = inputField.text.Trim();
            if (IsBotName(newNickName) ||
                PlayerNamePopupView.HasForbiddenWords(newNickName) ||
                PlayFabManager.Instance.PlayFabLogin.CheckDisplayName(newNickName) < 0)
            {
                OnUserNameChecked(false, false);
            }
 
        }

        /// <summary>
        /// True when the field holds the current server display name, so there is nothing to
        /// change.
        /// </summary>
        private bool IsCurrent
        {
            get { return inputField.text == PlayFabDisplayName; }
        }

        /// <summary>
        /// Write-only. Setting it stores the flag, makes the field read-only while busy, and
        /// enables both change buttons only when idle and the field differs from the current name.
        /// </summary>
        private bool ChangingNickname
        {
            set
            {
                changingNickname = value;
                premiumChangeButton.interactable = !changingNickname && !IsCurrent;
                changeButton.interactable = !changingNickname && !IsCurrent;
                inputField.readOnly = changingNickname;
            }
        }

        private void ChangeNickname()
        {
            string newNickName = inputField.text.Trim();
            Debug.Log("New Nickname = " + newNickName);
            PlayFabManager.Instance.PlayFabLogin.UpdateDisplayName(newNickName, false);
        }

        /// <summary>
        /// Ignored while busy. CanChangeNickname answers with a code: 0 refreshes some user data
        /// before renaming, 1 renames at once, and -1 means too little gold. For -1 the lock is
        /// released and the not-enough-currency popup shows the gap; for example, a price of 100
        /// with 40 gold shows 60.
        /// </summary>
        public void OnChangeButtonClick()
        {
            if (!changingNickname)
            {
                ChangingNickname = true;
                PlayFabManager.Instance.PlayFabLogin.CanChangeNickname(result =>
                {
                    if (result == 0)
                    {
                        PlayFabManager.Instance.PlayFabStore.GetSomeUserDataValues(() =>
                        {
                            ChangeNickname();
                        });

                    }
                    else if (result == 1)
                    {
                        ChangeNickname();
                    }
                    else if (result == -1)
                    {
                        var notEnough = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                        if (notEnough != null)
                        {
                            ChangingNickname = false;
                            notEnough.CurCurrencyType = CurrencyType.Gold;
                            var playerSettingsData = PlayFabManager.Instance.PlayerSettings;
                            notEnough.Show(premiumChangePrice - playerSettingsData.Currency[PlayerCurrencyType.Golds]);
                        }
                        else
                        {
                            Debug.LogWarning("OnChangeButtonClick() can't get PopupNotEnoughCurrencyView");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Compares the name exactly, case included, against the names in the store's bot settings.
        /// </summary>
        private bool IsBotName(string name)
        {
            BotSettingsData botSettingsData = PlayFabManager.Instance.PlayFabStore.BotSettings;
            BotSettingsData.BotsData botsData = botSettingsData.Bots.Find(b => b.Name == name);
            return botsData != null;
        }

        #endregion PROTECTED_AND_PRIVATE_METHODS
    }
}
