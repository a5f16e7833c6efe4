namespace PelbeRex.Core
{
    /// <summary>
    /// Class responsible for providing logic to retrieve image information from raster files.
    /// </summary>
    //---------------------------------------------------------------------------------
    public class ImageProvider
    {
        /// <summary>
        /// Called after the library is loaded and indicates that the user has moved to a new layout with a new project selection or new criteria selections.
        /// </summary>
        /// <param name="store">Database store for the current library.</param>
        /// <param name="layout">Layout instance for the library.</param>
        /// <param name="project">Selected project in the library.</param>
        //---------------------------------------------------------------------------------
        public virtual void RefreshCriteria(DataStore store, Layout layout, Project project)
        {
        }
    }
}
