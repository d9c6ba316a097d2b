/*
 * Samples Unity's reserved and allocated memory and the managed heap size, at most once per
 * updateInterval seconds of real time. Update returns true only when it took a new sample.
 * ToString shows the values in megabytes.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

namespace PribeZa.Debuger
{
    public class MemoryCounter
    {
        /// <summary>
        /// Multiplying a byte count by this gives megabytes, e.g. 2097152 bytes becomes 2.
        /// </summary>
        public const float MEMORY_DIVIDER = 1f / (1024 * 1024);
        public long totalReserved = 0;
        public long allocated = 0;
        public long monoMemory = 0;
        /// <summary>
        /// At -10, the first Update samples for any interval up to 10 seconds.
        /// </summary>
        private float preTime = -10;
        public bool Update(float updateInterval)
        {
            if (Time.realtimeSinceStartup - preTime < updateInterval)
            {
                return false;
            }
            preTime = Time.realtimeSinceStartup;
            totalReserved = Profiler.GetTotalReservedMemoryLong();
            allocated = Profiler.GetTotalAllocatedMemoryLong();
            monoMemory = System.GC.GetTotalMemory(false);
            return true;
        }

        override public string ToString()
        {
            return "MEM(TOTAL):" + totalReserved* MEMORY_DIVIDER + "MB;  MEM(ALLOC):" + allocated* MEMORY_DIVIDER + "MB;  MEM(MONO):" + monoMemory* MEMORY_DIVIDER + "MB";
        }
    }
}
