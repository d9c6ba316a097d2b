/*
 * Holds the splash screen's progress bar, hint text and minimum display time, and forwards the
 * skip button click to any handler the controller has attached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Game.SplashScreen
{
    public class SplashView : UIView 
    {
        public Action OnSplashBtnSkipClickEvent;

        public Scrollbar progress;
		public Text hintText;
		public float waitTimeSec = 4;

        public void OnSplashBtnSkipClick()
        {
            if (OnSplashBtnSkipClickEvent != null)
            {
                OnSplashBtnSkipClickEvent();
            }
        }
    }
}
