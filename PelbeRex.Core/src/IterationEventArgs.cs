/*
 * Immutable event data holding a single iteration number, set once by the internal constructor and
 * exposed read-only.
 */
using System;

namespace PelbeRex.Core
{
    public sealed class IterationEventArgs : EventArgs
    {
        private readonly int m_iteration;

        public int Iteration
        {
            get
            {
                return m_iteration;
            }
        }

        internal IterationEventArgs(int iteration)
        {
            m_iteration = iteration;
        }
    }
}
