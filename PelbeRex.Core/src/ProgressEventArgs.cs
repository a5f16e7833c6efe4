/*
 * Immutable event data pairing a Pipeline with an integer argument. The Pipeline property returns
 * the stored m_task field.
 */
using System;

namespace PelbeRex.Core
{
    internal class ProgressEventArgs : EventArgs
    {
        private readonly int m_argument;
        private readonly Pipeline m_task;

        public Pipeline Pipeline
        {
            get
            {
                return m_task;
            }
        }

        public int Argument
        {
            get
            {
                return m_argument;
            }
        }

        /// <summary>
        /// The argument is stored as given, with no range check.
        /// </summary>
        internal ProgressEventArgs(Pipeline task, int argument)
        {
            m_task = task;
            m_argument = argument;
        }
    }
}
