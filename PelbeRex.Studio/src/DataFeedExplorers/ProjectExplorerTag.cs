using System.Runtime.CompilerServices;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The tag of a project's view (its data feed explorer, docked or detached).
    /// </summary>
    internal class ProjectExplorerTag
    {
        private readonly Project m_project;

        /// <summary>
        /// Constructor to create a project explorer tag.
        /// </summary>
        /// <param name="project">The project associated with this tag.</param>
        internal ProjectExplorerTag(Project project)
        {
            m_project = project;
        }

        /// <summary>
        /// The project associated with this tag.
        /// </summary>
        public Project Project
        {
            get { return m_project; }
        }

        /// <summary>
        /// Two project explorer tags are equal for the very same Project instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return (object)this.Project == (object)((ProjectExplorerTag)obj).Project;
        }

        /// <summary>
        /// Identity hash of the project, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(m_project);
        }
    }
}
