/*
 * Mirrors the round time from the OnRoundTime event, unchanged, into the Text on the same
 * GameObject, subscribing only while enabled; with no Text component, updates are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
namespace EvmeTra.UI.Game
{
    public class CountdownUpdater : MonoBehaviour
    {
        private Text countdownText;

        private void Awake()
        {
            countdownText = GetComponent<Text>();
        }

        private void OnEnable()
        {
            bl_EventHandler.OnRoundTime += OnRoundTime;
        }

        private void OnDisable()
        {
            bl_EventHandler.OnRoundTime -= OnRoundTime;
        }

        private void OnRoundTime(string time)
        {
            if(countdownText != null)
            {
                countdownText.text = time;
            }
            
        }
    }
}
