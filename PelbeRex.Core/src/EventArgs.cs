using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// Event argument specific to transformer events
    /// </summary>
    internal sealed class TransformerEventArgs : EventArgs
    {
        /// <summary>
        /// Set once by the internal constructor; handlers can read the transformer but not replace
        /// it.
        /// </summary>
        private readonly Transformer m_Transformer;

        /// <summary>
        /// Transformer
        /// </summary>
        public Transformer Transformer
        {
            get { return m_Transformer; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="transformer">Transformer</param>
        internal TransformerEventArgs(Transformer transformer)
        {
            // No null check is made, so a null transformer reaches handlers as given.
            this.m_Transformer = transformer;
        }
    }

    /// <summary>
    /// Event argument specific to library events
    /// </summary>
    internal sealed class LibraryEventArgs : EventArgs
    {
        /// <summary>
        /// Library and store are fixed at construction; either may be null, as neither is checked.
        /// </summary>
        private readonly Library m_Library;
        private readonly DataStore m_Store;

        /// <summary>
        /// Library
        /// </summary>
        public Library Library
        {
            get { return m_Library; }
        }

        /// <summary>
        /// Store
        /// </summary>
        public DataStore Store
        {
            get { return m_Store; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="library">Library</param>
        /// <param name="store">Store</param>
        internal LibraryEventArgs(Library library, DataStore store)
        {
            this.m_Library = library;
            this.m_Store = store;
        }
    }

    /// <summary>
    /// Event argument specific to folder events
    /// </summary>
    internal sealed class FolderEventArgs : EventArgs
    {
        /// <summary>
        /// Folder events carry no data store, unlike library, project and scenario events.
        /// </summary>
        private readonly Folder m_Folder;

        /// <summary>
        /// Folder
        /// </summary>
        public Folder Folder
        {
            get { return m_Folder; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="folder">Folder</param>
        internal FolderEventArgs(Folder folder)
        {
            this.m_Folder = folder;
        }
    }

    /// <summary>
    /// Event argument specific to project events
    /// </summary>
    public sealed class ProjectEventArgs : EventArgs
    {
        /// <summary>
        /// The type is public but its constructor is internal, so only this assembly creates these
        /// arguments; outside handlers can only read them.
        /// </summary>
        private readonly Project m_Project;
        private readonly DataStore m_Store;

        /// <summary>
        /// Project
        /// </summary>
        public Project Project
        {
            get { return m_Project; }
        }

        /// <summary>
        /// Store
        /// </summary>
        public DataStore Store
        {
            get { return m_Store; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project">Project</param>
        /// <param name="store">Store</param>
        internal ProjectEventArgs(Project project, DataStore store)
        {
            this.m_Project = project;
            this.m_Store = store;
        }
    }

    /// <summary>
    /// Event argument specific to scenario events
    /// </summary>
    internal sealed class ScenarioEventArgs : EventArgs
    {
        /// <summary>
        /// Scenario and store are kept as given, without null checks.
        /// </summary>
        private readonly Scenario m_Scenario;
        private readonly DataStore m_Store;

        /// <summary>
        /// Scenario
        /// </summary>
        public Scenario Scenario
        {
            get { return m_Scenario; }
        }

        /// <summary>
        /// Data store
        /// </summary>
        public DataStore Store
        {
            get { return m_Store; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scenario">Scenario</param>
        /// <param name="store">Store</param>
        internal ScenarioEventArgs(Scenario scenario, DataStore store)
        {
            this.m_Scenario = scenario;
            this.m_Store = store;
        }
    }

    /// <summary>
    /// Event argument for data sheet events
    /// </summary>
    public class DataSheetEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other argument types here, this class is not sealed; a derived type still
        /// needs access to the internal constructor.
        /// </summary>
        private readonly DataSheet m_DataSheet;

        /// <summary>
        /// DataSheet
        /// </summary>
        public DataSheet DataSheet
        {
            get { return m_DataSheet; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSheet">DataSheet</param>
        internal DataSheetEventArgs(DataSheet dataSheet)
        {
            this.m_DataSheet = dataSheet;
        }
    }

    /// <summary>
    /// Event argument for data sheet row events
    /// </summary>
    public sealed class DataSheetRowEventArgs : EventArgs
    {
        /// <summary>
        /// Carries no data; it only signals that a row event happened, and only this assembly can
        /// create it.
        /// </summary>
        internal DataSheetRowEventArgs()
        {
        }
    }
}
