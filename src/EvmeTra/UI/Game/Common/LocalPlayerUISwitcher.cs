/*
 * Turns gameplay controls and objects on when the local player spawns and off when they die,
 * listening to those events only while enabled. Both handlers share ToggleObjects, which writes
 * the same flag to every listed touch controller and game object.
 */
using System.Collections.Generic;
using TouchControlsKit;
using UnityEngine;
namespace EvmeTra.UI.Game.Common
{
    public class LocalPlayerUISwitcher : MonoBehaviour
    {
        [SerializeField]
        List<ControllerBase> controllers = new List<ControllerBase>();
        [SerializeField]
        List<GameObject> gameObjects = new List<GameObject>();
        [SerializeField]
        List<GameObject> disabledObjects = new List<GameObject>();
        private void OnEnable()
        {
            bl_EventHandler.OnLocalPlayerSpawn += OnLocalPlayerSpawn;
            bl_EventHandler.OnLocalPlayerDeath += OnLocalPlayerDeath;
        }

        private void OnDisable()
        {
            bl_EventHandler.OnLocalPlayerSpawn -= OnLocalPlayerSpawn;
            bl_EventHandler.OnLocalPlayerDeath -= OnLocalPlayerDeath;
        }

        void ToggleObjects(bool value)
        {
            // A disabled switcher logs an error and changes nothing.
            if (!this.enabled)
            {
                Debug.LogError("Please enable switcher before toggling.");
                return;
            }
            foreach(var controller in controllers)
            {
                controller.isEnable = value;
            }
            foreach (var go in gameObjects)
            {
                go.SetActive(value);
            }
            // Objects in disabledObjects are deactivated on both spawn and death.
            foreach (var go in disabledObjects)
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// The team argument is not used.
        /// </summary>
        void OnLocalPlayerSpawn(string team)
        {
            ToggleObjects(true);
        }

        void OnLocalPlayerDeath()
        {
            ToggleObjects(false);
        }
    }
}
