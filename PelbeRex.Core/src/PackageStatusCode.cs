namespace PelbeRex.Core
{
    /// <summary>
    /// Failure code for package verification
    /// </summary>
    internal enum PackageStatusCode
    {
        /// <summary>
        /// Package is OK
        /// </summary>
        OK = 0,

        /// <summary>
        /// General fail on open package
        /// </summary>
        PackageFailed = 1,

        /// <summary>
        /// Package is not present
        /// </summary>
        PackageMissing = 2,

        /// <summary>
        /// Schema warnings are benign (migration of package is successful)
        /// </summary>
        SchemaWarningBenign = 3,

        /// <summary>
        /// Severe schema warning (migration of package is not possible). A
        /// partial recovery can be attempted in this case if "Locked Data"
        /// is the only issue preventing package migration
        /// </summary>
        SchemaWarningSevere = 4,

        /// <summary>
        /// Some or all metadata is missing from the library
        /// </summary>
        MetaDataMissing = 5,

        /// <summary>
        /// The metadata present in the library don't match those
        /// of the current PelbeRex client session
        /// </summary>
        MetaDataPelbeRexVersionMismatch = 6,

        /// <summary>
        /// The package is deprecated
        /// </summary>
        Deprecated = 7,

        /// <summary>
        /// A newer version of the package is available
        /// </summary>
        Outdated = 8
    }
}
