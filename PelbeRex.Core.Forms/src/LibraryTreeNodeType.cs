namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates the different types of library tree
    /// node that can be added.
    /// </summary>
    [System.Flags]
    internal enum LibraryTreeNodeType
    {
        /// <summary>
        /// Library node.
        /// </summary>
        Library = 1,

        /// <summary>
        /// Project node.
        /// </summary>
        Project = 2,

        /// <summary>
        /// Folder node.
        /// </summary>
        Folder = 4,

        /// <summary>
        /// Dependency folder node.
        /// </summary>
        DependencyFolder = 8,

        /// <summary>
        /// Result folder node.
        /// </summary>
        ResultFolder = 16,

        /// <summary>
        /// Scenario node.
        /// </summary>
        Scenario = 32,

        /// <summary>
        /// Dependency node.
        /// </summary>
        Dependency = 64,

        /// <summary>
        /// Results node.
        /// </summary>
        Result = 128
    }
}
