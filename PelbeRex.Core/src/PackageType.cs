using System.Collections.Generic;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a package type.
    /// </summary>
    internal class PackageType
    {
        private string m_Name;

        /// <summary>
        /// Gets or sets the name of the package type.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// List of packages for the package type.
        /// </summary>
        public PackageCollection Packages = new PackageCollection();

        /// <summary>
        /// Initializes a new instance of the PackageType class using the 
        /// specified package name.
        /// </summary>
        /// <param name="name">Name.</param>
        public PackageType(string name)
        {
            this.Name = name;
        }
    }
}
