namespace PelbeRex.Core
{
    /// <summary>
    /// A custom collection that holds built-for package information.
    /// </summary>
    internal sealed class BuiltForPackageCollection : PelbeRexKeyedCollection<string, BuiltForPackage>
    {
        /// <summary>
        /// Gets the name for the specified item.
        /// </summary>
        /// <param name="item">Specified BuiltForPackage item</param>
        /// <returns></returns>
        protected override string GetKeyForItem(BuiltForPackage item)
        {
            // Keyed by package name, so one package can list only one required version of each
            // dependency.
            return item.Name;
        }
    }
}
