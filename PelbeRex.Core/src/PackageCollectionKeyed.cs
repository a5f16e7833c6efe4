using System.Collections.Generic;

namespace PelbeRex.Core
{
    /// <summary>
    /// A custom keyed collection that holds packages and provides a default, 
    /// sorted view through the <see cref="Package.Name"/> (i.e. key).
    /// </summary>
    internal class PackageCollectionKeyed : PelbeRexKeyedCollection<string, Package>
    {
        private readonly PackageComparer m_PackageComparer = new PackageComparer();

        /// <summary>
        /// Initializes a new instance of the PackageCollectionKeyed class.
        /// </summary>
        public PackageCollectionKeyed() : base()
        {
            // Set in the constructor so the sorted view is active before any package is added;
            // ItemComparer supplies the order.
            this.IsSorted = true;
        }

        /// <summary>
        /// Gets the key from the specified Package.
        /// </summary>
        /// <param name="item">Specified package.</param>
        /// <returns></returns>
        protected override string GetKeyForItem(Package item)
        {
            return item.Name;
        }

        /// <summary>
        /// Gets the PackageComparer to use to sort the package collection.
        /// </summary>
        /// <returns></returns>
        protected override IComparer<Package> ItemComparer()
        {
            return m_PackageComparer;
        }

        /// <summary>
        /// Orders packages by Name only, using the current culture, so the sort order can differ
        /// between machine locales. Packages with equal names compare as 0.
        /// </summary>
        private class PackageComparer : IComparer<Package>
        {
            public int Compare(Package a, Package b)
            {
                // Culture-aware comparison; for example, "alpha" sorts before "Beta" rather than
                // by raw code points.
                return string.Compare(a.Name, b.Name, System.StringComparison.CurrentCulture);
            }
        }
    }
}
