using System;
using EvmeTra.Game.Player;
using UnityEngine;

/// <summary>
/// Keeps a player's or bot's copies in step over the network. The owner sends its transform, name,
/// team and weapon state; the copies on other clients follow what they receive. It also holds the
/// character's hand containers (right and left: gun body, breechblock, magazine) that the weapon
/// models are mounted in, and skins them. A bot's sync (bl_AISync) reads its identity from the
/// data the game manager spawned it with.
/// </summary>
public class bl_PlayerSync : bl_PhotonHelper
{
    /// <summary>Sends one transform value (position, rotation or scale); a copy keeps the last one
    /// received.</summary>
    public class TransformValueControl
    {
        public object Received;

        public void OnPhotonSerializeView(object current, PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(current);
            }
            else if (stream.currentItem < stream.Count)
            {
                Received = stream.ReceiveNext();
            }
        }
    }

    /// <summary>How a copy follows the received position.</summary>
    public class PositionModel
    {
        public float LerpSpeed = 10f;
        public bool DrawErrorGizmo;
    }

    /// <summary>Seconds an enemy stays on the minimap after it fires.</summary>
    private const float MiniMapShowTime = 3f;

    public bl_PlayerAnimator m_PlayerAnimation;
    public Customization customization;
    /// <summary>The head (aim) target whose place and turn are sent to the copies.</summary>
    public Transform HeatTarget;

    [NonSerialized] public Transform R_GunBodyContainer;
    [NonSerialized] public Transform R_GunBreechblockContainer;
    [NonSerialized] public Transform R_GunMagazineContainer;
    [NonSerialized] public Transform L_GunBodyContainer;
    [NonSerialized] public Transform L_GunBreechblockContainer;
    [NonSerialized] public Transform L_GunMagazineContainer;
    protected string R_GunBodyContainerName = "additional_facilities_test_R";
    protected string R_GunBreechblockContainerName = "breechblock_test_R";
    protected string R_GunMagazineContainerName = "magazine_test_R";
    protected string L_GunBodyContainerName = "additional_facilities_test_L";
    protected string L_GunBreechblockContainerName = "breechblock_test_L";
    protected string L_GunMagazineContainerName = "magazine_test_L";
    protected bool gunContainersLoaded;

    /// <summary>Team name as the copies know it.</summary>
    [HideInInspector] public string RemoteTeam = string.Empty;
    /// <summary>"Firing", "Aimed" or "Reloading".</summary>
    [HideInInspector] public string WeaponState = string.Empty;
    [HideInInspector] public string RemotePlayerName = string.Empty;
    [HideInInspector] public Vector3 HeadPos;
    [HideInInspector] public Quaternion HeadRot = Quaternion.identity;
    [HideInInspector] public bool grounded = true;
    /// <summary>The gun in hand, the one before it, and the melee weapon (-1: none).</summary>
    [HideInInspector] public int CurNetGun = -1;
    [HideInInspector] public int LastNetGun = -1;
    [HideInInspector] public int CurMeleeGunID = -1;
    [HideInInspector] public string skinPrefix = string.Empty;
    [HideInInspector] public string sawSkinPrefix = string.Empty;

    protected bool sawSkinPrefixSent;
    protected int spentBullets;
    protected bool reloaded;
    protected bool subGunUsed;
    protected bool meleeIsFinishing;
    protected bool grenadeIsThrown;
    protected float showKnifeTime;
    protected bool m_ReceivedNetworkUpdate;

    protected TransformValueControl m_PositionControl = new TransformValueControl();
    protected TransformValueControl m_RotationControl = new TransformValueControl();
    protected TransformValueControl m_ScaleControl = new TransformValueControl();
    protected PositionModel m_PositionModel = new PositionModel();

    private Team _team = Team.None;
    private float _miniMapHideTime;
    private GameObject _miniMapItem;

    public Team Team
    {
        get { return _team; }
    }

    public bool IsDeadite
    {
        get { return _team == Team.Deadites; }
    }

    /// <summary>The gun containers are found (a new character model drops them).</summary>
    protected bool CanSetupGun
    {
        get { return R_GunBodyContainer != null && L_GunBodyContainer != null; }
    }

    /// <summary>The character's Animator has a controller to play.</summary>
    protected bool ValidAnim
    {
        get { return m_PlayerAnimation != null && m_PlayerAnimation.Anim != null && m_PlayerAnimation.Anim.runtimeAnimatorController != null; }
    }

    protected virtual void Awake()
    {
        if (m_PlayerAnimation == null) m_PlayerAnimation = GetComponent<bl_PlayerAnimator>();
        if (customization == null) customization = GetComponentInChildren<Customization>(true);
        ReadSpawnData();
        if (!IsAI)
        {
            // A player's hands are in its character model, found again whenever the model changes.
            LoadGunContainers();
            if (customization != null) customization.OnCharacterChanged += name => LoadGunContainers();
        }
    }

    /// <summary>
    /// A bot's identity from its spawn data, in the game manager's order: "Bot", name, settings
    /// index, team, deaths, kills, assists, score, kill sign, kill sign colour, customization,
    /// deadite level, deadite type. Awake reads all but the score, OnPhotonInstantiate the score.
    /// </summary>
    private void ReadSpawnData(bool score = false)
    {
        object[] data = photonView.instantiationData;
        var bot = this as bl_AISync;
        if (bot == null || data == null || data.Length < 13 || (data[0] as string) != "Bot")
        {
            return;
        }
        if (score)
        {
            bot.score = (int)data[7];
            return;
        }
        bot.aiName = (string)data[1];
        _team = (Team)Convert.ToInt32(data[3]);
        bot.deaths = (int)data[4];
        bot.kills = (int)data[5];
        bot.assists = (int)data[6];
        bot.killSignKey = (string)data[8];
        bot.killSignColorKey = (string)data[9];
        bot.DeaditeLevel = (int)data[11];
        bot.DeaditeType = (DeaditeType)Convert.ToInt32(data[12]);
        bot.CustomizationSet = (string)data[10];
    }

    /// <summary>A bot takes its handed-on score once instantiated, as bl_AISync.Awake starts it
    /// at 0 after Awake has read the rest.</summary>
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        ReadSpawnData(true);
    }

    public virtual void Update()
    {
        if (showKnifeTime > 0f) showKnifeTime -= Time.deltaTime;
        if (_miniMapItem != null && Time.time >= _miniMapHideTime)
        {
            _miniMapItem.SetActive(false);
            _miniMapItem = null;
        }
        if (!IsAI)
        {
            if (isMine) RemoteTeam = myTeam;
            Team team;
            if (Enum.TryParse(RemoteTeam, out team)) _team = team;
        }
        if (isMine || !m_ReceivedNetworkUpdate)
        {
            return;
        }

        float follow = Mathf.Clamp01(Time.deltaTime * m_PositionModel.LerpSpeed);
        if (m_PositionControl.Received is Vector3) transform.position = Vector3.Lerp(transform.position, (Vector3)m_PositionControl.Received, follow);
        if (m_RotationControl.Received is Quaternion) transform.rotation = Quaternion.Slerp(transform.rotation, (Quaternion)m_RotationControl.Received, follow);
        if (m_ScaleControl.Received is Vector3) transform.localScale = (Vector3)m_ScaleControl.Received;
        if (HeatTarget != null)
        {
            HeatTarget.position = Vector3.Lerp(HeatTarget.position, HeadPos, follow);
            HeatTarget.rotation = Quaternion.Slerp(HeatTarget.rotation, HeadRot, follow);
        }
        if (!string.IsNullOrEmpty(RemotePlayerName))
        {
            gameObject.name = RemotePlayerName;
        }
    }

    /// <summary>The owner writes its transform, name, team, weapon state and ground contact; a
    /// copy reads them in the same order.</summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        m_PositionControl.OnPhotonSerializeView(transform.position, stream, info);
        m_RotationControl.OnPhotonSerializeView(transform.rotation, stream, info);
        m_ScaleControl.OnPhotonSerializeView(transform.localScale, stream, info);
        if (stream.isWriting)
        {
            stream.SendNext(gameObject.name);
            stream.SendNext(RemoteTeam);
            stream.SendNext(WeaponState);
            stream.SendNext(grounded);
        }
        else if (stream.currentItem < stream.Count)
        {
            RemotePlayerName = (string)stream.ReceiveNext();
            RemoteTeam = (string)stream.ReceiveNext();
            WeaponState = (string)stream.ReceiveNext();
            grounded = (bool)stream.ReceiveNext();
            m_ReceivedNetworkUpdate = true;
        }
    }

    /// <summary>Draws (in the scene view) how far this copy is from where its owner last said it is.</summary>
    protected void DoDrawEstimatedPositionError()
    {
        if (m_PositionControl.Received is Vector3)
        {
            Debug.DrawLine(transform.position, (Vector3)m_PositionControl.Received, Color.red);
        }
    }

    /// <summary>A shot fired by the owner, shown on this copy.</summary>
    [PunRPC]
    protected virtual void FireSync(string m_type, float m_spread, Vector3 pos, Quaternion rot)
    {
        ShowMiniMapEnemyItem();
    }

    /// <summary>Shows the character's minimap marker for a moment, since it gave itself away by
    /// firing.</summary>
    protected void ShowMiniMapEnemyItem()
    {
        MiniMapMarker marker = GetComponentInChildren<MiniMapMarker>(true);
        if (marker == null || marker.gameObject == gameObject)
        {
            return;
        }
        _miniMapItem = marker.gameObject;
        _miniMapItem.SetActive(true);
        _miniMapHideTime = Time.time + MiniMapShowTime;
    }

    /// <summary>Looks up the hand containers in the character by their names.</summary>
    protected void LoadGunContainers()
    {
        R_GunBodyContainer = transform.FindDeepChild(R_GunBodyContainerName);
        R_GunBreechblockContainer = transform.FindDeepChild(R_GunBreechblockContainerName);
        R_GunMagazineContainer = transform.FindDeepChild(R_GunMagazineContainerName);
        L_GunBodyContainer = transform.FindDeepChild(L_GunBodyContainerName);
        L_GunBreechblockContainer = transform.FindDeepChild(L_GunBreechblockContainerName);
        L_GunMagazineContainer = transform.FindDeepChild(L_GunMagazineContainerName);
        gunContainersLoaded = CanSetupGun;
    }

    /// <summary>Moves a weapon model's breechblock and magazine (its children named so) into the
    /// hand's containers, where the hand's bones move them.</summary>
    public void SetupGunParts(Transform gunBody, Transform breechblockContainer, Transform magazineContainer)
    {
        if (gunBody == null)
        {
            return;
        }
        foreach (Transform part in gunBody.GetComponentsInChildren<Transform>(true))
        {
            string partName = part.name.ToLowerInvariant();
            Transform container = partName.Contains("breechblock") ? breechblockContainer : partName.Contains("magazine") ? magazineContainer : null;
            if (container != null && part != gunBody)
            {
                part.SetParent(container, false);
                part.localPosition = Vector3.zero;
                part.localRotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Dresses the weapon models in the hands in a skin: each material named "name" (or
    /// "name_skin...") becomes "name" + skinPrefix from Materials/Weapons/gunType/, where there is
    /// one.
    /// </summary>
    public void ChangeSkin(string skin, string gunType)
    {
        foreach (Transform container in new[] { R_GunBodyContainer, R_GunBreechblockContainer, R_GunMagazineContainer, L_GunBodyContainer, L_GunBreechblockContainer, L_GunMagazineContainer })
        {
            if (container == null) continue;
            foreach (Renderer renderer in container.GetComponentsInChildren<Renderer>(true))
            {
                string materialName = renderer.material.name.Replace(" (Instance)", string.Empty);
                int cut = materialName.IndexOf("_skin", StringComparison.Ordinal);
                Material material = Resources.Load<Material>("Materials/Weapons/" + gunType + "/" + (cut >= 0 ? materialName.Substring(0, cut) : materialName) + skin);
                if (material != null)
                {
                    renderer.material = material;
                }
            }
        }
        skinPrefix = skin;
    }
}
