/*
 * A named Collection of ConnectorLine objects that adds no members of its own.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Apex.Forms
{
    public class ConnectorLineCollection: Collection<ConnectorLine>
    {
        public ConnectorLineCollection()
        {
        }
    }
}
