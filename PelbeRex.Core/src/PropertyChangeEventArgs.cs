/*
 * Immutable event data holding the name of one changed property, fixed by the internal
 * constructor.
 */
using System;

namespace PelbeRex.Core
{
    internal sealed class PropertyChangeEventArgs : EventArgs
    {
        private readonly string m_name;

        public string PropertyName
        {
            get
            {
                return m_name;
            }
        }

        internal PropertyChangeEventArgs(string propertyName)
        {
            m_name = propertyName;
        }
    }
}
