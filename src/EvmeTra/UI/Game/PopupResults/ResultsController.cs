/*
 * Drives the live in-match score panel and the switch to the match-results screen at round end. On
 * each enable it fetches the round timer and room menu from the game manager, reads the game mode,
 * shows the matching panel and subscribes to the round-end event; each disable unsubscribes. Every
 * frame, Update copies player or team scores from the room menu into ResultsView. The round-end
 * handler hides the live panels and shows MatchResults. Without a room menu, mode stays FFA and
 * Update does nothing.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using EvmeTra.Game;
    using CytaVan.Common.Utils;
    using UnityEngine;
	using CytaVan.Common.UI;

    public class ResultsController : UIController<ResultsView>
    {
        /// <summary>
        /// Y target for the two sliding rows. The leading row eases to +offset and the other to
        /// -offset, so with the default these are 33 and -33.
        /// </summary>
        [SerializeField]
        private float tranformOffset = 33;

        private bl_RoundTime _roundTime;
        private bl_RoomMenu _roomMenu;

        private bl_GameManager gameManager;

        /// <summary>
        /// Stays FFA when no room menu is found, which then only affects the round-end camera
        /// check.
        /// </summary>
        private GameMode mode = GameMode.FFA;

        void OnEnable()
        {

            // If no game manager is found, _roundTime and _roomMenu keep whatever they held from
            // an earlier enable.
            gameManager = bl_UtilityHelper.GetGameManager;
            if (gameManager != null)
            {
                _roundTime = gameManager.GetComponent<bl_RoundTime>();
                _roomMenu = gameManager.GetComponent<bl_RoomMenu>();
            }

            if (_roundTime != null)
                _roundTime.UpdateNeeded();

            if(_roomMenu != null)
            {
                mode = _roomMenu.GetGameMode;
                if (mode == GameMode.FFA)
                {
                    View.ResultsDM.SetActive(true);
                    View.ResultsTDM.SetActive(false);
                }
                else if(mode == GameMode.TDM)
                {
                    View.ResultsDM.SetActive(false);
                    View.ResultsTDM.SetActive(true);
                }
                else if(mode == GameMode.ED)
                {
                    // ED reuses the deathmatch panel; ResultsED is never turned on here.
                    View.ResultsDM.SetActive(true);
                    View.ResultsTDM.SetActive(false);
                }
            }
            // Adding here and removing in OnDisable keeps one subscription per active period, so
            // repeated enable/disable cycles do not stack handlers.
            bl_EventHandler.OnRoundEnd += ShowPopupResultsHideResultsDM;
        }

        private void OnDisable()
        {
            bl_EventHandler.OnRoundEnd -= ShowPopupResultsHideResultsDM;
        }
        
        private void Update()
        {
            if (_roomMenu != null)
            {
                // FFA and ED show a two-row duel between the local player and either the leader or
                // the runner-up.
                if (mode == GameMode.FFA || mode == GameMode.ED)
                {
                    PhotonPlayer myPlayer = PhotonNetwork.player;
                    if (myPlayer == null)
                        return;

                    if (View.YourNickname != null)
                        View.YourNickname.text = myPlayer.NickName;

                    if (View.YourScore != null)
                    {
                        // The cast unboxes, so Score must be stored as an int; a missing key shows
                        // 0.
                        if (myPlayer.CustomProperties.ContainsKey("Score"))
                            View.YourScore.text = ((int)myPlayer.CustomProperties["Score"]).ToString();
                        else
                            View.YourScore.text = "0";
                    }

                    // pos is true when the local player leads, and it stays true for an empty
                    // list. For example, Playerlist [A, me, C] gives YourPosition 2, pos false,
                    // OtherPosition 1, rival A, and the local row easing to -33.
                    bool pos = true;
                    if (_roomMenu.Playerlist.Count == 0)
                    {
                        if (View.YourPosition != null)
                            View.YourPosition.text = "1";
                    }
                    else
                    {
                        // This is a linear search by nickname; if the local player is not listed,
                        // YourPosition keeps its previous text.
                        for (int i = 0; i < _roomMenu.Playerlist.Count; i++)
                        {
                            if (myPlayer.NickName == _roomMenu.Playerlist[i].NickName)
                            {
                                if (View.YourPosition != null)
                                    View.YourPosition.text = (i + 1).ToString();

                                break;
                            }
                        }

                        pos = _roomMenu.Playerlist[0].NickName == myPlayer.NickName;
                    }

                    if (View.OtherPosition != null)
                        View.OtherPosition.text = pos ? "2" : "1";

                    
                    if(View.YourTransform != null)
                    {
                        var pos1 = View.YourTransform.anchoredPosition;
                        // Lerp with factor deltaTime*5 eases toward the target. At 60 fps each
                        // frame covers about 8% of the remaining distance, so the rows slide when
                        // the lead changes instead of jumping.
                        View.YourTransform.anchoredPosition = Vector2.Lerp(pos1, new Vector2(pos1.x, pos ? tranformOffset : -tranformOffset), (Time.deltaTime * 5f));
                    }

                    if(View.OtherTransform != null)
                    {
                        var pos2 = View.OtherTransform.anchoredPosition;
                        View.OtherTransform.anchoredPosition = Vector2.Lerp(pos2, new Vector2(pos2.x, pos ? -tranformOffset : tranformOffset), (Time.deltaTime * 5f));
                    }

                    // The rival is the runner-up (index 1) when the local player leads, and
                    // otherwise the leader (index 0).
                    if (_roomMenu.Playerlist.Count > 1)
                    {
                        PhotonPlayer otherPlayer = _roomMenu.Playerlist[(pos ? 1 : 0)];

                        if (View.OtherNickname != null)
                            View.OtherNickname.text = otherPlayer.NickName;

                        if (View.OtherScore != null)
                        {
                            if (otherPlayer.CustomProperties.ContainsKey("Score"))
                                View.OtherScore.text = ((int)otherPlayer.CustomProperties["Score"]).ToString();
                            else
                                View.OtherScore.text = "0";
                        }
                    }
                    else
                    {
                        // With one player or none, the other row mirrors the local name and score.
                        if (View.OtherNickname != null && View.YourNickname != null)
                            View.OtherNickname.text = View.YourNickname.text;

                        if (View.OtherScore != null && View.YourScore != null)
                            View.OtherScore.text = View.YourScore.text;
                    }
                }
                else if(mode == GameMode.TDM)
                {
                    // Team 1 feeds the blue text and team 2 feeds the red text.
                    if (View.BlueScore != null)
                        View.BlueScore.text = _roomMenu.Team_1_Score.ToString();

                    if (View.RedScore != null)
                        View.RedScore.text = _roomMenu.Team_2_Score.ToString();
                }
            }
        }

        /// <summary>
        /// Round-end handler. In ED it turns the room camera on; then it hides the popup and all
        /// three live panels and shows the match results object.
        /// </summary>
        public void ShowPopupResultsHideResultsDM()
        {
            if(gameManager != null && mode == GameMode.ED)
            {
                gameManager.RoomCameraActivated = true;
            }
            View.PopupResults.SetActive(false);
            View.MatchResults.SetActive(true);

            View.ResultsDM.SetActive(false);
            View.ResultsTDM.SetActive(false);
            View.ResultsED.SetActive(false);
        }

        public void ShowPopupResults()
        {
            View.PopupResults.SetActive(true);
        }

        public void HidePopupResults()
        {
            View.PopupResults.SetActive(false);
        }
    }
}
