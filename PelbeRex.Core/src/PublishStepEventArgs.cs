/*
 * Immutable event data carrying one status message for a publish step, fixed when the internal
 * constructor runs.
 */
using System;

namespace PelbeRex.Core
{
    internal sealed class PublishStepEventArgs : EventArgs
    {
        private readonly string m_statusMessage;

        public string StatusMessage
        {
            get
            {
                return m_statusMessage;
            }
        }

        internal PublishStepEventArgs(string statusMessage)
        {
            m_statusMessage = statusMessage;
        }
    }
}
