using PelbeRex.Core;
using System;
using System.Collections.Generic;
using System.Data;

namespace PelbeRex.Core
{
    /// <summary>
    /// A project defines the geographic scope, resolution, and folder structure for a library.
    /// </summary>
    //---------------------------------------------------------------------------------
    public sealed class Project : LibraryObject
    {
        /// <summary>
        /// Get the collection of folders within the project.
        /// </summary>
        //---------------------------------------------------------------------------------
        public FolderCollection Folders
        {
            get { return m_Folders; }
        }

        /// <summary>
        /// Get the collection of scenarios within the project.
        /// </summary>
        //---------------------------------------------------------------------------------
        public ScenarioCollection Scenarios
        {
            get { return m_Scenarios; }
        }

        /// <summary>
        /// Get the collection of data feeds within the project.
        /// </summary>
        //---------------------------------------------------------------------------------
        public DataFeedCollection DataFeeds
        {
            get { return m_DataFeeds; }
        }

        /// <summary>
        /// Get the collection of results for all scenarios within the project.
        /// </summary>
        //---------------------------------------------------------------------------------
        public ScenarioResultCollection Results
        {
            get { return m_Results; }
        }

        private bool m_IsActive;

        private readonly FolderCollection m_Folders = new FolderCollection();
        private readonly ScenarioCollection m_Scenarios = new ScenarioCollection();
        private readonly DataFeedCollection m_DataFeeds = new DataFeedCollection();
        private readonly ScenarioResultCollection m_Results = new ScenarioResultCollection();

        internal Project(int id, string name, string owner, string description, bool isActive, bool isReadOnly, DateTime dateLastModified, Library library)
            : base(id, name, owner, description, isReadOnly, dateLastModified, library, LibraryObjectType.Project)
        {
            m_IsActive = isActive;

            // Adding or removing folders and scenarios is recorded as a change on the project.
            // Data feed and result collections are not watched.
            m_Folders.CollectionChanged += CollectionChanged;
            m_Scenarios.CollectionChanged += CollectionChanged;
        }

        /// <summary>
        /// Frees the unmanaged resources owned by the Project and optionally disposes of the managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        //---------------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                //Dispose the DataFeeds here because the schemada returned by each DataFeed must explicitly
                //destroyed. Normally this action occurs in the DataFeedCollections Finalizer method, which
                //also override remove the DataSheets. However, because the DataFeedCollection is a shared
                //object, that means the Finalizer may not be called if there are other references open.
                //By Disposing them here we make sure they are properly cleaned up.

                foreach (DataFeed df in this.DataFeeds)
                {
                    df.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        //---------------------------------------------------------------------------------

        /// <summary>
        /// Delete this project from the library.
        /// </summary>
        //---------------------------------------------------------------------------------
        public void Delete()
        {
            this.DeleteProject();
        }

        //---------------------------------------------------------------------------------

        internal bool IsActive
        {
            get { return m_IsActive; }

            set
            {
                m_IsActive = value;
                // Unlike other properties, a change to the active flag raises no PropertyChanged
                // event and is only recorded in Changes.
                this.Changes.Add(new ChangeRecord(this, "Active Project"));
            }
        }

        /// <summary>
        /// Return a data sheet from the project, if it exists, else null.
        /// </summary>
        /// <param name="dataSheetName">Name of the data sheet.</param>
        //---------------------------------------------------------------------------------
        public DataSheet GetDataSheet(string dataSheetName)
        {
            return this.FindDataSheet(dataSheetName);
        }

        //---------------------------------------------------------------------------------

        internal void RefreshDataFeeds(DataStore store)
        {
            // Only project-scope feeds from the library's packages count. A feed is added if it is
            // missing, and removed if its package is gone or its status failed or is missing.
            DataFeedMetaDataCollection dfmc = new DataFeedMetaDataCollection();

            foreach (Package pkg in this.Library.Packages)
            {
                foreach (DataFeedMetaData dfm in pkg.DataFeedMetaData)
                {
                    if (dfm.DataScope == DataScope.Project)
                    {
                        dfmc.Add(dfm);
                    }
                }
            }

            foreach (DataFeedMetaData dfm in dfmc)
            {
                if (!this.DataFeeds.Contains(dfm.Name))
                {
                    if (dfm.Package.GeneralStatusFailedOrMissing() || dfm.Package.ResolutionStatusFailedOrMissing())
                    {
                        // Do not add DataFeed associated with an invalid package
                        continue;
                    }

                    DataFeed df = this.Library.ReflectionCreateDataFeed(dfm, this, null, store);

                    foreach (DataSheet ds in df.DataSheets)
                    {
                        // Each new sheet loads its data from the store before the feed is added to
                        // the collection.
                        ds.GetData(store);
                    }

                    this.DataFeeds.Add(df);
                }
            }

            // Stale feeds are collected first and removed afterwards, because removing them while
            // enumerating DataFeeds would invalidate the enumerator.
            List<DataFeed> staleDataFeeds = new List<DataFeed>();

            foreach (DataFeed df in this.DataFeeds)
            {
                if (!dfmc.Contains(df.Name) || df.MetaData.Package.GeneralStatusFailedOrMissing() 
                    || df.MetaData.Package.ResolutionStatusFailedOrMissing())
                {
                    staleDataFeeds.Add(df);
                }
            }

            foreach (DataFeed df in staleDataFeeds)
            {
                //Explicitly call Dispose so that any Schemadas get properly cleaned up
                df.Dispose();
                this.DataFeeds.Remove(df);
            }
        }

        internal void AddDefaultRecords(DataStore store)
        {
            foreach (DataFeed df in this.DataFeeds)
            {
                foreach (DataSheet ds in df.DataSheets)
                {
                    ds.AddDefaultRecords(store);
                }
            }
        }

        internal void SetIsReadOnly(bool value, bool applyToChildren)
        {
            this.IsReadOnly = value;

            if (applyToChildren)
            {
                // Deleted folders and scenarios are skipped so their read-only state stays as it
                // was. Folders pass the flag on to their own children.
                foreach (var folder in this.Folders)
                {
                    if (!folder.IsDeleted)
                    {
                        folder.SetIsReadOnly(value, applyToChildren);
                    }
                }

                foreach (var scenario in this.Scenarios)
                {
                    if (!scenario.IsDeleted)
                    {
                        scenario.IsReadOnly = value;
                    }
                }
            }
        }

        private void CollectionChanged(object sender, EventArgs e)
        {
            this.Changes.Add(new ChangeRecord(sender, "Changed Collection"));
        }

        /// <summary>
        /// Returns the first matching sheet found in feed order, or null if no feed has it.
        /// </summary>
        private DataSheet FindDataSheet(string dataSheetName)
        {
            foreach (DataFeed df in this.DataFeeds)
            {
                if (df.DataSheets.Contains(dataSheetName))
                {
                    return df.DataSheets[dataSheetName];
                }
            }

            return null;
        }

        private void DeleteProject()
        {
            this.Library.DeleteProject(this);
        }
    }
}
