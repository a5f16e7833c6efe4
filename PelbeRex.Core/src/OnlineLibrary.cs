/*
 * OnlineLibrary holds the details of one downloadable template library. The constructor sets them
 * once, and they are read-only afterwards. OnlineLibraryCollection indexes these entries by Name,
 * ignoring case.
 */
using System;
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    /// <summary>
    /// A template library that a package offers for download (an onlineLibrary element of the
    /// package index).
    /// </summary>
    internal sealed class OnlineLibrary
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public string LibraryLocation { get; private set; }
        public string ImageLocation { get; private set; }
        public string PackageName { get; private set; }
        public string PackageVersion { get; private set; }

        /// <summary>
        /// The arguments are stored as given, with no checks, so any of them can be null.
        /// </summary>
        public OnlineLibrary(string name, string displayName, string description, string libraryLocation, string imageLocation, string packageName, string packageVersion)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.LibraryLocation = libraryLocation;
            this.ImageLocation = imageLocation;
            this.PackageName = packageName;
            this.PackageVersion = packageVersion;
        }
    }

    /// <summary>
    /// Stores a collection of OnlineLibrary objects keyed by name.
    /// </summary>
    internal sealed class OnlineLibraryCollection : KeyedCollection<string, OnlineLibrary>
    {
        /// <summary>
        /// Keys are compared ignoring case, so adding a second entry whose Name differs only in
        /// case throws a duplicate-key error.
        /// </summary>
        internal OnlineLibraryCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(OnlineLibrary item)
        {
            // Name has a private setter, so an item's key cannot change after it is added.
            return item.Name;
        }
    }
}
