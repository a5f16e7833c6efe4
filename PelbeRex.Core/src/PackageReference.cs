namespace PelbeRex.Core
{
    /// <summary>
    /// Describes a package, its target version, and the two schema versions used to compare it with
    /// the running application.
    /// </summary>
    internal class PackageReference
    {
        /// <summary>
        /// Name of the package
        /// </summary>
        public string Name
        {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }

        /// <summary>
        /// Description of the package
        /// </summary>
        public string Description
        {
            get {
                return this.description;
            }
            set {
                this.description = value;
            }
        }

        /// <summary>
        /// Software version for which this package is intended
        /// </summary>
        public string Version
        {
            get {
                return this.version;
            }
            set {
                this.version = value;
            }
        }

        /// <summary>
        /// The schema version of the currently running application
        /// </summary>
        public double CurrentSchemaVersion
        {
            get {
                return this.currentSchemaVersion;
            }
            set {
                this.currentSchemaVersion = value;
            }
        }

        /// <summary>
        /// The schema version for which this package was intended
        /// </summary>
        public double PackageSchemaVersion
        {
            get {
                return this.packageSchemaVersion;
            }
            set {
                this.packageSchemaVersion = value;
            }
        }

        private string name;

        private string description;

        private string version;

        private double currentSchemaVersion;

        private double packageSchemaVersion;
    }
}
