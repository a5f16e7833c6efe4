namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the datascope for a <see cref="DataSheet"/>
    /// </summary>
    public enum DataScope
    {
        /// <summary>
        /// The scope is associated with the <see cref="Library"/>
        /// </summary>
        Library = 0,

        /// <summary>
        /// The scope is associated with a <see cref="Project"/>
        /// </summary>
        Project = 1,

        /// <summary>
        /// The scope is associated with a <see cref="Scenario"/>
        /// </summary>
        Scenario = 2
    }
}
