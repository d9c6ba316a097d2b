/*
 * Lazily resolves the game manager and room menu, and keeps two maps from scene transforms to
 * Photon players. Real players are matched by GameObject name to their nickname; bots get a new
 * PhotonPlayer carrying their team. Both maps are pruned and refilled inside their getters, so a
 * read may scan the scene. RoomMenu is fetched from the GameManager object, so it needs
 * GameManager to resolve first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvmeTra.Behavior.Data
{
    public class GameVars
    {
        private bl_GameManager _gameManager;
        public bl_GameManager GameManager
        {
            get
            {
                // Unity's overloaded == also treats a destroyed manager as null, so a destroyed
                // one is looked up again.
                if (_gameManager == null)
                {
                    _gameManager = bl_UtilityHelper.GetGameManager;
                }
                return _gameManager; 
            }
            set
            {
                _gameManager = value;
            }
        }

        private bl_RoomMenu _roomMenu;
        public bl_RoomMenu RoomMenu
        {
            get { 
                if(_roomMenu == null)
                {
                    _roomMenu = GameManager.GetComponent<bl_RoomMenu>();
                }
                return _roomMenu; 
            }
            set { _roomMenu = value; }
        }

        private Dictionary<Transform, PhotonPlayer> _allPlayers = new Dictionary<Transform, PhotonPlayer>();
        public Dictionary<Transform, PhotonPlayer> AllPlayers
        {
            get
            {
                _allPlayers.StripKeysWithNullValues();
                // One destroyed transform key invalidates the whole map: it is emptied so the
                // refill below rebuilds it from scratch.
                foreach (KeyValuePair<Transform, PhotonPlayer> pair in _allPlayers)
                {
                    if (pair.Key == null)
                    {
                        _allPlayers.Clear();
                        break;
                    }
                }
                // Refills when the map is empty or short of Photon's player list; for example, 3
                // entries with 4 connected players triggers a scan of all Player- and Enemy-tagged
                // objects.
                if (_allPlayers.Count == 0 || _allPlayers.Count < PhotonNetwork.playerList.Length)
                {
                    var players = GameObject.FindGameObjectsWithTag("Player");
                    var enemies = GameObject.FindGameObjectsWithTag("Enemy");
                    List<GameObject> all = new List<GameObject>();
                    all.AddRange(players);
                    all.AddRange(enemies);
                    foreach (var player in PhotonNetwork.playerList)
                    {
                        // Players already mapped are skipped, and the key check below stops two
                        // players whose objects share a name from colliding.
                        if (!_allPlayers.ContainsValue(player))
                        {
                            GameObject go = all.Find(x => x.name == player.NickName);
                            if (go != null && !_allPlayers.ContainsKey(go.transform))
                            {
                                _allPlayers.Add(go.transform, player);
                            }
                        }
                    }
                }
                return _allPlayers;
            }
        }

        private Dictionary<Transform, PhotonPlayer> _allBots = new Dictionary<Transform, PhotonPlayer>();
        public Dictionary<Transform, PhotonPlayer> AllBots
        {
            get
            {
                _allBots.StripKeysWithNullValues();
                foreach (KeyValuePair<Transform, PhotonPlayer> pair in _allBots)
                {
                    if (pair.Key == null)
                    {
                        _allBots.Clear();
                        break;
                    }
                }
                // New bots are only picked up while bot spawning is allowed and the bot list
                // exists.
                if (GameManager != null
                    && GameManager.BotCanSpawn
                    && GameManager.Bots != null)
                {
                    foreach (var item in GameManager.Bots)
                    {
                        // Dead bots and already mapped transforms are skipped; an entry added
                        // earlier stays even after that bot dies, until its transform is
                        // destroyed.
                        if (item != null && !item.GetComponent<bl_PlayerDamageManager>().IsDead && !_allBots.ContainsKey(item.gameObject.transform))
                        {
                            var team = item.GetComponent<bl_AISync>().Team;
                            // Each new bot gets its own PhotonPlayer named "AI", with its team
                            // stored as a string under the "Team" custom property.
                            var bot = new PhotonPlayer(true, 0, "AI");
                            bot.CustomProperties["Team"] = team.ToString();
                            _allBots.Add(item.gameObject.transform, bot);
                        }
                    }
                }
                return _allBots;
            }
        }
    }
}
