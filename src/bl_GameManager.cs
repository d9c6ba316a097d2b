/*
 * Runs the networked match scene: it places the local player and AI bots at registered spawn
 * points, keeps the bot count within room capacity, and responds to players joining and leaving.
 * Spawn points enter per-team lists through RegisterSpawnPoint, and SpawnPlayer and SpawnBot draw
 * positions from those lists via GetSpawn. Bot creation proceeds only on the master client.
 * Non-Deadite bots are tracked in the bots list and their names in botNames; DestroyBots empties
 * both. Damage and experience boost flags combine an expiry timestamp in player settings with
 * expiring PlayFab inventory items. The Photon callbacks at the end feed joins and leaves into
 * team assignment, bot replacement and kill-feed messages.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using BehaviorDesigner.Runtime;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.App;
using EvmeTra.UI.ReplayKit;
using PathologicalGames;
using PlayFab.ClientModels;
using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

public class bl_GameManager : bl_PhotonHelper
{
    public static bool isAlive;
    public static int m_view = -1;

    [HideInInspector]
    public GameObject OurPlayer;
    /// <summary>
    /// Static, so it is shared by every instance and survives scene loads; Awake resets it to zero
    /// at the start of each match.
    /// </summary>
    public static int SuicideCount;
    /// <summary>
    /// Filled by SavePlayerLeft in ED mode with detached copies of departed players, so their stats
    /// stay readable after they leave the room.
    /// </summary>
    public List<PhotonPlayer> PlayersLeft = new List<PhotonPlayer>();

    /// <summary>
    /// Each value names a pool that CreatePullManagers creates with the enum's ToString, so
    /// renaming a member also renames its pool.
    /// </summary>
    public enum PullManagers
    {
        BulletHoles,
        BulletOnHitParticles,
        BulletAudio,
        FootStepAudio,
        EjectedShells
    }

    /// <summary>
    /// SpawnBot picks one entry at random as a bot's kill sign colour when the caller passes
    /// neither kill sign key.
    /// </summary>
    private string[] killSignColorsKey = new string[]
    {
      "E0002D",
      "E0042B",
      "E00A28",
      "E00F26",
      "E01623",
      "E01E20",
      "E0251C",
      "E02E18",
      "E03614",
      "E03F11",
      "E0480C",
      "E05109",
      "E05906",
      "E06204",
      "E06A02",
      "E07200",
      "E07A00",
      "E08200",
      "E08A00",
      "E09300",
      "E09C00",
      "E0A500",
      "E0AE00",
      "E0B700",
      "E0BE00",
      "E0C600",
      "E0CD00",
      "E0D400",
      "E0D900",
      "E0DD00",
      "E0E000",
      "D6E003",
      "C9E006",
      "B9E00B",
      "A8DE0F",
      "94DB14",
      "81D619",
      "6CD21F",
      "57CE25",
      "44C82B",
      "30C432",
      "20C039",
      "12BE3F",
      "05BC47",
      "00BC4F",
      "00BE58",
      "00C062",
      "00C56E",
      "00C878",
      "00CE85",
      "00D390",
      "00D79B",
      "00DCA7",
      "00DEB1",
      "00E0BA",
      "00E0C3",
      "00E0C9",
      "00DDCE",
      "00DAD3",
      "00D5D6",
      "00D0D9",
      "00CBDC",
      "00C4DD",
      "00BDDE",
      "00B5DF",
      "00AEE0",
      "00A6E0",
      "009DE0",
      "0094E0",
      "008DE0",
      "0285E0",
      "087DE0",
      "1074E0",
      "196BE0",
      "2362E0",
      "2F57E0",
      "3B4CE0",
      "4643E0",
      "5339E0",
      "602FDE",
      "6C25DC",
      "781CDB",
      "8413D8",
      "8D0DD5",
      "9706D0",
      "A001CB",
      "A700C4",
      "AE00BC",
      "B400B1",
      "B900A8",
      "BF009C",
      "C4008F",
      "C80082",
      "CC0075",
      "CF0069",
      "D3005D",
      "D60051",
      "D90045",
      "DC003C",
      "DD0034"
    };

    private bool canDrawNames = true;
    private bool botCanSpawn = true;
    /// <summary>
    /// Upper bound on bots before room capacity is applied; AvailableBotCount can lower it but
    /// never raise it.
    /// </summary>
    private int maxBotCount = 7;
    /// <summary>
    /// Created lazily. It holds only the non-Deadite bots this client spawned, and entries become
    /// Unity-null when their objects are destroyed elsewhere, which CleanBots prunes.
    /// </summary>
    private List<GameObject> bots;
    private WeatherController weatherController;
    public DeaditeSpawnManager DeaditeSpawnManager;
    /// <summary>
    /// Names already handed to bots, so that SpawnBot can redraw a settings entry until it finds an
    /// unused name; DestroyBots clears it and DestroyBotAsTeamC removes single names.
    /// </summary>
    private List<string> botNames;
    private bool realPlayerConnect;
    /// <summary>
    /// Reading prunes destroyed entries first, so callers see only live bots; the setter replaces
    /// the list without cleaning it.
    /// </summary>
    public List<GameObject> Bots
    {
        get
        {
            if (bots == null)
            {
                bots = new List<GameObject>();
            }
            CleanBots();
            return bots;
        }
        set { bots = value; }
    }
    /// <summary>
    /// Looked up by scene search and cached once found; while no controller exists, every read
    /// searches again and returns null.
    /// </summary>
    public WeatherController WeatherController
    {
        get
        {
            if (weatherController == null)
            {
                weatherController = FindObjectOfType<WeatherController>();
            }
            return weatherController;
        }
    }
    public bool CanDrawNames
    {
        get { return canDrawNames; }
        set { canDrawNames = value; }
    }
    /// <summary>
    /// Setting this acts immediately through EnableBot: false destroys the current bots, true
    /// replaces them with a fresh set.
    /// </summary>
    public bool BotCanSpawn
    {
        get
        {
            return botCanSpawn;
        }
        set
        {
            botCanSpawn = value;
            EnableBot();
        }
    }

    /// <summary>
    /// Reads the raw list without CleanBots, so destroyed entries still count until something
    /// prunes them.
    /// </summary>
    private int botCount => bots == null ? 0 : bots.Count;

    /// <summary>
    /// The setter spawns only when the room has capacity, and because SpawnBots destroys existing
    /// bots first, a change replaces the whole set instead of adding to it.
    /// </summary>
    public int MaxBotCount
    {
        get
        {
            return maxBotCount;
        }
        set
        {
            maxBotCount = value;
            if (AvailableBotCount > 0)
            {
                EnableBot();
            }
        }
    }
    /// <summary>
    /// Reduces maxBotCount by however much players plus bots would overflow the room. Example: 5
    /// players, room max 10, cap 7 gives 12, overflow 2, result 5; with 12 players the result is
    /// -2, clamped to 0. Outside a room, max is 0 and the result is 0.
    /// </summary>
    private int AvailableBotCount
    {
        get
        {
            var count = PhotonNetwork.playerList?.Length ?? 0;
            var max = PhotonNetwork.room?.MaxPlayers ?? 0;
            var countWithBots = count + maxBotCount;
            var result = maxBotCount - (countWithBots > max ? countWithBots - max : 0);
            return result < 0 ? 0 : result;
        }
    }

    public List<PhotonPlayer> connectedPlayerList = new List<PhotonPlayer>();
    /// <summary>
    /// Holds points registered for All or None; it is the fallback list for the local player and
    /// the list for FFA bots.
    /// </summary>
    private List<Transform> AllSpawnPoints = new List<Transform>();
    private List<Transform> ReconSpawnPoint = new List<Transform>();
    private List<Transform> DeltaSpawnPoint = new List<Transform>();
    private List<Transform> DeaditeSpawnPoint = new List<Transform>();
    private List<Transform> PlayerSpawnPoint = new List<Transform>();
    [Header("References")]
    public GameObject Player_Team_1;
    public GameObject Player_Team_2;
    public GameObject Bot_Easy_Team_1;
    public GameObject Bot_Easy_Team_2;
    public GameObject Bot_Deatite;
    public BehaviorTree BehaviorTreesPrefab;
    public BehaviorTree BehaviorTreesDeaditePrefab;
    [Header("Boss Behavior Designers"), SerializeField]
    public List<DeaditeBosses> BehaviorTreesBossPrefabs;
    public Camera m_RoomCamera;
    [Space(5)] public GameObject KillZoneUI;                       //The UI shown in the screen when the player are in the killing zone
    /// <summary>
    /// Static copy of KillZoneUI assigned in Awake, so other code can reach it without a reference
    /// to this instance.
    /// </summary>
    public static GameObject KillZone;
    [Header("Audio")]
    public AudioSource FootStepSounds;
    public AudioSource BulletSounds;
    [Header("Boost")]
    public float BoostDamageCoef = 1.5f;
    public float BoostExperienceCoef = 2f;
    private PlayFab.ClientModels.ItemInstance boostDmgInInventory;

    /// <summary>
    /// Short-circuit order matters: the inventory lookup runs only when the settings timestamp is
    /// missing or already expired.
    /// </summary>
    public bool BoostDamageActivated
    {
        get
        {
            return BoostActivated("BoostDamage") || BoostDmgInInventory;
        }
    }

    public bool BoostExperienceActivated
    {
        get
        {
            return BoostActivated("BoostExperience") || BoostExpInInventory;
        }
    }

    /// <summary>
    /// A boost counts as active only while its stored expiry is strictly later than the store's
    /// UtcNow. Missing settings or a missing key give false.
    /// </summary>
    bool BoostActivated(string boostKey)
    {
        PlayerSettingsData playerSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if(playerSettingsData != null && playerSettingsData.Items.ContainsKey(boostKey))
        {
            DateTime expirationTime = bl_UtilityHelper.GetDateTime(playerSettingsData.Items[boostKey].Timestamp);
            double delta = (expirationTime - DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow).TotalSeconds;
            return delta > 0;
        }
        return false;
    }

    /// <summary>
    /// delta starts at zero, so having no item yields zero seconds and false. While nothing is
    /// cached, every read rescans the inventory. Once an item is cached it is kept, so later reads
    /// compare that same item's expiry against server time.
    /// </summary>
    bool BoostDmgInInventory
    {
        get
        {
            TimeSpan delta = new TimeSpan();
            if (boostDmgInInventory == null)
            {
                GetItemsFromInventory();
            }
            if (boostDmgInInventory != null)
            {
                DateTime utcTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
                delta = boostDmgInInventory.Expiration.Value - utcTime;
            }
            return delta.TotalSeconds > 0;
        }
    }

    /// <summary>
    /// Cached experience boost item; it is filled only by GetItemsFromInventory.
    /// </summary>
    ItemInstance boostExpInInventory;

    bool BoostExpInInventory
    {
        get
        {
            TimeSpan delta = new TimeSpan();
            if (boostExpInInventory == null)
            {
                GetItemsFromInventory();
            }
            if (boostExpInInventory != null)
            {
                DateTime utcTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
                delta = boostExpInInventory.Expiration.Value - utcTime;
            }
            return delta.TotalSeconds > 0;
        }
    }

    /// <summary>
    /// Walks the store inventory for items of class Boost, matches each item id against the Boosts
    /// settings and caches it by boost type. A later matching item overwrites an earlier one, so
    /// the last match of each type wins. Each break leaves only the inner settings loop.
    /// </summary>
    void GetItemsFromInventory()
    {
        if(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory == null)
        {
            return;
        }
        foreach(ItemInstance item in DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory)
        {
            if(item.ItemClass == "Boost")
            {
                foreach (BoostInitSettings key in DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings["Boosts"])
                {
                    if (key.ItemID == item.ItemId)
                    {
                        if (key.BoostType == BoostTypes.Exp)
                        {
                            boostExpInInventory = item;
                            break;
                        }
                        if (key.BoostType == BoostTypes.Dmg)
                        {
                            boostDmgInInventory = item;
                            break;
                        }
                    }
                }
            }
        }
    }

    [Space(5)]
    public bool IsTutor;

    /// <summary>
    /// Registers this instance with the app controller, resets the static counters and creates the
    /// object pools before any spawn can use them. Recording starts only when auto-record is
    /// enabled in the recording settings.
    /// </summary>
    void Awake()
    {
        DontDestroyMonoSingleton<AppController>.Instance.GameManager = this;
        // OnDisconnectedFromPhoton stops the message queue; it must run again here, or incoming
        // Photon messages and instantiations would not be dispatched in this scene.
        PhotonNetwork.isMessageQueueRunning = true;
        SuicideCount = 0;
        KillZone = KillZoneUI;
        botNames = new List<string>();
        CreatePullManagers();

        if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsAutoRecord)
        {
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.StartRecording();
        }
    }

    /// <summary>
    /// Creates one pool per enum value, named after the value and parented under this transform, so
    /// the pooled objects are destroyed together with this object.
    /// </summary>
    void CreatePullManagers()
    {
        foreach (PullManagers manager in Enum.GetValues(typeof(PullManagers)))
        {
            var newPull = PoolManager.Pools.Create(manager.ToString());
            newPull.group.parent = this.transform;
        }
    }

    /// <summary>
    /// Sapwn local player prefab
    /// </summary>
    public void SpawnPlayer(Team t_team)
    {
        // Removes any previous local avatar so this client owns one networked player at a time.
        DestroyPlayer(OurPlayer);

        PhotonHashtable teamProperties = new PhotonHashtable
        {
            {
                "Team",
                t_team.ToString()
            }
        };
        // Publishes the chosen team as the Team custom property, the same key SetPlayerTeam counts
        // when it balances teams.
        PhotonNetwork.player.SetCustomProperties(teamProperties, null, false);

        // Need sync audio group number
        if (PhotonVoiceNetwork.Client.GlobalAudioGroup != (byte)t_team)
        {
            PhotonVoiceNetwork.Client.GlobalAudioGroup = (byte)t_team;
        }

        // Default list used for any team other than Recon, Delta or Players.
        var spawnPoints = AllSpawnPoints.ToArray();
        Quaternion rotation = Quaternion.identity;
        Vector3 position = Vector3.zero;
        if (t_team == Team.Recon)
        {
            spawnPoints = ReconSpawnPoint.ToArray();
            position = GetSpawn(spawnPoints, out rotation);
            OurPlayer = PhotonNetwork.Instantiate(Player_Team_1.name, position, rotation, 0);
        }
        else if(t_team == Team.Delta)
        {
            spawnPoints = DeltaSpawnPoint.ToArray();
            position = GetSpawn(spawnPoints, out rotation);
            OurPlayer = PhotonNetwork.Instantiate(Player_Team_2.name, position, rotation, 0);
        }
        else if(t_team == Team.Players)
        {
            // Players uses the same prefab as Delta but draws from its own spawn list.
            spawnPoints = PlayerSpawnPoint.ToArray();
            position = GetSpawn(spawnPoints, out rotation);
            OurPlayer = PhotonNetwork.Instantiate(Player_Team_2.name, position, rotation, 0);
        }
        else
        {
            position = GetSpawn(spawnPoints, out rotation);
            OurPlayer = PhotonNetwork.Instantiate(Player_Team_1.name, position, rotation, 0);
        }
        // If instantiation returns null, the room camera and cursor stay as they were.
        if (OurPlayer == null)
        {
            return;
        }
        OurPlayer.SetActive(true);
        // Turns off the scene camera now that the player's own camera exists.
        RoomCameraActivated = false;
        bl_UtilityHelper.LockCursor(true);
        bl_EventHandler.PlayerLocalSpawnEvent(t_team.ToString());
        if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings != null)
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.updateNeeded = true;

        // Tops up bots to the room's remaining capacity; it does something only in Team
        // Deathmatch.
        SpawnAdditionalBotsForTDM();
    }

    /// <summary>
    /// when a Photon player is connected
    /// we spawn a bot in the same team of the player
    /// </summary>
    /// <param name="player"></param>
    void PlayerConnected(PhotonPlayer player)
    {
        if (player == null) return;
        if (PhotonNetwork.isMasterClient == false) return;
        SetPlayerTeam(player);
        realPlayerConnect = true;
        DestroyBotAsTeam(PlayerProperties.GetPlayerTeam(player));
        bl_EventHandler.KillEvent(player.NickName, string.Empty, "gp_title_joined", PlayerProperties.GetPlayerTeam(player).ToString(), 777, -1, false);
        if (WeatherController != null)
            WeatherController.Sync();
    }

    /// <summary>
    /// ED puts everyone on Players and any mode other than ED or TDM puts everyone on All. In TDM
    /// the player joins the smaller team among the other active players, for example 3 Delta and 2
    /// Recon gives Recon, and a tie is broken by a coin flip, since Random.Range(0, 2) returns 0 or
    /// 1.
    /// </summary>
    public void SetPlayerTeam(PhotonPlayer player)
    {
        Team t_Team = Team.None;
        if(GetGameMode == GameMode.ED)
        {
            t_Team = Team.Players;
        }
        else if (GetGameMode == GameMode.TeamDeathMatch)
        {
            int reconCount = 0;      //Count player in Team 1
            int deltaCount = 0;      //Count player in Team 2
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
            {
                // Players are matched by NickName, so anyone sharing the assigned player's
                // nickname is also left out of the count. Players without a Team property count
                // toward neither side.
                if (p.IsInactive) continue;
                if (p.NickName == player.NickName) continue;
                if ((string)p.CustomProperties["Team"] == Team.Delta.ToString())
                {
                    deltaCount++;
                }
                else if ((string)p.CustomProperties["Team"] == Team.Recon.ToString())
                {
                    reconCount++;
                }
            }
            if (deltaCount > reconCount)
            {
                t_Team = Team.Recon;
            }
            else if (deltaCount < reconCount)
            {
                t_Team = Team.Delta;
            }
            else
            {
                int coinFlip = UnityEngine.Random.Range(0, 2);
                t_Team = coinFlip == 0 ? Team.Recon : Team.Delta;
            }
        }
        else
        {
            t_Team = Team.All;
        }
        PhotonHashtable PlayerHash = new PhotonHashtable();
        PlayerHash.Add("Team", t_Team.ToString());
        player.SetCustomProperties(PlayerHash, null, false);

       
    }

    /// <summary>
    /// In ED the leaver's snapshot is saved on every client before the master check; SavePlayerLeft
    /// handles null itself. On the master, ED stops here. Otherwise the flag is cleared when no
    /// bots exist and this client is alone, and when bots exist a replacement joins the leaver's
    /// team after 2 seconds.
    /// </summary>
    public void PlayerDisconnected(PhotonPlayer player)
    {
        if (GetGameMode == GameMode.ED) SavePlayerLeft(player);
        if (player == null) return;
        if (PhotonNetwork.isMasterClient == false) return;
        //If bot count are 0, but have players connecteds, stop
        if(GetGameMode == GameMode.ED) return;
        if (botCount == 0 && PhotonNetwork.playerList.Length == 1)
        {
            realPlayerConnect = false;
            return;
        }
        //Spawn bot after 2 seconds to avoid create a bot before the player got destroyed
        if (botCount > 0) StartCoroutine(SpawnBotAfterTime(2, PlayerProperties.GetPlayerTeam(player)));
    }

    /// <summary>
    /// Stores a standalone record of a departing player's stats and appearance keys in PlayersLeft.
    /// </summary>
    void SavePlayerLeft(PhotonPlayer p)
    {
        if (p == null)
            return;

        // A new non-local player object with actor id 0 that carries only the nickname, so the
        // record does not depend on the departing room player.
        PhotonPlayer player = new PhotonPlayer(false, 0, p.NickName);
        PhotonHashtable ch = new PhotonHashtable();
        ch.Add("Team", p.CustomProperties["Team"]);
        ch.Add("WeaponKey", p.CustomProperties["WeaponKey"]);
        ch.Add("WeaponLevel", p.CustomProperties["WeaponLevel"]);
        ch.Add("WeaponRarity", p.CustomProperties["WeaponRarity"]);
        ch.Add("Kills", p.CustomProperties["Kills"]);
        ch.Add("Time", p.CustomProperties["Time"]);
        ch.Add("Wave", p.CustomProperties["Wave"]);
        ch.Add("Score", p.CustomProperties["Score"]);
        ch.Add("AssistScore", p.CustomProperties["AssistScore"]);
        ch.Add("Deaths", p.CustomProperties["Deaths"]);
        ch.Add("Level", p.CustomProperties["Level"]);
        ch.Add("KillSign", p.CustomProperties["KillSign"]);
        ch.Add("KillSignColor", p.CustomProperties["KillSignColor"]);
        ch.Add("AvatarUrl", p.CustomProperties["AvatarUrl"]);
        ch.Add("PlayFabId", p.CustomProperties["PlayFabId"]);
        ch.Add("VoicePitch", p.CustomProperties["VoicePitch"]);

        // Copied only when present, so its absence in the snapshot matches its absence on the
        // original player.
        if(p.CustomProperties.ContainsKey("JoinedFromLobby"))
        {
            ch.Add("JoinedFromLobby", p.CustomProperties["JoinedFromLobby"]);
        }

        player.CustomProperties = ch;
        PlayersLeft.Add(player);
    }

    /// <summary>
    /// Write-only: true shows the scene camera object, false hides it.
    /// </summary>
    public bool RoomCameraActivated
    {
        set
        {
            m_RoomCamera.gameObject.SetActive(value);
        }
    }

    IEnumerator AfterSpawnPlayer(string team)
    {
        yield return  new WaitForSeconds(0.05f);
        bl_EventHandler.PlayerLocalSpawnEvent(team);
    }

    /// <summary>
    /// Destroy all AI at same time
    /// </summary>
    public void DestroyBots()
    {
        if (bots != null)
        {
            foreach (var item in bots)
            {
                DestroyBot(item, false);
            }
            bots.Clear();
            botNames.Clear();
        }
    }

    /// <summary>
    /// Removes Unity-null entries in place; i-- re-checks the slot the next element shifts into, so
    /// two adjacent destroyed bots are both removed.
    /// </summary>
    public void CleanBots()
    {
        if(bots != null)
        {
            for (int i = 0; i < bots.Count; i++)
            {
                if(bots[i] == null)
                {
                    bots.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    public void DestroyBotAsTeam(Team team)
    {
        StartCoroutine(DestroyBotAsTeamC(team));
    }

    /// <summary>
    /// While this client is master, it scans for the first bot on the given team, or any bot for
    /// All, announces that it left, frees its name, destroys it and stops. If none matches, it
    /// waits a frame and scans again. The non-empty check happens only once, at the start.
    /// </summary>
    IEnumerator DestroyBotAsTeamC(Team team)
    {
        if (bots != null && bots.Count > 0)
        {
            while (PhotonNetwork.isMasterClient)
            {
                for (int i = 0; i < bots.Count; i++)
                {
                    if (bots[i] != null)
                    {
                        bl_AISync sy = bots[i].GetComponent<bl_AISync>();
                        if (sy != null)
                        {
                            if (sy.Team == team || team == Team.All)
                            {
                                bl_EventHandler.KillEvent(bots[i].name, string.Empty, "title_game_left",
                                    team.ToString(), 777, -1, false);
                                botNames.Remove(bots[i].name);
                                DestroyBot(bots[i]);
                                yield break;
                            }
                        }
                    }
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Funciton to spaw bot in delay 
    /// </summary>
    /// <param name="time"></param>
    public void SpawnBotsAfterTime(float time)
    {
        StartCoroutine(SpawnBotsAfterTimeC(time));
    }

    IEnumerator SpawnBotsAfterTimeC(float time)
    {
        yield return new WaitForSeconds(time);
       
        SpawnBotsFromInterval(0.05f);
    }

    /// <summary>
    /// Replaces all bots, scheduling each spawn separately. The TDM count is made even, for example
    /// 5 becomes 4, so both sides can match. Bot i starts after time*(i+1) plus up to 3 random
    /// seconds, for example 0.15 to 3.15 seconds for i = 2 at 0.05. TDM and other modes pass None,
    /// and SpawnBotAfterTime resolves the team when the bot spawns.
    /// </summary>
    void SpawnBotsFromInterval(float time)
    {
        if (botCanSpawn == false) return;
        if (bots == null) bots = new List<GameObject>();
        DestroyBots();
        Team team = Team.None;
        GameMode mode = GetGameMode;
        if (mode == GameMode.ED) team = Team.Players;
        else if (mode == GameMode.FFA) team = Team.All;
        var count = AvailableBotCount;
        if (mode == GameMode.TeamDeathMatch && count % 2 == 1) count--;
        for (int i = 0; i < count; i++)
        {
            //spawn bots after delay
            StartCoroutine(SpawnBotAfterTime((time * (i + 1)) + UnityEngine.Random.Range(0f, 3f), team));
        }
    }

    /// <summary>
    /// Runs only after an earlier spawn pass has created the list. It schedules AvailableBotCount
    /// immediate spawns, and each one re-checks the cap in SpawnBotAfterTime, so the surplus
    /// coroutines exit without spawning.
    /// </summary>
    void SpawnAdditionalBotsForTDM()
    {
        if (!botCanSpawn || bots == null) return;
        GameMode mode = GetGameMode;
        if (mode == GameMode.TeamDeathMatch)
        {
            var count = AvailableBotCount;
            for (int i = 0; i < count; i++)
            {
                //spawn bots after delay
                StartCoroutine(SpawnBotAfterTime(0, Team.None));
            }
        }
    }

    /// <summary>
    /// The cap is checked after the delay because players or bots may have come or gone meanwhile.
    /// A None team resolves to the smaller side from the room menu's team lists in TDM, or to All
    /// otherwise. bl_RoomMenu must sit on this same object.
    /// </summary>
    IEnumerator SpawnBotAfterTime(float time, Team t_team)
    {
        yield return new WaitForSeconds(time);

        if (botCount >= AvailableBotCount) yield break;

        bl_RoomMenu r = GetComponent<bl_RoomMenu>();
        if (t_team == Team.None)
        {
            if (GetGameMode == GameMode.TeamDeathMatch)
            {
                int reconCount = r.GetReconPlayerList.Count;
                int deltaCount = r.GetDeltaPlayerList.Count;
                if (deltaCount > reconCount)
                {
                    t_team = Team.Recon;
                }
                else if (deltaCount < reconCount)
                {
                    t_team = Team.Delta;
                }
                else
                {
                    int coinFlip = UnityEngine.Random.Range(0, 2);
                    t_team = coinFlip == 0 ? Team.Recon : Team.Delta;
                }
            }
            else
            {
                t_team = Team.All;
            }
        }
        GameObject bot = SpawnBot(t_team);
        if (bot != null)
        {
            bl_EventHandler.KillEvent(bot.name, string.Empty, "gp_title_joined", t_team.ToString(), 777, -1, false);
        }
    }

    /// <summary>
    /// Spawn bot at same time 
    /// </summary>
    public void SpawnBots()
    {
        if (botCanSpawn == false) return;
        if (bots == null) bots = new List<GameObject>();
        DestroyBots();
        Team team = Team.None;
        GameMode mode = GetGameMode;
        if(mode == GameMode.ED)
        {
            team = Team.Players;
            DeaditeSpawnManager.Spawn();
            return;
        }
        else if(mode == GameMode.FFA)
        {
            team = Team.All;
        }
        var count = AvailableBotCount;
        if (mode == GameMode.TeamDeathMatch && count % 2 == 1) count--;
        for (int i = 0; i < count; i++)
        {
            if (mode == GameMode.TeamDeathMatch)
                team = team == Team.Delta ? Team.Recon : Team.Delta;
            GameObject bot = SpawnBot(team);
            if (bot != null)
            {
                bl_EventHandler.KillEvent(bot.name, string.Empty, "gp_title_joined", team.ToString(), 777, -1, false);
            }
        }
    }

    /// <summary>
    /// Deadites are not added to the bots list, so they do not count toward the bot cap.
    /// </summary>
    public void SpawnDeadite()
    {
        SpawnBot(Team.Deadites);
    }

    /// <summary>
    /// instantiate bot in network
    /// </summary>
    /// <param name="t_team">define the team to that the bot belong</param>
    public GameObject SpawnBot(Team t_team, string customizationSet = "", string aiName = "AI", int deaths = 0, int kills = 0, int assists = 0, int score = 0, bl_Gun.weaponType weaponType = bl_Gun.weaponType.Count, string killSignKey = "", string killSignColorKey = "", int deaditeLevel = -1, DeaditeType deaditeType = DeaditeType.None)
    {
        if (botCanSpawn == false || PhotonNetwork.isMasterClient == false) return null;
        if (!PhotonNetwork.inRoom && PhotonNetwork.InstantiateInRoomOnly) return null;
        string path = "Prefabs/AI/";
        Vector3 position;
        Quaternion rotation;
        GameObject botObject;
        BotSettingsData botSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.BotSettings;

        BotSettingsData.BotsData botInfo = null;
        int infoIndex = 0;
        if (botSettingsData != null)
        {
            var currentList = botSettingsData.Bots;
            if (t_team == Team.Deadites)
            {
                currentList = botSettingsData.Deadites;
                if(deaditeLevel == -1)
                {
                    deaditeLevel = 0;
                }
                infoIndex = 0;
            }
            else
            {
                currentList = botSettingsData.Bots;
                infoIndex = UnityEngine.Random.Range(0, currentList.Count);
            }
            botInfo = currentList[infoIndex];
            if (t_team != Team.Deadites)
            {
                if (aiName == "AI")
                {
                    while (botNames.Contains(botInfo.Name))
                    {
                        infoIndex = UnityEngine.Random.Range(0, currentList.Count);
                        botInfo = currentList[infoIndex];
                    }
                }
                else
                {
                    // A given name goes on a copy of the entry: the shared settings keep their names.
                    botInfo = new BotSettingsData.BotsData { Name = aiName, CustomizationSet = botInfo.CustomizationSet };
                }
            }
        }

        // Without settings there is no entry to name or dress the bot, so nothing is spawned.
        if (botInfo == null) return null;
        // An explicit customization, such as the one RespawnBot passes, keeps its look; an empty
        // one takes the entry's set.
        if (customizationSet == string.Empty)
        {
            customizationSet = botInfo.CustomizationSet;
        }
        if (t_team == Team.Recon)
        {
            position = GetSpawn(ReconSpawnPoint.ToArray(), out rotation);
            botObject = PhotonNetwork.InstantiateSceneObject(path + Bot_Easy_Team_1.name, position, rotation, 0, new object[] { "Bot", botInfo.Name, infoIndex, (int)t_team, deaths, kills, assists, score, killSignKey, killSignColorKey, customizationSet, deaditeLevel, deaditeType});
        }
        else if (t_team == Team.Delta)
        {
            position = GetSpawn(DeltaSpawnPoint.ToArray(), out rotation);
            botObject = PhotonNetwork.InstantiateSceneObject(path + Bot_Easy_Team_2.name, position, rotation, 0, new object[] { "Bot", botInfo.Name, infoIndex, (int)t_team, deaths, kills, assists, score, killSignKey, killSignColorKey, customizationSet, deaditeLevel, deaditeType});
        }
        else if(t_team == Team.Deadites)
        {
            position = GetSpawn(DeaditeSpawnPoint.ToArray(), out rotation);
            botObject = PhotonNetwork.InstantiateSceneObject(path + Bot_Deatite.name, position, rotation, 0, new object[] { "Bot", botInfo.Name, infoIndex, (int)t_team, deaths, kills, assists, score, killSignKey, killSignColorKey, customizationSet, deaditeLevel, deaditeType});
        }
        else if(t_team == Team.Players)
        {
            position = GetSpawn(PlayerSpawnPoint.ToArray(), out rotation);
            botObject = PhotonNetwork.InstantiateSceneObject(path + Bot_Easy_Team_2.name, position, rotation, 0, new object[] { "Bot", botInfo.Name, infoIndex, (int)t_team, deaths, kills, assists, score, killSignKey, killSignColorKey, customizationSet, deaditeLevel, deaditeType});
        }
        else
        {
            position = GetSpawn(AllSpawnPoints.ToArray(), out rotation);
            botObject = PhotonNetwork.InstantiateSceneObject(path + Bot_Easy_Team_1.name, position, rotation, 0, new object[] { "Bot", botInfo.Name, infoIndex, (int)t_team, deaths, kills, assists, score, killSignKey, killSignColorKey, customizationSet, deaditeLevel, deaditeType});
        }
        //If a bot was created
        if (botObject != null)
        {
            botObject.SetActive(true);
            bl_AISync sync = botObject.GetComponent<bl_AISync>();
            if (sync != null)
            {
                // A kill sign is chosen only when both keys are empty. Range(0, 16) yields 0 to
                // 15, formatted as two digits, for example 7 gives image_killsign_07, and the new
                // values are sent out at once.
                if(string.IsNullOrEmpty(killSignKey) && string.IsNullOrEmpty(killSignColorKey))
                {
                    sync.killSignKey = "image_killsign_" + UnityEngine.Random.Range(0, 16).ToString("00");
                    sync.killSignColorKey = killSignColorsKey[UnityEngine.Random.Range(0, killSignColorsKey.Length)];
                    sync.SendStats();
                }
                // weaponType.Count serves as the sentinel for no weapon requested.
                if(weaponType != bl_Gun.weaponType.Count)
                {
                    sync.WeaponType = weaponType;
                }

                // Default-named bots take the entry's name, or for Deadites a name built from
                // Deadite plus a random number below 10,000,000, and that name is reserved in
                // botNames. A custom name is applied as given and is not reserved.
                if (aiName == "AI")
                {
                    //Assign a random name to the bot
                    if (botSettingsData != null)
                    {
                        string botName = botInfo.Name;
                        if(t_team == Team.Deadites)
                        {
                            botName = "Deadite" + UnityEngine.Random.Range(0, 10000000);
                        }
                        botNames.Add(botName);
                        botObject.name = botName;
                        sync.aiName = botName;
                    }
                }
                else
                {
                    botObject.name = aiName;
                    sync.aiName = aiName;
                }
            }
        }
        // Deadites stay out of the list, so the cap and DestroyBots ignore them; Contains keeps a
        // bot from being listed twice.
        if(t_team != Team.Deadites)
        {
            if (!bots.Contains(botObject))
            {
                bots.Add(botObject);
            }
        }
        return botObject;
    }

    /// <summary>
    /// Captures the bot's team, stats, kill sign, weapon, name and customization before destroying
    /// it, so the replacement continues with the same record. The deadite level and type take
    /// SpawnBot's defaults, and the old name stays reserved in botNames because DestroyBot does not
    /// release it.
    /// </summary>
    public GameObject RespawnBot(GameObject bot)
    {
        bl_AISync sync = bot.GetComponent<bl_AISync>();
        Team team = sync.Team;
        int deaths = sync.deaths;
        int kills = sync.kills;
        int assists = sync.assists;
        int score = sync.score;
        string killSignKey = sync.killSignKey;
        string killSignColorKey = sync.killSignColorKey;
        string aiName = sync.aiName;
        string customName = sync.CustomizationSet;
        bl_Gun.weaponType wType = sync.WeaponType;
        DestroyBot(bot);
        return SpawnBot(team, customName, aiName, deaths, kills, assists, score, wType, killSignKey, killSignColorKey);
    }

    /// <summary>
    /// Destroys bots when spawning is turned off and a list exists; otherwise calls SpawnBots,
    /// which itself returns early when spawning is off.
    /// </summary>
    private void EnableBot()
    {
        if (!botCanSpawn && bots != null)
        {
            DestroyBots();
        }
        else
        {
            SpawnBots();
        }
    }

    /// <summary>
    /// Register spawn points in list
    /// </summary>
    /// <param name="point"></param>
    public void RegisterSpawnPoint(bl_SpawnPoint point)
    {
        switch (point.m_Team)
        {
            case Team.Delta:
                DeltaSpawnPoint.Add(point.transform);
                break;
            case Team.Recon:
                ReconSpawnPoint.Add(point.transform);
                break;
            case Team.Players:
                PlayerSpawnPoint.Add(point.transform);
                break;
            case Team.Deadites:
                DeaditeSpawnPoint.Add(point.transform);
                break;
            case Team.All:
                AllSpawnPoints.Add(point.transform);
                break;
            case Team.None:
                AllSpawnPoints.Add(point.transform);
                break;
        }
    }

    /// <summary>
    /// Destroy a network player over network and for all clients
    /// </summary>
    public void DestroyPlayer(GameObject player = null)
    {
        if (player == null)
            player = OurPlayer;

        if (player != null)
            PhotonNetwork.Destroy(player);
    }

    /// <summary>
    /// Destroy a network AI over network
    /// </summary>
    public void DestroyBot(GameObject bot = null, bool removeFromList = true)
    {
        if (bot == null) return;
        PhotonView view = bot.GetComponent<PhotonView>();
        if (view == null || !view.isMine) return;
        if (bots != null && removeFromList)
        {
            bots.Remove(bot);
        }
        PhotonNetwork.Destroy(bot);
    }

    /// <summary>
    /// get a position from random spawn point
    /// </summary>
    /// <returns></returns>
    public Vector3 GetSpawn(Transform[] list, out Quaternion rotation)
    {
        var RandomIndex = UnityEngine.Random.Range(0, list.Length);
        Vector3 random = UnityEngine.Random.insideUnitSphere * list[RandomIndex].GetComponent<bl_SpawnPoint>().SpawnSpace;
        var targetPos = list[RandomIndex].position + new Vector3(random.x, 0f, random.z);
        rotation = list[RandomIndex].rotation;

        return targetPos;
    }

    /// <summary>
    /// Level time of the last resume; OnDisconnectedFromPhoton ignores disconnects within 2 seconds
    /// of it.
    /// </summary>
    float restoreGameTimestamp;

    /// <summary>
    /// On resume it records the time. On pause, a master with other players present hands the
    /// master role to the next player and flushes outgoing commands immediately, since a paused app
    /// sends nothing more.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus == false)
        {
            restoreGameTimestamp = Time.timeSinceLevelLoad;
        }
        else
        {
            if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && PhotonNetwork.room.PlayerCount > 1)
            {
                PhotonNetwork.SetMasterClient(PhotonNetwork.masterClient.GetNext());
                PhotonNetwork.SendOutgoingCommands();
            }
        }
    }

    #region PUN Override functions

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        base.OnMasterClientSwitched(newMaster);
    }

    /// <summary>
    /// Empty on purpose here: property changes are not handled by this class.
    /// </summary>
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
    }

    /// <summary>
    /// A disconnect is flagged and reported to analytics only if the app never resumed or resumed
    /// more than 2 seconds ago; for example, a resume at 30 s and a disconnect at 31.5 s are not
    /// reported. The message queue always stops, and Awake restarts it.
    /// </summary>
    public override void OnDisconnectedFromPhoton()
    {
        if (restoreGameTimestamp == 0 || Time.timeSinceLevelLoad - restoreGameTimestamp > 2)
        {
            MainSceneConnection.IsDisconnected = true;
            DontDestroyMonoSingleton<CytaVan.Plugins.Analytics.AnalyticsManager>.Instance.TrackNetworkIssue();
            DontDestroyMonoSingleton<CytaVan.Plugins.Analytics.AnalyticsManager>.Instance.TrackChurn();
        }
        base.OnDisconnectedFromPhoton();
        PhotonNetwork.isMessageQueueRunning = false;
    }

    /// <summary>
    /// Team assignment and bot replacement happen before the base handler runs.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        PlayerConnected(player);
        base.OnPhotonPlayerConnected(player);
    }

    public override void OnReceivedRoomListUpdate()
    {
        base.OnReceivedRoomListUpdate();
    }

    /// <summary>
    /// Ignored while this client is itself offline; otherwise the leave is handled and announced
    /// with the leaver's team.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (PhotonNetwork.connected == false)
            return;

        PlayerDisconnected(player);
        base.OnPhotonPlayerDisconnected(player);
        bl_EventHandler.KillEvent(player.NickName, string.Empty, "title_game_left", GetTeam(player), 888, -1, false);
    }



    /// <summary>
    /// Stores the failure cause so later code can read why the connection failed.
    /// </summary>
    public override void OnFailedToConnectToPhoton(DisconnectCause Cause)
    {
        MainSceneConnection.LastDisconnectCause = Cause;
        base.OnFailedToConnectToPhoton(Cause);
    }

    #endregion
}
