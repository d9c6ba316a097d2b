/*
 * Treats each child transform as a tab and activates only the selected one. ToggleTab reports the
 * first child that was active, switches every child so only the requested tab is on, then reports
 * the new tab. ToggleFirst selects child 0, switching only when it is not already active.
 */
using System;
using UnityEngine;

namespace EvmeTra.UI.Common
{
    public class TabsController : MonoBehaviour
    {
        public Action<Transform> OnTabToggleStarted;

        public Action<Transform> OnTabToggleEnded;

        /// <summary>
        /// NonSerialized keeps it out of saved scene data; it reflects only selections made at
        /// runtime.
        /// </summary>
        [NonSerialized]
        public Transform CurrentTab;

        public void ToggleFirst()
        {
            // Nothing happens without children.
            if(transform.childCount > 0)
            {
                Transform tab = transform.GetChild(0);
                if(!tab.gameObject.activeSelf)
                {
                    ToggleTab(tab);
                }
                else
                {
                    // An already active first child is only recorded as current. No events fire,
                    // and the other children are left as they are.
                    CurrentTab = tab;
                }
            }
        }

        private void Toggle(Transform tab)
        {
            CurrentTab = tab;
            foreach (Transform t in transform)
            {
                // If tab is not a child, every child is deactivated, yet CurrentTab still points
                // to it.
                t.gameObject.SetActive(tab == t);
            }
        }

        public void ToggleTab(Transform tab)
        {
            foreach (Transform t in transform)
            {
                // Only the first active child is reported, even if several were active.
                if (t.gameObject.activeSelf)
                {
                    if (OnTabToggleStarted != null)
                    {
                        OnTabToggleStarted.Invoke(t);
                    }
                    break;
                }
            }
            Toggle(tab);
            if (OnTabToggleEnded != null)
            {
                OnTabToggleEnded.Invoke(tab);
            }
        }
    }
}
