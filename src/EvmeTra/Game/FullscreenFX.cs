/*
 * Exposes five public GameObject references to be set on the component; its Start and Update do
 * nothing.
 */
using UnityEngine;

namespace EvmeTra.Game
{
    public class FullscreenFX : MonoBehaviour
    {
        void Start()
        {
        }
        void Update()
        {
        }

        #region fields
        public GameObject WhiteFlash;
        public GameObject Damage;
        public GameObject Toxic;
        public GameObject Healing;
        public GameObject Kill;
        #endregion
    }
} 
