/*
 * Spins an assigned character around its own up axis as the pointer drags. It raises a callback
 * for clicks that were not drags, and puts back the rotation the character had when it was
 * assigned once the component is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace EvmeTra.UI.Common
{
    public class CharacterSwipeForRotation : MonoBehaviour, IDragHandler, IPointerClickHandler
    {
        public Action OnCharacterAreaClick;

        [SerializeField] private float sensitivity = 0.5f;

        private Transform character;
        private Quaternion originalRotation = Quaternion.identity;
      
        public Transform Character
        {
            get
            {
                return character;
            }
            // Records the rotation at assignment time as the pose that OnDisable restores.
            // Assigning null throws here, because the setter reads its rotation.
            set
            {
                character = value;
                originalRotation = character.rotation;
            }
        }

        void OnDisable()
        {
            if (character != null)
                character.rotation = originalRotation;
        }

        public void OnPointerClick(PointerEventData data)
        {
            // A release that ends a drag arrives with dragging set, so it is not reported as a
            // click.
            if (!data.dragging && OnCharacterAreaClick != null)
                OnCharacterAreaClick();
        }

        public void OnDrag(PointerEventData data)
        {
            if (character != null)
            {
                // The sign is flipped so that a horizontal drag turns the model against the
                // pointer's direction. For example, delta.x 10 with sensitivity 0.5 turns it -5
                // degrees.
                float angle = -data.delta.x * sensitivity;
                character.Rotate(Vector3.up, angle);
            }
        }
    }
}
