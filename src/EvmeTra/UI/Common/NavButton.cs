/*
 * Navigation button whose Enabled flag swaps between its enabled and disabled visuals, and whose
 * EnabledNotification flag shows or hides a notification marker.
 */
using UnityEngine;

namespace EvmeTra.UI.Common
{
    public class NavButton : MonoBehaviour
    {
        [SerializeField] private GameObject enabledState;
        [SerializeField] private GameObject disabledState;
        [SerializeField] private GameObject notification;

        public bool EnabledNotification { get { return notification.activeSelf; } set { notification.SetActive(value); } }
        /// <summary>
        /// The getter reads only enabledState, so it assumes the two state objects are always set
        /// through this setter.
        /// </summary>
        public bool Enabled { get { return enabledState.activeSelf; }set { enabledState.SetActive(value); disabledState.SetActive(!value); } }
    }

}
