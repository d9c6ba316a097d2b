/*
 * Offers to switch the Photon cloud region when the current and next regions differ, and watches
 * for an invitation being accepted while it is open. Show stores the codes and lobby and activates
 * the popup. OnEnable then subscribes to MainSceneConnection's lobby-joined event and
 * PlayFabLogin's invitation result, and OnDisable removes both. The change button points Photon at
 * the next region and reconnects; joining a lobby while enabled starts accepting an invitation,
 * and its result closes the popup.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupMatchRegionView : PopupView
    {
        [SerializeField]
        private Text curRegionCode;
        [SerializeField]
        private Text nextRegionCode;

        private CloudRegionCode nextCode;

        private Menu.MatchLobby.MatchLobbyController matchLobby;
        private MainSceneConnection mainSceneConnection;
        /// <summary>
        /// True only between OnEnable and OnDisable, so OnJoinedLobby acts only while the popup is
        /// shown.
        /// </summary>
        private bool acceptInvitation = false;

        public void Show(CloudRegionCode current, CloudRegionCode next, Menu.MatchLobby.MatchLobbyController _matchLobby)
        {
            // Equal regions leave the popup hidden and its stored fields unchanged.
            if (current != next)
            {
                if (mainSceneConnection == null)
                {
                    // MainSceneConnection is found on the root object once and cached for later
                    // calls.
                    mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();
                }

                matchLobby = _matchLobby;

                curRegionCode.text = current.ToString().ToUpper();
                nextRegionCode.text = next.ToString().ToUpper();
                nextCode = next;

                gameObject.SetActive(true);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (mainSceneConnection == null)
            {
                mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();
            }

            if (mainSceneConnection != null)
            {
                mainSceneConnection.OnJoinedLobbyEvent += OnJoinedLobby;
            }

            CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptInvitationResult += OnAcceptInvitationResult;
            acceptInvitation = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (mainSceneConnection != null)
            {
                mainSceneConnection.OnJoinedLobbyEvent -= OnJoinedLobby;
            }

            // Unsubscribes only while the PlayFabManager singleton is still alive.
            if (CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
                CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptInvitationResult -= OnAcceptInvitationResult;

            acceptInvitation = false;
        }

        void OnAcceptInvitationResult(PlayFabLogin.PlayerInvitation _invitation)
        {
            if (mainSceneConnection != null)
            {
                mainSceneConnection.ShowPending(false);
            }

            Close();
        }


        public void OnCancelButtonClick()
        {
            if (mainSceneConnection != null)
            {
                // The last invitation is reapplied only when the match lobby exists and is active.
                mainSceneConnection.ResetInvitation(applyLast: matchLobby != null && matchLobby.gameObject.activeSelf);
            }

            Close();
        }

        void OnJoinedLobby()
        {
            if (acceptInvitation)
            {
                if (mainSceneConnection != null)
                {
                    mainSceneConnection.ShowPending(true);
                }

                // The pending indicator stays on until OnAcceptInvitationResult hides it, or is
                // hidden at once when the callback reports the request did not start.
                CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.AcceptInvitation(1, started =>
                {
                    if (!started)
                    {
                        if (mainSceneConnection != null)
                            mainSceneConnection.ShowPending(false);
                    }
                });
            }
        }

        public void OnChangeButtonClick()
        {
            // Without a MainSceneConnection to reconnect with, the button does nothing.
            if (mainSceneConnection != null)
            {
                // The override is set before reconnecting, so the new connection targets nextCode.
                PhotonNetwork.OverrideBestCloudServer(nextCode);
                if (PhotonNetwork.connected)
                {
                    PhotonNetwork.Disconnect();
                }
                mainSceneConnection.ConnectPhoton();
            }
        }

        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

    }
}
