/*
 * Lets the player spin a gun preview by dragging. After the drag ends, Update eases the preview
 * back to the rotation captured when the drag began, then hands control back to auto-rotation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
	public class DragWeaponPreview : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		private bool dragging;
		private GameObject preview;
		private Quaternion originalRotation = Quaternion.identity;

		public void SetPreview(GameObject previewGO)
		{
			preview = previewGO;
		}

		public GunPreview GetPreview()
		{
			return preview == null ? null : preview.GetComponent<GunPreview>();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			var gunPreview = GetPreview();
			if (gunPreview != null)
			{
				// The rotation to return to is captured here, at the start of each drag.
				originalRotation = gunPreview.OriginalRotation;
			}
		}

		private void Update()
		{
			if (!dragging)
			{
				var gunPreview = GetPreview();
				if (gunPreview != null && !gunPreview.AutoRotation)
				{
					// Each frame moves part of the remaining way; within 0.1 degrees it snaps
					// exactly and resumes auto-rotation.
					float speed = Time.deltaTime * 10f;
					gunPreview.transform.localRotation = Quaternion.Slerp(gunPreview.transform.localRotation, originalRotation, speed);

					if (Quaternion.Angle(gunPreview.transform.localRotation, originalRotation) <= 0.1f)
					{
						gunPreview.AutoRotation = true;
						gunPreview.transform.localRotation = originalRotation;
					}
				}
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			dragging = false;
		}

		public void OnDrag(PointerEventData eventData)
		{
			dragging = true;
			// Pointer movement is halved and negated. Horizontal movement turns around the up axis
			// and vertical movement around the right axis, both about the preview's own position.
			Vector2 delta = -eventData.delta * 0.5f;
			var gunPreview = GetPreview();
			if (gunPreview != null)
			{
				gunPreview.AutoRotation = false;
				gunPreview.transform.RotateAround(gunPreview.transform.position, Vector3.up, delta.x);
				gunPreview.transform.RotateAround(gunPreview.transform.position, Vector3.right, -delta.y);
			}			
		}
	}
}
