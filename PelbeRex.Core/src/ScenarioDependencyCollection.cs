namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a collection of <see cref="Scenario"/> objects that another scenario depends on.
    /// </summary>
    /// <remarks>
    /// Objects of this type are returned by the Scenario.Dependencies collection.
    /// </remarks>
    public sealed class ScenarioDependencyCollection : PelbeRexCollection<Scenario>
    {
        /// <summary>
        /// Inializes a new instance of <see cref="ScenarioDependencyCollection"/>.
        /// </summary>
        internal ScenarioDependencyCollection()
        {
        }
    }
}
