/*
 * Ordered list of ChangeRecord items that only this assembly can construct.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    public sealed class ChangeRecordCollection : Collection<ChangeRecord>
    {
        internal ChangeRecordCollection()
        {
        }
    }
}
