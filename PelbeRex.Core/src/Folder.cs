/*
 * Models a library folder that holds child folders, projects and scenarios. The constructor hooks
 * one handler to all three child collections, so adding or removing a child adds a change record
 * to the folder's Changes. SetIsReadOnly pushes a read-only flag down the tree of children that
 * are not deleted, and Delete passes the folder to its owning library.
 */
using System;
using System.Xml.Serialization;

namespace PelbeRex.Core
{
    /// <summary>
    /// A folder containing folders, projects and scenarios.
    /// </summary>
    public sealed class Folder : LibraryObject
    {
        internal Folder(int id, string name, string owner, string description, bool isReadOnly, DateTime dateLastModified, Library library)
            : base(id, name, owner, description, isReadOnly, dateLastModified, library, LibraryObjectType.Folder)
        {            
            // Field initializers run before this constructor body, so the three collections
            // already exist here and can be subscribed to.
            this.Folders.CollectionChanged += this.OnCollectionChanged;
            this.Projects.CollectionChanged += this.OnCollectionChanged;
            this.Scenarios.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// Deletes the folder from the library.
        /// </summary>
        internal void Delete()
        {
            this.Library.DeleteFolder(this);
        }

        /// <summary>
        /// Sets this folder's flag first. When applyToChildren is true, subfolders and projects
        /// recurse with the same arguments, while scenarios only get their own flag set. Children
        /// marked deleted are skipped at every level.
        /// </summary>
        internal void SetIsReadOnly(bool value, bool applyToChildren)
        {
            this.IsReadOnly = value;

            if (applyToChildren)
            {
                foreach (Folder f in this.Folders)
                {
                    if (!f.IsDeleted)
                    {
                        f.SetIsReadOnly(value, applyToChildren);
                    }
                }

                foreach (Project p in this.Projects)
                {
                    if (!p.IsDeleted)
                    {
                        p.SetIsReadOnly(value, applyToChildren);
                    }
                }

                foreach (Scenario s in this.Scenarios)
                {
                    if (!s.IsDeleted)
                    {
                        s.IsReadOnly = value;
                    }
                }    
            }
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            // The sender is the child collection that changed, so the record names which of the
            // three it was.
            this.Changes.Add(new ChangeRecord(sender, "Changed Collection"));
        }
        
        /// <summary>
        /// Gets the folder collection.
        /// </summary>
        public FolderCollection Folders
        {
            get
            {
                return m_Folders;
            }
        }

        /// <summary>
        /// Gets the project collection.
        /// </summary>
        public ProjectCollection Projects
        {
            get
            {
                return m_Projects;
            }
        }

        /// <summary>
        /// Gets the scenario collection.
        /// </summary>
        public ScenarioCollection Scenarios
        {
            get
            {
                return m_Scenarios;
            }
        }

        /// <summary>
        /// The fields are readonly, so the handlers attached in the constructor stay on the same
        /// collection instances for the folder's lifetime.
        /// </summary>
        private readonly FolderCollection m_Folders = new FolderCollection();
        private readonly ProjectCollection m_Projects = new ProjectCollection();
        private readonly ScenarioCollection m_Scenarios = new ScenarioCollection();
    }
}
