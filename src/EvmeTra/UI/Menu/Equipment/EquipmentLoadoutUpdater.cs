/*
 * Refreshes a fixed list of loadout tiles from an EquipmentLoadoutController. Weapon tiles get
 * GunData and armor tiles get CurrentSet, each with CurrentLoadout, and then OnUpdateEvent is
 * raised. Switch plays the parent Animator's "Switch" trigger and refreshes 0.1 s later. DoUpdate
 * refreshes at once. While enabled, it passes each tile's OnUpdateCharacterNeeded on to the
 * controller's UpdateCharacter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu.Equipment
{

    public class EquipmentLoadoutUpdater : MonoBehaviour
    {
        [SerializeField]
        EquipmentLoadoutController loadoutController;

        Animator animator;
        public System.Action OnUpdateEvent;

        [SerializeField]
        List<EquipmentLoadoutTile> tiles = new List<EquipmentLoadoutTile>();

        void Awake()
        {
            animator = transform.parent.GetComponent<Animator>();
        }

        private void OnEnable()
        {
            foreach (var tile in tiles)
            {
                // Subscriptions are paired with OnDisable, so re-enabling does not add duplicate
                // handlers.
                tile.OnUpdateCharacterNeeded += OnUpdateCharacterNeeded;
            }
        }

        private void OnDisable()
        {
            foreach (var tile in tiles)
            {
                tile.OnUpdateCharacterNeeded -= OnUpdateCharacterNeeded;
            }
        }

        void OnUpdateCharacterNeeded()
        {
            loadoutController.UpdateCharacter();
        }

        public void Switch()
        {
            // Nothing refreshes when the Animator is inactive.
            if (animator.isActiveAndEnabled)
            {
                animator.SetTrigger("Switch");
                // The delay lets the Switch animation start before the tile contents change.
                StartCoroutine(UpdateWithDelay());
            }
        }

        public void DoUpdate()
        {
            OnUpdate();
        }

        IEnumerator UpdateWithDelay()
        {
            yield return new WaitForSeconds(0.1f);
            OnUpdate();
        }

        void OnUpdate()
        {
            foreach (var tile in tiles)
            {
                if (tile.MainType == "Weapon")
                {
                    // false, false: a plain refresh never restores previous items or clears cache
                    // entries.
                    tile.OnUpdate(loadoutController.GunData, loadoutController.CurrentLoadout, false, false);
                }
                else if (tile.MainType == "Armor")
                {
                    tile.OnUpdate(loadoutController.CurrentSet, loadoutController.CurrentLoadout, false, false);
                }
            }

            if (OnUpdateEvent != null)
            {
                OnUpdateEvent();
            }
        }
    }
}
