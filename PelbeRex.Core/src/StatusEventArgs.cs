/*
 * Immutable event data holding one status message, exposed as Message and set only through the
 * internal constructor.
 */
using System;

namespace PelbeRex.Core
{
    internal sealed class StatusEventArgs : EventArgs
    {
        private readonly string m_statusMessage;

        public string Message
        {
            get
            {
                return m_statusMessage;
            }
        }

        internal StatusEventArgs(string message)
        {
            m_statusMessage = message;
        }
    }
}
