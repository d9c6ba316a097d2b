/*
 * Holds the off and on icon objects for a replay button and exposes them read-only so other code
 * can switch between them; RequireComponent adds a Button to any object carrying this component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.ReplayKit
{
    [RequireComponent(typeof(Button))]
    public class ReplayKitInfo : MonoBehaviour
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private GameObject iconOFF;

        [SerializeField]
        private GameObject iconON;

        #endregion INSPECTOR_FIELDS

        #region PROPERTIES

        public GameObject IconOFF
        {
            get
            {
                return iconOFF;
            }
        }

        public GameObject IconON
        {
            get
            {
                return iconON;
            }
        }

        #endregion PROPERTIES
    }
}
