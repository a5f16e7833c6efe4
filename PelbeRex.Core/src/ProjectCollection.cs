/*
 * Holds a library's projects keyed by Id, with name order under the current culture supplied as
 * the item comparer. Lookups by id or by name scan the items in order. They pass over deleted
 * projects, and also child projects when skipChildren is true. GetNextProjectName uses the name
 * lookup to build a name that no such visible project already has.
 */
using PelbeRex.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// A collection of projects indexed by project Id.
    /// </summary>
    //---------------------------------------------------------------------------------
    public sealed class ProjectCollection : PelbeRexKeyedCollection<int, Project>
    {
        private class ProjectNameComparer : IComparer<Project>
        {
            public int Compare(Project x, Project y)
            {
                return String.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
            }
        }

        private readonly ProjectNameComparer m_Comparer = new ProjectNameComparer();

        internal ProjectCollection()
            : base()
        {
            this.IsSorted = true;
        }

        /// <summary>
        /// Returns an id for a particular project.
        /// </summary>
        /// <param name="item"></param>
        //---------------------------------------------------------------------------------
        protected override int GetKeyForItem(Project item)
        {
            return item.Id;
        }

        /// <summary>
        /// Returns a project item comparer.
        /// </summary>
        //---------------------------------------------------------------------------------
        protected override IComparer<Project> ItemComparer()
        {
            return m_Comparer;
        }

        /// <summary>
        /// Scans instead of using the key lookup, so deleted projects and, when asked, child
        /// projects are ignored. Returns null when nothing matches.
        /// </summary>
        private Project FindProjectFromId(int id, bool skipChildren)
        {
            foreach (Project project in this.Items)
            {
                if (!project.IsDeleted)
                {
                    if (skipChildren == false || project.IsChild == false)
                    {
                        if (project.Id == id)
                        {
                            return project;
                        }
                    }
                }
            }

            return null;
        }

        internal Project GetProject(string name, bool skipChildren)
        {
            foreach (Project project in this.Items)
            {
                if (!project.IsDeleted)
                {
                    if (skipChildren == false || project.IsChild == false)
                    {
                        // Names match by ordinal comparison, so names differing only in case are
                        // distinct here, while sorting uses current-culture order.
                        if (String.Compare(project.Name, name, StringComparison.Ordinal) == 0)
                        {
                            return project;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// originalId must have a value when isCopy is true, or .Value throws. If the original is
        /// not found among the visible projects, no " - Copy" is added.
        /// </summary>
        internal string GetNextProjectName(string proposedName, bool skipChildren, bool isCopy, int? originalId)
        {
            string origName = proposedName;

            if (isCopy && this.FindProjectFromId(originalId.Value, skipChildren) != null)
            {
                origName = proposedName + " - Copy";
            }

            // Example: copying Alpha while the original is present starts from Alpha - Copy. If
            // that is taken, the loop tries Alpha - Copy (2), then (3), so (1) is never produced.
            int num = 1;
            string name = origName;

            while (this.GetProject(name, skipChildren) != null)
            {
                num++;
                name = String.Format(CultureInfo.InvariantCulture, "{0} ({1})", origName, num);
            }

            return name;
        }
    }
}
