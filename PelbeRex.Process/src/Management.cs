using System;
using System.Collections.Generic;

namespace PelbeRex.Process
{
    /// <summary>
    /// Management of the processes that PelbeRex starts.
    /// </summary>
    public static class Management
    {
        /// <summary>
        /// Kills a process and every process below it. The tree is read first, so that children
        /// left without their parent are still found. Under Mono the tree is read from /proc (or
        /// 'ps'), otherwise from a Windows process snapshot. Processes that have already ended
        /// are passed over.
        /// </summary>
        public static void KillProcessTree(System.Diagnostics.Process process, bool isRunningOnMono)
        {
            if (process == null)
            {
                return;
            }

            int rootPid;

            try
            {
                if (process.HasExited)
                {
                    return;
                }

                rootPid = process.Id;
            }
            catch (InvalidOperationException)
            {
                // The process was never started.
                return;
            }

            List<int> tree = ProcessTreeScanner.GetTree(rootPid, isRunningOnMono);

            foreach (int pid in tree)
            {
                try
                {
                    if (pid == rootPid)
                    {
                        process.Kill();
                    }
                    else
                    {
                        using (System.Diagnostics.Process child = System.Diagnostics.Process.GetProcessById(pid))
                        {
                            child.Kill();
                        }
                    }
                }
                catch (Exception)
                {
                    // The process ended in the meantime.
                }
            }
        }
    }
}
