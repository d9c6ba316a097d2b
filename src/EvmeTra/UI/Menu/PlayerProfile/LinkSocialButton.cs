/*
 * Switches a social-link button between its connected and disconnected visuals, and turns every
 * child Button, including inactive ones, on or off together; Enabled reads only the first Button
 * found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    public class LinkSocialButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject ConnectedState;
        [SerializeField]
        private GameObject DisconnectedState;

        public bool Enabled
        {
            get { return gameObject.GetComponentInChildren<Button>(true).enabled; }
            set
            {
                Button[] children = gameObject.GetComponentsInChildren<Button>(true);
                foreach (Button button in children)
                {
                    button.enabled = value;
                }
            }
        }

        public void Toggle(bool connected)
        {
            // Either state object may be left unassigned; a missing one is skipped.
            if (ConnectedState != null)
            {
                ConnectedState.SetActive(connected);
            }
            if (DisconnectedState != null)
            {
                DisconnectedState.SetActive(!connected);
            }
        }

    }
}
