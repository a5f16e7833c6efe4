/*
 * Manages a package repository laid out as repository/name/version, where each version entry is a
 * folder or a file, and also reads a remote XML index of downloadable packages. PackageCollection
 * keeps packages ordered by version and keyed by name-version. PackageManager installs, lists,
 * locates and removes repository entries. Archive and web installs extract into a queue folder
 * that is cleared before and after each install, validate the package, then move it into place;
 * folder installs create an external reference instead. Loading goes through TryLoadPackage, which
 * records failures as a PackageFailed status, and deletions go through Remove, which refuses paths
 * outside the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using PelbeRex.Process;
using PelbeRex.Analytics;
using PelbeRex.Analytics.Events;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    /// <summary>
    /// Sorted collection whose comparer orders packages with Package.CompareVersion; a side
    /// dictionary gives name-version lookup and holds each pair at most once.
    /// </summary>
    internal sealed class PackageCollection : PelbeRexCollection<Package>
    {
        private readonly VersionComparer m_Comparer = new VersionComparer();
        /// <summary>
        /// Holds the same packages as the list, keyed by CreateLookupKey; it is kept in step only
        /// through InsertItem.
        /// </summary>
        private readonly Dictionary<string, Package> m_PackageDictionary = new Dictionary<string, Package>();

        public PackageCollection()
        {
            this.IsSorted = true;
        }

        protected override IComparer<Package> ItemComparer()
        {
            return m_Comparer;
        }

        protected override void InsertItem(int index, Package item)
        {
            string key = CreateLookupKey(item);

            // A package whose name-version key is already present is skipped without error, so
            // callers that must detect duplicates, as GetRemotePackageTypes does, check GetPackage
            // first.
            if (!m_PackageDictionary.ContainsKey(key))
            {
                base.InsertItem(index, item);
                m_PackageDictionary.Add(key, item);
            }
        }

        /// <summary>
        /// Exact match on name and version; returns null rather than throwing when the pair was
        /// never inserted.
        /// </summary>
        internal Package GetPackage(string name, string version)
        {
            string key = CreateLookupKey(name, version);

            if (m_PackageDictionary.ContainsKey(key))
            {
                return m_PackageDictionary[key];
            }

            return null;
        }

        private class VersionComparer : IComparer<Package>
        {
            public int Compare(Package a, Package b)
            {
                return a.CompareVersion(b);
            }
        }

        private static string CreateLookupKey(Package a)
        {
            return CreateLookupKey(a.Name, a.Version);
        }

        /// <summary>
        /// Joins with a hyphen, e.g. name 'foo' and version '1.2.3' give the key 'foo-1.2.3'.
        /// </summary>
        private static string CreateLookupKey(string a, string b)
        {
            return string.Format("{0}-{1}", a, b);
        }
    }

    /// <summary>
    /// Resolves the system and remote locations once at construction; every repository and queue
    /// path below is derived from m_SystemLocation, and the index URL comes from m_RemoteLocation.
    /// </summary>
    internal class PackageManager
    {
        private readonly SystemLocation m_SystemLocation;
        private readonly RemoteLocation m_RemoteLocation;

        public PackageManager()
        {
            m_SystemLocation = CoreShared.GetSystemLocation();
            m_RemoteLocation = CoreShared.GetRemoteLocation();
        }

        /// <summary>
        /// Writes a fresh .metadata file into the source folder before zipping, so it becomes part
        /// of the archive; the folder's contents go in without the folder itself as a root entry,
        /// and entry names pass through CompressionEncoder.
        /// </summary>
        public static void CreatePackage(string fromFolderName, string packageFileName)
        {
            SetMetaData(fromFolderName);

            CompressionEncoder encoder = new CompressionEncoder();

            ZipFile.CreateFromDirectory(
                fromFolderName,
                packageFileName,
                CompressionLevel.Optimal,
                false,
                encoder);
        }

        /// <summary>
        /// Counts repository/name/version as installed whether that entry is a folder or a file,
        /// the same two forms Remove and TryLoadPackage handle.
        /// </summary>
        public bool IsPackageInstalled(string name, string version)
        {
            string dir = Path.Combine(CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false), name, version);
            return File.Exists(dir) || Directory.Exists(dir);
        }

        /// <summary>
        /// A name counts only if its folder holds at least one entry, because
        /// LoadPackagesFromFolder drops name folders whose collections stay empty.
        /// </summary>
        public bool IsPackageInstalled(string name)
        {
            return GetInstalledPackageTypes().Contains(name);
        }

        /// <summary>
        /// Drops the patch part, e.g. '2.3.7' becomes '2.3', then looks for any folder or file
        /// under repository/name starting with '2.3.'. The version must contain a dot; otherwise
        /// LastIndexOf gives -1 and Substring throws.
        /// </summary>
        public bool IsPackageInstalledMajorMinor(string name, string version)
        {
            bool result = false;
            string repo = CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false);

            // Trim the patch version
            string MajorMinor = version.Substring(0, version.LastIndexOf('.'));

            // Search for the package in the installation folder
            string dir = Path.Combine(repo, name);
            if (Directory.Exists(dir))
            {
                // The trailing dot in the prefix keeps '2.3' from matching '2.30.1' while still
                // matching '2.3.0' and '2.3.12'.
                result = Directory.EnumerateDirectories(dir).Any(f => Path.GetFileName(f).StartsWith(MajorMinor + ".", StringComparison.Ordinal));
                if (!result) result = Directory.EnumerateFiles(dir).Any(f => Path.GetFileName(f).StartsWith(MajorMinor + ".", StringComparison.Ordinal));
            }

            return result;
        }

        public string GetInstalledPackagePath(string name, string version)
        {
            return Path.Combine(CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false), name, version);
        }

        /// <summary>
        /// Returns the full path of the 'major.minor.*' match that sorts last as a string, not as a
        /// number: with '2.3.9' and '2.3.10' installed, '2.3.10' sorts first, so '2.3.9' is
        /// returned.
        /// </summary>
        public string GetInstalledPackagePathMajorMinor(string name, string version)
        {
            // Trim the patch version
            string repo = CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false);
            string MajorMinor = version.Substring(0, version.LastIndexOf('.'));

            // When multiple versions of a specific package is installed, return the most recent version
            // based on alphanumeric sorting
            string path = Path.Combine(repo, name);
            string[] pathsDir = Directory.GetDirectories(path, $"{MajorMinor}.*");
            string[] pathsFile = Directory.GetFiles(path, $"{MajorMinor}.*");
            string[] paths = pathsDir.Concat(pathsFile).ToArray();
            Array.Sort(paths);

            // With no match the array is empty and Last throws; a missing name folder already
            // makes GetDirectories throw.
            return paths.Last();
        }

        /// <summary>
        /// Checks existence before loading. The load applies the repository version check, so a
        /// folder-name mismatch comes back as a PackageFailed status, not an exception.
        /// </summary>
        public Package GetInstalledPackage(string name, string version)
        {
            string dir = GetInstalledPackagePath(name, version);

            if (!IsPackageInstalled(name, version))
            {
                CoreShared.ThrowArgumentException("The package is not installed: {0} [{1}]", name, version);
            }

            return TryLoadPackage(dir);
        }

        public Package GetInstalledPackageMajorMinor(string name, string version)
        {
            // The path lookup runs before the installed check, so when nothing matches, the
            // exception comes from GetInstalledPackagePathMajorMinor rather than from the 'not
            // installed' message below.
            string Path = GetInstalledPackagePathMajorMinor(name, version);

            if (!IsPackageInstalledMajorMinor(name, version))
            {
                CoreShared.ThrowArgumentException("The package is not installed: {0} [{1}]", name, version);
            }

            return TryLoadPackage(Path);
        }

        /// <summary>
        /// Picks the last package in the name's collection, which PackageCollection orders with its
        /// version comparer; entries that failed to load are part of that collection too.
        /// </summary>
        public Package GetDefaultInstalledPackage(string name)
        {
            PackageTypeCollection installedTypes = GetInstalledPackageTypes();

            if (!installedTypes.Contains(name))
            {
                CoreShared.ThrowArgumentException("No packages named '{0}' are installed.", name);
            }

            PackageCollection packages = installedTypes[name].Packages;

            return packages[packages.Count - 1];
        }

        /// <summary>
        /// Loads core.package.xml from the entry assembly's folder directly through Package.Load,
        /// bypassing TryLoadPackage, so no PackageFailed status is substituted here.
        /// </summary>
        public Package GetSystemPackage()
        {
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string pkgFileName = Path.Combine(folder, "core.package.xml");

            Package pkg = new Package();
            pkg.Load(folder, pkgFileName);
            pkg.IsSystem = true;

            return pkg;
        }

        /// <summary>
        /// Resolves the exact name and version in a freshly downloaded remote index; an unknown
        /// name and an unknown version are reported with the same message.
        /// </summary>
        public void InstallFromWeb(string name, string version, bool force)
        {
            PackageTypeCollection types = GetRemotePackageTypes();

            if (!types.Contains(name))
            {
                CoreShared.ThrowArgumentException("Version '{0}' of the package '{1}' was not found.", version, name);
            }

            Package pkg = types[name].Packages.GetPackage(name, version);

            if (pkg == null)
            {
                CoreShared.ThrowArgumentException("Version '{0}' of the package '{1}' was not found.", version, name);
            }

            InstallFromWeb(pkg, force);
        }

        /// <summary>
        /// The queue folder is cleared before and, in the finally block, after the install, so a
        /// downloaded archive or partial extraction does not survive a failed install.
        /// </summary>
        public void InstallFromWeb(Package pkg, bool force)
        {
            try
            {
                ClearPackageQueue();

                // Assume we have a direct connection

                WebRequest.DefaultWebProxy = null;

                // DefaultWebProxy, set just above, is a process-wide static, so it also affects
                // every later WebRequest and WebClient. The archive is saved as
                // name-version.ssimpkg in the queue folder that InstallFromFileWork also extracts
                // into.
                string tempFileName = Path.Combine(
                    CoreShared.GetPackageQueueFolder(m_SystemLocation, true),
                    pkg.Name + "-" + pkg.Version + ".ssimpkg");

                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(pkg.Location, tempFileName);

                    InstallFromFileWork(tempFileName, force);

                    // Logged only after InstallFromFileWork returns, so a failed install records
                    // no download event.
                    AnalyticsManager.WriteEventToLog<PackageDownloaded>(new PackageDownloaded(pkg.Name, pkg.Version));
                }
            }
            finally
            {
                ClearPackageQueue();
            }
        }

        /// <summary>
        /// Same queue clearing as InstallFromWeb, applied to an archive already on disk.
        /// </summary>
        public void InstallFromFile(string fileName, bool force)
        {
            try
            {
                ClearPackageQueue();
                InstallFromFileWork(fileName, force);
            }
            finally
            {
                ClearPackageQueue();
            }
        }

        /// <summary>
        /// Does not clear the queue itself; its callers wrap it with ClearPackageQueue, which
        /// matters because ExtractToDirectory fails when a file it would write already exists.
        /// Name, version and minimum system version come from package.xml inside the archive, each
        /// read reopening the archive.
        /// </summary>
        public void InstallFromFileWork(string fileName, bool force)
        {
            string name = GetName(fileName);
            string version = GetVersion(fileName);
            string minSSimVersion = GetAttributeValueFromSSimPkg(fileName, "minPelbeRexVersion");

            // Name and version each become one path segment below the queue and repository
            // folders, so values such as '..', '' or 'a/b' are rejected before any path is built.
            EnsureFolderNameSegment(name, "name");
            EnsureFolderNameSegment(version, "version");

            string folder = Path.Combine(CoreShared.GetPackageQueueFolder(m_SystemLocation, true), name, version);

            // Confirm the minimum version of PelbeRex

            if (!VersionUtils.SystemIsAtLeastMinVersion(minSSimVersion))
            {
                CoreShared.ThrowArgumentException("The package '{0}' requires at least version '{1}' of PelbeRex.", name, minSSimVersion);
            }

            // Confirm that we don't already have the same version installed

            if (!force && IsPackageInstalled(name, version))
            {
                CoreShared.ThrowArgumentException("Version '{0}' of the package '{1}' is already installed. Remove it first, or use the 'force' argument.", version, name);
            }

            // Extract the package files to a temporary location

            using (ZipArchive archive = ZipFile.Open(fileName, ZipArchiveMode.Read))
            {
                // Extracts to queue/name/version, the same last two segments the repository uses,
                // so the repository version check in TryLoadPackage compares this folder name with
                // package.xml's version.
                archive.ExtractToDirectory(folder);
            }

            // TryLoadPackage does not throw for load errors; it sets a PackageFailed status, which
            // is checked next.
            Package package = TryLoadPackage(folder);

            // Confirm that the package can be successfully loaded as a package

            if (package.GeneralStatus.Code == PackageStatusCode.PackageFailed)
            {
                CoreShared.ThrowArgumentException("Cannot install a package that fails to load: {0}", package.GeneralStatus.Message);
            }

            // Move the temporary package files to their final destination

            string destFolder = GetDestinationFolder(package);
            // GetDestinationFolder has already deleted any existing repository/name/version entry,
            // which is required because Directory.Move fails when the destination exists; with
            // force, this is how an installed version gets replaced.
            Directory.Move(folder, destFolder);
        }

        /// <summary>
        /// Installs by reference: the folder stays where it is and an external reference to it is
        /// created at repository/name/version. The load skips the repository version check, since
        /// the source folder need not be named after its version. The load, minimum-version and
        /// already-installed checks otherwise match archive installs.
        /// </summary>
        public void InstallFromFolder(string folderName, bool force)
        {
            try
            {
                ClearPackageQueue();

                // Confirm that the folder we were given contains a package.xml file

                string packageFile = Path.Combine(folderName, "package.xml");

                if (!File.Exists(packageFile))
                {
                    CoreShared.ThrowArgumentException("The folder does not contain a package.xml file: {0}", folderName);
                }

                // Load the package

                Package pkg = TryLoadPackage(folderName, false);

                // Confirm that the package can be successfully loaded as a package

                if (pkg.GeneralStatus.Code == PackageStatusCode.PackageFailed)
                {
                    CoreShared.ThrowArgumentException("Cannot install a package that fails to load: {0}", pkg.GeneralStatus.Message);
                }

                // Confirm the minimum version of PelbeRex

                if (!VersionUtils.SystemIsAtLeastMinVersion(pkg.MinPelbeRexVersion))
                {
                    CoreShared.ThrowArgumentException("The package '{0}' requires at least version '{1}' of PelbeRex.", pkg.Name, pkg.MinPelbeRexVersion);
                }

                // Confirm that we don't already have the same version installed

                if (!force && IsPackageInstalled(pkg.Name, pkg.Version))
                {
                    CoreShared.ThrowArgumentException("Version '{0}' of the package '{1}' is already installed. Remove it first, or use the 'force' argument.", pkg.Version, pkg.Name);
                }

                // Create an external reference to the folder

                string destFolder = GetDestinationFolder(pkg);
                // Name and version come from the loaded package.xml here, and GetDestinationFolder
                // validates them as path segments before the reference is created.
                ExternalRef.Create(destFolder, ExternalReferenceType.Folder, folderName, null);
            }
            finally
            {
                ClearPackageQueue();
            }
        }

        public PackageCollection GetInstalledPackages()
        {
            string folder = CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false);
            return GetPackagesFromFolder(folder);
        }

        /// <summary>
        /// Reads Folder/name/version entries into one flat collection. Name folders only group the
        /// scan, and a repeated name-version pair keeps only its first entry, for instance several
        /// unreadable entries that all fell back to 'N/A'.
        /// </summary>
        public PackageCollection GetPackagesFromFolder(string Folder)
        {
            PackageCollection packages = new PackageCollection();

            // Find packages within packages folder

            if (Directory.Exists(Folder))
            {
                foreach (string typeFolder in Directory.GetDirectories(Folder))
                {
                    DirectoryInfo typeInfo = new DirectoryInfo(typeFolder);

                    PackageType _ = new PackageType(typeInfo.Name);

                    foreach (PelbeRexDirectory childFolder in PelbeRexDirectoryService.GetDirectories(typeInfo.FullName))
                    {
                        Package pkg = TryLoadPackage(childFolder);
                        packages.Add(pkg);
                    }
                }
            }
            return packages;
        }

        /// <summary>
        /// Returns an empty collection when the repository folder does not exist yet.
        /// </summary>
        public PackageTypeCollection GetInstalledPackageTypes()
        {
            PackageTypeCollection types = new PackageTypeCollection();
            string packagesFolder = CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false);

            if (Directory.Exists(packagesFolder))
            {
                types = LoadPackagesFromFolder(packagesFolder);
            }

            return types;
        }

        /// <summary>
        /// Groups entries by name folder: the type's name is the folder name, not the name in
        /// package.xml, and folders with no entries produce no type.
        /// </summary>
        private static PackageTypeCollection LoadPackagesFromFolder(string packagesFolder)
        {
            PackageTypeCollection types = new PackageTypeCollection();

            foreach (string typeFolder in Directory.GetDirectories(packagesFolder))
            {
                DirectoryInfo typeInfo = new DirectoryInfo(typeFolder);

                PackageType type = new PackageType(typeInfo.Name);

                foreach (PelbeRexDirectory childFolder in PelbeRexDirectoryService.GetDirectories(typeInfo.FullName))
                {
                    Package pkg = TryLoadPackage(childFolder);
                    type.Packages.Add(pkg);
                }

                if (type.Packages.Count > 0)
                {
                    types.Add(type);
                }
            }

            return types;
        }

        /// <summary>
        /// Deletes every entry found under the given name through Remove. It then deletes any name
        /// folder left empty, for all names, and finally the repository folder if that is empty
        /// too.
        /// </summary>
        public void RemoveInstalledPackages(string name)
        {
            foreach (PackageType type in GetInstalledPackageTypes())
            {
                if (type.Name == name)
                {
                    foreach (Package pkg in type.Packages)
                    {
                        Remove(pkg.Origin.SourcePath);
                    }
                }
            }

            string packagesFolder = CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false);

            foreach (string typeFolder in Directory.GetDirectories(packagesFolder))
            {
                CoreShared.DeleteDirectoryIfEmpty(typeFolder);
            }

            CoreShared.DeleteDirectoryIfEmpty(packagesFolder);
        }

        /// <summary>
        /// Same as RemoveInstalledPackages, but only for entries whose loaded Version equals
        /// version exactly as a string; with no match, only the pruning of empty folders happens.
        /// </summary>
        public void RemoveInstalledPackage(string name, string version)
        {
            foreach (PackageType type in GetInstalledPackageTypes())
            {
                if (type.Name == name)
                {
                    foreach (Package pkg in type.Packages)
                    {
                        if (pkg.Version == version)
                        {
                            Remove(pkg.Origin.SourcePath);
                        }
                    }
                }
            }

            string packagesFolder = CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false);

            foreach (string typeFolder in Directory.GetDirectories(packagesFolder))
            {
                CoreShared.DeleteDirectoryIfEmpty(typeFolder);
            }

            CoreShared.DeleteDirectoryIfEmpty(packagesFolder);
        }

        /// <summary>
        /// Downloads and parses the whole index on each call; returns null when the name or the
        /// exact version is absent.
        /// </summary>
        public Package GetRemotePackage(string name, string version)
        {
            PackageTypeCollection types = GetRemotePackageTypes();

            if (!types.Contains(name))
            {
                return null;
            }

            return (types[name].Packages.GetPackage(name, version));
        }

        /// <summary>
        /// Downloads the index from m_RemoteLocation.IndexUrl with the process-wide default proxy
        /// cleared and groups its packages by name.
        /// </summary>
        public PackageTypeCollection GetRemotePackageTypes()
        {
            // Assume we have a direct connection

            WebRequest.DefaultWebProxy = null;

            PackageTypeCollection types = new PackageTypeCollection();

            using (WebClient client = new WebClient())
            {
                string index = client.DownloadString(m_RemoteLocation.IndexUrl);

                XElement el = XDocument.Parse(index).Element("packages");

                if (el == null)
                {
                    CoreShared.ThrowArgumentException("Cannot find 'packages' element in the online package index.");
                }

                // Every child of packages must be a package element. An unexpected child aborts
                // the whole read because its check is outside the try, whereas an invalid package
                // is swallowed by the catch and skipped.
                foreach (XElement lib in el.Elements())
                {
                    if (lib.Name.LocalName != "package")
                    {
                        CoreShared.ThrowArgumentException("Unexpected element in package index: {0}", lib.Name.LocalName);
                    }

                    try
                    {
                        Package pkg = LoadOnlinePackage(lib);

                        // A type is added only after LoadOnlinePackage succeeds, so a bad entry
                        // leaves no empty type behind.
                        if (!types.Contains(pkg.Name))
                        {
                            types.Add(new PackageType(pkg.Name));
                        }

                        PackageType type = types[pkg.Name];

                        // Checked here because PackageCollection would drop the duplicate
                        // silently; the thrown error is caught below, so the first occurrence in
                        // the index is kept.
                        if (type.Packages.GetPackage(pkg.Name, pkg.Version) != null)
                        {
                            CoreShared.ThrowArgumentException("Duplicate package in package index: {0} [{1}].", pkg.Name, pkg.Version);
                        }

                        type.Packages.Add(pkg);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// Reads name and version from the first archive entry named package.xml, and
        /// builtForPelbeRexVersion from an optional .metadata entry. A missing attribute or an
        /// unreadable archive becomes one package exception naming the file.
        /// </summary>
        public static PackageMetaData GetPackageMetaData(string packageFileName)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(packageFileName))
                {
                    XElement packageElement = GetPackageFilePackageElement(archive, "package.xml");

                    XElement metaDataElement = GetPackageFileMetaDataElement(archive, ".metadata");

                    PackageMetaDataEx metaData = null;

                    if (metaDataElement != null)
                    {
                        metaData = new PackageMetaDataEx(metaDataElement.Attribute("builtForPelbeRexVersion").Value);
                    }

                    return new PackageMetaData(packageElement.Attribute("name").Value,
                        packageElement.Attribute("version").Value,
                        metaData);
                }
            }
            catch (Exception)
            {
                CoreShared.ThrowPackageException("{0}: {1}", Resources.CORE_PACKAGE_FILE_INVALID, packageFileName);
            }

            return null;
        }

        /// <summary>
        /// Builds a web package from one index entry: name, version and location are required,
        /// displayName and description default to the name, and url defaults to null. A version
        /// such as '1.4.12' must pass IsValidVersion and is split into major 1, minor 4 and build
        /// 12.
        /// </summary>
        private static Package LoadOnlinePackage(XElement el)
        {
            XAttribute name = el.Attribute("name");

            if (name == null || string.IsNullOrWhiteSpace(name.Value))
            {
                CoreShared.ThrowArgumentException("Could not find attribute 'name'. Markup is: {0}", el.ToString());
            }

            string nameVal = name.Value.Trim();

            string version = GetRequiredAttribute(el, "version", nameVal);

            if (!VersionUtils.IsValidVersion(version))
            {
                CoreShared.ThrowArgumentException("Online Package '{0}': {1}", nameVal, Resources.CORE_VERSION_ERROR);
            }

            string[] v = version.Split('.');
            int vMajor = Convert.ToInt32(v[0]);
            int vMinor = Convert.ToInt32(v[1]);
            int vPatch = Convert.ToInt32(v[2]);

            double schemaVersion = VersionUtils.SchemaVersionFromVersionString(version);

            PelbeRexDirectory origin = new PelbeRexDirectory("web", "web");

            Package p = new Package
            {
                Name = nameVal,
                Version = version,
                DisplayName = GetOptionalAttributeWithDefault(el, "displayName", nameVal, nameVal),
                Description = GetOptionalAttributeWithDefault(el, "description", nameVal, nameVal),
                Location = GetRequiredAttribute(el, "location", nameVal),
                Url = GetOptionalAttributeWithDefault(el, "url", null, nameVal),
                Origin = origin,

                VersionMajor = vMajor,
                VersionMinor = vMinor,
                VersionBuild = vPatch,

                SchemaVersion = schemaVersion,
                LocationIsWeb = true
            };

            LoadOnlineLibraries(p, el);
            return p;
        }

        /// <summary>
        /// Only onlineLibrary children are read, each needing all five attributes; a repeated
        /// library name throws, which makes GetRemotePackageTypes skip the whole package.
        /// </summary>
        private static void LoadOnlineLibraries(Package pkg, XElement el)
        {
            foreach (XElement child in el.Elements())
            {
                if (child.Name.LocalName == "onlineLibrary")
                {
                    OnlineLibrary lib = new OnlineLibrary(
                        GetRequiredAttribute(child, "name", pkg.Name),
                        GetRequiredAttribute(child, "displayName", pkg.Name),
                        GetRequiredAttribute(child, "description", pkg.Name),
                        GetRequiredAttribute(child, "libraryLocation", pkg.Name),
                        GetRequiredAttribute(child, "imageLocation", pkg.Name),
                        pkg.Name,
                        pkg.Version);

                    if (pkg.OnlineLibraries.Contains(lib.Name))
                    {
                        CoreShared.ThrowArgumentException("Duplicate online library: '{0}' -> '{1}'", pkg.Name, lib.Name);
                    }

                    pkg.OnlineLibraries.Add(lib);
                }
            }
        }

        /// <summary>
        /// Returns the last segment of SourcePath, e.g. '1.2.3' for repository/foo/1.2.3, whether
        /// the entry is a folder or a file; TryLoadPackage compares it with the package.xml
        /// version.
        /// </summary>
        private static string GetPackageLastWriteDate(PelbeRexDirectory folder)
        {
            if (Directory.Exists(folder.SourcePath))
            {
                DirectoryInfo info = new DirectoryInfo(folder.SourcePath);
                return info.Name;
            }

            return Path.GetFileName(folder.SourcePath);
        }

        /// <summary>
        /// Wraps the path in a PelbeRexDirectory and loads it through the overload below.
        /// </summary>
        internal static Package TryLoadPackage(string path, bool checkRepoVersion = true)
        {
            return TryLoadPackage(PelbeRexDirectoryService.LoadFromPath(path), checkRepoVersion);
        }

        /// <summary>
        /// The returned package always has Origin set, and any exception from Load or the version
        /// check becomes a PackageFailed status. With checkRepoVersion, a folder foo/1.2.3 whose
        /// package.xml says 1.2.4 comes back failed.
        /// </summary>
        private static Package TryLoadPackage(PelbeRexDirectory folder, bool checkRepoVersion = true)
        {
            Package package = new Package
            {
                Origin = folder
            };

            try
            {
                package.Load(folder.FullName);

                if (checkRepoVersion)
                {
                    if (GetPackageLastWriteDate(folder) != package.Version)
                    {
                        CoreShared.ThrowPackageException("The repository package version must match the version in the package.xml file.");
                    }
                }
            }
            catch (Exception e)
            {
                // A null Name means no name was set before the failure, so name and version are
                // taken from the path: repository/foo/1.2.3 gives Name 'foo' and Version '1.2.3'.
                // 'N/A' remains only if that inference throws.
                if (package.Name == null)
                {
                    // Attempt to get the package name and version from the folder structure

                    package.Name = "N/A";
                    package.Version = "N/A";

                    try
                    {
                        if (Directory.Exists(folder.SourcePath))
                        {
                            DirectoryInfo info = new DirectoryInfo(folder.SourcePath);

                            package.Name = info.Parent.Name;
                            package.Version = info.Name;
                        }
                        else
                        {
                            string parentDir = Path.GetDirectoryName(folder.SourcePath);
                            package.Name = new DirectoryInfo(parentDir).Name;
                            package.Version = Path.GetFileName(folder.SourcePath);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    package.DisplayName = package.Name;
                    package.Description = package.Name;

                    package.SetGeneralStatus(PackageStatusCode.PackageFailed, "Cannot load package. " + e.Message);
                }
                else
                {
                    package.SetGeneralStatus(PackageStatusCode.PackageFailed, e.Message);
                }
            }

            return package;
        }

        /// <summary>
        /// Deletes the whole queue folder, including downloads and extractions left by earlier
        /// installs.
        /// </summary>
        internal void ClearPackageQueue()
        {
            CoreShared.DeleteDirectoryIfExists(CoreShared.GetPackageQueueFolder(m_SystemLocation, false));
        }

        /// <summary>
        /// Accepts a value only if it can be a single file or folder name. Null, empty, '.', '..'
        /// and anything with an invalid file-name character, which always includes '/', are
        /// rejected, so '1.2.3' passes and '../x' does not.
        /// </summary>
        private static void EnsureFolderNameSegment(string value, string description)
        {
            if (string.IsNullOrEmpty(value) || value == "." || value == ".." || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                CoreShared.ThrowArgumentException("The package {0} is not a valid folder name: {1}", description, value);
            }
        }

        /// <summary>
        /// Validates name and version, creates repository/name if needed, then deletes any existing
        /// version entry through Remove, so the returned path is free for a move or an external
        /// reference.
        /// </summary>
        private string GetDestinationFolder(Package a)
        {
            EnsureFolderNameSegment(a.Name, "name");
            EnsureFolderNameSegment(a.Version, "version");

            string nameDir = Path.Combine(CoreShared.GetPackageRepositoryFolder(m_SystemLocation, true), a.Name);
            CoreShared.CreateDirectoryIfRequired(nameDir, true);
            string verDir = Path.Combine(nameDir, a.Version);

            Remove(verDir);

            return verDir;
        }

        /// <summary>
        /// Deletes a folder or a file only when the path is rooted and lies inside the package
        /// repository; a path that exists as neither is ignored.
        /// </summary>
        private void Remove(string a)
        {
            if (!Path.IsPathRooted(a))
            {
                CoreShared.ThrowInvalidOperationException("Invalid attempt to delete from the package repository using a relative path:", a);
            }

            if (!CoreShared.ParentDirectoryContainsChild(CoreShared.GetPackageRepositoryFolder(m_SystemLocation, false), a))
            {
                CoreShared.ThrowInvalidOperationException("Invalid attempt to delete directory or file that is outside the package repository: {0}", a);
            }

            if (Directory.Exists(a))
            {
                CoreShared.DeleteDirectoryIfExists(a);
            }
            else if (File.Exists(a))
            {
                File.Delete(a);
            }
        }

        private static XElement GetPackageFilePackageElement(ZipArchive archive, string fileName)
        {
            foreach (ZipArchiveEntry packageFile in archive.Entries)
            {
                // Matches on the entry's file name only, so the first package.xml in archive order
                // counts, at any depth. A document whose root is not package yields null, and the
                // callers' try blocks turn the resulting exception into a package-file error.
                if (packageFile.Name == fileName)
                {
                    using (Stream stream = packageFile.Open())
                    {
                        return XDocument
                            .Load(stream)
                            .Element("package");
                    }
                }
            }

            CoreShared.ThrowPackageException("The Package element was not found: {0}", fileName);
            return null;
        }

        private static XElement GetPackageFileMetaDataElement(ZipArchive archive, string fileName)
        {
            foreach (ZipArchiveEntry packageFile in archive.Entries)
            {
                if (packageFile.Name == fileName)
                {
                    using (Stream stream = packageFile.Open())
                    {
                        return XDocument
                            .Load(stream)
                            .Element("package");
                    }
                }
            }

            // Unlike GetPackageFilePackageElement, a missing entry gives null instead of an
            // exception, since .metadata is optional.
            return null;
        }

        /// <summary>
        /// Returns null for a missing attribute, but reports any failure to read the archive or
        /// find package.xml as a package exception.
        /// </summary>
        internal static string GetAttributeValueFromSSimPkg(string packageFileName, string attributeName)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(packageFileName))
                {
                    XElement packageElement = GetPackageFilePackageElement(archive, "package.xml");
                    XAttribute nameAttribute = packageElement.Attribute(attributeName);

                    return nameAttribute?.Value;
                }
            }
            catch (Exception)
            {
                CoreShared.ThrowPackageException("The package file is not valid: {0}", packageFileName);
            }

            return null;
        }

        private string GetName(string a)
        {
            string name = GetAttributeValueFromSSimPkg(a, "name");

            // Only null is rejected here; an empty name is caught later by
            // EnsureFolderNameSegment.
            if (name == null)
            {
                CoreShared.ThrowArgumentException("The 'name' element was not found in the package.");
            }

            return name;
        }

        private string GetVersion(string a)
        {
            string version = GetAttributeValueFromSSimPkg(a, "version");

            if (version == null)
            {
                CoreShared.ThrowArgumentException("The 'version' element was not found in the package.");
            }

            return version;
        }

        /// <summary>
        /// An absent attribute gives defaultVal, one that is present but blank throws, and
        /// otherwise the value is trimmed: displayName=' Foo ' gives 'Foo'.
        /// </summary>
        private static string GetOptionalAttributeWithDefault(XElement el, string name, string defaultVal, string pkgName)
        {
            XAttribute att = el.Attribute(name);

            if (att == null)
            {
                return defaultVal;
            }

            if (string.IsNullOrWhiteSpace(att.Value))
            {
                CoreShared.ThrowArgumentException("Not expecting empty attribute '{0}' for '{1}'.", name, pkgName);
            }

            return att.Value.Trim();
        }

        private static string GetRequiredAttribute(XElement el, string name, string pkgName)
        {
            XAttribute att = el.Attribute(name);

            if (att == null || string.IsNullOrWhiteSpace(att.Value))
            {
                CoreShared.ThrowArgumentException("Could not find attribute '{0}' for '{1}'.", name, pkgName);
            }

            return att.Value.Trim();
        }

        /// <summary>
        /// Overwrites .metadata in the source folder itself, recording the abbreviated running
        /// system version as builtForPelbeRexVersion; GetPackageMetaData and GetExternalMetaData
        /// read it back.
        /// </summary>
        private static void SetMetaData(string folder)
        {
            string metaDataFile = Path.Combine(folder, ".metadata");

            if (File.Exists(metaDataFile))
            {
                File.Delete(metaDataFile);
            }

            XDocument metaDataDoc = new XDocument();

            XElement packageNode = new XElement("package");
            metaDataDoc.Add(packageNode);

            string appVersion = VersionUtils.GetAbbreviatedSystemVersionString();

            packageNode.SetAttributeValue("builtForPelbeRexVersion", appVersion);

            metaDataDoc.Save(metaDataFile);
        }

        /// <summary>
        /// Returns null when the folder has no .metadata file, the attribute is missing or the file
        /// fails to parse, so callers must treat null as no metadata.
        /// </summary>
        internal static PackageMetaDataEx GetExternalMetaData(string packageFolder)
        {
            string metaDataFileName = Path.Combine(packageFolder, ".metadata");

            try
            {
                if (!File.Exists(metaDataFileName))
                {
                    return null;
                }

                XDocument metaDataDoc = XDocument.Load(metaDataFileName, LoadOptions.None);

                if (metaDataDoc.Elements("package") == null)
                {
                    return null;
                }

                // With a root other than package this is null, the attribute access below throws,
                // and the catch returns null.
                XElement metaDataEl = metaDataDoc.Element("package");

                if (metaDataEl.Attribute("builtForPelbeRexVersion") == null)
                {
                    return null;
                }

                return new PackageMetaDataEx(metaDataEl.Attribute("builtForPelbeRexVersion").Value);
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }
    }
}
