/*
 * Drives the program through a menu-level Game fixture and checks multiplayer flows: quick match
 * and own-game room choice, the friends screen, region change, lost connection, the match lobby,
 * invitations, players not found and voice chat. Each test builds a returning player with Menu,
 * which can seed that player's Account and other Backend accounts before the program starts. It
 * then seeds rooms with OthersRoom or InvitedBy and feeds typed commands such as "click", "type"
 * and "wait". Assertions read PhotonNetwork state, the active scene, Account records and the
 * rendered screen text. The helpers read or change static state (Backend.Accounts, PopupManager,
 * the scene tree), so each test relies on Game's reset at the end of each run and on the
 * assembly-wide disabled parallelization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.UI;
using EvmeTra.UI.Popups;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using VoiceState = global::ClientState;

namespace EvmeTra.Tests
{
    /// <summary>Multiplayer: matchmaking, own game, the match lobby, invitations, friends,
    /// regions, lost connection, players not found, voice chat.</summary>
    public class MultiplayerTests
    {
        // ---------------------------------------------------------------- helpers

        /// <summary>A returning player (consent read, name and progress on the server) in the
        /// menu; trained players get the match lobby before a battle.</summary>
        private static Game Menu(Action<Account> before = null, bool trained = false)
        {
            // The action runs inside Program.Start, so these prefs and account records exist
            // before the program reads them; a test's own seeding in before runs inside the same
            // action.
            var g = new Game(() =>
            {
                // Both flags are set to 1 before start, so the new process opens as a returning
                // player and not at the tutorial or the consent screen.
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                // Falcon is the name later asserts expect in the menu's playerName and in the
                // lobby's Inviter or Socket1 slot.
                var a = Backend.AddAccount("Falcon");
                a.Logins["Google"] = "standin-server-auth-code-1";
                // CurrentLevel 7 comes back as the MasterLevel of a room this player makes.
                // TrainingCompleted follows trained; tests that pass true find MatchLobby set on
                // their room after Battle Now.
                a.Data["Progress"] = new UserDataRecord { Value = "{\"CurrentLevel\":7,\"Experience\":6100,\"TrainingCompleted\":" + (trained ? "true" : "false") + "}" };
                // The test's action runs last, so it can overwrite or extend what was set above;
                // for example, the recent-players test appends to this Progress JSON.
                if (before != null) before(a);
            });
            // Nine seconds of frames let the start reach the menu before the test's first click.
            g.Do("wait 9");
            return g;
        }

        /// <summary>
        /// Single throws when no account or more than one account has the name, so a misspelt name
        /// fails at the lookup and not at a later assert.
        /// </summary>
        private static Account Player(string name) { return Backend.Accounts.Single(a => a.DisplayName == name); }

        /// <summary>Makes the two players friends, with the tags each side sees.</summary>
        private static void Befriend(Account a, Account b, string aTags = null, string bTags = null)
        {
            // The tags are split on commas with empties dropped, so null or "" gives an empty
            // list, which the tests treat as a plain friendship. For example,
            // "incoming,showNotification" gives ["incoming","showNotification"]. Each side is
            // keyed by the other's PlayFabId, so an earlier entry is replaced.
            a.Friends[b.PlayFabId] = (aTags ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            b.Friends[a.PlayFabId] = (bTags ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>The text on the active object at the path under the menu.</summary>
        private static string Label(string path)
        {
            // GameObject.Find returns only active objects, so a hidden or missing path yields null
            // and the GetComponent call throws, failing the test at this line.
            return GameObject.Find("MainSceneConnection/MenuHUD/" + path).GetComponent<UnityEngine.UI.Text>().text;
        }

        private static bool Shown<T>() where T : PopupView
        {
            // A popup that was never registered comes back null and counts as not shown. Checking
            // activeInHierarchy also treats a popup under an inactive parent as hidden.
            var p = PopupManager.Instance.GetRegisteredPopup<T>();
            return p != null && p.gameObject.activeInHierarchy;
        }

        // ---------------------------------------------------------------- quick match

        /// <summary>Another player's room in the lobby, made as the game makes its rooms.</summary>
        private static void OthersRoom(string name, int masterLevel, params object[] more)
        {
            // These defaults give an open TDM room on Battle_Town. PhotonNetwork.SceneKey is set
            // to the same level name, so a player who joins loads that map.
            var props = new ExitGames.Client.Photon.Hashtable { { "GameMode", "TDM" }, { "LevelName", "Battle_Town" }, { "MasterLevel", masterLevel }, { "RoomClosed", false }, { "Tournament", false }, { "Waiting", true }, { "TimeRoom", 300 }, { "CustomSceneName", "Town" }, { "FirstBlood", 0 }, { "MatchLobby", false }, { PhotonNetwork.SceneKey, "Battle_Town" } };
            // The extra arguments are read as key/value pairs that overwrite the defaults; for
            // example, ("RoomClosed", true) closes the room. An odd count indexes past the end and
            // throws.
            for (int i = 0; i < more.Length; i += 2) props[more[i]] = more[i + 1];
            PhotonStandIn.AddRoom(name, 8, props, "Raven");
        }

        /// <summary>
        /// Unlike the next test, this account has no NumOfWins statistic. The open room at the same
        /// level 7 is left alone, and the player makes and masters a new room.
        /// </summary>
        [Fact]
        public void BattleNowMakesARoomWithItsLobbyPropertiesAndLoadsTheBattleMap()
        {
            using (var g = Menu())
            {
                OthersRoom("LovattoRoom 1_10", 7);
                g.Do("click BtnBattleNow");
                g.Do("wait 6");
                // A quick match is on any of the maps, its number in the room's name.
                Assert.StartsWith("Battle_", SceneManager.GetActiveScene().name);
                var room = PhotonNetwork.room;
                Assert.Matches("^LovattoRoom [1-4]_", room.Name);
                // The new room must be a fresh one, not the seeded room the player could have
                // joined.
                Assert.NotEqual("LovattoRoom 1_10", room.Name);
                Assert.True(PhotonNetwork.isMasterClient);
                Assert.Equal("TDM", room.CustomProperties["GameMode"]);
                Assert.Equal(SceneManager.GetActiveScene().name, room.CustomProperties["LevelName"]);
                Assert.Equal(7, room.CustomProperties["MasterLevel"]);
                // The room made here is marked closed, unlike the false default that OthersRoom
                // gives the rooms it seeds.
                Assert.Equal(true, room.CustomProperties["RoomClosed"]);
                // The backend records the room the player is in. The friends test reads another
                // account's LastRoom to join it.
                Assert.Equal(room.Name, Backend.Current.LastRoom);
                Assert.Empty(Engine.Exceptions);
            }
        }

        /// <summary>
        /// With NumOfWins 1, only rooms 1_10 (level 2) and 1_20 (level 9) are eligible. Rooms 1_30
        /// to 1_50 are closed, of another mode or a tournament, and "Other 1_60" lacks the
        /// room-name prefix. Against level 7 the gaps are 5 and 2, so 1_20 is chosen.
        /// </summary>
        [Fact]
        public void QuickMatchJoinsTheOpenRoomNearestInLevelAndFollowsItsMaster()
        {
            using (var g = Menu(a => a.Statistics["NumOfWins"] = 1))
            {
                OthersRoom("LovattoRoom 1_10", 2);
                OthersRoom("LovattoRoom 1_20", 9);
                OthersRoom("LovattoRoom 1_30", 7, "RoomClosed", true);
                OthersRoom("LovattoRoom 1_40", 7, "GameMode", "ED");
                OthersRoom("LovattoRoom 1_50", 7, "Tournament", true);
                OthersRoom("Other 1_60", 7);
                g.Do("click BtnBattleNow");
                g.Do("wait 6");
                Assert.Equal("LovattoRoom 1_20", PhotonNetwork.room.Name);
                Assert.False(PhotonNetwork.isMasterClient);
                // The joiner loads the map that the master's room names, not a map of its own
                // choice.
                Assert.Equal("Battle_Town", SceneManager.GetActiveScene().name);
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- own game

        [Fact]
        public void OwnGameStartsTheChosenModeOnTheChosenMapJoiningOnlyARoomOfBoth()
        {
            // The FFA room at level 7 does not match the chosen mode and map, so the level-3 TDM
            // room on Battle_Town is joined despite the larger level gap.
            using (var g = Menu(a => a.Statistics["NumOfWins"] = 1))
            {
                OthersRoom("LovattoRoom 1_10", 7, "GameMode", "FFA");
                OthersRoom("LovattoRoom 1_20", 3);
                g.Do("click OwnGameBtn");
                g.Do("wait 1");
                // One second after Own Game opens, the map list shows the Town entry.
                Assert.Contains("titleText \"Town\"", g.Screen());
                g.Do("click MapItem(Clone)");
                g.Do("click BtnNext");
                g.Do("click BtnStart");
                g.Do("wait 6");
                Assert.Equal("LovattoRoom 1_20", PhotonNetwork.room.Name);
                Assert.Equal("Battle_Town", SceneManager.GetActiveScene().name);
            }
            // A second run that clicks Start without choosing a map makes a room whose GameMode is
            // FFA on Battle_Town.
            using (var g = Menu())
            {
                g.Do("click OwnGameBtn");
                g.Do("click BtnStart");
                g.Do("wait 6");
                Assert.Equal("FFA", PhotonNetwork.room.CustomProperties["GameMode"]);
                Assert.Equal("Battle_Town", SceneManager.GetActiveScene().name);
            }
        }

        // ---------------------------------------------------------------- friends

        [Fact]
        public void FriendsScreenListsSearchesAddsAcceptsAndRemovesFriends()
        {
            // The account is captured inside the before action so the test can read its friend
            // records after the program has written them.
            Account me = null;
            // Raven is a plain friend. Kestrel's request is pending: this player's side holds
            // "incoming" and Kestrel's side holds "outgoing".
            using (var g = Menu(a => { me = a; Befriend(a, Player("Raven")); Befriend(a, Player("Kestrel"), "incoming", "outgoing"); }))
            {
                g.Do("click BtnFriends");
                g.Do("wait 3");
                var screen = g.Screen();
                Assert.Contains("nickNameText \"Raven\"", screen);
                // The friend's level appears zero-padded to two digits.
                Assert.Contains("levelText \"09\"", screen);
                Assert.Contains("nickNameText \"Kestrel\"", screen);

                g.Do("click AcceptFriendButton");
                g.Do("wait 1");
                // Accepting empties this player's tag list for Kestrel, which turns the request
                // into a plain friendship.
                Assert.Empty(me.Friends[Player("Kestrel").PlayFabId]);

                g.Do("click RemoveFriendButton");
                // Remove only asks first; the friend record stays until DeleteButton confirms.
                Assert.True(Shown<PopupDeleteFriendView>());
                g.Do("click DeleteButton");
                g.Do("wait 1");
                Assert.False(me.Friends.ContainsKey(Player("Raven").PlayFabId));
                Assert.DoesNotContain("\"Raven\"", g.Screen());

                g.Do("click TabSearch");
                g.Do("type SearchFriend/inputField Moth");
                g.Do("wait 1");
                Assert.Contains("nickNameText \"Moth\"", g.Screen());
                g.Do("click SearchFriend/content/FriendItem(Clone)/Add/AddFriendButton");
                g.Do("wait 1");
                // The order of tags is asserted, since Assert.Equal compares the sequences element
                // by element.
                Assert.Equal(new[] { "incoming", "showNotification", "showNotificationIcon" }, Player("Moth").Friends[me.PlayFabId]);
                Assert.Empty(Engine.Exceptions);
            }
        }
        [Fact]
        public void BlockedFriendIsUnblockedOutOfTheListUnknownNameIsRejectedRecentPlayersCanBeAdded()
        {
            Account me = null;
            using (var g = Menu(a =>
            {
                me = a;
                Befriend(a, Player("Raven"));
                // TrimEnd('}') strips the final closing brace of Menu's Progress JSON, the
                // RecentPlayers array is added and the brace restored. For example,
                // {…,"TrainingCompleted":false} becomes
                // {…,"TrainingCompleted":false,"RecentPlayers":[…]}.
                a.Data["Progress"].Value = a.Data["Progress"].Value.TrimEnd('}') + ",\"RecentPlayers\":[{\"Name\":\"Moth\",\"PlayFabId\":\"" + Player("Moth").PlayFabId + "\"}]}";
            }))
            {
                var raven = Player("Raven").PlayFabId;
                g.Do("click BtnFriends");
                g.Do("wait 2");
                g.Do("click BlockFriendButton");
                g.Do("click BlockButton");
                g.Do("wait 1");
                // Blocking keeps Raven's entry but tags it blocked and notFriend; unblocking then
                // removes the entry altogether.
                Assert.Equal(new[] { "blocked", "notFriend" }, me.Friends[raven]);
                g.Do("click UnblockFriendButton");
                g.Do("wait 1");
                Assert.False(me.Friends.ContainsKey(raven));
                Assert.DoesNotContain("\"Raven\"", g.Screen());

                g.Do("click TabRecent");
                g.Do("wait 1");
                Assert.Contains("nickNameText \"Moth\"", g.Screen());
                g.Do("click RecentTeams/scrollRect/Content/FriendItem(Clone)/Add/AddFriendButton");
                g.Do("wait 1");
                // Adding a recent player records only "outgoing" on this player's side.
                Assert.Equal(new[] { "outgoing" }, me.Friends[Player("Moth").PlayFabId]);

                g.Do("click TabSearch");
                g.Do("type SearchFriend/inputField Nobody");
                g.Do("wait 1");
                // For an unknown name the reject hint is active and the default hint inactive;
                // GameObject.Find sees only active objects.
                Assert.NotNull(GameObject.Find("rejectHint"));
                Assert.Null(GameObject.Find("defaultHint"));
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void FriendInAMatchIsJoinedFromTheFriendsList()
        {
            // Raven is online with LastRoom naming the room seeded below, which is what Join Match
            // from the list leads into.
            using (var g = Menu(a => { Befriend(a, Player("Raven")); Player("Raven").Online = true; Player("Raven").LastRoom = "LovattoRoom 1_20"; }))
            {
                OthersRoom("LovattoRoom 1_20", 9);
                g.Do("click BtnFriends");
                g.Do("wait 3");
                g.Do("click JoinMatchButton");
                g.Do("wait 6");
                Assert.Equal("LovattoRoom 1_20", PhotonNetwork.room.Name);
                Assert.Equal("Battle_Town", SceneManager.GetActiveScene().name);
            }
        }

        // ---------------------------------------------------------------- region

        [Fact]
        public void RegionPopupListsPingsAndReconnectsToTheChosenRegion()
        {
            using (var g = Menu())
            {
                Assert.Contains("regionText \"EU\"", g.Screen());
                g.Do("click RegionBtn");
                g.Do("wait 1");
                // Carriage returns are stripped so the match holds whatever line endings the
                // screen text uses. The twelve-space indentation is part of the screen dump's
                // layout.
                Assert.Contains("regionCode \"US\"\n            regionTitle \"USA, East\"\n            regionPing \"110 MS\"", g.Screen().Replace("\r", ""));
                g.Do("click ItemRegion_us");
                g.Do("click ChangeButton");
                g.Do("wait 6");
                // Changing region stores the new best region, reconnects into the lobby there and
                // saves the code under PUNCloudBestRegion.
                Assert.Equal(CloudRegionCode.us, PhotonHandler.BestRegionCodeInPreferences);
                Assert.Equal(110, PhotonNetwork.GetPing());
                Assert.True(PhotonNetwork.insideLobby);
                Assert.Contains("regionText \"US\"", g.Screen());
                Assert.Equal("us", PlayerPrefs.GetString("PUNCloudBestRegion"));
            }
        }

        // ---------------------------------------------------------------- lost connection

        [Fact]
        public void LostConnectionInTheMenuShowsItsCauseAndReconnectGoesBackToTheLobby()
        {
            using (var g = Menu())
            {
                // The connection drops while the menu is up, with a server-timeout cause.
                PhotonStandIn.FailConnection(DisconnectCause.DisconnectByServerTimeout);
                g.Do("wait 1");
                Assert.Contains("Title \"ERROR 1 .\"", g.Screen());
                g.Do("click BtnReconnect");
                g.Do("wait 6");
                Assert.True(PhotonNetwork.insideLobby);
                Assert.False(Shown<EvmeTra.UI.Menu.Popups.LostConnection.PopupLostConnectionView>());
                Assert.Contains("playerName \"Falcon\"", g.Screen());
            }
        }

        [Fact]
        public void ConnectionLostInABattleShowsTheLostConnectionPopupBackInTheMenu()
        {
            using (var g = Menu())
            {
                g.Do("click BtnBattleNow");
                // Eight seconds put the player in a battle before the connection fails.
                g.Do("wait 8");
                Assert.StartsWith("Battle_", SceneManager.GetActiveScene().name);
                PhotonStandIn.FailConnection(DisconnectCause.InternetConnectionFailure);
                g.Do("wait 1");
                // The battle records the loss in the MainSceneConnection static, which Game resets
                // when each run ends.
                Assert.True(MainSceneConnection.IsDisconnected);
                g.Do("click Pause/Quit");
                g.Do("wait 2");
                Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
                // The popup appears only after the quit returns to MainScene, carried by that
                // static flag.
                Assert.True(Shown<EvmeTra.UI.Menu.Popups.LostConnection.PopupLostConnectionView>());
                g.Do("click BtnReconnect");
                g.Do("wait 6");
                Assert.False(MainSceneConnection.IsDisconnected);
                Assert.True(PhotonNetwork.insideLobby);
                Assert.Contains("BtnBattleNow", g.Screen());
            }
        }
        // ---------------------------------------------------------------- match lobby

        [Fact]
        public void LobbyInvitesAFriendWhoJoinsAndStartsTheSquadsMatch()
        {
            Account me = null, raven = null;
            // The trained flag routes Battle Now into the match lobby. Raven is online and a
            // friend, so Raven can be invited.
            using (var g = Menu(a => { me = a; a.Statistics["NumOfWins"] = 1; raven = Player("Raven"); raven.Online = true; Befriend(a, raven); }, trained: true))
            {
                g.Do("click BtnBattleNow");
                g.Do("wait 3");
                Assert.Equal(true, PhotonNetwork.room.CustomProperties["MatchLobby"]);
                Assert.Equal(true, PhotonNetwork.room.CustomProperties["RoomClosed"]);
                Assert.Equal("Falcon", Label("MatchLobby/Squad/Inviter/activeState/nickNameText"));
                g.Do("click InviteFriendButton");
                g.Do("wait 1");
                // The invitation record names Raven in socket1 and carries the lobby room's name.
                Assert.Equal(raven.PlayFabId, (string)raven.Invitation["socket1"]["playFabId"]);
                Assert.Equal(PhotonNetwork.room.Name, (string)raven.Invitation["room"]);

                // The test plays Raven's side by marking the socket accepted and adding a remote
                // player. The wait lets the lobby pick up both changes.
                raven.Invitation["socket1"]["state"] = "accepted";
                var guest = PhotonStandIn.AddRemotePlayer("Raven");
                g.Do("wait 10");
                Assert.Equal("Raven", Label("MatchLobby/Squad/Socket1/activeState/nickNameText"));
                g.Do("click MatchLobby/BtnStart");
                g.Do("wait 6");
                Assert.StartsWith("Battle_", SceneManager.GetActiveScene().name);
                // Starting opens the room to others (RoomClosed false) and marks the guest as
                // having joined from the lobby.
                Assert.Equal(false, PhotonNetwork.room.CustomProperties["RoomClosed"]);
                Assert.Equal(true, guest.CustomProperties["JoinedFromLobby"]);
            }
        }

        [Fact]
        public void LobbyKicksOutAGuestAndAsksBeforeStartingWithoutTheOnesNotReady()
        {
            Account me = null;
            using (var g = Menu(a =>
            {
                me = a;
                a.Statistics["NumOfWins"] = 1;
                foreach (var name in new[] { "Raven", "Moth" }) { Player(name).Online = true; Befriend(a, Player(name)); }
            }, trained: true))
            {
                g.Do("click BtnBattleNow");
                g.Do("wait 3");
                g.Do("click InviteFriendButton");
                g.Do("wait 1");
                g.Do("click InviteFriendButton");
                g.Do("wait 10");
                // The order in which the two invited friends fill the sockets is not fixed, so
                // either name may be in Socket2.
                var kicked = Label("MatchLobby/Squad/Socket2/activeState/nickNameText");
                Assert.Contains(kicked, new[] { "Raven", "Moth" });
                g.Do("click Socket2/activeState/btnKickOut/KickOutButton");
                g.Do("wait 1");
                Assert.DoesNotContain("Socket2", g.Screen());
                // Kicking sets socket2 to a JSON null while socket1 keeps its guest.
                Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, me.Invitation["socket2"].Type);
                Assert.NotEqual(Newtonsoft.Json.Linq.JTokenType.Null, me.Invitation["socket1"].Type);

                g.Do("click MatchLobby/BtnStart");
                Assert.True(Shown<PopupGuestsNotReadyView>());
                // With a guest not ready, Start only raises the popup and the room is still a
                // match lobby; the battle begins after StartButton.
                Assert.True(PhotonNetwork.room.CustomProperties["MatchLobby"] is bool b && b);
                g.Do("click StartButton");
                g.Do("wait 6");
                Assert.StartsWith("Battle_", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void LobbyQuitIsConfirmedAndAGuestWhoseMasterLeftSeesTheMatchCanceled()
        {
            Account me = null;
            using (var g = Menu(a => { me = a; a.Statistics["NumOfWins"] = 1; }, trained: true))
            {
                g.Do("click BtnBattleNow");
                g.Do("wait 3");
                g.Do("click MatchLobby/BtnBack");
                // Back from the lobby asks first; the room is left only after QuitButton.
                Assert.True(Shown<PopupQuitLobbyView>());
                g.Do("click QuitButton");
                g.Do("wait 2");
                Assert.False(PhotonNetwork.inRoom);
                Assert.Contains("BtnBattleNow", g.Screen());
                Assert.DoesNotContain("MatchLobby", g.Screen());
            }
            using (var g = Menu(a => { me = a; Befriend(a, Player("Raven")); }, trained: true))
            {
                InvitedBy(me, Player("Raven"));
                g.Do("wait 10");
                g.Do("click AcceptInvitationIntoTheMatchButton");
                g.Do("wait 10");
                Assert.Equal("Raven", Label("MatchLobby/Squad/Inviter/activeState/nickNameText"));
                // A master who leaves and comes back within ten seconds keeps the guest.
                var invitation = me.Invitation;
                me.Invitation = Player("Raven").Invitation = null;
                g.Do("wait 10");
                me.Invitation = Player("Raven").Invitation = invitation;
                g.Do("wait 16");
                Assert.False(Shown<PopupMatchCanceledView>());
                Assert.Contains("MatchLobby", g.Screen());
                // Removed again, the lobby is still up after 10 s and canceled by 20 s, so the
                // guest waits out more than ten seconds of absence before the cancel.
                me.Invitation = Player("Raven").Invitation = null;
                g.Do("wait 10");
                Assert.Contains("MatchLobby", g.Screen());
                g.Do("wait 10");
                Assert.True(Shown<PopupMatchCanceledView>());
                Assert.DoesNotContain("MatchLobby", g.Screen());
                Assert.False(PhotonNetwork.inRoom);
            }
        }

        // ---------------------------------------------------------------- players not found

        [Fact]
        public void TournamentMatchWithoutOpponentsReturnsToPlayersNotFoundWhoseBattleSearchesAgain()
        {
            using (var g = Menu(a =>
            {
                PlayerPrefs.SetInt("showTournamentControlsInfo", 0);
                // The saved tournament record makes the menu's tournament Battle Now start a
                // tournament room.
                a.Data["Tournament"] = new UserDataRecord { Value = "{\"currentTournament\":\"tournament-1\",\"isNeedShowPopupInfo\":false}" };
            }))
            {
                g.Do("click TournamentGO/BtnBattleNow");
                g.Do("wait 8");
                Assert.StartsWith("Battle_", SceneManager.GetActiveScene().name);
                Assert.Equal(true, PhotonNetwork.room.CustomProperties["Tournament"]);
                // With no opponents joining, the player is back in MainScene by 95 s, and the
                // popup follows within 8 s more.
                g.Do("wait 95");
                Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
                g.Do("wait 8");
                Assert.True(Shown<PopupPlayersNotFoundView>());
                g.Do("click PopupPlayersNotFoundView/BtnBattleNow");
                g.Do("wait 8");
                Assert.StartsWith("Battle_", SceneManager.GetActiveScene().name);
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- voice chat

        [Fact]
        public void VoiceChatSwitchesConnectTransmitAndAreKeptAndTheMicTestLoopsTheMicrophone()
        {
            using (var g = Menu())
            {
                g.Do("click BtnOptions");
                g.Do("click BtnOptionsSoundAndDisplay");
                g.Do("slide MicVolume 100");
                g.Do("slide VoicePitch 100");
                g.Do("click OptionsSoundAndDisplay/BtnBack");
                g.Do("click Options/BtnBack");
                g.Do("click BtnBattleNow");
                g.Do("wait 12");
                Assert.Equal(VoiceState.Joined, PhotonVoiceNetwork.ClientState);
                g.Do("click Deploy");
                g.Do("wait 1");
                var recorder = bl_UtilityHelper.GetGameManager.OurPlayer.GetComponent<PhotonVoiceRecorder>();
                // The voice recorder on the deployed player does not transmit until
                // BtnVoiceChatYou is clicked.
                Assert.False(recorder.Transmit);
                g.Do("click BtnVoiceChatYou");
                Assert.True(recorder.Transmit);
                // BtnVoiceChatAll drops voice from Joined to PeerCreated and stores
                // VoiceChatConnect 0. Clicking BtnVoiceChatYou again rejoins and stores 1.
                g.Do("click BtnVoiceChatAll");
                g.Do("wait 1");
                Assert.Equal(VoiceState.PeerCreated, PhotonVoiceNetwork.ClientState);
                Assert.Equal(0, PlayerPrefs.GetInt("VoiceChatConnect"));
                g.Do("click BtnVoiceChatYou");
                g.Do("wait 1");
                Assert.Equal(VoiceState.Joined, PhotonVoiceNetwork.ClientState);
                Assert.Equal(1, PlayerPrefs.GetInt("VoiceChatConnect"));
                // A pause leaves the voice room and a resume rejoins it within a second.
                g.Do("pause");
                Assert.NotEqual(VoiceState.Joined, PhotonVoiceNetwork.ClientState);
                g.Do("resume");
                g.Do("wait 1");
                Assert.Equal(VoiceState.Joined, PhotonVoiceNetwork.ClientState);

                g.Do("click HUD/Pause");
                g.Do("wait 1");
                g.Do("click BtnSettings");
                g.Do("click MicTest");
                var loop = UnityEngine.Object.FindObjectOfType<EvmeTra.Settings.MicrophonePlayback>().GetComponent<AudioSource>();
                // Passing null asks about the default microphone device.
                Assert.True(Microphone.IsRecording(null));
                // The user speaks (a 200 Hz tone at half volume) and hears it back four times as
                // loud (clipped) and an octave up, past the one-second clip.
                loop.clip.SetData(Enumerable.Range(0, loop.clip.samples).Select(i => 0.5f * Mathf.Sin(2f * Mathf.PI * 200f * i / loop.clip.frequency)).ToArray(), 0);
                g.Do("wait 3");
                Assert.True(loop.isPlaying);
                // The playback's output is sampled over a 1024-sample window. A peak of 1 confirms
                // the clip: 0.5 × 4 = 2, limited to 1.
                var heard = new float[1024];
                loop.GetOutputData(heard, 0);
                Assert.Equal(1f, heard.Max(), 3);
                // The count is of sign changes between neighbouring samples. A tone an octave up
                // has twice as many crossings, so the range checks the pitch shift.
                Assert.InRange(Enumerable.Range(1, heard.Length - 1).Count(i => heard[i - 1] < 0f != heard[i] < 0f), 45, 60);
                g.Do("click MicTest");
                Assert.False(Microphone.IsRecording(null));
                Assert.False(loop.isPlaying);
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- invitations

        /// <summary>The other player's match lobby, which this player is invited into.</summary>
        private static void InvitedBy(Account me, Account inviter, string region = "eu")
        {
            // Both accounts get the same JObject instance, so a state change made through one
            // side's Invitation is seen on the other's.
            var invitation = Newtonsoft.Json.Linq.JObject.Parse("{\"inviter\":\"" + inviter.PlayFabId + "\",\"region\":\"" + region + "\",\"room\":\"LovattoRoom 1_77\",\"socket1\":{\"playFabId\":\"" + me.PlayFabId + "\",\"state\":\"invited\"}}");
            me.Invitation = inviter.Invitation = invitation;
            // The inviter's room is a closed TDM match lobby named in the invitation, so accepting
            // can join it.
            PhotonStandIn.AddRoom("LovattoRoom 1_77", 8, new ExitGames.Client.Photon.Hashtable { { "GameMode", "TDM" }, { "MatchLobby", true }, { "RoomClosed", true }, { "LevelName", "Battle_Town" } }, inviter.DisplayName);
        }

        [Fact]
        public void FriendRequestToastAcceptsAndMatchInvitationJoinsTheInvitersLobby()
        {
            Account me = null;
            using (var g = Menu(a => { me = a; Befriend(a, Player("Raven")); }, trained: true))
            {
                // Kestrel's request is added after start, with the notification tags, so the
                // running menu raises the toast.
                Befriend(me, Player("Kestrel"), "incoming,showNotification,showNotificationIcon", "outgoing");
                g.Do("wait 10");
                Assert.Contains("inFriendsPlayerNickName \"Kestrel\"", g.Screen());
                g.Do("click AcceptInvitationInFriendsButton");
                g.Do("wait 1");
                Assert.Empty(me.Friends[Player("Kestrel").PlayFabId]);
                // Accepting from the toast empties both sides' tag lists.
                Assert.Empty(Player("Kestrel").Friends[me.PlayFabId]);

                InvitedBy(me, Player("Raven"));
                g.Do("wait 10");
                var screen = g.Screen();
                Assert.Contains("inMatchPlayerNickName \"Raven\"", screen);
                Assert.Contains("regionName \"EU\"", screen);
                g.Do("click AcceptInvitationIntoTheMatchButton");
                g.Do("wait 3");
                // Accepting writes the state into the shared invitation and joins the named room.
                Assert.Equal("accepted", (string)me.Invitation["socket1"]["state"]);
                Assert.Equal("LovattoRoom 1_77", PhotonNetwork.room.Name);
                g.Do("wait 10");
                screen = g.Screen();
                Assert.Equal("Raven", Label("MatchLobby/Squad/Inviter/activeState/nickNameText"));
                Assert.Equal("Falcon", Label("MatchLobby/Squad/Socket1/activeState/nickNameText"));
                Assert.Contains("gameModeText \"Team deathmatch\"", screen);
                // A guest in someone else's lobby gets no Start button.
                Assert.DoesNotContain("BtnStart", screen);
                Assert.Empty(Engine.Exceptions);
            }
        }
        [Fact]
        public void InvitationFromAnotherRegionMovesThereBeforeJoiningAndARejectedOneFreesTheSocket()
        {
            Account me = null;
            using (var g = Menu(a => { me = a; Befriend(a, Player("Raven")); Befriend(a, Player("Moth")); }, trained: true))
            {
                // The invitation's region "us" differs from the current EU, so accepting first
                // shows the region popup with no wait.
                InvitedBy(me, Player("Raven"), "us");
                g.Do("wait 10");
                g.Do("click AcceptInvitationIntoTheMatchButton");
                var screen = g.Screen();
                Assert.Contains("curRegionCode \"EU\"", screen);
                Assert.Contains("nextRegionCode \"US\"", screen);
                g.Do("click PopupMatchRegionView/ChangeButton");
                g.Do("wait 6");
                Assert.Equal(CloudRegionCode.us, PhotonHandler.BestRegionCodeInPreferences);
                Assert.Equal("LovattoRoom 1_77", PhotonNetwork.room.Name);
                Assert.False(Shown<PopupMatchRegionView>());
            }
            using (var g = Menu(a => { me = a; Befriend(a, Player("Moth")); }, trained: true))
            {
                InvitedBy(me, Player("Moth"));
                g.Do("wait 10");
                // Rejecting nulls socket1 in the invitation and joins no room.
                g.Do("click RejectInvitationIntoTheMatchButton");
                g.Do("wait 1");
                Assert.True(me.Invitation["socket1"].Type == Newtonsoft.Json.Linq.JTokenType.Null);
                Assert.False(PhotonNetwork.inRoom);
                Assert.DoesNotContain("inMatchPlayerNickName", g.Screen());
            }
        }
    }
}
