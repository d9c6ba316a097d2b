using System;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.App;
using EvmeTra.Game;
using EvmeTra.Game.Player;
using EvmeTra.UI.Game.Common;
using UnityEngine;
using CrossPlatformInputManager = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Health of a player or bot. Damage lowers it; at zero the owner dies: the kill goes to the kill
/// feed, the victim's deaths and the killer's kills and score are posted (the local player's in
/// its Photon properties, a bot's on its sync, the killer team's room score in team matches), a
/// dead bot is respawned by its sync, and the local player's death opens the room menu's respawn
/// countdown.
/// </summary>
public class bl_PlayerDamageManager : bl_PhotonHelper
{
    /// <summary>Gun ID the kill feed shows as a suicide.</summary>
    private const int SuicideGunID = 999;

    public float health = 100f;
    public float maxHealth = 100f;
    /// <summary>Score a kill earns its killer.</summary>
    public int ScorePerKill = 100;
    /// <summary>Seconds before a dead player or bot comes back.</summary>
    public float RespawnTime = 5f;
    /// <summary>Seconds a medkit takes to heal the local player to full.</summary>
    public float MedKitTime = 5f;

    private bool _dead;
    private float _healLeft;
    private float _healRate;

    public bool IsDead
    {
        get { return _dead; }
    }

    private bool IsLocalPlayer
    {
        get { return !IsAI && isMine; }
    }

    /// <summary>The name the kill feed and the damage infos use: a bot's name, else the player's.</summary>
    private string OwnerName
    {
        get
        {
            bl_AISync bot = GetComponent<bl_AISync>();
            if (bot != null) return bot.aiName;
            return isMine ? PhotonNetwork.player.NickName : gameObject.name;
        }
    }

    void Start()
    {
        // A deadite has the health of its level in the deadite settings; a boss, its own kind's.
        bl_AISync deadite = GetComponent<bl_AISync>();
        if (deadite != null && deadite.IsDeadite)
        {
            DeaditeSettingsData settings = PlayFabManager.Instance.PlayFabStore.DeaditeSettings;
            DeaditeSettingsData.DeaditeBossData boss = settings.Bosses.Find(b => b.BossId == deadite.DeaditeType);
            health = maxHealth = boss != null ? boss.Bosses[deadite.DeaditeLevel].Health : settings.Deadites[deadite.DeaditeLevel].Health;
        }
        if (!IsLocalPlayer)
        {
            return;
        }
        bl_GameManager.isAlive = true;
        bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
        if (gameManager != null && gameManager.GetComponent<bl_RoomMenu>().Spectator != null)
        {
            gameManager.GetComponent<bl_RoomMenu>().Spectator.Hide();
        }
        // The match counters start at zero, so the scoreboard and the round end find them.
        var start = new Hashtable();
        foreach (string key in new[] { "Kills", "Deaths", "Score", "AssistScore" })
        {
            if (!PhotonNetwork.player.CustomProperties.ContainsKey(key)) start[key] = 0;
        }
        if (start.Count > 0) PhotonNetwork.player.SetCustomProperties(start);
    }

    /// <summary>
    /// The local player's medkit (its button, while a slot holds one) heals to full over
    /// MedKitTime; the HUD, while shown, shows health, the healing time left and the armour.
    /// </summary>
    void Update()
    {
        if (!IsLocalPlayer)
        {
            return;
        }
        if (_healLeft > 0f && !_dead)
        {
            float step = Mathf.Min(Time.deltaTime, _healLeft);
            health = Mathf.Min(health + _healRate * step, maxHealth);
            _healLeft -= step;
        }
        else if (!_dead && health < maxHealth && CrossPlatformInputManager.GetButtonDown("MedKit") && GetComponent<Slots>() != null && GetComponent<Slots>().UseSlot("MedKit"))
        {
            _healRate = (maxHealth - health) / Mathf.Max(MedKitTime, 0.01f);
            _healLeft = MedKitTime;
            ShowFX(AppController.Instance.FullscreenFX != null ? AppController.Instance.FullscreenFX.Healing : null);
        }
        bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
        GameObject hud = gameManager != null && gameManager.GetComponent<bl_RoomMenu>().GamePlayHUD != null ? gameManager.GetComponent<bl_RoomMenu>().GamePlayHUD.gameObject : null;
        if (hud == null || !hud.activeSelf)
        {
            return;
        }
        HPController hp = hud.GetComponentInChildren<HPController>(true);
        if (hp != null) hp.SetHp(health, maxHealth, _healLeft);
        ArmorController armorView = hud.GetComponentInChildren<ArmorController>(true);
        Armor armor = GetComponent<Armor>();
        if (armorView != null && armor != null) armorView.SetArmor(armor.CurrentValue, armor.MaxValue);
    }

    /// <summary>Takes the damage the info carries; nothing happens to the dead or for no damage.
    /// The local player sees the hit: a full-screen flash (white for a flash hit) and the
    /// direction it came from.</summary>
    public void GetDamage(bl_OnDamageInfo info)
    {
        if (_dead || info == null || info.mDamage <= 0f)
        {
            return;
        }
        if (IsLocalPlayer)
        {
            FullscreenFX fx = AppController.Instance.FullscreenFX;
            ShowFX(fx == null ? null : info.mFlash ? fx.WhiteFlash : fx.Damage);
            bl_DamageIndicator indicator = FindObjectOfType<bl_DamageIndicator>();
            if (indicator != null && info.mFrom != OwnerName)
            {
                indicator.target = transform;
                indicator.AttackFrom(info.mDirection);
            }
        }
        health = Mathf.Max(health - info.mDamage, 0f);
        if (health <= 0f)
        {
            Die(info);
        }
    }

    /// <summary>Kills the owner by its own hand (falling out of the map, a death zone).</summary>
    public void Suicide()
    {
        if (_dead)
        {
            return;
        }
        if (IsLocalPlayer)
        {
            bl_GameManager.SuicideCount++;
        }
        GetDamage(new bl_OnDamageInfo { mDamage = Mathf.Max(health, 1f), mFrom = OwnerName, mWeaponID = SuicideGunID });
    }

    private void Die(bl_OnDamageInfo info)
    {
        _dead = true;
        string victim = OwnerName;
        bool suicide = string.IsNullOrEmpty(info.mFrom) || info.mFrom == victim;
        string killer = suicide ? victim : info.mFrom;

        bl_AISync botKiller = suicide ? null : FindBot(killer);
        bool localKiller = !suicide && killer == PhotonNetwork.player.NickName;
        string killerTeam = botKiller != null ? botKiller.Team.ToString() : GetTeam(localKiller ? PhotonNetwork.player : FindPlayer(killer));
        bl_EventHandler.KillEvent(killer, victim, info.mWeapon, killerTeam, suicide ? SuicideGunID : info.mWeaponID, info.mWeaponLevel, info.mHeatShot);

        if (localKiller)
        {
            AddToPlayer(PhotonNetwork.player, "Kills", 1, "Score", ScorePerKill);
            AddTeamScore(killerTeam);
            ShowFX(AppController.Instance.FullscreenFX != null ? AppController.Instance.FullscreenFX.Kill : null);
        }
        else if (botKiller != null && PhotonNetwork.isMasterClient)
        {
            botKiller.kills++;
            botKiller.score += ScorePerKill;
            botKiller.SendStats();
            AddTeamScore(killerTeam);
        }

        bl_AISync bot = GetComponent<bl_AISync>();
        if (bot != null)
        {
            if (PhotonNetwork.isMasterClient)
            {
                bot.Respawn(RespawnTime);
            }
        }
        else if (IsLocalPlayer)
        {
            AddToPlayer(PhotonNetwork.player, "Deaths", 1, null, 0);
            bl_GameManager.isAlive = false;
            bl_EventHandler.PlayerLocalDeathEvent();
            bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
            bl_RoomMenu roomMenu = gameManager != null ? gameManager.GetComponent<bl_RoomMenu>() : null;
            if (roomMenu != null)
            {
                roomMenu.isPlaying = false;
                roomMenu.RespawnIn = RespawnTime;
                roomMenu.ShowPause();
                // The death screen shows who killed the player until the respawn.
                if (roomMenu.Spectator != null)
                {
                    roomMenu.Spectator.Show(RespawnTime, suicide);
                    roomMenu.Spectator.ChangeFollowInfo(killer);
                }
            }
        }
    }

    /// <summary>Plays a full-screen effect (it hides itself again).</summary>
    private static void ShowFX(GameObject effect)
    {
        if (effect != null)
        {
            effect.SetActive(false);
            effect.SetActive(true);
        }
    }

    /// <summary>In a team match the killer's team gets a point: Delta (and Players) count in
    /// Team1Score, Recon in Team2Score.</summary>
    private void AddTeamScore(string team)
    {
        if (GetGameMode != GameMode.TDM || PhotonNetwork.room == null || (team != Team.Delta.ToString() && team != Team.Recon.ToString()))
        {
            return;
        }
        string key = team == Team.Delta.ToString() ? "Team1Score" : "Team2Score";
        object value;
        int score = PhotonNetwork.room.CustomProperties.TryGetValue(key, out value) && value is int ? (int)value : 0;
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, score + 1 } });
    }

    private static void AddToPlayer(PhotonPlayer player, string key, int amount, string key2, int amount2)
    {
        var changes = new Hashtable { { key, Get(player, key) + amount } };
        if (key2 != null) changes[key2] = Get(player, key2) + amount2;
        player.SetCustomProperties(changes);
    }

    private static int Get(PhotonPlayer player, string key)
    {
        object value;
        return player.CustomProperties.TryGetValue(key, out value) && value is int ? (int)value : 0;
    }

    private static bl_AISync FindBot(string aiName)
    {
        return Array.Find(FindObjectsOfType<bl_AISync>(), b => b.aiName == aiName);
    }

    private static PhotonPlayer FindPlayer(string nickName)
    {
        return Array.Find(PhotonNetwork.playerList, p => p.NickName == nickName);
    }
}
