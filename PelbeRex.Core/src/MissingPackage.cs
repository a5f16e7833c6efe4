using System;
using System.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a missing PelbeRex package.  This class is essentially used 
    /// as a placeholder for a package when the package plug-in is missing from 
    /// the system.
    /// </summary>
    internal class MissingPackage : Package
    {
        /// <summary>
        /// Initializes a new instance of the MissingPackage class.
        /// </summary>
        /// <param name="name">New programmatic name of package.</param>
        /// <param name="displayName">New display name of package.</param>
        /// <param name="description">New description of package.</param>
        /// <param name="version">New version of package.</param>
        /// <param name="schemaVersion">New schema version of package.</param>
        public MissingPackage(
            string name,
            string displayName,
            string description,
            string version,
            double schemaVersion) : base()
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.Version = version;
            this.SchemaVersion = schemaVersion;

            // The PackageMissing status marks this object as a placeholder rather than a loaded
            // plug-in.
            this.SetGeneralStatus(
                PackageStatusCode.PackageMissing,
                "Missing Package");

            // Origin holds "N/A" values, so code that reads Origin gets a non-null object instead
            // of a real directory.
            this.Origin = new PelbeRexDirectory("N/A", "N/A");
        }
    }
}
