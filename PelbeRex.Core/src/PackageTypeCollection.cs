using System;
using System.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// A custom collection that holds package types.
    /// </summary>
    internal sealed class PackageTypeCollection : PelbeRexKeyedCollection<string, PackageType>
    {
        /// <summary>
        /// Gets the name for the specified item.
        /// </summary>
        /// <param name="item">Specified item.</param>
        /// <returns></returns>
        protected override string GetKeyForItem(PackageType item)
        {
            return item.Name;
        }

        /// <summary>
        /// Gets the specified packages from the collection.
        /// </summary>
        /// <param name="name">Package name.</param>
        /// <returns></returns>
        public PackageCollection GetPackages(string name)
        {
            PackageCollection packages = new PackageCollection();

            // Looks in every package type, so the result can hold several versions or duplicates
            // of one name from different types.
            foreach (PackageType type in this.Items)
            {
                foreach (Package package in type.Packages)
                {
                    // Ordinal equality is case-sensitive, unlike the culture-aware sort in
                    // PackageCollectionKeyed.
                    if (package.Name == name)
                    {
                        packages.Add(package);
                    }
                }
            }

            // Returns an empty collection, never null, when no package matches.
            return packages;
        }

        /// <summary>
        /// Gets the specified package from the collection.
        /// </summary>
        /// <param name="name">Package name.</param>
        /// <param name="version">Version number.</param>
        /// <returns></returns>
        public Package GetPackage(string name, string version)
        {
            PackageCollection list = this.GetPackages(name);

            // Returns the first match in type order; if duplicates share the same version, later
            // ones are never returned.
            foreach (Package package in list)
            {
                if (package.Version == version)
                {
                    return package;
                }
            }

            // Returns null when either the name or the exact version string does not match.
            return null;
        }
    }
}
