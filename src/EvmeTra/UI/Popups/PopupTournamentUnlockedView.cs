using CytaVan.Common.UI;
using System;
using UnityEngine;

namespace EvmeTra.UI.Popups
{
    /// <summary>
    /// Tells the player tournaments are unlocked. Shown stays true once enabled, for the life of
    /// this instance.
    /// </summary>
    public class PopupTournamentUnlockedView : PopupView
    {
        private bool shown=false;
        public bool Shown { get { return shown; } }

        /// <summary>
        /// Event called when the popup is completely closed.
        /// </summary>
        public Action OnCheckPopups;

        protected override void OnEnable()
        {
            base.OnEnable();
            shown = true;
        }


        /// <summary>
        /// Close this popup view.
        /// </summary>
        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);

                // Runs only when the popup was actually open, so calling Close twice does not
                // chain the next popup twice.
                if (OnCheckPopups != null) OnCheckPopups();
            }
        }
    }

}
