using System;
using System.Globalization;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using PelbeRex.Process;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    // Base class for console programs containing argument parsing, library
    // management, and output helper methods.
    //
    // Additional abstract methods RunAction and ParseDefinitions are repeatedly
    // invoked to perform actions based upon program arguments.
    abstract public class PelbeRexConsole
    {
        // Constructor
        protected PelbeRexConsole(string[] args)
        {
            // The parser must exist before the switch properties below are read, because they
            // query it.
            m_Parser = new CommandLineParser(args);
            Force = IsSwitchArgument("force");
            Quiet = IsSwitchArgument("quiet");
            Help = IsSwitchArgument("help");
        }

        // Perform action task based program definitions
        public abstract void RunAction();

        // Parse program command line definitions
        public abstract void ParseDefinitions();

        // Flags specified on the command line
        public bool Force { get; set; }
        public bool Quiet { get; set; }
        public bool Help { get; set; }

        // Session to use when the Core API opens or works with a library
        public Session Session
        {
            get
            {
                // The Session is created on first use and then reused for every library this
                // console opens.
                if (m_Session == null)
                {
                    m_Session = new Session();
                }

                return m_Session;
            }
        }

        // Is this a switch argument?
        protected bool IsSwitchArgument(string arg)
        {
            return m_Parser.IsSwitchArgument(arg);
        }

        // Returns the number of times a switch argument is given on the
        // command line. Returns 0 if the argument is not given at all.
        protected int GetSwitchArgumentCount(string arg)
        {
            return m_Parser.GetSwitchArgumentCount(arg);
        }

        // Return an argument given on the command line
        protected string GetArgument(string name)
        {
            return m_Parser.GetArgument(name);
        }

        // Return all command line arguments
        protected IEnumerable<string> GetArguments()
        {
            return m_Parser.Arguments;
        }

        // Throw exception if required argument is missing
        protected string GetRequiredArgument(string arg)
        {
            string value = GetArgument(arg);

            // The literal value "True" counts as missing too, so a named argument given without a
            // value is rejected like an absent one.
            if (string.IsNullOrEmpty(value) || value == "True")
            {
                CoreShared.ThrowArgumentException("The --{0} argument is required.", arg);
            }

            return value;
        }

        // Handle help switch or throw exception
        protected void HelpOrAdditionalArg(Action help)
        {
            if (Help)
            {
                help();
            }
            else
            {
                // Without --help, reaching this point means the command line lacked a needed
                // argument.
                CoreShared.ThrowArgumentException(ADDITIONAL_ARG);
            }
        }

        // Execute target or help actions if the help switch is specified
        protected void HandleArgument(Action target, Action help)
        {
            if (Help)
            {
                help();
            }
            else
            {
                target();
            }
        }

        // Directly execute target if the specified argument is present
        protected bool HandleArgument(string arg, Action target)
        {
            // This only checks that the argument is present. The target runs whatever the value
            // is.
            if (GetArgument(arg) != null)
            {
                target();
                return true;
            }

            return false;
        }

        // Execute target or help actions if the specified argument is present
        protected bool HandleArgument(string arg, Action target, Action help)
        {
            if (GetArgument(arg) != null)
            {
                HandleArgument(target, help);
                return true;
            }

            return false;
        }

        // Directly execute target if the specified switch argument is present
        protected bool HandleSwitchArgument(string arg, Action target)
        {
            if (IsSwitchArgument(arg))
            {
                target();
                return true;
            }

            return false;
        }

        // Execute target or help actions if the specified switch argument is present
        protected bool HandleSwitchArgument(string arg, Action target, Action help)
        {
            if (IsSwitchArgument(arg))
            {
                HandleArgument(target, help);
                return true;
            }

            return false;
        }

        // Return an integer argument or throw an exception
        protected int GetIntegerArgument(string arg)
        {
            int value;
            // NumberStyles.Any with the invariant culture accepts thousands separators, currency
            // symbols and parenthesised negatives. For example, "1,000" parses as 1000 and "(5)"
            // parses as -5.
            if (!int.TryParse(GetRequiredArgument(arg), NumberStyles.Any,
                CultureInfo.InvariantCulture, out value))
            {
                CoreShared.ThrowArgumentException(
                    "The format for the --{0} argument is not correct.", arg);
            }

            return value;
        }

        // Return an optional integer argument or throw an exception.
        // Returns null if the argument is not present.
        protected int? GetOptionalIntegerArgument(string arg)
        {
            if (GetArgument(arg) != null)
            {
                return GetIntegerArgument(arg);
            }

            return null;
        }

        // Return an integer list argument or throw an exception
        protected IEnumerable<int> GetMultiIntegerArgument(string arg)
        {
            List<int> values = new List<int>();

            // The value is split on commas first, so thousands separators cannot appear here.
            // Duplicates are dropped and first-seen order is kept: "3,1,3" gives [3,1]. An empty
            // piece, as in "1,,2", fails to parse and throws.
            foreach (string s in GetRequiredArgument(arg).Split(','))
            {
                int value = 0;

                if (!int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out value))
                {
                    CoreShared.ThrowArgumentException(
                        "The format for the --{0} argument is not correct.", arg);
                }

                if (!values.Contains(value))
                {
                    values.Add(value);
                }
            }

            if (values.Count == 0)
            {
                CoreShared.ThrowArgumentException(
                    "The format for the --{0} argument is not correct.", arg);
            }

            return values;
        }

        // Return a valid database ID specified on the command line or throw an exception
        protected int GetDatabaseIdArgument(string arg)
        {
            // Zero and negative values are rejected, as they cannot be database IDs.
            int value = GetIntegerArgument(arg);

            if (value <= 0)
            {
                CoreShared.ThrowArgumentException("Values for the --{0} argument must be greater than zero.", arg);
            }

            return value;
        }

        // Return a multi integer list argument or throw an exception
        protected IEnumerable<int> GetMultiDatabaseIdArgument(string arg)
        {
            IEnumerable<int> values = GetMultiIntegerArgument(arg);

            // Ensure valid database ID else throw exception
            foreach (int value in values)
            {
                if (value <= 0)
                {
                    CoreShared.ThrowArgumentException("Values for the --{0} argument must be greater than zero.", arg);
                }
            }
            
            return values;
        }

        // Return a double argument or throw an exception
        protected double GetDoubleArgument(string arg)
        {
            double value;
            if (!double.TryParse(GetRequiredArgument(arg), NumberStyles.Any,
                CultureInfo.InvariantCulture, out value))
            {
                CoreShared.ThrowArgumentException(
                    "The format for the --{0} argument is not correct.", arg);
            }

            return value;
        }

        // Return an optional double argument or throw an exception.
        // Returns null if the argument is not present.
        protected double? GetOptionalDoubleArgument(string arg)
        {
            if (GetArgument(arg) != null)
            {
                return GetDoubleArgument(arg);
            }

            return null;
        }

        // Throw exception if create library name already exists and force is not specified
        protected string GetCreateLibraryName()
        {
            // The path is resolved against the current directory before the existence check. With
            // --force an existing file passes through untouched here.
            string fileName = Path.GetFullPath(GetRequiredArgument("name"));

            if (File.Exists(fileName) && !Force)
            {
                CoreShared.ThrowArgumentException("The Library already exists. Use --force to overwrite.");
            }

            return fileName;
        }

        // Throw exception if library name doesn't exist
        protected string GetOpenLibraryName(string arg)
        {
            string fileName = GetRequiredArgument(arg);
            fileName = Path.GetFullPath(fileName);

            if (!File.Exists(fileName))
            {
                CoreShared.ThrowArgumentException(
                    "The library does not exist: {0}", fileName);
            }

            return fileName;
        }

        // Open library name
        protected string GetOpenLibraryName()
        {
            return GetOpenLibraryName("lib");
        }

        // Throw exception if input file does not exist
        protected string GetInputFileName()
        {
            string fileName = GetRequiredArgument("file");
            fileName = Path.GetFullPath(fileName);

            if (!File.Exists(fileName))
            {
                CoreShared.ThrowArgumentException(
                    "The input file does not exist: {0}", fileName);
            }

            return fileName;
        }

        // Throw exception if input folder does not exist
        protected string GetInputFolderName()
        {
            string fileName = GetRequiredArgument("folder");
            fileName = Path.GetFullPath(fileName);

            if (!Directory.Exists(fileName))
            {
                CoreShared.ThrowArgumentException(
                    "The input folder does not exist: {0}", fileName);
            }

            return fileName;
        }

        // Throw exception if output file exists
        protected string GetOutputFileName()
        {
            string fileName = GetRequiredArgument("file");
            fileName = Path.GetFullPath(fileName);

            if (File.Exists(fileName))
            {
                if (Force)
                {
                    // With --force the existing file is deleted at lookup time, before any output
                    // is produced.
                    File.Delete(fileName);
                }
                else
                {
                    CoreShared.ThrowArgumentException("The output file exists: {0}", fileName);
                }
            }

            return fileName;
        }

        // Throw exception if output folder does not exist
        protected string GetOutputFolderName()
        {
            string fileName = GetRequiredArgument("folder");
            fileName = Path.GetFullPath(fileName);

            if (!Directory.Exists(fileName))
            {
                CoreShared.ThrowArgumentException(
                    "The output folder does not exist: {0}", fileName);
            }

            return fileName;
        }

        // Return the package version and throw an exception if the version is invalid
        internal string GetPackageVersion()
        {
            string version = GetRequiredArgument("ver");
            CheckValidVersion(version);

            return version;
        }
        
        // Return the package version and throw an exception if the version is invalid
        // Allow null version
        internal string GetPackageVersionAllowNull()
        {
            string version = GetArgument("ver");

            if (version != null)
            {
                CheckValidVersion(version);
            }

            return version;
        }
        
        // Check that the version is valid
        private static void CheckValidVersion(string version)
        {
            if (!VersionUtils.IsValidVersion(version))
            {
                CoreShared.ThrowArgumentException("The package version must be in the format Major.Minor.Build (example: 1.0.0).");
            }
        }
        
        // Get package based on command-line arguments
        internal Package GetAddPackage()
        {
            // Get name and version
            string name = GetRequiredArgument("pkg");
            string version = GetPackageVersionAllowNull();

            // Get package
            Package package;
            PackageManager packageManager = new PackageManager();

            // When no --ver is given, the default installed package is used instead of a specific
            // version.
            if (version != null)
            {
                package = packageManager.GetInstalledPackage(name, version);
            }
            else
            {
                package = packageManager.GetDefaultInstalledPackage(name);
            }

            // Check that package is valid
            if (package.GeneralStatus.Code == PackageStatusCode.PackageFailed)
            {
                CoreShared.ThrowArgumentException("The Package '{0}' fails to load. Cannot add to Library.", package.Name);
            }

            return package;
        }

        // Return folder in library with specified ID or throw exception
        protected static Folder GetFolder(int folderId, Library library)
        {
            if (!library.Folders.Contains(folderId))
            {
                CoreShared.ThrowArgumentException("The folder does not exist: {0}", folderId);
            }

            return library.Folders[folderId];
        }

        // Return project in library with specified ID or throw exception
        protected static Project GetProject(int projectId, Library library)
        {
            if (!library.Projects.Contains(projectId))
            {
                CoreShared.ThrowArgumentException("The project does not exist: {0}", projectId);
            }

            return library.Projects[projectId];
        }

        // Return scenario in library with specified ID or throw exception
        protected static Scenario GetScenario(int scenarioId, Library library)
        {
            if (!library.Scenarios.Contains(scenarioId))
            {
                CoreShared.ThrowArgumentException("The scenario does not exist: {0}", scenarioId);
            }

            return library.Scenarios[scenarioId];
        }

        // Return result scenario in library with specified ID or throw exception
        protected static Scenario GetResultScenario(int scenarioId, Library library)
        {
            if (!library.Scenarios.Contains(scenarioId))
            {
                CoreShared.ThrowArgumentException("The scenario does not exist: {0}", scenarioId);
            }

            Scenario scenario = library.Scenarios[scenarioId];

            if (!scenario.IsResult)
            {
                CoreShared.ThrowArgumentException("The scenario is not a result scenario: {0}", scenarioId);
            }

            return scenario;
        }

        // Open library
        protected Library OpenLibrary()
        {
            string fileName = GetOpenLibraryName();
            return OpenLibrary(fileName, true);
        }

        // Open library
        protected Library OpenLibrary(string fileName)
        {
            return OpenLibrary(fileName, true);
        }

        // Open library and check for dbs update
        protected Library OpenLibrary(string fileName, bool checkForUpdates)
        {
            // Check version before attempting to open
            if (fileName.StartsWith(@"\\"))
            {
                // UNC paths are rejected before any store or connection is created.
                CoreShared.ThrowArgumentException(Resources.CORE_ERROR_UNC_PATH);
            }
            
            Library library = null;
            
            // The library keeps this connection. The validation store below is disposed once
            // Library.Open returns.
            DataStoreConnection connection =
                new DataStoreConnection("SQLite", fileName);

            using (DataStore store = CreateStoreAndEnsureValid(fileName))
            {
                if (checkForUpdates)
                {
                    ThrowIfDatabaseUpdateRequired(store);
                }

                library = Library.Open(connection, store, Session);
            }

            // Only GeneralFailure throws here. Any other status is returned to the caller to
            // handle.
            if (library.Status == LibraryStatus.GeneralFailure)
            {
                CoreShared.ThrowLibraryOpenException(
                    "The Library could not be opened because of a general failure:  {0}",
                    library.StatusMessage);
            }

            return library;
        }

        // Open library
        protected DataStore OpenLibraryStore()
        {
            string fileName = GetOpenLibraryName();
            return OpenLibraryStore(fileName, true);
        }

        // Open library
        protected DataStore OpenLibraryStore(string fileName)
        {
            return OpenLibraryStore(fileName, true);
        }

        // Open library store
        internal DataStore OpenLibraryStore(string fileName, bool checkForUpdates)
        {
            // Unlike OpenLibrary, this store is returned open with the library attached, so the
            // caller owns and must dispose it.
            DataStore store = CreateStoreAndEnsureValid(fileName);

            if (checkForUpdates)
            {
                ThrowIfDatabaseUpdateRequired(store);
            }

            DataStoreConnection connection =
                new DataStoreConnection(
                    "SQLite", fileName);

            store.Library = Library.Open(connection, store, Session);

            return store;
        }

        // Print unless quiet flag is specified
        protected void PrintQuiet(string text)
        {
            PrintQuiet("{0}", text);
        }

        // Format and print unless quiet flag is specified
        protected void PrintQuiet(string text, params Object[] args)
        {
            if (!Quiet)
            {
                Console.WriteLine(text, args);
            }
        }

        // Prompt user for yes/no response
        protected bool PromptUserYesNo(string message)
        {
            // --force answers yes without printing the prompt or reading a key.
            if (Force)
            {
                return true;
            }

            Console.Write(message + @" (y/n)");

            ConsoleKeyInfo key;
            do
            {
                // Any key other than Y or N keeps the loop asking. A newline follows each key so
                // the echoed character ends its line.
                key = Console.ReadKey();
                Console.WriteLine();
                if (key.Key == ConsoleKey.Y)
                {
                    return true;
                }
            } while (key.Key != ConsoleKey.N);

            return false;
        }

        // Writes to an output file if the file command line parameter was specified;
        // otherwise prints a table of output lines to stdout
        protected void WriteOrPrint(List<String[]> l)
        {
            string text;

            // --csv picks the format, while the presence of --file picks the destination.
            if (IsSwitchArgument("csv"))
            {
                text = CoreShared.CSVFormatLines(l);
            }
            else
            {
                text = CoreShared.FormatStringsPadded(l);
            }

            if (GetArgument("file") != null)
            {
                // Using write-to-file
                using (StreamWriter w = new StreamWriter(GetOutputFileName()))
                {
                    if (text != null)
                    {
                        w.Write(text);
                    }
                }
            }
            else
            {
                // Using write-to-table
                if (text != null)
                {
                    Console.WriteLine(text);
                }
            }
        }

        // Create data store and ensure valid else throw exception (static)
        internal static DataStore CreateStoreAndEnsureValid(string fileName)
        {
            DataStore store = null;

            try
            {
                // Any exception from creating the store is treated the same as an invalid library.
                store = Session.CreateDataStore(fileName);
            }
            catch (Exception)
            {
                // It doesn't matter what fails, it's a bad library
            }

            if (store == null)
            {
                CoreShared.ThrowArgumentException(
                    "Not a valid PelbeRex Library: {0}", fileName);
            }

            LibraryInfo info = Library.GetLibraryInfo(store);

            if (!info.IsValid)
            {
                CoreShared.ThrowArgumentException(
                    "Not a valid PelbeRex Library: {0}", fileName);
            }

            // The version gates apply in order. Major 1 is always rejected, major 2 needs a
            // detected legacy schema of at least 100, and then the system's major.minor must not be
            // below the library's.
            if (info.MajorVersion == 1)
            {
                CoreShared.ThrowArgumentException(
                    Resources.CORE_LIBRARY_TOO_OLD_FOR_V3PLUS);
            }

            if (info.MajorVersion == 2)
            {
                // The following exception occurs if:
                //  - The legacy schema version was not detected due to schema mismatch.
                //  - The version is too old
                if (!info.HasValidLegacySchemaVersion || info.LegacySchemaVersion < 100)
                {
                    CoreShared.ThrowArgumentException(
                        Resources.CORE_LIBRARY_TOO_OLD_FOR_V3PLUS);
                }
            }
            
            if (VersionUtils.CompareMajorMinorToSystemMajorMinor(info.MajorVersion,
                info.MinorVersion) < 0)
            {
                CoreShared.ThrowArgumentException(
                    Resources.CORE_LIBRARY_VERSION_NOT_SUFFICIENT,
                    info.MajorVersion, info.MinorVersion);
            }

            return store;
        }

        // Throws exception if database update is required
        private void ThrowIfDatabaseUpdateRequired(DataStore store)
        {
            LibraryInfo info = Library.GetLibraryInfo(store);

            // Libraries below major version 3 always count as needing an update, even when
            // IsUpdateRequired reports none.
            if (info.MajorVersion < 3 || Library.IsUpdateRequired(store))
            {
                CoreShared.ThrowArgumentException("The library has unapplied updates. Use the --update command and then try again.");
            }
        }

        // Parser member variable
        private readonly CommandLineParser m_Parser;

        // Session member variable
        private Session m_Session;

        // Helper constants
        protected const string ADDITIONAL_ARG =
            "Additional argument required.  Use --help to see available options.";

    }
}
