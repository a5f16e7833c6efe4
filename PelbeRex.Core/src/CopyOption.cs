using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the copy options used for <see cref="ProjectCopier"/>.
    /// </summary>
    [Flags]
    internal enum CopyOption
    {
        /// <summary>
        /// Copy folders
        /// </summary>
        CopyFolders = 1,

        /// <summary>
        /// Copy projects
        /// </summary>
        CopyProjects = 2,

        /// <summary>
        /// Copy scenarios
        /// </summary>
        CopyScenarios = 4,

        /// <summary>
        /// Copy all children of the objects to copy
        /// </summary>
        CopyChildren = 8,

        /// <summary>
        /// If any data sheets have data set the name value to an empty string
        /// </summary>
        FlattenDependencies = 16,

        /// <summary>
        /// For append or merge copy preserve the source library primary keys 
        /// (ignore IDs generated for destination library)
        /// </summary>
        UseSourcePrimaryKeys = 32
    }
}
