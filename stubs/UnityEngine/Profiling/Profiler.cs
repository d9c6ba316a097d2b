// Stand-in for UnityEngine.Profiling.Profiler: the memory figures of this process (the managed
// heap in use, and the memory the process holds).
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }

        public static long GetTotalReservedMemoryLong()
        {
            return Math.Max(Environment.WorkingSet, GetTotalAllocatedMemoryLong());
        }
    }
}
