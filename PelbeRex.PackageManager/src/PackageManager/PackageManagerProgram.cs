/*
 * Command-line front end for a package manager. It reads the process arguments into a parser,
 * picks one operation from them and carries it out through the core package manager class. Run
 * parses first and stores the parser in a field that every later helper reads, then dispatches.
 * Any exception ends the run with its message on standard error and exit code -1; otherwise the
 * exit code is 0. Dispatch checks options in a fixed order and only the first match runs, after an
 * optional system data location is applied. The listing commands build rows of strings and print
 * them either padded or as CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelbeRex.Core;
using PelbeRex.Process;

#pragma warning disable 1591

namespace PackageManager
{
    class PackageManagerProgram
    {
        /// <summary>
        /// Set by ParseCommandLine and read by every helper below, so it is null until Run has
        /// parsed and the helpers must not be called before that.
        /// </summary>
        private CommandLineParser parser;

        /// <summary>
        /// Returns the process exit code: 0 when parsing and the chosen operation finish, -1 when
        /// anything throws, including the argument errors raised by the checks below. Only the
        /// exception message is printed, not its type or stack trace.
        /// </summary>
        internal int Run()
        {
            try
            {
                ParseCommandLine();
                ProcessArguments();

                return 0;
            }
            catch (Exception z)
            {
                Console.Error.WriteLine(z.Message);
            }

            return -1;
        }

        /// <summary>
        /// An argument counts as present when the parser returns any non-null value for it; this is
        /// used for the options that carry a value, such as --install=name.
        /// </summary>
        private bool HasArgument(string name)
        {
            return (parser.GetArgument(name) != null);
        }

        private bool IsSwitch(string name)
        {
            return parser.IsSwitchArgument(name);
        }

        /// <summary>
        /// Shared by the install commands, while CreatePackage checks the same switch through
        /// IsSwitch.
        /// </summary>
        private bool IsForce()
        {
            return parser.IsSwitchArgument("force");
        }

        private void ParseCommandLine()
        {
            // GetCommandLineArgs puts the program path first, ahead of the options, so the parser
            // receives that path as well; Main takes no parameters and relies on this call
            // instead.
            string[] args = Environment.GetCommandLineArgs();
            parser = new CommandLineParser(args);
        }

        private void ProcessArguments()
        {
            // With no arguments at all, only a banner and usage line are printed and the exit code
            // stays 0.
            if (parser.Arguments.Count() == 0)
            {
                Console.WriteLine("PelbeRex Package Manager Version {0}", VersionUtils.GetAbbreviatedSystemVersionString());
                Console.WriteLine("Copyright (C) 2007-2026 ObdaRix, Ltd.  All rights reserved.");
                Console.WriteLine();
                Console.WriteLine("usage: PelbeRex.PackageManager.exe [argument, argument, ...]");
                return;
            }

            // The system data location is applied before any command is chosen, so it is in effect
            // for whichever command runs; a blank or whitespace value is ignored.
            string sysData = parser.GetArgument("sysdata");

            if (!string.IsNullOrWhiteSpace(sysData))
            {
                CoreShared.SetCustomSystemDataLocation(sysData);
            }

            // Commands are tested in this order and the first match returns, so any further
            // commands are ignored: --help --install=x shows help only, and --available
            // --installed lists only the available packages.
            if (IsSwitch("help"))
            {
                ShowHelp();
                return;
            }

            if (IsSwitch("available"))
            {
                ListAvailablePackages();
                return;
            }

            if (IsSwitch("installed"))
            {
                ListInstalledPackages();
                return;
            }

            if (HasArgument("install"))
            {
                InstallFromWeb();
                return;
            }

            if (HasArgument("finstall"))
            {
                InstallFromFile();
                return;
            }

            if (HasArgument("xinstall"))
            {
                InstallFromFolder();
                return;
            }

            if (HasArgument("remove"))
            {
                RemovePackage();
                return;
            }

            if (HasArgument("removeall"))
            {
                RemoveAllPackages();
                return;
            }

            if (HasArgument("create"))
            {
                CreatePackage();
                return;
            }

            if (HasArgument("metadata"))
            {
                ShowMetadata();
                return;
            }

            if (IsSwitch("location"))
            {
                ShowLocation();
                return;
            }

            if (IsSwitch("rlocation"))
            {
                ShowRemoteLocation();
                return;
            }

            // Reached when arguments were given but none of them names a command, e.g. only --csv
            // or --sysdata; Run turns this into exit code -1.
            CoreShared.ThrowArgumentException("Additional argument required.  Use --help to see available options.");
        }

        /// <summary>
        /// Fetches the package types from the remote repository, sorts them by name and writes one
        /// row per package under a header row, showing N/A when a package has no Url.
        /// </summary>
        private void ListAvailablePackages()
        {
            PelbeRex.Core.PackageManager packageManager = new PelbeRex.Core.PackageManager();
            PackageTypeCollection remoteTypes = packageManager.GetRemotePackageTypes();

            if (remoteTypes.Count == 0)
            {
                Console.WriteLine("No online packages found.");
                return;
            }

            List<string[]> lines = new List<string[]>();
            lines.Add(new string[] { "Name", "Version", "Description", "Url" });

            // The collection is copied into a list so that List.Sort can order it; packages inside
            // each type keep their collection order.
            List<PackageType> sortedTypes = new List<PackageType>();

            foreach (PackageType packageType in remoteTypes)
            {
                sortedTypes.Add(packageType);
            }

            sortedTypes.Sort((r1, r2) => r1.Name.CompareTo(r2.Name));

            foreach (PackageType packageType in sortedTypes)
            {
                foreach (Package package in packageType.Packages)
                {
                    lines.Add(new string[] { package.Name, package.Version, package.Description, package.Url ?? "N/A" });
                }
            }

            // --csv selects comma-separated output; without it the same rows go to
            // FormatStringsPadded.
            if (IsSwitch("csv"))
            {
                Console.WriteLine(CoreShared.CSVFormatLines(lines));
                return;
            }

            Console.WriteLine(CoreShared.FormatStringsPadded(lines));
        }

        /// <summary>
        /// Same layout as ListAvailablePackages but read from the local installation, with the
        /// package origin's full path and a status column in place of the Url.
        /// </summary>
        private void ListInstalledPackages()
        {
            List<string[]> lines = new List<string[]>();
            PelbeRex.Core.PackageManager packageManager = new PelbeRex.Core.PackageManager();
            PackageTypeCollection installedTypes = packageManager.GetInstalledPackageTypes();

            if (installedTypes.Count == 0)
            {
                Console.WriteLine("No installed packages found.");
                return;
            }

            List<PackageType> sortedTypes = new List<PackageType>();

            foreach (PackageType packageType in installedTypes)
            {
                sortedTypes.Add(packageType);
            }

            sortedTypes.Sort((p1, p2) => string.Compare(p1.Name, p2.Name));

            lines.Add(new string[] { "Name", "Version", "Description", "Location", "Status" });

            foreach (PackageType packageType in sortedTypes)
            {
                foreach (Package package in packageType.Packages)
                {
                    // Status is OK unless GeneralStatusFailedOrMissing reports a problem. It then
                    // becomes FAILED: plus the status message, or a placeholder when the message
                    // is blank, e.g. FAILED: <No failure data available>.
                    string status = "OK";

                    if (package.GeneralStatusFailedOrMissing())
                    {
                        string message = "<No failure data available>";

                        if (!string.IsNullOrWhiteSpace(package.GeneralStatus.Message))
                        {
                            message = package.GeneralStatus.Message;
                        }

                        status = "FAILED: " + message;
                    }

                    lines.Add(new string[] { package.Name, package.Version, package.Description, package.Origin.FullName, status });
                }
            }

            if (IsSwitch("csv"))
            {
                Console.WriteLine(CoreShared.CSVFormatLines(lines));
                return;
            }

            Console.WriteLine(CoreShared.FormatStringsPadded(lines));
        }

        /// <summary>
        /// Needs both the package name and a version in Major.Minor.Build form; the force switch is
        /// passed straight through to the core install.
        /// </summary>
        private void InstallFromWeb()
        {
            string packageName = parser.GetArgument("install");

            if (packageName == null)
            {
                CoreShared.ThrowArgumentException("A package name is required.");
            }

            string version = GetRequiredVersion();
            bool force = IsForce();

            new PelbeRex.Core.PackageManager().InstallFromWeb(packageName, version, force);
        }

        private void InstallFromFile()
        {
            string fileName = parser.GetArgument("finstall");

            if (fileName == null)
            {
                CoreShared.ThrowArgumentException("A package file name is required.");
            }

            // The path is made absolute against the current directory before the existence check,
            // so the error message and the core call both see the full path.
            fileName = Path.GetFullPath(fileName);

            if (!File.Exists(fileName))
            {
                CoreShared.ThrowArgumentException("The package file was not found: {0}", fileName);
            }

            new PelbeRex.Core.PackageManager().InstallFromFile(fileName, IsForce());
        }

        /// <summary>
        /// Same checks as InstallFromFile, but for a directory; the absolute folder path and the
        /// force flag go straight to the core manager.
        /// </summary>
        private void InstallFromFolder()
        {
            string folderName = parser.GetArgument("xinstall");

            if (folderName == null)
            {
                CoreShared.ThrowArgumentException("A package folder name is required.");
            }

            folderName = Path.GetFullPath(folderName);

            if (!Directory.Exists(folderName))
            {
                CoreShared.ThrowArgumentException("The package folder was not found: {0}", folderName);
            }

            bool force = IsForce();

            new PelbeRex.Core.PackageManager().InstallFromFolder(folderName, force);
        }

        /// <summary>
        /// Removes one exact name and version. The installed check runs first, so a name and
        /// version pair that is not installed ends with a plain argument error.
        /// </summary>
        private void RemovePackage()
        {
            string packageName = parser.GetArgument("remove");

            if (packageName == null)
            {
                CoreShared.ThrowArgumentException("A package name is required.");
            }

            string version = GetRequiredVersion();
            PelbeRex.Core.PackageManager packageManager = new PelbeRex.Core.PackageManager();

            if (!packageManager.IsPackageInstalled(packageName, version))
            {
                CoreShared.ThrowArgumentException("The package is not installed.");
            }

            packageManager.RemoveInstalledPackage(packageName, version);
        }

        /// <summary>
        /// Removes every installed version of a name; IsPackageInstalled is called without a
        /// version, and the error text says no packages of that name are installed.
        /// </summary>
        private void RemoveAllPackages()
        {
            string packageName = parser.GetArgument("removeall");

            if (packageName == null)
            {
                CoreShared.ThrowArgumentException("A package name is required.");
            }

            PelbeRex.Core.PackageManager packageManager = new PelbeRex.Core.PackageManager();

            if (!packageManager.IsPackageInstalled(packageName))
            {
                CoreShared.ThrowArgumentException("No '{0}' packages are installed.", packageName);
            }

            packageManager.RemoveInstalledPackages(packageName);
        }

        /// <summary>
        /// Builds a package file from a folder that must contain package.xml at its top level.
        /// </summary>
        private void CreatePackage()
        {
            string folderName = parser.GetArgument("create");

            // An empty value or the literal text True counts as no folder given.
            if (string.IsNullOrEmpty(folderName) || folderName == "True")
            {
                CoreShared.ThrowArgumentException("A folder name is required.");
            }

            folderName = Path.GetFullPath(folderName);

            if (!Directory.Exists(folderName))
            {
                CoreShared.ThrowArgumentException("The folder was not found: {0}", folderName);
            }

            string packageFile = Path.Combine(folderName, "package.xml");

            if (!File.Exists(packageFile))
            {
                CoreShared.ThrowArgumentException("The package folder does not contain the required file: {0}", "package.xml");
            }

            string outputFile = parser.GetArgument("file");

            if (string.IsNullOrEmpty(outputFile) || outputFile == "True")
            {
                // Without --file, the output is named after the folder and then made absolute
                // against the current directory, e.g. folder C:\work\pkgfolder gives
                // pkgfolder.ssimpkg in the working directory.
                outputFile = new DirectoryInfo(folderName).Name + ".ssimpkg";
            }

            outputFile = Path.GetFullPath(outputFile);

            // An existing output file is deleted only with --force; otherwise the command stops
            // before CreatePackage is called.
            if (File.Exists(outputFile))
            {
                if (IsSwitch("force"))
                {
                    File.Delete(outputFile);
                }
                else
                {
                    CoreShared.ThrowArgumentException("The package output file exists: {0}", outputFile);
                }
            }

            PelbeRex.Core.PackageManager.CreatePackage(folderName, outputFile);
        }

        /// <summary>
        /// Prints the name, the version and the version the package was built for, all read from a
        /// package file. BuiltFor shows N/A when the file has no external metadata.
        /// </summary>
        private void ShowMetadata()
        {
            string packageFile = parser.GetArgument("metadata");

            if (string.IsNullOrEmpty(packageFile) || packageFile == "True")
            {
                CoreShared.ThrowArgumentException("A package file name is required.");
            }

            packageFile = Path.GetFullPath(packageFile);

            if (!File.Exists(packageFile))
            {
                CoreShared.ThrowArgumentException("The package file was not found: {0}", packageFile);
            }

            PackageMetaData metadata = PelbeRex.Core.PackageManager.GetPackageMetaData(packageFile);

            string builtFor = "N/A";

            if (metadata.ExternalMetaData != null)
            {
                builtFor = Convert.ToString(metadata.ExternalMetaData.BuiltForVersion);
            }

            Console.WriteLine("Package:  {0}", metadata.Name);
            Console.WriteLine("Version:  {0}", metadata.Version);
            Console.WriteLine("BuiltFor: {0}", builtFor);
        }

        /// <summary>
        /// Prints the local repository folder worked out from the current system location; it is
        /// static because it does not read the parser.
        /// </summary>
        private static void ShowLocation()
        {
            // Well-defined and available locally ...

            string location = CoreShared.GetPackageRepositoryFolder(CoreShared.GetSystemLocation(), false);
            Console.WriteLine("Location is: " + location);
        }

        /// <summary>
        /// Prints only the index URL of the remote location, with no label.
        /// </summary>
        private static void ShowRemoteLocation()
        {
            // No requirement for internet connection ...

            Console.WriteLine(CoreShared.GetRemoteLocation().IndexUrl);
        }

        /// <summary>
        /// Shared by the install and remove commands. A missing --version and one that VersionUtils
        /// rejects each raise an argument error, so callers only ever receive a validated string.
        /// </summary>
        private string GetRequiredVersion()
        {
            // Version required

            string version = parser.GetArgument("version");

            if (version == null)
            {
                CoreShared.ThrowArgumentException("The package version is required.");
            }

            if (!VersionUtils.IsValidVersion(version))
            {
                CoreShared.ThrowArgumentException("The package version must be in the format Major.Minor.Build (example: 1.0.0).");
            }

            return version;
        }

        /// <summary>
        /// Static text only. The option names listed here need to stay in step with the names
        /// tested in ProcessArguments.
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine("PelbeRex Package Manager");
            Console.WriteLine("usage: PelbeRex.PackageManager.exe [argument, argument, ...]");
            Console.WriteLine();
            Console.WriteLine("  --available          Lists available packages.");
            Console.WriteLine("  --installed          Lists installed packages.");
            Console.WriteLine("  --install={name}     Installs the specified package (installs latest if --version omitted).");
            Console.WriteLine("  --finstall={file}    Installs the specified package file.");
            Console.WriteLine("  --xinstall={folder}  Adds an external reference to the specified package folder.");
            Console.WriteLine("  --remove={name}      Removes the specified package (--version required).");
            Console.WriteLine("  --removeall={name}   Removes all versions of the specified package.");
            Console.WriteLine();
            Console.WriteLine("  --create={dir}       Creates a package from a folder.");
            Console.WriteLine("  --metadata={file}    Shows metadata for a package file.");
            Console.WriteLine();
            Console.WriteLine("  --version            The version of the package (e.g. for --install, --remove.)");
            Console.WriteLine("  --location           Displays the local package repository location.");
            Console.WriteLine("  --rlocation          Displays the remote package repository location.");
            Console.WriteLine("  --sysdata={dir}      Uses the specified system data location (i.e. local repository, etc.)");
            Console.WriteLine();
            Console.WriteLine("  --file={file}        An optional file name (e.g. for --create.)");
            Console.WriteLine("  --force              Continues without prompting (e.g. for --create.)");
            Console.WriteLine("  --csv                Output is in CSV format (e.g. for --installed.)");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --install=stsim --version=1.0.0");
            Console.WriteLine("  --remove=stsim --version=1.0.0");
            Console.WriteLine("  --removeall=stsim");
            Console.WriteLine("  --finstall=mypkg.ssimpkg");
            Console.WriteLine("  --create=pkgfolder --file=mypkg.ssimpkg --force");
            Console.WriteLine("  --sysdata=\"c:\\PelbeRex\" --installed --csv");
        }
    }
}
