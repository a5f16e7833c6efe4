/*
 * Event data exposing the DataStore given at construction. Only this assembly can create it, but
 * any code can read Store.
 */
using System;

namespace PelbeRex.Core
{
    public sealed class PublishDataSheetEventArgs : EventArgs
    {
        private readonly DataStore m_store;

        public DataStore Store
        {
            get
            {
                return m_store;
            }
        }

        internal PublishDataSheetEventArgs(DataStore store)
        {
            m_store = store;
        }
    }
}
