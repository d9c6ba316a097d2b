/*
 * Shows one named counter in the UI, fed by the static bl_EventHandler.OnUpdateSlot event with a
 * name and a value. A flag keeps the slot from subscribing twice and records whether OnDisable or
 * OnDestroy must unsubscribe.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.Game.Player
{
    public class SlotView : MonoBehaviour
    {
        [SerializeField]
        private string slotName = string.Empty;
        [SerializeField]
        private Text labelValue;

        [SerializeField]
        private GameObject enableState;
        [SerializeField]
        private GameObject disableState;
        private int currentValue;

        private bool isSubscribedOnUpdateSlot;

        private void OnEnable()
        {
            if (!this.isSubscribedOnUpdateSlot)
            {
                bl_EventHandler.OnUpdateSlot += this.OnUpdateSlot;
                this.isSubscribedOnUpdateSlot = true;
            }
        }

        public int CurrentValue
        {
            get { return currentValue; }
        }

        private void OnDisable()
        {
            // A parent going inactive leaves activeSelf true, so the slot keeps its subscription;
            // only deactivating this object itself removes it.
            if (!this.gameObject.activeSelf
                && this.isSubscribedOnUpdateSlot)
            {
                bl_EventHandler.OnUpdateSlot -= this.OnUpdateSlot;
                this.isSubscribedOnUpdateSlot = false;
            }
        }

        public void OnUpdateSlot(string name, int value)
        {
            // This runs before the name check, so every event hides the slot on a negative value
            // and shows it otherwise, whatever slot it names.
            this.gameObject.SetActive(value >= 0);

            if (this.slotName == name && this.labelValue != null)
            {
                this.currentValue = value;
                // Counts of 100 or more display as "99", e.g. 150 shows "99" while 42 shows "42";
                // currentValue still keeps 150.
                this.labelValue.text = (value < 100) ? value.ToString() : "99"; 

                if (this.enableState != null && this.disableState != null)
                {
                    this.enableState.SetActive(value > 0);
                    this.disableState.SetActive(value <= 0);

                    // If this view is the state object being switched off, the SlotView under the
                    // other state object is updated so the visible one shows the value.
                    if (value > 0 && this.disableState == this.gameObject)
                    {
                        this.enableState.GetComponentInChildren<SlotView>().OnUpdateSlot(name, value);
                    }
                    else if (value <= 0 && this.enableState == this.gameObject)
                    {
                        this.disableState.GetComponentInChildren<SlotView>().OnUpdateSlot(name, value);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            if (this.isSubscribedOnUpdateSlot)
            {
                bl_EventHandler.OnUpdateSlot -= this.OnUpdateSlot;
            }
        }
    }
}
