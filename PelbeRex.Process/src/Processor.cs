using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PelbeRex.Process
{
    /// <summary>
    /// Processor counts, processor groups and processor affinity. Processor groups are a Windows
    /// feature (Windows 7 and later); elsewhere the machine is seen as the single group 0.
    /// </summary>
    public static class Processor
    {
        /// <summary>
        /// Passed as the group number, this asks Windows for the count of active processors across
        /// every group, not in one group.
        /// </summary>
        private const ushort ALL_PROCESSOR_GROUPS = 0xFFFF;

        /// <summary>
        /// The field order and sizes must match the native GROUP_AFFINITY: a pointer-sized mask,
        /// the group number, then three reserved words.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct GROUP_AFFINITY
        {
            public UIntPtr Mask;
            public ushort Group;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public ushort[] Reserved;
        }

        [DllImport("kernel32.dll")]
        private static extern ushort GetActiveProcessorGroupCount();

        [DllImport("kernel32.dll")]
        private static extern uint GetActiveProcessorCount(ushort groupNumber);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetThreadGroupAffinity(IntPtr hThread, ref GROUP_AFFINITY groupAffinity, IntPtr previousGroupAffinity);

        private static bool IsWindows
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT;
            }
        }

        /// <summary>
        /// True on Windows 7 (6.1) or later.
        /// </summary>
        public static bool ProcessorGroupsSupported()
        {
            return IsWindows && Environment.OSVersion.Version >= new Version(6, 1);
        }

        public static ProcessorGroupCollection GetProcessorGroups()
        {
            ProcessorGroupCollection groups = new ProcessorGroupCollection();

            if (ProcessorGroupsSupported())
            {
                ushort count = GetActiveProcessorGroupCount();

                // Groups are numbered from 0 to count - 1, and each one reports its own active
                // processor count.
                for (ushort g = 0; g < count; g++)
                {
                    groups.Add(new ProcessorGroup(g, (int)GetActiveProcessorCount(g)));
                }
            }
            else
            {
                groups.Add(new ProcessorGroup(0, Environment.ProcessorCount));
            }

            return groups;
        }

        /// <summary>
        /// The number of processors on the machine, in all groups.
        /// </summary>
        public static int GetProcessorCount()
        {
            if (ProcessorGroupsSupported())
            {
                return (int)GetActiveProcessorCount(ALL_PROCESSOR_GROUPS);
            }

            return Environment.ProcessorCount;
        }

        public static int GetProcessorCount(ushort group)
        {
            if (ProcessorGroupsSupported())
            {
                return (int)GetActiveProcessorCount(group);
            }

            // Without processor groups only group 0 exists, so any other group has no processors,
            // and SetProcessorGroup rejects every processor in it.
            return group == 0 ? Environment.ProcessorCount : 0;
        }

        /// <summary>
        /// Binds the calling thread (Windows) or the current process (elsewhere, where only
        /// group 0 exists) to one processor of the given group.
        /// </summary>
        public static void SetProcessorGroup(ushort group, int processor)
        {
            int count = GetProcessorCount(group);

            // The mask is pointer-sized, so a 32-bit process cannot name processor 32 or higher
            // even when the group has that many.
            if (processor < 0 || processor >= count || processor >= IntPtr.Size * 8)
            {
                throw new ArgumentOutOfRangeException(nameof(processor),
                    string.Format("Processor {0} does not exist in processor group {1}.", processor, group));
            }

            // One bit for one processor: processor 3 gives the mask 0b1000, which is 8.
            ulong mask = 1UL << processor;

            if (ProcessorGroupsSupported())
            {
                GROUP_AFFINITY affinity = new GROUP_AFFINITY
                {
                    Mask = new UIntPtr(mask),
                    Group = group,
                    Reserved = new ushort[3]
                };

                // IntPtr.Zero means the previous affinity is not returned, so it cannot be
                // restored from here.
                if (!SetThreadGroupAffinity(GetCurrentThread(), ref affinity, IntPtr.Zero))
                {
                    // This reads the error saved by SetLastError = true, so no other native call
                    // may come between it and the failed call.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            else
            {
                // This binds every thread of the process, not only the calling one, and it
                // replaces any earlier process affinity.
                System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity = new IntPtr((long)mask);
            }
        }
    }
}
