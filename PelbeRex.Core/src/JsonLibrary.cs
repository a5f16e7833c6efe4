/*
 * Builds a summary of a library and project: name, owner, description, the non-core packages and
 * their versions as pipe-joined lists, file size, last-modified text and the core package version.
 * Every value is computed once in the constructor from the Library, the Project and the supplied
 * id.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;

namespace PelbeRex.Core
{
    internal class JsonLibrary
    {
        public string LibraryId { get; set; }
        public string LibraryName { get; set; }
        public string Owner { get; set; }
        public string Description { get; set; }
        public string PackageName { get; set; }  
        public string PackageVersion { get; set; }
        public string FileSize { get; set; }
        public string LastModified { get; set; }
        public int ProjectId { get; set; }
        public string PelbeRexVersion { get; set; }

        public JsonLibrary(Library lib, Project proj, string libraryId)
        {
            this.LibraryId = libraryId;
            this.LibraryName = lib.Name;
            this.Owner = lib.Owner;
            this.Description = CoreShared.CreateJSONFriendlyString(lib.Description);
            this.PackageName = GetPackages(lib);
            this.PackageVersion = GetPackageVersions(lib);
            // The connection string is used directly as a file path, so it must name the library
            // file itself.
            this.FileSize = CoreShared.GetHumanReadableFileSize(new FileInfo(lib.Connection.ConnectionString).Length);
            // The date uses a fixed yyyy-MM-dd pattern, but ToShortTimeString follows the current
            // culture's short time pattern, whatever culture is passed to Format.
            this.LastModified = String.Format(CultureInfo.InvariantCulture, "{0} at {1}", lib.LastModified.ToString("yyyy-MM-dd"), lib.LastModified.ToShortTimeString());
            this.ProjectId = proj.Id;
            // Requires a package named "core" in the library; its version is reported as the
            // PelbeRex version.
            this.PelbeRexVersion = lib.Packages["core"].Version;
        }

        /// <summary>
        /// Joins the non-core package names with '|', so packages core, a and b give 'a|b'; returns
        /// null when there is no package other than core.
        /// </summary>
        private static string GetPackages(Library library)
        {
            StringBuilder packageList = new StringBuilder();

            foreach (Package p in library.Packages)
            {
                if (p.Name != "core")
                {
                    packageList.AppendFormat("{0}|", p.Name);
                }
            }

            string result = packageList.ToString().TrimEnd(new char[] { '|' });

            if (string.IsNullOrEmpty(result)) 
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Uses the same order and filter as GetPackages, so the nth version lines up with the nth
        /// name; returns null when no non-core package exists.
        /// </summary>
        private static string GetPackageVersions(Library library)
        {
            StringBuilder packageVersionList = new StringBuilder();
           
            foreach (Package p in library.Packages)
            {
                if (p.Name != "core")
                {
                    packageVersionList.AppendFormat("{0}|", p.Version);
                }
            }

            string result = packageVersionList.ToString().TrimEnd(new char[] { '|' });

            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            return result;
        }
    }
}
