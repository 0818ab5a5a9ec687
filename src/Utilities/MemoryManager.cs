/*
 * Forces a full blocking garbage collection with one large object heap compaction, but only when
 * the process's paged memory exceeds a limit in megabytes.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Diagnostics;
using System.Threading;

namespace Client.Components.Utilities {
    public static class MemoryManager {

        private static int maxMemoryLimitMB = Debugger.IsAttached ? 200 : 4096;
        

        public static void ClearMemory(int? maxMBLimit = null) {

            long currentMemoryUsage = Process.GetCurrentProcess().PagedMemorySize64;

            // The cast to long comes before the multiply: 4096 * 1024 * 1024 is 4,294,967,296,
            // which overflows int.
            if (currentMemoryUsage > (long)(maxMBLimit ?? maxMemoryLimitMB) * 1024 * 1024) {
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Aggressive);
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Thread.MemoryBarrier();

            }
        }
        

    }
}
