using System.Collections.ObjectModel;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates a collection of <see cref="DiagramShapeItem" /> objects.
    /// </summary>
    public class DiagramShapeItemCollection : Collection<DiagramShapeItem>
    {
    }
}
