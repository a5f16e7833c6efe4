namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates whether to include a behavior for choosing packages
    /// </summary>
    internal enum ChoosePackageMode
    {
        /// <summary>
        /// Dialog is used for choosing a local package
        /// </summary>
        LocalPackages,

        /// <summary>
        /// Dialog is used for choosing a package to add
        /// </summary>
        AddPackage,

        /// <summary>
        /// Dialog is used for changing a package
        /// </summary>
        ChangePackage
    }
}
