/*
 * Drives a network-synchronised AI bot: it builds the bot's look as a hand-built JSON
 * customization string, clones and mounts its weapons, and streams its state between the master
 * client and other clients. On the master client, PlayLocalAnim copies gun and movement state into
 * the animation component each Update, and OnPhotonSerializeView writes that state. Every other
 * client reads the same fields in the same order and applies them to its animator, weapon and
 * customization. Weapons are cloned in SetupLocalGun, which the lazy Gun, MeleeGun and Grenade
 * getters call, so reading those properties can instantiate objects. Stats flow out through
 * SendStats and UpdatePhotonPlayer, which share the kills, deaths, assists and score fields with
 * Respawn, and Awake must run first because it creates the hashtable UpdatePhotonPlayer fills.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra;
using EvmeTra.App;
using EvmeTra.Game;
using static EvmeTra.Game.Player.Customization;
using EvmeTra.UI.Menu.Equipment;
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// A PhotonView is required because SendStats, the RPCs and stream serialisation all use this
/// object's view id.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class bl_AISync : bl_PlayerSync
{
    /// <summary>
    /// Aim point. On the master, PlayLocalAnim hands it to the animation as mTarget, and each write
    /// streams its position so other clients can place their IK target there.
    /// </summary>
    [Header("AITargeting")] public Transform target;

    /// <summary>
    /// Cache of weapons cloned by SetupLocalGun. Later passes search it before instantiating:
    /// normal bots match by weapon type, Deadite bots by gun id.
    /// </summary>
    public List<bl_Gun> Guns = new List<bl_Gun>();
    /// <summary>
    /// Set from the customization's character-changed event and used by HeatAnimator to pick the
    /// matching child model; empty means take the first child.
    /// </summary>
    public string curCharacterName = string.Empty;

    public int DeaditeLevel = -1;
    /// <summary>
    /// Selects the character model in SetRandomDeaditeCustomization. For BossAsh, it also selects
    /// the swapped gun containers and extra weapons in SetupLocalGun.
    /// </summary>
    public DeaditeType DeaditeType = DeaditeType.None;

    public string DeaditeName
    {
        get { return "Deadite"; }
    }

    public Animator HeatAnimator
    {
        get
        {
            // Searches only while nothing is cached and at least one child exists. A null result
            // is not cached, so the search repeats on the next read.
            if (_heatAnimator == null && transform.childCount > 0)
            {
                if (curCharacterName != string.Empty)
                {
                    foreach (Transform t in transform)
                    {
                        // Substring match where the first hit wins, so a name of Character_01 also
                        // matches a child called Character_01_LOD.
                        if (t.name.Contains(curCharacterName))
                        {
                            _heatAnimator = t.GetComponent<Animator>();
                            break;
                        }
                    }
                }
                else
                {
                    _heatAnimator = transform.GetChild(0).GetComponent<Animator>();
                }
            }

            return _heatAnimator;
        }
        set { _heatAnimator = value; }
    }

    public bl_GameManager GameManager
    {
        get
        {
            if (_gameManager == null)
            {
                // Resolved once from the app controller singleton and cached; a value given
                // through the setter is kept instead.
                _gameManager = DontDestroyMonoSingleton<AppController>.Instance.GameManager;
            }
            return _gameManager;
        }
        set { _gameManager = value; }
    }

    public bool UseGrenade
    {
        get { return useGrenade; }
        set
        {
            useGrenade = value;
            // Here and in ThrowGrenade and UseStab, only a true value fires the Animator trigger;
            // setting false just stores the flag.
            if (useGrenade)
            {
                m_PlayerAnimation.Anim.SetTrigger("UseGranede");
            }
        }
    }

    public bool ThrowGrenade
    {
        get { return throwGrenade; }
        set
        {
            throwGrenade = value;
            if (throwGrenade)
            {
                m_PlayerAnimation.Anim.SetTrigger("ThrowGranede");
            }
        }
    }

    public bool UseStab
    {
        get { return useStab; }
        set
        {
            useStab = value;
            if (useStab)
            {
                m_PlayerAnimation.Anim.SetTrigger("UseStab");
            }
        }
    }

    public bl_Gun.weaponType WeaponType
    {
        get { return weaponType; }
        set
        {
            weaponType = value;
            // Looks the gun up by type so that CurNetGun carries its id and the image name follows
            // the type. The factory must return a gun for every type assigned here.
            bl_Gun aGun = WeaponFactory.GetGunByType(weaponType);
            CurNetGun = aGun.GunID;
            weaponImage = selectWeaponImage(weaponType);
        }
    }

    public bl_Gun Grenade
    {
        get
        {
            // A null field triggers a full SetupLocalGun pass, which may clone and mount weapons,
            // so reading Grenade, Gun or MeleeGun has side effects.
            if (grenade == null)
            {
                SetupLocalGun();
            }
            return grenade;
        }
        set { grenade = value; }
    }

    public bl_Gun Gun
    {
        get
        {
            if (gun == null)
            {
                SetupLocalGun();
            }
            return gun;
        }
        set { gun = value; }
    }

    public bl_Gun MeleeGun
    {
        get
        {
            if (meleeGun == null)
            {
                SetupLocalGun();
            }
            return meleeGun;
        }
        set { meleeGun = value; }
    }

    public float KnifeSwitchTime
    {
        get
        {
            if (MeleeGun != null)
            {
                // Half the melee weapon's fire rate, so 0.8 gives 0.4. Without a melee weapon, the
                // value last received from the master is used, and it is 1 by default.
                return MeleeGun.fireRate * .5f;
            }
            else
            {
                return knifeSwitchTime;
            }
        }
    }

    protected string WeaponImage
    {
        get
        {
            if (weaponImage == null)
            {
                weaponImage = selectWeaponImage(weaponType);
            }

            return weaponImage;
        }
    }

    public string CustomizationSet
    {
        get { return customizationSet; }
        set
        {
            // Empty input is ignored. Any other value is stored and applied immediately, and it
            // marks the bot as customized so the SetRandom methods return early.
            if (value != string.Empty)
            {
                customizationSet = value;
                isCustomize = true;
                customization.Setup(customizationSet, false, true, true);
            }
        }
    }

    /// <summary>
    /// On awake
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        score = 0;
        // The backing field defaults to Pistol, so this normally switches to Machinegun, and the
        // setter also fills CurNetGun and weaponImage.
        if (WeaponType == bl_Gun.weaponType.Pistol)
        {
            WeaponType = bl_Gun.weaponType.Machinegun;
        }

        // A local PhotonPlayer with actor id 0 represents the bot in score data. Its nick name is
        // aiName, which UpdatePhotonPlayer later compares against.
        photonPlayer = new PhotonPlayer(false, 0, aiName);

        // Team is stored as a string here and in RemoteTeam. UpdatePhotonPlayer overwrites these
        // keys later and adds the two kill-sign keys.
        hashtable = new Hashtable();
        hashtable.Add("Name", "AI");
        hashtable.Add("Team", Team.ToString());
        hashtable.Add("Kills", kills);
        hashtable.Add("Deaths", deaths);
        hashtable.Add("Score", score);
        hashtable.Add("AssistScore", assists);
        // -1 means no level was assigned. The room's MasterLevel is used, or 1 outside a room, and
        // the room must hold it as an int or the cast throws.
        if (level == -1)
        {
            int masterLevel = PhotonNetwork.room == null ? 1 : (int)PhotonNetwork.room.CustomProperties["MasterLevel"];
            // The integer Range excludes 3, so the offset is -2..2, and the sum is clamped to
            // 0..100. Master level 1 with offset -2 gives 0.
            int levelOffset = UnityEngine.Random.Range(-2, 3);
            level = Mathf.Clamp(levelOffset + masterLevel, 0, 100);
        }

        hashtable.Add("Level", level);
        RemoteTeam = Team.ToString();
    }

    public UnitBehaviorInitializer BehaviorInitializer
    {
        get
        {
            if (_behaviorInitializer == null)
            {
                // Looked up in children only when no initializer was assigned in the inspector.
                _behaviorInitializer = GetComponentInChildren<UnitBehaviorInitializer>();
            }

            return _behaviorInitializer;
        }
    }

    public void OnEnable()
    {
        // Subscribed only while enabled, so character changes on a disabled bot leave
        // curCharacterName alone; OnDisable removes the same handler.
        customization.OnCharacterChanged += OnCharacterChanged;
    }

    public void OnDisable()
    {
        customization.OnCharacterChanged -= OnCharacterChanged;
    }

    public void SetRandomCustomization()
    {
        if (IsDeadite)
        {
            SetRandomDeaditeCustomization();
            return;
        }

        SetRandomAwesomeCustomization();
    }

    public void SetRandomAwesomeCustomization()
    {
        // Once any customization has been applied, random generation is skipped, so a set received
        // or assigned earlier wins.
        if (isCustomize)
        {
            return;
        }

        // The integer Range excludes its upper bound, so rn is 1..99. NoHair and Hair1 to Hair4
        // get 16 values each and Hair5 gets 19, so rn 40 gives Hair2. The beard roll uses the same
        // bands.
        int rn = UnityEngine.Random.Range(1, 100);
        string hair = (rn <= 16 ? "NoHair" : (rn <= 32 ? "Hair1" : (rn <= 48 ? "Hair2" : (rn <= 64 ? "Hair3" : (rn <= 80 ? "Hair4" : "Hair5")))));
        rn = UnityEngine.Random.Range(1, 100);
        string beard = (rn <= 16 ? "NoBeard" : (rn <= 32 ? "Beard1" : (rn <= 48 ? "Beard2" : (rn <= 64 ? "Beard3" : (rn <= 80 ? "Beard4" : "Beard5")))));
        rn = UnityEngine.Random.Range(1, 100);
        // Quarters of 1..99: 1-25 is Armor1, 26-50 Armor2, 51-75 Armor3 and 76-99 Armor4.
        string body = (rn <= 25 ? "Armor1" : (rn <= 50 ? "Armor2" : (rn <= 75 ? "Armor3" : "Armor4")));
        // rn is 1..32. Values 1 to 10 each pick one head armor and the other 22 give NoAccessory,
        // so about 10 bots in 32 wear one.
        rn = UnityEngine.Random.Range(1, 33);
        string accessory = (rn == 1 ? "HeadArmor30" : (rn == 2 ? "HeadArmor0" : (rn == 3 ? "HeadArmor1" :
             (rn == 4 ? "HeadArmor14" : (rn == 5 ? "HeadArmor20" : (rn == 6 ? "HeadArmor22" : (rn == 7 ? "HeadArmor23" :
             (rn == 8 ? "HeadArmor25" : (rn == 9 ? "HeadArmor26" : (rn == 10 ? "HeadArmor27" : "NoAccessory"))))))))));
        rn = UnityEngine.Random.Range(1, 100);
        string legsArmor = (rn <= 25 ? "Armor1" : (rn <= 50 ? "Armor1" : (rn <= 75 ? "Armor2" : "Armor3")));

        // One factor drives both hair and beard colour, and the float Range includes both ends. It
        // is written with one decimal in invariant culture, so 0.37 becomes 0.4 with a dot on any
        // locale.
        float eyeColor = UnityEngine.Random.Range(0f, 1f);

        // One of two base characters is picked evenly. Then values 81..99 of the 0..99 roll, 19 in
        // 100, replace it with Character_20.
        string characterName = UnityEngine.Random.Range(0, 2) == 0 ? "Character_01" : "Character_02";
        if (UnityEngine.Random.Range(0, 100) > 80)
        {
            characterName = "Character_20";
        }

        // Uids are built with the same prefix scheme used for the items in CharacterData, so the
        // Find calls below can match them.
        var bodyArmorUid = "Awesome::BodyArmor::" + body;
        var legsArmorUid = "Awesome::LegsArmor::" + legsArmor;

        var fakeSkinDefinition = string.Empty;
        var skinDef0 = string.Empty;
        var skinDef1 = string.Empty;

        // Skin entries are appended only when the chosen character and armor items exist in
        // CharacterData and carry skins; otherwise the set lists only the item uids.
        var customizationGroup = CharacterData.Characters;
        var customizationCharacter = customizationGroup.Find(ch => ch.Name == characterName);
        if (customizationCharacter != null)
        {
            var colorIndex = -1;

            var bodyArmorItem = customizationCharacter.BodyArmor.Items.Find(itm => itm.Uid == bodyArmorUid);
            if (bodyArmorItem != null && bodyArmorItem.Skins.Count > 0)
            {
                colorIndex = UnityEngine.Random.Range(0, bodyArmorItem.Skins.Count);
                skinDef0 = ", \"" + bodyArmorItem.Skins[colorIndex] + "\"";
            }

            var legsArmorItem = customizationCharacter.LegsArmor.Items.Find(itm => itm.Uid == legsArmorUid);
            if (legsArmorItem != null && legsArmorItem.Skins.Count > 0)
            {
                // Legs reuse the body's skin index so both pieces share a colour. If the body drew
                // no index or the legs have fewer skins, a new index is rolled: body index 2 of 3
                // with 2 leg skins means legs roll 0 or 1.
                if (colorIndex >= 0 && colorIndex < legsArmorItem.Skins.Count)
                {
                    skinDef1 = ", \"" + legsArmorItem.Skins[colorIndex] + "\"";
                }
                else
                {
                    colorIndex = UnityEngine.Random.Range(0, legsArmorItem.Skins.Count);
                    skinDef1 = ", \"" + legsArmorItem.Skins[colorIndex] + "\"";
                }
            }

            fakeSkinDefinition = skinDef0 + skinDef1;
        }
        // ActiveItems holds the character name, accessory, hair, beard, body and legs uids, then
        // any skins, followed by the two colour factors. This string is what OnPhotonSerializeView
        // streams and what remote clients pass to customization.Setup.
        customizationSet = "{\"ActiveItems\":[\"" + characterName + "\", \"Awesome::Accessory::" + accessory + "\", \"Awesome::Hair::"
            + hair + "\", \"Awesome::Beard::" + beard + "\", \"" + bodyArmorUid + "\", \"" + legsArmorUid + "\"" + fakeSkinDefinition + "], \"HairColorFactor\":" + eyeColor.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ", \"BeardColorFactor\":" + eyeColor.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "}";
        // The set is applied locally before isCustomize is set, and the flag then blocks any later
        // random pass.
        customization.Setup(customizationSet, false, true, true);
        isCustomize = true;
    }

    public void SetRandomDeaditeCustomization()
    {
        if (isCustomize)
        {
            return;
        }

        // rn is 1..99, so 1-50 picks no hair and 51-99 the Deadite hair; the body roll below
        // splits the same way.
        int rn = UnityEngine.Random.Range(1, 100);
        string hair = rn <= 50 ? "Divergent::Hair::NoHair" : "Aved::Hair::DeaditeHair1";
        string beard = "Divergent::Beard::NoBeard";
        rn = UnityEngine.Random.Range(1, 100);
        string body = rn <= 50 ? "Aved::BodyArmor::NoArmorDeadite" : "Aved::BodyArmor::Armor1Deadite";
        string legY = "Divergent::LegsArmor::NoArmor";
        string acces = "Divergent::Accessory::NoAccessory";

        #region Generate Customization Settings

        float eyeColor = UnityEngine.Random.Range(0f, 1f);
        string characterName = string.Empty;
        string leg_skin0 = string.Empty;

        // Common, Female and Monster1 each map to one character. BossAsh also overrides hair,
        // beard, body, legs and accessory. Any other type, including None, falls back to
        // Character_17.
        if (DeaditeType == DeaditeType.Common)
        {
            characterName = "Character_17";
        }
        else if (DeaditeType == DeaditeType.Female)
        {
            characterName = "Character_18";
        }
        else if (DeaditeType == DeaditeType.Monster1)
        {
            characterName = "Character_24";
        }
        else if (DeaditeType == DeaditeType.BossAsh)
        {
            characterName = "Character_14";
            hair = "Aved::Hair::AshHair1";
            beard = "Aved::Beard::NoBeard";

            beard = "Aved::Beard::NoBeard";
            body = "Aved::BodyArmor::Armor5Ash";
            legY = "Aved::LegsArmor::Armor5Ash";
            // rn is 1..10, and each value selects one accessory.
            rn = UnityEngine.Random.Range(1, 11);
            if (rn == 1)
            {
                acces = "Aved::Accessory::NoAccessory";
            }
            else if (rn == 2)
            {
                acces = "Aved::Accessory::HeadArmor1";
            }
            else if (rn == 3)
            {
                acces = "Aved::Accessory::HeadArmor14";
            }
            else if (rn == 4)
            {
                acces = "Aved::Accessory::HeadArmor20";
            }
            else if (rn == 5)
            {
                acces = "Aved::Accessory::HeadArmor22";
            }
            else if (rn == 6)
            {
                acces = "Aved::Accessory::HeadArmor23";
            }
            else if (rn == 7)
            {
                acces = "Aved::Accessory::HeadArmor25";
            }
            else if (rn == 8)
            {
                acces = "Aved::Accessory::HeadArmor26";
            }
            else if (rn == 9)
            {
                acces = "Aved::Accessory::HeadArmor27";
            }
            else if (rn == 10)
            {
                acces = "Aved::Accessory::HeadArmor30";
            }
            else
            {
                acces = "Aved::Accessory::NoAccessory";
            }
        }
        else
        {
            characterName = "Character_17";
        }

        var leg_skin1 = string.Empty;
        var leg_def = string.Empty;
        var isFemaleInfo = string.Empty;
        var animGroupInfo = string.Empty;

        var customizationGroup = CharacterData.Characters;
        var customizationCharacter = customizationGroup.Find(ch => ch.Name == characterName);
        if (customizationCharacter != null)
        {
            // Unlike the other random set, this one also records the character's gender and
            // animator controller group from CharacterData. Both are left out when the character
            // is not found.
            isFemaleInfo = ", \"IsFemaleGender\":" + customizationCharacter.IsFemaleGender.ToString().ToLower();
            animGroupInfo = ", \"AnimControllerGroup\":" + customizationCharacter.AnimControllerGroup;

            var colorIndex = -1;

            // Skin lookup and index sharing work as in SetRandomAwesomeCustomization, matching on
            // the full uid strings chosen above.
            var bodyArmorItem = customizationCharacter.BodyArmor.Items.Find(itm => itm.Uid == body);
            if (bodyArmorItem != null && bodyArmorItem.Skins.Count > 0)
            {
                colorIndex = UnityEngine.Random.Range(0, bodyArmorItem.Skins.Count);
                leg_skin0 = ", \"" + bodyArmorItem.Skins[colorIndex] + "\"";
            }

            var legsArmorItem = customizationCharacter.LegsArmor.Items.Find(itm => itm.Uid == legY);
            if (legsArmorItem != null && legsArmorItem.Skins.Count > 0)
            {
                if (colorIndex >= 0 && colorIndex < legsArmorItem.Skins.Count)
                {
                    leg_skin1 = ", \"" + legsArmorItem.Skins[colorIndex] + "\"";
                }
                else
                {
                    colorIndex = UnityEngine.Random.Range(0, legsArmorItem.Skins.Count);
                    leg_skin1 = ", \"" + legsArmorItem.Skins[colorIndex] + "\"";
                }
            }

            leg_def = leg_skin0 + leg_skin1;
        }
        customizationSet = "{\"ActiveItems\":[\"" + characterName + "\", \"" + acces + "\", \"" + hair + "\", \"" + beard + "\", \"" + body + "\", \"" + legY
                + "\"" + leg_def + "], \"HairColorFactor\":" + eyeColor.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ", \"BeardColorFactor\":" + eyeColor.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + isFemaleInfo + animGroupInfo + "}";
        #endregion

        customization.Setup(customizationSet, false, true, true);
        isCustomize = true;
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        // Only the client that has just become master rebinds the behaviour data; other clients
        // ignore the switch.
        if (PhotonNetwork.isMasterClient && BehaviorInitializer != null)
        {
            BehaviorInitializer.SetDataHolder();
        }
    }

    /// <summary>
    /// Send player statistic to all clients
    /// </summary>
    public void SendStats()
    {
        // Byte keys 10 to 16 follow a fixed order, with the view id first so receivers can tell
        // which bot the numbers belong to. Both kill-sign keys are strings that are empty by
        // default.
        int id = this.GetComponent<PhotonView>().viewID;
        Hashtable data = new Hashtable();
        data[(byte)10] = id;
        data[(byte)11] = score;
        data[(byte)12] = kills;
        data[(byte)13] = deaths;
        data[(byte)14] = assists;
        data[(byte)15] = killSignKey;
        data[(byte)16] = killSignColorKey;
        PhotonNetwork.networkingPeer.SendStatsEvent(data, true);
    }
    public string killSignKey = string.Empty, killSignColorKey = string.Empty;
    /// <summary>
    /// update player hastable data
    /// </summary>
    /// <returns></returns>
    public PhotonPlayer UpdatePhotonPlayer()
    {
        // The player object is recreated when it is missing or when aiName changed after it was
        // built, keeping the nick name in step with aiName.
        if (photonPlayer == null || photonPlayer.NickName != aiName)
        {
            photonPlayer = new PhotonPlayer(false, 0, aiName);
        }
        // Every mutable key on the hashtable created in Awake is rewritten before the table is
        // assigned. KillSign and KillSignColor are first added here, and the Name key keeps its
        // Awake value.
        hashtable["Team"] = Team.ToString();
        hashtable["Kills"] = kills;
        hashtable["Deaths"] = deaths;
        hashtable["Score"] = score;
        hashtable["AssistScore"] = assists;
        hashtable["Level"] = level;
        hashtable["KillSign"] = killSignKey;
        hashtable["KillSignColor"] = killSignColorKey;
        photonPlayer.CustomProperties = hashtable;
        return photonPlayer;
    }

    /// <summary>
    /// Get the name of the weapon image for online sync
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    string selectWeaponImage(bl_Gun.weaponType type)
    {
        // Only Pistol, Machinegun and Shotgun have images; every other type returns image_empty.
        switch (type)
        {
            case bl_Gun.weaponType.Pistol:
                return "image_weapon_as_pistol_01";
            case bl_Gun.weaponType.Machinegun:
                return "image_weapon_as_riffle_01";
            case bl_Gun.weaponType.Shotgun:
                return "image_weapon_as_shotgun_01";
        }

        return "image_empty";
    }

    public bool IsTeammate
    {
        get
        {
            // A myTeam of All counts as no team, so nobody is a teammate; otherwise the team names
            // are compared as strings.
            if (myTeam == Team.All.ToString())
                return false;

            return Team.ToString() == myTeam;
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        base.OnPhotonPlayerConnected(player);
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The transform controls run on every call, so position, rotation and scale data always
        // come first in the stream, ahead of the fields below.
        m_PositionControl.OnPhotonSerializeView(transform.position, stream, info);
        m_RotationControl.OnPhotonSerializeView(transform.rotation, stream, info);
        m_ScaleControl.OnPhotonSerializeView(transform.localScale, stream, info);

        // Non-owners either draw the estimated position error or, when writing, stop after the
        // transform data.
        if (!isMine && m_PositionModel.DrawErrorGizmo) DoDrawEstimatedPositionError();
        else if (!isMine && stream.isWriting) return;

        if (stream.isWriting == true)
        {
            // Only a master client with a gun writes bot state; otherwise nothing follows the
            // transform data. Reading Gun here may first run SetupLocalGun.
            if (!PhotonNetwork.isMasterClient || Gun == null) return;

            CurNetGun = Gun.GunID;

            // The write order must match the read order in the else branch field for field.
            // Adding, removing or moving a SendNext without the matching ReceiveNext shifts every
            // later value and breaks the casts.
            stream.SendNext(this.gameObject.name);

            if (HeatTarget != null)
            {
                stream.SendNext(HeatTarget.position);
                stream.SendNext(HeatTarget.rotation);
            }
            else
            {
                // A zero position and identity rotation keep the slots filled when there is no
                // head target.
                stream.SendNext(Vector3.zero);
                stream.SendNext(Quaternion.identity);
            }

            //Send the animation status and weapon Tpose when jum agachar correr or what ever
            stream.SendNext(grounded);

            stream.SendNext(Gun.GunID);

            // One int slot carries spent rounds for a machine gun with repeat reload, so clip 30
            // with 12 left sends 18. It carries 1 or 0 for a knife attack in progress, and 0 for
            // anything else.
            if (Gun.typeOfGun == bl_Gun.weaponType.Machinegun && Gun.reloadRepeat)
            {
                stream.SendNext(Gun.bulletsPerClip - Gun.BulletsLeft);
            }
            else if (Gun.typeOfGun == bl_Gun.weaponType.Knife)
            {
                stream.SendNext(this.MeleeAttack ? 1 : 0);
            }
            else
            {
                stream.SendNext(0);
            }

            if (sawSkinPrefixSent == false)
            {
                sawSkinPrefixSent = true;

                if (CurMeleeGunID >= 0)
                {
                }
            }
            stream.SendNext(CurMeleeGunID);
            stream.SendNext(KnifeSwitchTime);

            stream.SendNext(RemoteTeam);

            stream.SendNext(WeaponState);

            stream.SendNext(velocity);

            //Send player customization
            stream.SendNext(customizationSet);

            //Send the target position for the IK sync
            if (target != null)
            {
                stream.SendNext(target.position);
            }
            else
            {
                stream.SendNext(new Vector3());
            }

            stream.SendNext(Gun.skinPrefix);
            stream.SendNext(sawSkinPrefix);

            // Jump type is sent only for Deadite bots, and the reader checks IsDeadite at the same
            // point. Both sides must agree on it or the stream goes out of step.
            if (IsDeadite)
            {
                stream.SendNext(m_PlayerAnimation.JumpType);
            }

            // Each write also runs a SetupLocalGun pass, which refreshes the Animator triggers for
            // the current weapon on the master.
            SetupLocalGun();
        }
        else
        {
            // Nothing beyond the transform data was sent, because the sender was not master or had
            // no gun, so there is nothing to read.
            if (stream.currentItem >= stream.Count) return;
            //Receive player name
            RemotePlayerName = (string)stream.ReceiveNext();

            HeadPos = (Vector3)stream.ReceiveNext();
            HeadRot = (Quaternion)stream.ReceiveNext();

            //Set the status of the animation and weapon Tpose when the player is crouch etc
            grounded = (bool)stream.ReceiveNext();
            m_PlayerAnimation.Grounded = grounded;

            int netGun = (int)stream.ReceiveNext();

            int previousSpentBullets = spentBullets;
            spentBullets = (int)stream.ReceiveNext();

            // The shared int goes from 0 to 1 when a melee attack starts and from 1 to 0 when it
            // ends. These edges set MeleeAttack and meleeIsFinishing, which SetupLocalGun turns
            // into UseStab and FinishStab.
            if (previousSpentBullets == 0 && spentBullets == 1) //just Use knife
                MeleeAttack = true;

            CurMeleeGunID = (int)stream.ReceiveNext();
            knifeSwitchTime = (float)stream.ReceiveNext();

            meleeIsFinishing = previousSpentBullets == 1 && spentBullets == 0;

            string remoteTeam = (string)stream.ReceiveNext();

            string weaponState = (string)stream.ReceiveNext();
            Vector3 vel = (Vector3)stream.ReceiveNext();


            var customizeSet = (string)stream.ReceiveNext();
            Vector3 aITargetPosition = (Vector3)stream.ReceiveNext();

            skinPrefix = (string)stream.ReceiveNext();
            sawSkinPrefix = (string)stream.ReceiveNext();

            if (IsDeadite)
            {
                m_PlayerAnimation.JumpType = (int)stream.ReceiveNext();
                m_PlayerAnimation.Anim.SetInteger("JumpType", m_PlayerAnimation.JumpType);
            }

            // All values are read whatever happens, to keep the stream position. Gun id, team,
            // weapon state, customization and animation are applied only while the animation
            // component is enabled.
            if (m_PlayerAnimation.enabled)
            {
                var oldGun = CurNetGun;
                CurNetGun = netGun;
                // LastNetGun records the previous id only when the id actually changes.
                if (CurNetGun != oldGun) LastNetGun = oldGun;
                RemoteTeam = remoteTeam;

                if (weaponState != WeaponState)
                {
                    WeaponState = weaponState;
                }

                //Set the customization for AI bot like Player
                if (customizeSet != string.Empty)
                {
                    // Setup reruns only when a non-empty set differs from the current one, so the
                    // model is rebuilt only on a real change.
                    if (customizationSet != customizeSet)
                    {
                        customizationSet = customizeSet;
                        customization.Setup(customizeSet, false, true, true);
                    }
                }

                m_PlayerAnimation.fire = WeaponState == "Firing";
                m_PlayerAnimation.readyAttack = WeaponState == "Aimed" || WeaponState == "Firing";

                // reloaded latches on the first tick of a Reloading state, so Reload fires once
                // per reload and re-arms after the state changes. Reload_Repeat is true while any
                // rounds are spent.
                if (WeaponState == "Reloading")
                {
                    var anima = m_PlayerAnimation.Anim;
                    if (reloaded == false && anima != null && anima.runtimeAnimatorController != null)
                    {
                        anima.SetTrigger("Reload");
                        anima.SetBool("Reload_Repeat", spentBullets > 0);

                        reloaded = true;
                    }
                }
                else reloaded = false;

                m_PlayerAnimation.velocity = vel;

                //Set the player target position for the IK sync
                if ((bool)m_PlayerAnimation.mTarget)
                {
                    m_PlayerAnimation.mTarget.position = aITargetPosition;
                }
                else
                {
                    m_PlayerAnimation.target = aITargetPosition;
                }

                // The received gun id, melee id and melee edges are applied through the same setup
                // path the master uses.
                SetupLocalGun();

            }

            m_ReceivedNetworkUpdate = true;
        }
    }

    public override void Update()
    {
        // Local animation state is prepared before the base Update runs.
        PlayLocalAnim();
        base.Update();
    }

    /// <summary>
    /// Play player local animations
    /// That aren't really animations but states to use with the 
    /// Animator State Machine
    /// </summary>
    void PlayLocalAnim()
    {
        // This is master-only: the master drives the bot and copies its live state into the fields
        // that OnPhotonSerializeView sends.
        if (m_PlayerAnimation.enabled && m_PlayerAnimation.m_Update && PhotonNetwork.isMasterClient)
        {
            // Uses the backing field rather than Gun, so while no gun exists this returns without
            // triggering a setup pass.
            if (gun == null)
                return;

            if (gunContainersLoaded == false)
            {
                SetupLocalGun();
            }

            //Set the animation status
            grounded = m_PlayerAnimation.Grounded;

            CurNetGun = Gun.GunID;
            //check the state of the weapon
            if (Gun.typeOfGun == bl_Gun.weaponType.Machinegun)
            {
                // This is the same spent-round count the master streams for machine guns; other
                // types leave spentBullets unchanged here.
                spentBullets = Gun.bulletsPerClip - Gun.BulletsLeft;
            }

            m_PlayerAnimation.fire = WeaponState == "Firing";
            m_PlayerAnimation.readyAttack = WeaponState == "Aimed" || WeaponState == "Firing";

            // Deadite bots never fire the Reload trigger on this path.
            if (WeaponState == "Reloading" && !IsDeadite)
            {
                if (reloaded == false)
                {
                    m_PlayerAnimation.Anim.SetTrigger("Reload");
                    m_PlayerAnimation.Anim.SetBool("Reload_Repeat", spentBullets > 0);

                    reloaded = true;
                }
            }
            else reloaded = false;

            m_PlayerAnimation.velocity = velocity;
            m_PlayerAnimation.Grounded = grounded;

            m_PlayerAnimation.mTarget = target;

            CurNetGun = Gun.GunID;
        }
    }

    [PunRPC]
    protected override void FireSync(string m_type, float m_spread, Vector3 pos, Quaternion rot)
    {
        // The RPC is ignored unless the current gun's type matches m_type by enum name. Any
        // matching fire shows the minimap marker, and types with no branch below do nothing more.
        if (Gun != null && Gun.typeOfGun.ToString() == m_type)
        {
            ShowMiniMapEnemyItem();

            if (m_type == bl_Gun.weaponType.Machinegun.ToString())
            {
                Gun.AIFire(m_spread, pos, rot);
            }
            else if (m_type == bl_Gun.weaponType.Pistol.ToString())
            {
                Gun.AIFire(m_spread, pos, rot);
            }
            else if (m_type == bl_Gun.weaponType.Shotgun.ToString())
            {
                Gun.AIFire(m_spread, pos, rot);
            }
            else if (m_type == bl_Gun.weaponType.Sniper.ToString())
            {
                Gun.AIFire(m_spread, pos, rot);
            }
            else if (m_type == bl_Gun.weaponType.Burst.ToString())
            {
                Gun.AIFire(m_spread, pos, rot);
            }
            else if (m_type == bl_Gun.weaponType.Launcher.ToString())
            {
                // A launcher also plays the throw animation and sets grenadeIsThrown when the
                // animator is valid and enabled, before firing through AIGrenadeFire.
                if (ValidAnim)
                {
                    if (m_PlayerAnimation.enabled)
                    {
                        grenadeIsThrown = true;
                        m_PlayerAnimation.Anim.SetTrigger("ThrowGranade");
                    }
                }
                Gun.AIGrenadeFire(m_spread, pos, rot, null);
            }
            else if (m_type == bl_Gun.weaponType.Knife.ToString())
            {
                Gun.AIFire(m_spread, pos, rot);
            }
        }
    }

    public void SetupLocalGun()
    {
        // BossAsh mounts weapons mirrored: the right-side container names point at the left
        // containers and the reverse, so the right and left code below puts its weapons on the
        // opposite side.
        if (DeaditeType == DeaditeType.BossAsh)
        {
            R_GunBodyContainerName = "additional_facilities_test_L";
            R_GunBreechblockContainerName = "breechblock_test_L";
            R_GunMagazineContainerName = "magazine_test_L";

            L_GunBodyContainerName = "additional_facilities_test_R";
            L_GunBreechblockContainerName = "breechblock_test_R";
            L_GunMagazineContainerName = "magazine_test_R";
        }
        else
        {
            //names needed for cloning the original model gun naming convention
            R_GunBodyContainerName = "additional_facilities_test_R";
            R_GunBreechblockContainerName = "breechblock_test_R";
            R_GunMagazineContainerName = "magazine_test_R";

            L_GunBodyContainerName = "additional_facilities_test_L";
            L_GunBreechblockContainerName = "breechblock_test_L";
            L_GunMagazineContainerName = "magazine_test_L";
        }

        //load it if it's not loaded yet
        if (!CanSetupGun)
        {
            // Containers are looked up only while CanSetupGun is false; later passes reuse them.
            LoadGunContainers();
        }
        
        // Deadite bots ignore any received or assigned ids. BossAsh always gets gun 23 and melee
        // 35, and other Deadites get gun 34.
        if (IsDeadite)
        {

            if (DeaditeType == DeaditeType.BossAsh)
            {
                CurNetGun = 23;
                CurMeleeGunID = 35;
            }
            else
            {
                CurNetGun = 34;
            }
        }

        if (CurNetGun >= 0 && CanSetupGun)
        {
            bl_Gun cloned = Guns.Find(g => g.Is(WeaponType));
            bl_Gun clonedMelee = null;

            if (IsDeadite)
            {

                if (DeaditeType == DeaditeType.BossAsh)
                {
                    cloned = Guns.Find(g => g.GunID == CurNetGun);
                    clonedMelee = Guns.Find(g => g.GunID == CurMeleeGunID);
                }
                else
                {
                    cloned = Guns.Find(g => g.GunID == 34);
                }
            }

            if (cloned == null)
            {
                // With nothing cached, the prefab for CurNetGun is cloned under the left body
                // container for knives and the right one otherwise. skinPrefix is put on the
                // prefab only for the Instantiate call, so the clone inherits it, then cleared on
                // the prefab.
                bl_Gun gun = WeaponFactory.GetAIGun(CurNetGun).GetComponent<bl_Gun>();
                gun.localPlayer = false;
                gun.isAIGun = true;
                gun.skinPrefix = skinPrefix;
                cloned = Instantiate(gun,
                    gun.typeOfGun == bl_Gun.weaponType.Knife ? L_GunBodyContainer : R_GunBodyContainer, false) as bl_Gun;
                gun.skinPrefix = string.Empty;

                if (cloned != null)
                {
                    Transform cTransform = null;
                    Transform otherBody = null;
                    // Children whose names contain _L or _R are the two halves of a dual weapon;
                    // if several match, the last of each side wins.
                    for (int c = 0; c < cloned.transform.childCount; c++)
                    {
                        Transform ch = cloned.transform.GetChild(c);
                        if (ch.name.Contains("_L"))
                        {
                            otherBody = ch;
                        }
                        else if (ch.name.Contains("_R"))
                        {
                            cTransform = ch;
                        }
                    }


                    List<GunInitSettings> itemInitSettings;
                    // Weapon settings come from the PlayFab item data when available, else from
                    // WeaponFactory.
                    bool isPlayFabData = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Weapon", out itemInitSettings);
                    if (!isPlayFabData)
                    {
                        itemInitSettings = WeaponFactory.GetGunSettings();
                        isPlayFabData = itemInitSettings != null;
                    }

                    // SetUp gets a fresh WeaponState carrying only the gun and item ids. A missing
                    // entry only logs a warning and leaves the clone without SetUp.
                    var itemInfo = itemInitSettings.Find(x => x.GunID == CurNetGun);
                    if (itemInfo != null)
                    {
                        var ws = new WeaponState();
                        ws.GunID = CurNetGun;
                        ws.ItemID = itemInfo.ItemID;
                        cloned.SetUp(itemInfo, ws, HeatAnimator, false);
                    }
                    else
                    {
                        Debug.LogWarning("itemInitSettings = null");
                    }

                    // BossAsh also gets gun 3 as a hidden, disabled grenade beside the main gun,
                    // created once while grenade is null.
                    if (DeaditeType == DeaditeType.BossAsh)
                    {
                        if (grenade == null)
                        {
                            var grenade_go = WeaponFactory.GetGun(3);
                            if (grenade_go != null)
                            {
                                var grenadeClone = grenade_go.GetComponent<bl_Gun>();
                                grenade = Instantiate(grenadeClone, cloned.transform.parent, false) as bl_Gun;
                                grenade.Enabled = false;
                                grenade.gameObject.SetActive(false);
                                grenade.isAIGun = true;

                                itemInfo = itemInitSettings.Find(x => x.GunID == 3);
                                if (itemInfo != null)
                                {
                                    var ws = new WeaponState();
                                    ws.GunID = 3;
                                    ws.ItemID = itemInfo.ItemID;
                                    grenade.SetUp(itemInfo, ws, HeatAnimator, false);
                                }
                            }
                        }
                    }

                    // A gun with its own controller replaces the Animator's controller, with the
                    // customization passed in, and Rebind resets the Animator onto it.
                    if (cloned.AnimController(false) != null)
                    {
                        m_PlayerAnimation.Anim.runtimeAnimatorController = ((RuntimeAnimatorController)cloned.AnimController(false, customization));
                        m_PlayerAnimation.Anim.Rebind();
                    }

                    //setup the parts
                    if (cTransform == null && otherBody == null)
                    {
                        // A single-body weapon sends its parts to the left containers for a knife
                        // and the right ones otherwise. For a dual weapon, the left half moves to
                        // the left body container and each half feeds its own side's breechblock
                        // and magazine containers.
                        if (cloned.Is(bl_Gun.weaponType.Knife)) SetupGunParts(cloned.transform, L_GunBreechblockContainer, L_GunMagazineContainer);
                        else SetupGunParts(cloned.transform, R_GunBreechblockContainer, R_GunMagazineContainer);
                    }
                    else
                    {
                        if (otherBody != null) otherBody.SetParent(L_GunBodyContainer, false);

                        SetupGunParts(cTransform, R_GunBreechblockContainer, R_GunMagazineContainer);
                        SetupGunParts(otherBody, L_GunBreechblockContainer, L_GunMagazineContainer);
                    }

                    // Registered in Guns so the next pass can find it instead of instantiating
                    // again.
                    Guns.Add(cloned);
                }

                cloned.isAIGun = true;

                // The new clone becomes Gun and picks its fire sound from DeaditeType.
                Gun = cloned;
                Gun.SetupFireSound(DeaditeType);
            }

            // The melee weapon goes through the same clone, split, settings and parts steps for
            // CurMeleeGunID, where -1 means none. This runs after the main gun, so its controller,
            // set without the customization, is the one left on the Animator.
            if (clonedMelee == null && CurMeleeGunID != -1)
            {
                bl_Gun gun = WeaponFactory.GetAIGun(CurMeleeGunID).GetComponent<bl_Gun>();
                gun.localPlayer = false;
                gun.isAIGun = true;
                gun.skinPrefix = skinPrefix;
                clonedMelee = Instantiate(gun,
                    gun.typeOfGun == bl_Gun.weaponType.Knife ? L_GunBodyContainer : R_GunBodyContainer, false) as bl_Gun;
                gun.skinPrefix = string.Empty;

                if (clonedMelee != null)
                {
                    Transform cTransform = null;
                    Transform otherBody = null;
                    for (int c = 0; c < clonedMelee.transform.childCount; c++)
                    {
                        Transform ch = clonedMelee.transform.GetChild(c);
                        if (ch.name.Contains("_L"))
                        {
                            otherBody = ch;
                        }
                        else if (ch.name.Contains("_R"))
                        {
                            cTransform = ch;
                        }
                    }


                    List<GunInitSettings> itemInitSettings;
                    bool isPlayFabData = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Weapon", out itemInitSettings);
                    if (!isPlayFabData)
                    {
                        itemInitSettings = WeaponFactory.GetGunSettings();
                        isPlayFabData = itemInitSettings != null;
                    }

                    var itemInfo = itemInitSettings.Find(x => x.GunID == CurMeleeGunID);
                    if (itemInfo != null)
                    {
                        var ws = new WeaponState();
                        ws.GunID = CurMeleeGunID;
                        ws.ItemID = itemInfo.ItemID;
                        clonedMelee.SetUp(itemInfo, ws, HeatAnimator, false);
                    }
                    else
                    {
                        Debug.LogWarning("itemInitSettings = null");
                    }

                    if (clonedMelee.AnimController(false) != null)
                    {
                        m_PlayerAnimation.Anim.runtimeAnimatorController = ((RuntimeAnimatorController)clonedMelee.AnimController(false));
                        m_PlayerAnimation.Anim.Rebind();
                    }

                    //setup the parts
                    if (cTransform == null && otherBody == null)
                    {
                        if (clonedMelee.Is(bl_Gun.weaponType.Knife)) SetupGunParts(clonedMelee.transform, L_GunBreechblockContainer, L_GunMagazineContainer);
                        else SetupGunParts(clonedMelee.transform, R_GunBreechblockContainer, R_GunMagazineContainer);
                    }
                    else
                    {
                        if (otherBody != null) otherBody.SetParent(L_GunBodyContainer, false);

                        SetupGunParts(cTransform, R_GunBreechblockContainer, R_GunMagazineContainer);
                        SetupGunParts(otherBody, L_GunBreechblockContainer, L_GunMagazineContainer);
                    }

                    Guns.Add(clonedMelee);
                }

                clonedMelee.isAIGun = true;

                MeleeGun = clonedMelee;
            }

            // Trigger handling runs on every pass for a found or new clone. An Animator with no
            // controller takes the weapon's.
            if (cloned != null)
            {
                if (m_PlayerAnimation.Anim.runtimeAnimatorController == null)
                {
                    m_PlayerAnimation.Anim.runtimeAnimatorController = (RuntimeAnimatorController)cloned.AnimController(false);
                    m_PlayerAnimation.Anim.Rebind();
                }

                //check animation triggers
                if (cloned.Is(bl_Gun.weaponType.Launcher))
                {
                    // subGunUsed latches, so UseGranede fires once per launcher selection;
                    // switching to a non-melee weapon clears it.
                    if (subGunUsed == false)
                    {
                        subGunUsed = true;
                        m_PlayerAnimation.Anim.SetTrigger("UseGranede");
                    }
                }
                else if (cloned.Is(bl_Gun.weaponType.Knife))
                {
                    // For a knife, UseStab fires once when MeleeAttack starts and showKnifeTime
                    // takes KnifeSwitchTime. When meleeIsFinishing arrives, all melee flags reset
                    // and FinishStab fires.
                    if (MeleeAttack)
                    {
                        if (subGunUsed == false)
                        {
                            subGunUsed = true;
                            m_PlayerAnimation.Anim.SetTrigger("UseStab");
                            showKnifeTime = KnifeSwitchTime;
                        }

                        if (meleeIsFinishing)
                        {
                            subGunUsed = false;
                            meleeIsFinishing = false;
                            MeleeAttack = false;
                            m_PlayerAnimation.Anim.SetTrigger("FinishStab");
                        }
                    }
                }
                else
                {
                    if (subGunUsed)
                    {
                        // After a launcher or knife, if the upper-body layer still plays a state
                        // tagged melee, FinishStab ends it.
                        if (m_PlayerAnimation.Anim.GetCurrentAnimatorStateInfo(m_PlayerAnimation.Anim.GetLayerIndex("UpBodyLayer")).IsTag("melee"))
                            m_PlayerAnimation.Anim.SetTrigger("FinishStab");
                    }

                    subGunUsed = false;
                }
            }
        }
    }

    private void OnCharacterChanged(string name)
    {
        // Ignored while the object is inactive in the hierarchy. A new name does not clear a
        // cached HeatAnimator; it only affects the next search.
        if (gameObject.activeInHierarchy)
        {
            curCharacterName = name;
        }
    }


    private bl_GameManager _gameManager = null;
    private Animator _heatAnimator;
    /// <summary>
    /// On clients, this is set by the 0-to-1 edge of the streamed melee flag and cleared by
    /// SetupLocalGun when the attack finishes.
    /// </summary>
    public bool MeleeAttack;
    bool useGrenade;
    bool throwGrenade;
    bool useStab = false;
    /// <summary>
    /// Written on the master and streamed; PlayLocalAnim copies it into the animation each frame.
    /// </summary>
    public Vector3 velocity;

    /// <summary>
    /// Counters shared by the stats hashtable, SendStats and Respawn; deaths rises once per
    /// accepted Respawn.
    /// </summary>
    public int kills;
    public int deaths;
    public int assists;
    public int score;
    /// <summary>
    /// Guards Respawn against repeated calls while a respawn is pending.
    /// </summary>
    private bool respawming = false;
    public PhotonPlayer photonPlayer;
    private ExitGames.Client.Photon.Hashtable hashtable;

    //guns
    private bl_Gun grenade;
    private bl_Gun gun;
    private bl_Gun meleeGun;

    /// <summary>
    /// Starts as Pistol, which Awake replaces with Machinegun.
    /// </summary>
    bl_Gun.weaponType weaponType = bl_Gun.weaponType.Pistol;
    string weaponImage;
    /// <summary>
    /// Serialized and streamed as is, but applied only through the setter, the random methods or a
    /// received set. Because isCustomize starts false, an inspector value alone does not stop a
    /// random pass from replacing it.
    /// </summary>
    [SerializeField] private string customizationSet;
    private bool isCustomize = false;

    /// <summary>
    /// Fallback for KnifeSwitchTime when no melee gun exists; clients overwrite it from the stream.
    /// </summary>
    float knifeSwitchTime = 1f;

    [PunRPC] void SyncTargetAI(int view)
    {
        Transform targetR = FindPlayerRoot(view).transform;
    }


    [SerializeField] private UnitBehaviorInitializer _behaviorInitializer;

    public void RPCUseGrenade()
    {
        // AllBuffered keeps the call on the server, so players joining later also play the
        // trigger. The view id travels along and is checked on arrival.
        this.photonView.RPC("AIUseGrenade", PhotonTargets.AllBuffered, photonView.viewID);
    }

    [PunRPC]
    void AIUseGrenade(int viewID)
    {
        if (photonView.viewID == viewID)
        {
            m_PlayerAnimation.Anim.SetTrigger("UseGranede");
        }
    }

    /// <summary>
    /// Respawn a death AI bot
    /// </summary>
    public void Respawn(float t_time)
    {
        // A respawn already in progress swallows further calls, so one death is counted once.
        if (respawming) return;

        respawming = true;
        deaths++;
        // Deadite bots are handed to the DeaditeSpawnManager. respawming is cleared only by Wait,
        // which this path does not start, so later Respawn calls on this bot return early.
        if (this.IsDeadite)
        {
            if (GameManager != null)
            {
                GameManager.DeaditeSpawnManager.DeaditeDied(this);
            }
        }
        else
        {
            // Other bots wait t_time seconds in Wait before the game manager respawns them.
            StartCoroutine(Wait(t_time));
        }
    }

    IEnumerator Wait(float t_time)
    {
        yield return new WaitForSeconds(t_time);

        if (GameManager != null)
        {
            GameManager.RespawnBot(this.gameObject);
        }
        // Cleared even when no game manager exists, so the bot can die again.
        respawming = false;
    }


    /// <summary>
    /// -1 makes Awake derive a level from the room's MasterLevel.
    /// </summary>
    public int level = -1;
    /// <summary>
    /// Nick name of the bot's PhotonPlayer; UpdatePhotonPlayer rebuilds the player whenever the two
    /// differ.
    /// </summary>
    public string aiName = "AI";

}
