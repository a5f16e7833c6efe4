/*
 * A named Collection of ConnectorPoint objects; BoxDiagramShape keeps one per edge and refills it
 * in place.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Apex.Forms
{
    public class ConnectorPointCollection: Collection<ConnectorPoint>
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public ConnectorPointCollection()
        {
        }
    }
}
