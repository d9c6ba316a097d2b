/*
 * Shows the measured ping as text and tints the text and every listed image green, yellow or red
 * by latency. LateUpdate throttles the work to about once every updateTime seconds, and the
 * display changes only when pingCounter.Update returns true.
 */
using CytaVan.Common.UI;
using PribeZa.Debuger;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace EvmeTra.UI.Game.Common
{
    public class PingView : MonoBehaviour
    {
        [SerializeField] Text PingText = null;
        [SerializeField] List<Image> PingImages = new List<Image>();
        [SerializeField] string PingFormat = "{0} MS";
        [SerializeField] Color greenColor = Color.green;
        [SerializeField] Color yellowColor = Color.yellow;
        [SerializeField] Color redColor = Color.red;
        PingCounter pingCounter = new PingCounter();
        float updateInterval = 0.1f, updateTime = 0.05f, timer = 0;
        int i;
        private void LateUpdate()
        {
            // timer counts down by frame time; once it reaches 0 or below, it is reset to
            // updateTime and a refresh runs.
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                return;
            }
            timer = updateTime;
            CustomFixedUpdate();
        }

        void CustomFixedUpdate()
        {
            if (pingCounter.Update(updateInterval))
            {
                // With the default format, a ping of 200 shows "200 MS".
                PingText.text = string.Format(PingFormat, pingCounter.ping);

                // Bands: up to 150 is green, above 150 and below 225 is yellow, and 225 and above
                // is red; 200 falls in yellow.
                if (pingCounter.ping <= 150)
                {
                    PingText.color = greenColor;
                    for (i = 0; i < PingImages.Count; i++)
                    {
                        PingImages[i].color = greenColor;
                    }
                }
                else if (pingCounter.ping > 150 && pingCounter.ping < 225)
                {
                    PingText.color = yellowColor;
                    for (i = 0; i < PingImages.Count; i++)
                    {
                        PingImages[i].color = yellowColor;
                    }
                }
                else if (pingCounter.ping >= 225)
                {
                    PingText.color = redColor;
                    for (i = 0; i < PingImages.Count; i++)
                    {
                        PingImages[i].color = redColor;
                    }
                }
            }
        }
    }
}
