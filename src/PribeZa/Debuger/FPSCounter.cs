using UnityEngine;

namespace PribeZa.Debuger
{
    public class FPSCounter
    {
        public float current = 0.0f;

        float accum = 0.0f; // FPS accumulated over the interval
        float timeleft; // Left time for current interval
        float delta = 0.0f;
        public float updateInterval = 0.5f; // How often should the number get updated
        int frames = 100; // Frames drawn over the interval

        public FPSCounter()
        {
            timeleft = updateInterval;
        }

        /// <summary>
        /// Call once per frame. Returns true when current was refreshed, once per updateInterval of
        /// scaled time.
        /// </summary>
        public bool Update()
        {
            delta = Time.deltaTime;
            timeleft -= delta;
            // Adds the frame's rate times timeScale, so current is the mean per-frame rate over
            // the interval.
            accum += Time.timeScale / delta;
            frames++;

            // Interval ended - update current value and start new interval
            if (timeleft <= 0.0)
            {
                current = accum / frames;
                // A changed updateInterval takes effect from the next interval.
                timeleft = updateInterval;
                accum = 0.0f;
                frames = 0;
                return true;
            }
            return false;
        }
    }
}
