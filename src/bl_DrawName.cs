/*
 * Keeps a floating name label for another player or AI on the name canvas. Each frame Update
 * decides whether the label may exist, its colour and visibility, then projects this object's
 * position through the player camera onto the canvas. The label is instantiated lazily from the
 * prefab held by the PlayerNames component under the game manager, and destroyed when this
 * component is disabled or destroyed. Teammates' labels show whenever in front of the camera;
 * others only when in range of our current gun and named by it as the player on sight.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Set the position of the player name on UI Text
/// </summary>
public class bl_DrawName : MonoBehaviour {

    #region Public members
    /// <summary>
    /// Supplies the name, team and sync components that identify the tracked character; Start and
    /// Update use it without a null check, so it must be assigned.
    /// </summary>
    [SerializeField] private Transform rootObject;
    #endregion

    #region Private members
    string m_PlayerName = string.Empty;
    private RectTransform canvasRect;
    private Text _playerName;
    private bl_GunManager gunManager;
    private bl_GameManager gameManager;
    private bl_AISync syncAI;
    bool showAlways = false;
    private bl_PlayerSync playerSync;
    private Transform transformObj;
    #endregion

    #region Optimization
    /// <summary>
    /// Cache for CurrentGunRange: the last raw gun range seen and its square.
    /// </summary>
    float oldrange = 0;
    float currange = 0;
    #endregion

    void Awake()
    {
        transformObj = this.transform;
    }

    void Start()
    {
        gameManager = bl_UtilityHelper.GetGameManager;
        syncAI = rootObject.GetComponent<bl_AISync>();
    }

    /// <summary>
    /// Acts only when names are allowed and both the canvas RectTransform and the prefab exist; any
    /// older label is destroyed first so one component never owns two. Clearing m_PlayerName makes
    /// Update write the text onto the new label.
    /// </summary>
    void CreatePlayerName()
    {
        if (gameManager != null && gameManager.CanDrawNames)
        {
            PlayerNames nameTarget = gameManager.GetComponentInChildren<PlayerNames>();
            if (nameTarget != null)
            {
                canvasRect = nameTarget.GetComponent<RectTransform>();
                if (canvasRect != null && nameTarget.playerNamePrefab != null)
                {
                    if (_playerName != null)
                    {
                        Destroy(_playerName.gameObject);
                    }
                    _playerName = Instantiate(nameTarget.playerNamePrefab, canvasRect) as Text;
                    _playerName.text = string.Empty;
                    m_PlayerName = string.Empty;
                    _playerName.color = ColorKeys.MineColor;
                    playerSync = rootObject.GetComponent<bl_PlayerSync>();
                }
            }
        }
    }

    void OnDisable()
    {
        DestroyName();
    }

    public void OnDestroy()
    {
        DestroyName();
    }

    /// <summary>
    /// The reference is not cleared, but Unity reports a destroyed object as null, so Update
    /// recreates the label after the component is enabled again.
    /// </summary>
    public void DestroyName()
    {
        if (_playerName != null)
        {
            Destroy(_playerName.gameObject);
        }
    }

    /// <summary>
    /// Returns the squared range so it can be compared with sqrMagnitude without a square root; it
    /// is recomputed only when the range changes, e.g. range 50 gives 2500.
    /// </summary>
    float CurrentGunRange()
    {
        if (oldrange != gunManager.CurrentGun.range)
        {
            currange = (gunManager.CurrentGun.range * gunManager.CurrentGun.range);
            oldrange = gunManager.CurrentGun.range;
        }
        return currange;
    }

    void Update () {
        if (syncAI != null && syncAI.IsDeadite) { return; }
        if (gameManager != null && !gameManager.CanDrawNames) { return; }
        // A root carrying the local player's own network name has its label hidden, so we never
        // see our own name.
        if (rootObject.name == PhotonNetwork.playerName) {
            if (_playerName != null) {
                _playerName.gameObject.SetActive(false);
            }
            return;
        }

        if (gunManager == null && gameManager != null && gameManager.OurPlayer != null) {
            gunManager = gameManager.OurPlayer.GetComponentInChildren<bl_GunManager>();
        }

        // Retried every frame until the canvas, label and player sync are all present.
        if (canvasRect == null || _playerName == null || playerSync == null) {
            CreatePlayerName();
        }

        if (CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<EvmeTra.App.AppController>.Instance.PlayerCamera == null || gunManager == null || gunManager.CurrentGun == null || canvasRect == null || _playerName == null || playerSync == null) {
            if (_playerName != null) {
                _playerName.gameObject.SetActive(false);
            }
            return;
        }

        string remoteTeam = playerSync.RemoteTeam;
        string curTeam = gameManager.GetTeam(PhotonNetwork.player);

        if(syncAI != null) {
            remoteTeam = syncAI.Team.ToString();
        }

        // In FFA showAlways is not reassigned here and keeps its previous value, false by default,
        // so everyone gets the enemy colour and visibility rules.
        if(gameManager.GetGameMode != GameMode.FFA) {
            showAlways = (remoteTeam == curTeam);
        }

        //set color
        if (showAlways) {
            _playerName.color = ColorKeys.MyTeamColor;
        } else {
            _playerName.color = ColorKeys.OtherTeamColor;
        }

        // Viewport x and y run from 0 to 1 across the screen and z is positive only in front of
        // the camera; the z > 0 checks below read it from the label's position.
        Vector3 worldpos = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<EvmeTra.App.AppController>.Instance.PlayerCamera.WorldToViewportPoint(transformObj.position);
        _playerName.transform.position = worldpos;

        //calculate the position
        Vector2 ViewportPosition = (Vector2)worldpos;
        // Maps viewport 0..1 to offsets of half the canvas size either way: (0.75, 0.5) on an 800
        // x 600 canvas gives (600 - 400, 300 - 300) = (200, 0).
        Vector2 WorldObject_ScreenPosition = new Vector2(ViewportPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                                                         ViewportPosition.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
        _playerName.rectTransform.anchoredPosition = WorldObject_ScreenPosition;

        //calculate distange
        Vector3 disPos = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<EvmeTra.App.AppController>.Instance.PlayerCamera.transform.position - transformObj.position;
        float dis = disPos.sqrMagnitude;
        // Both sides are squared: at 40 units with gun range 50, 1600 < 2500, so the target counts
        // as in range.
        bool inFrontAndInRange = _playerName.rectTransform.position.z > 0 && dis < CurrentGunRange();
        if (showAlways) {
            _playerName.gameObject.SetActive((_playerName.rectTransform.position.z > 0));
        }
        else {
            // A non-teammate must be in front, in range and the one our current gun reports as on
            // sight.
            _playerName.gameObject.SetActive(inFrontAndInRange && (gunManager.CurrentGun.PlayerOnSight == rootObject.name));
        }

        //Update name
        if (_playerName.gameObject.activeSelf && m_PlayerName != rootObject.name) 
        {
            m_PlayerName = rootObject.name;
            if (syncAI != null && syncAI.IsDeadite) {
                _playerName.text = syncAI.DeaditeName;
            } else {
                _playerName.text = rootObject.name;
            }
        }
    }
}
