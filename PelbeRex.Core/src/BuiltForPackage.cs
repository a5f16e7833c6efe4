using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a package that is required by another package.
    /// </summary>
    internal class BuiltForPackage
    {
        private string m_Name;
        private string m_Version;
        private double m_SchemaVersion;
        private int m_Build;

        /// <summary>
        /// Gets package name.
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
        /// Gets the package version.
        /// </summary>
        public string Version
        {
            get
            {
                return m_Version;
            }
            set
            {
                m_Version = value;
            }
        }

        /// <summary>
        /// Gets the package schema version.
        /// </summary>
        public double SchemaVersion
        {
            get
            {
                return m_SchemaVersion;
            }
            set
            {
                m_SchemaVersion = value;
            }
        }

        /// <summary>
        /// Gets the package build.
        /// </summary>
        public int Build
        {
            get
            {
                return m_Build;
            }
            set
            {
                m_Build = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the BuiltForPackage class using the 
        /// specified package name and version.
        /// </summary>
        /// <param name="name">Package name.</param>
        /// <param name="version">Package version.</param>
        public BuiltForPackage(string name, string version)
        {
            this.Name = name;
            this.Version = version;
            // Version must have at least three dot-separated parts; for example, "2.1.7" gives
            // Build 7. With fewer parts, versions[2] throws IndexOutOfRangeException, and a
            // non-numeric third part throws FormatException.
            string[] versions = this.Version.Split('.');

            // The schema version comes from the full version string, separately from the split
            // used for Build.
            this.SchemaVersion = PelbeRex.Process.VersionUtils.SchemaVersionFromVersionString(version);
            this.Build = Convert.ToInt32(versions[2]);
        }
    }
}
