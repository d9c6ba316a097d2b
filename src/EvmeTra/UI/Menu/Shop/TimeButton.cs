/*
 * Shows a countdown label that drops by reloadTimeSec every reloadTimeSec seconds while the object
 * is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class TimeButton : CytaVan.Common.UI.UIView
    {
        /// <summary>
        /// TimeSpan.MinValue means no countdown: ticks keep running but change nothing.
        /// </summary>
        public TimeSpan RemainTime = TimeSpan.MinValue;
        public DateTime Expiration = DateTime.MinValue;
        public int reloadTimeSec = 1;
        

        public Text Count;

        private Coroutine reloadRoutine;

        void OnEnable()
        {
            reloadRoutine = StartCoroutine(ReloadTime(reloadTimeSec));
        }

        void OnDisable()
        {
            // Stops the tick that is currently scheduled.
            if (reloadRoutine != null)
            {
                StopCoroutine(reloadRoutine);
                reloadRoutine = null;
            }
        }

        IEnumerator ReloadTime(int t)
        {
            // Example: with reloadTimeSec 1 and 10 seconds left, the label shows 9 seconds after
            // the first wait.
            yield return new WaitForSeconds(t);

            if (RemainTime != TimeSpan.MinValue)
            {
                RemainTime -= TimeSpan.FromSeconds(reloadTimeSec);
                Count.text = bl_UtilityHelper.GetTimeFormat(RemainTime);
            }
            // Each tick starts the next tick and saves its handle, so OnDisable can stop the tick
            // that is currently scheduled.
            reloadRoutine = StartCoroutine(ReloadTime(reloadTimeSec));
        }
    }
}
