/*
 * Immutable event data giving an iteration number and a timestep number together, both set once by
 * the internal constructor.
 */
using System;

namespace PelbeRex.Core
{
    public sealed class TimestepEventArgs : EventArgs
    {
        private readonly int m_iteration;
        private readonly int m_timestep;

        public int Iteration
        {
            get
            {
                return m_iteration;
            }
        }

        public int Timestep
        {
            get
            {
                return m_timestep;
            }
        }

        /// <summary>
        /// Arguments come in the order iteration, then timestep, and are stored with no range
        /// checks.
        /// </summary>
        internal TimestepEventArgs(int iteration, int timestep)
        {
            m_iteration = iteration;
            m_timestep = timestep;
        }
    }
}
