/*
 * Drives the crosshair UI each frame. Update waits until the game manager, our player's gun
 * manager, its current gun and the movement component can all be found. It then switches the
 * crosshair root on or off, optionally pulls it toward an externally set Target on screen, and
 * writes spread, redness and alpha into the view. HideAim and ShowAim set a flag that Active reads
 * on the next frame.
 */
using System;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using EvmeTra.UI.Game.Common;

public class bl_Crosshair : MonoBehaviour
{
    [SerializeField]
    private GameObject playerNames;
    [SerializeField]
    private CrossHairController _crossRoot;

    public float maxDistance = 80; //maximum distance of the cross on screen from the center
    [Range(0.1f, 30f)]
    public float movementScale = 1; //multiplier of movement of crosshair
    public float FadeSpeed = 8;

    private float alpha = 1;
    private Transform target;
    private bl_GameManager GManager;
    bl_RoomMenu roomMenu;
    bl_GunManager gunManager;
    bool isHumanoid = false;
    bl_PlayerDamageManager targetDamageManager;

    Vector3 dirFire;
    Transform canvasTransform;
    bool needToHide = false;

    public bool IsHumanoid
    {
        set
        {
            isHumanoid = value;
        }
    }

    public bl_PlayerDamageManager TargetDamageManager
    {
        get { return targetDamageManager; }
    }

    public Transform Target
    {
        get
        {
            if (target != null && target.Equals(null))
            {
                Target = null;
            }

            return target;
        }
        set
        {
            // Clearing the target also resets isHumanoid and the damage manager. A non-null target
            // only looks up the damage manager on its root; isHumanoid must be set separately
            // through IsHumanoid.
            target = value;
            if (target == null)
            {
                isHumanoid = false;
                targetDamageManager = null;
            }
            else
            {
                targetDamageManager = target.transform.root.GetComponent<bl_PlayerDamageManager>();                
            }
        }
    }

    public Vector3 DirFire
    {
        get { return dirFire; }
        set { dirFire = value; }
    }

    /// <summary>
    /// Non-humanoid targets never count as dead. A humanoid whose root has no
    /// bl_PlayerDamageManager counts as dead, so AutoAim drops it.
    /// </summary>
    bool targetIsDead
    {
        get
        {
            if (!isHumanoid)
            {
                return false;
            }

            return targetDamageManager == null || targetDamageManager.IsDead;
        }
    }

    public CrossHairController CrossRoot
    {
        get
        {
            return _crossRoot;
        }
    }

    void Start()
    {
        // Walks up from the crosshair's parent to the first ancestor with a Canvas. If there is
        // none, canvasTransform stays null and AutoAim always resets the crosshair.
        canvasTransform = _crossRoot.transform.parent;
        while (canvasTransform != null && canvasTransform.GetComponent<Canvas>() == null)
        {
            canvasTransform = canvasTransform.parent;
        }
        // Both components are expected on this same GameObject; Update does nothing while GManager
        // is null.
        GManager = GetComponent<bl_GameManager>();
        roomMenu = GetComponent<bl_RoomMenu>();
    }

    void Active()
    {
        bool havemenu = roomMenu != null && roomMenu.IsFinish;
        // Launchers and knives never show the crosshair. It is also hidden when the player is
        // dead, after HideAim, once the room menu reports IsFinish, or while the gun is not
        // activated.
        bool isLauncher = CurrentGun.typeOfGun == bl_Gun.weaponType.Launcher || CurrentGun.typeOfGun == bl_Gun.weaponType.Knife;
        bool active = (bl_GameManager.isAlive && !isLauncher && !needToHide && !havemenu && GunManager.GunActivated);
        _crossRoot.gameObject.SetActive(active);
    }

    void AutoAim()
    {
        // The default aim point is the screen centre; the integer halves truncate on odd sizes.
        Vector3 center = new Vector3(Screen.width / 2, Screen.height / 2);

        if (Target != null && canvasTransform != null && AppController.Instance.PlayerCamera != null && !targetIsDead)
        {
            Vector2 screenPos;
            bl_AISync aiTarget = Target.root.GetComponent<bl_AISync>();
            bool targetIsTeammate = (aiTarget != null) ? aiTarget.IsTeammate : false;
            if (!targetIsTeammate)
            {
                center = AppController.Instance.PlayerCamera.WorldToScreenPoint(Target.position);

                // Converts screen pixels to canvas-local units. For example, screen x 960, canvas
                // localPosition.x 480 and scale 0.5 give (960-480)/0.5 = 960.
                screenPos.x = (center.x - canvasTransform.localPosition.x) / canvasTransform.localScale.x;
                screenPos.y = (center.y - canvasTransform.localPosition.y) / canvasTransform.localScale.y;

                // When the controller rejects the position, the target is dropped, so the next
                // frame takes the reset branch.
                if (!_crossRoot.UpdatePosition(screenPos, maxDistance))
                {
                    Target = null;
                }
            }
            else
            {
                Target = null;
                _crossRoot.ResetPosition();
            }
        }
        else
        {
            Target = null;
            _crossRoot.ResetPosition();
        }
    }

    void Update()
    {
        // CurrentGun and MovementController both read through GManager.OurPlayer, so this guard
        // keeps them from being evaluated too early.
        if (GManager == null || GunManager == null || CurrentGun == null || MovementController == null)
        {
            return;
        }

        Active();

        if (AppController.Instance.Model.InputSettings.AutoAim)
        {
            AutoAim();
        }

        UpdateView();
    }

    private void UpdateView()
    {
        CrossHairView view = _crossRoot.View;
        bl_Gun gun = CurrentGun;

        // Raw player speed is scaled by 15, so a speed of 4 adds 60 to the spread.
        float _velMagnitude = MovementController.velMagnitude * 15;

        float spread = gun.spread * movementScale * 30;
        // Redness is the fraction of the way from base to max spread; base 1, max 3 and current 2
        // give 0.5, clamped to 0..1.
        float rednessScale = ((gun.spread - gun.baseSpread) / (gun.maxSpread - gun.baseSpread));

        float redness = Mathf.Clamp01(rednessScale);

        view.Spread = spread + _velMagnitude;
        view.Redness = redness;
        if (gun.isFiring || gun.inFrontOfTheWall)
        {
            view.LooAlpha = 0;
        }
        else
        {
            // Fades with speed: a raw speed of 4 gives 60*0.01 = 0.6, so LooAlpha is 0.4, and it
            // reaches 0 at about 6.7.
            view.LooAlpha = 1 - Mathf.Clamp01(_velMagnitude * 0.01f);
        }
        // The crosshair is fully hidden while sprinting or facing a wall.
        view.Alpha = alpha * ((MovementController.sprint || gun.inFrontOfTheWall) ? 0 : 1);
    }

    bl_GunManager GunManager
    {
        get
        {
            // Cached lazily; while our player is missing it returns null and retries on the next
            // call.
            if (gunManager == null && GManager.OurPlayer != null)
                gunManager = GManager.OurPlayer.GetComponentInChildren<bl_GunManager>();
            return gunManager;
        }
    }
    private bl_Gun CurrentGun { get { return GunManager.CurrentGun; } }

    bl_PlayerMovement MovementController
    {
        get
        {
            // Not cached, so it calls GetComponent on every access, several times per frame.
            return GManager.OurPlayer.transform.root.GetComponent<bl_PlayerMovement>();
        }
    }

    public void HideAim()
    {
        needToHide = true;
        if (playerNames != null) playerNames.SetActive(false);
    }
    public void ShowAim()
    {
        needToHide = false;
        if (playerNames != null) playerNames.SetActive(true);
    }
}
