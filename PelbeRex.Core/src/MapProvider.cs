namespace PelbeRex.Core
{
    /// <summary>
    /// Class responsible for providing logic to retrieve map information from raster files.
    /// </summary>
    //---------------------------------------------------------------------------------
    public class MapProvider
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

        /// <summary>
        /// Called before maps are shown so that a package can create the color maps for its map variables.
        /// </summary>
        /// <param name="store">Database store for the current library.</param>
        /// <param name="project">Selected project in the library.</param>
        //---------------------------------------------------------------------------------
        public virtual void CreateColorMaps(DataStore store, Project project)
        {
        }
    }
}
