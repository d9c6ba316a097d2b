/*
 * Prepares a bot's AI behavior tree. On the master client it takes a tree from the TreesController
 * singleton, parents it under this object, and fills a BehaviorDataHolder. The holder gets the
 * unit's sibling components from the transform root, patrol and wall points, weapon and attack
 * flags, and damage coefficients read from remote settings and PlayFab statistics. It is then
 * passed to the tree as the "DataHolder" variable. Other clients only nudge their transform toward
 * a corrected pose once in Awake. When AISync's customization reports a character change, the
 * holder is rebuilt and pushed to the tree again.
 */
using BehaviorDesigner.Runtime;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using EvmeTra.Game;
using EvmeTra.Behavior;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;

public class UnitBehaviorInitializer : MonoBehaviour {

    /// <summary>
    /// On the master client Awake overwrites this with a tree taken from TreesController.
    /// </summary>
    [SerializeField] public BehaviorTree _behaviorTree;
    /// <summary>
    /// When left empty, SetDataHolder fills this and the wall point from TreesController.
    /// </summary>
    [SerializeField] private PatrolPath _patrolPath;
    [SerializeField] private WallPoint _wallPoint;

    [SerializeField] bl_PlayerMovement _controller;
    [SerializeField] private bl_PlayerAnimator _animator;
    [SerializeField] private bl_AISync _aiSync;
    [SerializeField] private UnityEngine.AI.NavMeshAgent _agent;
    /// <summary>
    /// Copied into MovementSettings.CanMove each time SetDataHolder runs.
    /// </summary>
    [SerializeField] private bool canMove = true;

    private bl_GameManager _gameManager;
    private bl_PlayerDamageManager _damageManager;
    /// <summary>
    /// Created once on the first SetDataHolder call and then reused, so later calls overwrite
    /// fields on the same instance the tree already holds.
    /// </summary>
    private BehaviorDataHolder dataHolder;

    /// <summary>
    /// The non-master branch of Awake moves toward this pose and correctPlayerRot.
    /// </summary>
    public Vector3 correctPlayerPos = Vector3.zero;
    public Quaternion correctPlayerRot = Quaternion.identity;

    /// <summary>
    /// Each component getter searches transform.root only while its field is null and then caches
    /// the result; the setter replaces the cached value.
    /// </summary>
    public bl_PlayerMovement Controller {
        get {
            if (_controller == null) {
                _controller = transform.root.GetComponent<bl_PlayerMovement>();
            }
            return _controller;
        }
        set {
            _controller = value;
        }
    }
    public bl_PlayerAnimator Animator {
        get {
            if (_animator == null) {
                _animator = transform.root.GetComponent<bl_PlayerAnimator>();
            }
            return _animator;
        }
        set {
            _animator = value;
        }
    }
    public bl_AISync AISync {
        get {
            if (_aiSync == null) {
                _aiSync = transform.root.GetComponent<bl_AISync>();
            }
            return _aiSync;
        }
        set {
            _aiSync = value;
        }
    }
    public UnityEngine.AI.NavMeshAgent Agent {
        get {
            if (_agent == null && transform != null && transform.root != null) {
                _agent = transform.root.GetComponent<UnityEngine.AI.NavMeshAgent>();
            }
            return _agent;
        }
        set {
            _agent = value;
        }
    }
    public bl_PlayerDamageManager DamageManager {
        get {
            if (_damageManager == null) {
                _damageManager = transform.root.GetComponent<bl_PlayerDamageManager>();
            }
            return _damageManager;
        }
        set {
            _damageManager = value;
        }
    }
    /// <summary>
    /// Cached after the first call to bl_UtilityHelper.GetGameManager; RoomMenu below depends on
    /// this getter.
    /// </summary>
    public bl_GameManager GameManager {
        get {
            if (gameManager == null) {
                gameManager = bl_UtilityHelper.GetGameManager;
            }
            return gameManager;
        }
    }

    private bl_GameManager gameManager;

    public bl_RoomMenu RoomMenu {
        get {
            if (roomMenu == null) {
                roomMenu = GameManager.GetComponent<bl_RoomMenu>();
            }
            return roomMenu;
        }
    }
    private bl_RoomMenu roomMenu;

    /// <summary>
    /// After the first non-null read from AISync.Gun, the getter keeps returning the cached gun
    /// until the setter assigns another.
    /// </summary>
    public bl_Gun Gun {
        get {
            if (gun == null) {
                gun = AISync.Gun;
            }
            return gun;
        }
        set {
            gun = value;
        }
    }

    public bl_Gun MeleeGun {
        get {
            if (meleeGun == null) {
                meleeGun = AISync.MeleeGun;
            }
            return meleeGun;
        }
        set {
            meleeGun = value;
        }
    }
    private bl_Gun gun;
    private bl_Gun meleeGun;



    protected virtual void Awake() {

        // Only the master client builds and drives the tree.
        if (PhotonNetwork.isMasterClient) {

            _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetBehaviorTree();

            // If no tree is available, the whole unit is deactivated and SetDataHolder is skipped.
            if (_behaviorTree == null) {
                gameObject.SetActive(false);
                return;
            }

            // Parenting keeps the tree with this unit; its local position is copied from this
            // object's local position.
            _behaviorTree.gameObject.transform.parent = gameObject.transform;
            _behaviorTree.gameObject.transform.localPosition = gameObject.transform.localPosition;

        } else {
            // Runs a single time, not per frame: at 60 fps the factor is about 0.0167 * 7 ≈ 0.12,
            // so the unit covers roughly 12% of the gap.
            transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * 7.0f);
            transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 7.0f);
        }

        // Called on every client, but SetDataHolder does nothing unless this is the master client.
        SetDataHolder();

    }

    public virtual void SetDataHolder() {

        if (PhotonNetwork.isMasterClient) {

            // Covers calls from OnCharacterChanged, where Awake's fetch may not have happened.
            if (_behaviorTree == null) {
                _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetBehaviorTree();
                _behaviorTree.gameObject.transform.parent = gameObject.transform;
                _behaviorTree.gameObject.transform.localPosition = gameObject.transform.localPosition;
            }


            if (dataHolder == null)
            {
                dataHolder = new BehaviorDataHolder();
            }

            if (_patrolPath == null)
            {
                _patrolPath = DontDestroyMonoSingleton<TreesController>.Instance.PatrolPath;
            }
            if (_wallPoint == null)
            {
                _wallPoint = DontDestroyMonoSingleton<TreesController>.Instance.WallPoint;
            }

            // With a patrol path the bot follows it; without one it is told to patrol randomly.
            if (_patrolPath != null)
            {
                dataHolder.Me.MovementSettings.PatrolPath = _patrolPath;
                dataHolder.Me.MovementSettings.RandomPatrol = false;
            }
            else
            {
                dataHolder.Me.MovementSettings.RandomPatrol = true;
            }

            if (_wallPoint != null)
            {
                dataHolder.Me.MovementSettings.WallPoint = _wallPoint;
            }

            dataHolder.Me.MovementSettings.CanMove = canMove;

            // Both attack styles and shooting are enabled on every call, whatever was set before.
            dataHolder.Me.AttackSettings.IsRangeAttacker = true;

            dataHolder.Me.AttackSettings.IsMeleeAttacker = true;

            dataHolder.Me.AttackSettings.CanShoot = true;

            // A pistol is swapped for a machine gun; every other weapon type is kept.
            if (dataHolder.Me.WeaponType == bl_Gun.weaponType.Pistol)
                dataHolder.Me.WeaponType = bl_Gun.weaponType.Machinegun;

            dataHolder.Me.Controller = Controller;
            dataHolder.Me.Agent = Agent;
            dataHolder.Me.Animator = Animator;

            // AISync receives the same weapon type the holder uses.
            AISync.WeaponType = dataHolder.Me.WeaponType;
            dataHolder.Me.AISync = AISync;
            dataHolder.Me.DamageManager = DamageManager;
            dataHolder.Me.GameManager = GameManager;
            dataHolder.Me.RoomMenu = RoomMenu;
            dataHolder.Me.Gun = Gun;

            // Without a melee gun, any value already in the holder stays.
            if (MeleeGun != null) {
                dataHolder.Me.MeleeGun = MeleeGun;
            }

            dataHolder.Me.Root = this.transform.root;

            // Unity RemoteSettings value, with 1.0 as the default.
            float botVsBotDmgCoef = RemoteSettings.GetFloat("BotVsBotDmgCoef", 1.0f);
            dataHolder.Me.BotVsBotDmgCoef = botVsBotDmgCoef;

            PlayFabManager manager = DontDestroyMonoSingleton<PlayFabManager>.Instance;
            // Stays 1.0 when PlayFab has no PlayerSettings loaded.
            float remoteDmgCoef = 1.0f;
            float defaultRemoteDmgCoef = 1.0f;
            if (manager.PlayerSettings != null) {
                int NumOfWins = manager.GetStatistics("NumOfWins");
                int NumOfBattles = manager.GetStatistics("NumOfBattles");
                int CurrentLevel = manager.PlayerSettings.Progress.CurrentLevel;
                int FirstChangeThreshold = RemoteSettings.GetInt("LossesBeforeFirstDamageReduction", 0);
                int SecondChangeThreshold = RemoteSettings.GetInt("LossesBeforeSecondDamageReduction", 1);
                int LastChangeThreshold = RemoteSettings.GetInt("LossesBeforeLastDamageReduction", 2);
                // Players with no wins get a damage step tied to their battle count. With the
                // default thresholds 0, 1 and 2: 0 battles gives MidDamage, 1 gives LowDamage, 2
                // gives LowestDamage, and 3 or more gives 1.0. The checks are separate ifs, so if
                // two thresholds are equal, the later key wins.
                if (NumOfWins == 0) {
                    remoteDmgCoef = defaultRemoteDmgCoef;
                    if (NumOfBattles == FirstChangeThreshold) {
                        remoteDmgCoef = RemoteSettings.GetFloat("MidDamage", defaultRemoteDmgCoef);
                    }
                    if (NumOfBattles == SecondChangeThreshold) {
                        remoteDmgCoef = RemoteSettings.GetFloat("LowDamage", defaultRemoteDmgCoef);
                    }
                    if (NumOfBattles == LastChangeThreshold) {
                        remoteDmgCoef = RemoteSettings.GetFloat("LowestDamage", defaultRemoteDmgCoef);
                    }
                } else {
                    // Once a player has won, the choice depends on level: up to 2 gives
                    // HighDamage, exactly 4 gives HigherDamage, and 3 or 5 and above give
                    // MaxDamage.
                    if (CurrentLevel <= 2) {
                        remoteDmgCoef = RemoteSettings.GetFloat("HighDamage", defaultRemoteDmgCoef);
                    } else if (CurrentLevel == 4) {
                        remoteDmgCoef = RemoteSettings.GetFloat("HigherDamage", defaultRemoteDmgCoef);
                    } else {
                        remoteDmgCoef = RemoteSettings.GetFloat("MaxDamage", defaultRemoteDmgCoef);
                    }
                }
            }
            dataHolder.Me.AttackSettings.RemoteDmgCoef = remoteDmgCoef;

            // Must follow the Gun assignment above, because the range is taken from
            // dataHolder.Me.Gun.
            SetAtackRange();

            // The tree reads all bot settings from this variable.
            _behaviorTree.SetVariableValue("DataHolder", dataHolder);

        }
    }

    /// <summary>
    /// Needs dataHolder to exist, so it must be called on the master client after SetDataHolder.
    /// </summary>
    public virtual void SetDeaditeSettings() {
        dataHolder.Me.AttackSettings.LookRange = 250.0f;
    }

    /// <summary>
    /// Sets the engage distance to 10 units less than the gun's range, so a range of 100 gives 90.
    /// With no gun, the previous value stays.
    /// </summary>
    protected void SetAtackRange() {

        if (dataHolder.Me.Gun != null) {
            dataHolder.Me.AttackSettings.StartAtackRange = dataHolder.Me.Gun.range - 10;
        }

    }
    void Start() {

    }

    void OnEnable() {

        AISync.customization.OnCharacterChanged += OnCharacterChanged;

    }

    /// <summary>
    /// Checks that AISync and its customization still exist before unsubscribing.
    /// </summary>
    void OnDisable() {

        if (AISync != null && AISync.customization != null) {
            AISync.customization.OnCharacterChanged -= OnCharacterChanged;
        }
    }

    /// <summary>
    /// SetDataHolder rebuilds the holder. The gun and attack range are then set again and the
    /// holder re-sent. On non-master clients dataHolder stays null, so only the SetDataHolder call
    /// runs, and it does nothing.
    /// </summary>
    void OnCharacterChanged(string name) {

        SetDataHolder();

        if (dataHolder !=null )
        {
            dataHolder.Me.Gun = Gun;

            SetAtackRange();
            _behaviorTree.SetVariableValue("DataHolder", dataHolder);

        }

    }

}
