/*
 * Shows pooled markers around the crosshair that point toward where damage came from. Start
 * creates ten items under the crosshair root's parent. AttackFrom activates the first free item
 * with a small random jitter, and Update re-aims every active item each frame against the camera's
 * current facing. Each hit also sets CanRotateToAttacker on the player controls for
 * hasAttackDirectionDuration seconds, and a newer hit restarts that timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvmeTra.PlayerControls;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

public class bl_DamageIndicator : MonoBehaviour
{
    [SerializeField]
    private RectTransform itemPrefab;

    public Transform target;
    public float radius = 80;
    public PlayerControlsController PlayerControls
    {
        get
        {
            return playerControls;
        }
    }

    GameObject gamePlayHUD;
    float hasAttackDirectionDuration = 5;
    Transform parent;
    private List<DamageItem> items = new List<DamageItem>();

    PlayerControlsController playerControls;

    void Start()
    {
        playerControls = bl_UtilityHelper.PlayerControls;
        bl_GameManager GManager = bl_UtilityHelper.GetGameManager;
        if (GManager != null)
        {
            // Expects bl_RoomMenu and bl_Crosshair on the game manager; the markers share the
            // crosshair root's parent.
            gamePlayHUD = GManager.GetComponent<bl_RoomMenu>().GamePlayHUD.gameObject;
            parent = GManager.GetComponent<bl_Crosshair>().CrossRoot.transform.parent;
        }
        if (parent != null && itemPrefab != null)
        {
            // The pool is fixed at ten; while all ten are active, ShowItem finds no free slot and
            // the hit shows nothing.
            for (int i = 0; i < 10; i++)
            {
                DamageItem item = new DamageItem();
                item.rectTransform = Instantiate(itemPrefab);
                item.rectTransform.SetParent(parent, false);
                // Moving each item to the first sibling draws it behind the other children of the
                // parent.
                item.rectTransform.SetAsFirstSibling();
                items.Add(item);
            }
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < items.Count; i++)
        {
            if(items[i].rectTransform != null)
            {
                Destroy(items[i].rectTransform.gameObject);
            }
        }
    }

    void UpdateItem(RectTransform item, float offset)
    {
        // Resets the rotation, then turns by -offset about z and places the item on a circle.
        // Offset 0 gives (0, radius), at the top; offset 90 gives (radius, 0), on the right.
        item.rotation = Quaternion.identity;
        item.Rotate(Vector3.forward, -offset);
        item.anchoredPosition = new Vector2(Mathf.Sin(Mathf.Deg2Rad * offset) * radius,
            Mathf.Cos(Mathf.Deg2Rad * offset) * radius);
    }

    void UpdateItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            DamageItem item = items[i];
            if (item.rectTransform.gameObject.activeSelf)
            {
                float offset = UpdateDirection(item.attackDirection);
                UpdateItem(item.rectTransform, offset + item.correction);
            }
        }
    }

    void ShowItem(Vector3 dir)
    {
        if (!gamePlayHUD.activeSelf)
            return;

        for (int i = 0; i < items.Count; i++)
        {
            DamageItem item = items[i];
            if (!item.rectTransform.gameObject.activeSelf)
            {
                item.rectTransform.gameObject.SetActive(true);
                item.attackDirection = dir;
                // This is the int overload, so the jitter is a whole number of degrees from -10 to
                // 9.
                item.correction = Random.Range(-10, 10);
                float offset = UpdateDirection(item.attackDirection);
                UpdateItem(item.rectTransform, offset + item.correction);
                break;
            }
        }
    }

	public void AttackFrom(Vector3 dir)
    {
        if (playerControls != null)
        {
            // Stopping the running coroutine restarts the window, so it stays open for the full
            // duration after the latest hit.
            StopAllCoroutines();
            StartCoroutine(ShowCanRotateButton());
        }
        ShowItem(dir);
    }

    private class DamageItem
    {
        public RectTransform rectTransform;
        public Vector3 attackDirection = Vector3.zero;
        public float correction;
    }

    private IEnumerator ShowCanRotateButton()
    {
        playerControls.CanRotateToAttacker = true;
        yield return new WaitForSeconds(hasAttackDirectionDuration);
        playerControls.CanRotateToAttacker = false;
    }

    void Update()
    {
        UpdateItems();
    }

    float UpdateDirection(Vector3 dir)
    {
        // The direction to the attacker is flattened onto the horizontal plane before the dot
        // product with the camera's forward.
        Vector3 diryAxis = dir - target.position;
        diryAxis.y = 0;
        diryAxis.Normalize();
        Vector3 forwardAxis;
        if (AppController.Instance.PlayerCamera != null)
            forwardAxis = AppController.Instance.PlayerCamera.transform.forward;
        else
            forwardAxis = this.transform.forward;

        float dot = Vector3.Dot(forwardAxis, diryAxis);

        // The result maps linearly on the dot, not the angle: ahead gives 0, directly to the side
        // ±90 and behind ±180, with 45° giving about 26. An attacker to the right gives a positive
        // cross y, so the marker sits on the right.
        if (Vector3.Cross(forwardAxis, diryAxis).y > 0)
            return (1 - dot) * 90;
        else
            return (1 - dot) * -90;
    }
}
