using System.Collections.ObjectModel;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates a collection of <see cref="DiagramShape" /> objects.
    /// </summary>
    public class DiagramShapeCollection : Collection<DiagramShape>
    {
    }
}
