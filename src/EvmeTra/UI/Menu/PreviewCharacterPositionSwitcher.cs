/*
 * Moves a preview character between named anchor points on a menu canvas. Switch finds the target
 * and previous entries by the anchor object's name and reparents the character under the target.
 * It also resets the jiggleBone components under that anchor, applies the entry's canvas plane
 * distance and swaps the background objects. The Canvas and bl_GunManager are fetched from this
 * object on first use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu
{
    public class PreviewCharacterPositionSwitcher : MonoBehaviour
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private Transform character;
        [SerializeField]
        private List<PreviewPostion> positions;

        #endregion INSPECTOR_FIELDS

        #region PRIVATE_AND_PROTECTED_FIELDS

        private Transform last;
        private Canvas canvas;
        private bl_GunManager gunManager;
        private string lastName = string.Empty;

        #endregion PRIVATE_AND_PROTECTED_FIELDS

        #region PROTECTED_AND_PRIVATE_METHODS

        private void GetCanvas()
        {
            canvas = GetComponent<Canvas>();
        }

        /// <summary>
        /// Returns the matched entry, or null when no anchor has that name. lastName is updated
        /// even on a miss, so the next call looks up the missed name as the previous entry. The
        /// previous background is hidden only when it differs from the new one, so entries that
        /// share a background keep it visible.
        /// </summary>
        public PreviewPostion Switch(string name)
        {
            PreviewPostion previewPostion = positions.Find(x => x.transform.name == name);
            PreviewPostion lastPostion = positions.Find(x => x.transform.name == lastName);
            lastName = name;
            if (previewPostion != null)
            {
                last = character.parent;
                // With worldPositionStays false the character keeps its local position, rotation
                // and scale, so it lands relative to the new anchor.
                character.SetParent(previewPostion.transform, false);
                jiggleBone[] jiggleBones = previewPostion.transform.GetComponentsInChildren<jiggleBone>();
                foreach (jiggleBone bone in jiggleBones)
                {
                    bone.Reset();
                }
                if (canvas == null)
                {
                    GetCanvas();
                }
                if (gunManager == null)
                {
                    gunManager = GetComponent<bl_GunManager>();
                }

                if (previewPostion.bgTransform != null)
                    previewPostion.bgTransform.gameObject.SetActive(true);
                canvas.planeDistance = previewPostion.planeDistance;

                if (lastPostion != null && lastPostion.bgTransform != null)
                {
                    if (!lastPostion.bgTransform.Equals(previewPostion.bgTransform))
                        lastPostion.bgTransform.gameObject.SetActive(false);
                }
            }
            return previewPostion;
        }

        #endregion PROTECTED_AND_PRIVATE_METHODS

        #region CLASSES

        /// <summary>
        /// One preview slot: the anchor, the canvas plane distance it needs and an optional
        /// background.
        /// </summary>
        [System.Serializable]
        public class PreviewPostion
        {
            public RectTransform transform;
            public float planeDistance;
            public RectTransform bgTransform;
        }
        
        #endregion CLASSES
    }
}
