/*
 * Turns console arguments into library objects and formats library data as display text. Scenario
 * and dependency ids are resolved through the library, and the results must all belong to one
 * project. Transformers and data providers are chosen from explicit arguments first, with defaults
 * as a fallback. Containing collections and parent ids are found by scanning the library's
 * top-level folder and project lists. Session authentication tries a persisted sign-in, falls back
 * to a legacy license file when one exists, and then checks licensed limits and expiry. The
 * remaining static helpers map values to strings such as "Yes"/"No" or "N/A", and parse strict
 * "yes"/"no" switches.
 */
namespace PelbeRexConsoleApp
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;
    using PelbeRex.Core;
    using PelbeRex.Process;
    using PelbeRex.Analytics;
    
    internal partial class ConsoleCommands : PelbeRexConsole
    {
        /// <summary>
        /// Resolves the target scenarios from --sid (one id) or --sids (several ids). When both are
        /// given, --sid wins and --sids is ignored. Each id is looked up with GetScenario against
        /// the given library. The list comes back in argument order, after the same-project check
        /// below.
        /// </summary>
        private List<Scenario> GetScenariosFromArguments(Library library)
        {
            List<Scenario> scenarios = new List<Scenario>();

            if (GetArgument("sid") != null)
            {
                int sid = GetDatabaseIdArgument("sid");
                scenarios.Add(PelbeRex.Core.PelbeRexConsole.GetScenario(sid, library));
            }
            else if (GetArgument("sids") != null)
            {
                foreach (int i in GetMultiDatabaseIdArgument("sids"))
                {
                    scenarios.Add(PelbeRex.Core.PelbeRexConsole.GetScenario(i, library));
                }
            }
            else
            {
                // Only reached when neither argument is present, so an empty request never gets
                // past this point.
                CoreShared.ThrowArgumentException("The --sid or --sids argument is required.");
            }

            Project project = null;

            // Each scenario's Project is compared with the previous scenario's, using !=. With one
            // scenario, or an empty --sids list, the check passes trivially. For example, projects
            // A, A, B fail on the third scenario.
            foreach (Scenario s in scenarios)
            {
                if ((project != null) && (s.Project != project))
                {
                    CoreShared.ThrowArgumentException("All scenarios must belong to the same project.");
                }

                project = s.Project;
            }

            return scenarios;
        }
        
        /// <summary>
        /// Builds the dependency set with three options, tried in this order. The --all switch
        /// takes every dependency of the --sid scenario. Otherwise --did names a single dependency.
        /// Otherwise the ids in --dids are used. The dependencies must then share one project, just
        /// as GetScenariosFromArguments requires.
        /// </summary>
        private ScenarioDependencyCollection GetDependenciesFromArguments(Library library)
        {
            ScenarioDependencyCollection dependencies = new ScenarioDependencyCollection();

            // Because --all is tested first, any --did or --dids given with it is ignored, and
            // --sid becomes required.
            if (IsSwitchArgument("all"))
            {
                int sid = GetDatabaseIdArgument("sid");
                Scenario s = PelbeRex.Core.PelbeRexConsole.GetScenario(sid, library);

                foreach (Scenario d in s.Dependencies)
                {
                    dependencies.Add(d);
                }
            }
            else if (GetArgument("did") != null)
            {
                int did = GetDatabaseIdArgument("did");
                Scenario d = PelbeRex.Core.PelbeRexConsole.GetScenario(did, library);
                dependencies.Add(d);
            }
            else
            {
                // This branch is taken whenever neither --all nor --did is present. Whether a
                // missing --dids is rejected is left to GetMultiDatabaseIdArgument.
                foreach (int did in GetMultiDatabaseIdArgument("dids"))
                {
                    Scenario d = PelbeRex.Core.PelbeRexConsole.GetScenario(did, library);
                    dependencies.Add(d);
                }
            }

            Project project = null;

            // The same pairwise project comparison as for scenarios. Dependencies from two
            // different projects are rejected, even when each is valid on its own.
            foreach (Scenario s in dependencies)
            {
                if ((project != null) && (s.Project != project))
                {
                    CoreShared.ThrowArgumentException("All scenarios must belong to the same project.");
                }

                project = s.Project;
            }

            return dependencies;
        }
        
        /// <summary>
        /// An empty --trx value is treated like a missing one, so the default lookup runs instead
        /// of a lookup by name.
        /// </summary>
        private Transformer GetTransformerFromArguments(Scenario scenario)
        {
            string transformerName = GetArgument("trx");

            if (!string.IsNullOrEmpty(transformerName))
            {
                return CreateNamedTransformer(transformerName, scenario);
            }
            else
            {
                return FindDefaultTransformer(scenario);
            }
        }

        /// <summary>
        /// Collects every transformer marked IsPipeline across all packages in the scenario's
        /// library. Runnable means exactly one such transformer exists. Zero throws, and two or
        /// more throws and asks the user for --trx. For example, packages exposing pipelines P1 and
        /// P2 give Count 2, so no transformer is created.
        /// </summary>
        private static Transformer FindDefaultTransformer(Scenario scenario)
        {
            List<TransformerMetaData> runnable = new List<TransformerMetaData>();

            foreach (Package p in scenario.Library.Packages)
            {
                foreach (TransformerMetaData i in p.TransformerMetaData)
                {
                    if (i.IsPipeline)
                    {
                        runnable.Add(i);
                    }
                }
            }

            if (runnable.Count == 0)
            {
                CoreShared.ThrowArgumentException("Cannot run because no runnable transformers were found.");
            }
            else if (runnable.Count == 1)
            {
                return scenario.Library.CreateTransformer(runnable[0].Name, scenario, scenario);
            }
            else if (runnable.Count > 1)
            {
                CoreShared.ThrowArgumentException("Multiple runnable transformers exist. Please use the --trx argument.");
            }

            // Only reachable if the throw helper returns. The line satisfies the compiler's rule
            // that every path returns a value.
            return null;
        }

        /// <summary>
        /// Looks the transformer up by name and rejects it if it is missing or not a pipeline. The
        /// transformer is then created under the metadata's own Name rather than the raw argument.
        /// </summary>
        private static Transformer CreateNamedTransformer(string name, Scenario scenario)
        {
            TransformerMetaData metaData = scenario.Library.GetTransformerMetaData(name);

            if (metaData == null)
            {
                CoreShared.ThrowArgumentException("Could not find transformer: {0}", name);
            }

            if (!metaData.IsPipeline)
            {
                CoreShared.ThrowArgumentException("Not a runnable transformer: {0}", name);
            }

            return scenario.Library.CreateTransformer(metaData.Name, scenario, scenario);
        }
        
        /// <summary>
        /// Chooses how data is read or written. With no file name (STDOUT), only core_csv (the
        /// default) or core_json are allowed. With a file and an explicit --provider, that provider
        /// name goes straight to the library without checking. Otherwise the file extension
        /// decides.
        /// </summary>
        private DataProvider GetDataProvider(string fileName, Library library)
        {
            string provider = GetArgument("provider");

            // Export to STDOUT with the default provider: 'core_csv' or core_json'.
            if (fileName == null)
            {
                if (provider == null || provider == "core_csv")
                {
                    return library.CreateDataProvider("core_csv");
                }
                else if (provider == "core_json")
                {
                    return library.CreateDataProvider("core_json");
                }
                else
                {
                    CoreShared.ThrowArgumentException("The provider must be '{0}' or '{1}' when exporting to STDOUT.", "core_csv", "core_json");
                }
            }
            // Export to a file with the data provider specified.
            else if (provider != null)
            {
                // An explicit provider overrides the extension. For example, "out.csv --provider
                // core_json" still yields core_json.
                return library.CreateDataProvider(provider);
            }

            // The extension is upper-cased with the invariant culture, so matching ignores case.
            // "Report.Xlsx" becomes ".XLSX" and maps to core_excel. A name with no extension gives
            // "", which falls through to the error.
            string extension = Path.GetExtension(fileName).ToUpperInvariant();

            if (extension == ".XLS" || extension == ".XLSX")
            {
                return library.CreateDataProvider("core_excel");
            }
            else if (extension == ".CSV")
            {
                return library.CreateDataProvider("core_csv");
            }
            else if (extension == ".ZIP")
            {
                return library.CreateDataProvider("core_zip");
            }
            else if (extension == ".JSON")
            {
                return library.CreateDataProvider("core_json");
            }
            else
            {
                CoreShared.ThrowArgumentException("The data provider could not be determined.  Use the --provider argument.");
            }

            return null;
        }
        
        /// <summary>
        /// The --sheet value is passed unchanged to the library's metadata lookup; the argument
        /// helper decides what happens when it is absent.
        /// </summary>
        private DataSheetMetaData GetDataSheetMetaDataFromArguments(Library library)
        {
            string sheetName = GetRequiredArgument("sheet");
            return library.GetDataSheetMetaData(sheetName);
        }
         
        /// <summary>
        /// Finds the collection a folder lives in, so callers can work on its siblings. A folder
        /// with IsChild false belongs to the library root. A child folder is looked for first under
        /// parent folders, then under projects, and an exception is thrown if neither holds it.
        /// </summary>
        private static FolderCollection GetContainingFolderCollection(Folder folder)
        {
            if (folder.IsChild == false)
            {
                return folder.Library.Folders;
            }
            else
            {
                Folder parent = GetParentFolder(folder);

                if (parent != null)
                {
                    return parent.Folders;
                }
                else
                {
                    Project project = GetParentProject(folder);

                    if (project != null)
                    {
                        return project.Folders;
                    }
                    else
                    {
                        CoreShared.ThrowInvalidOperationException("Cannot find containing folder collection.");
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// For projects the only nested container checked is a folder. A child project that no
        /// folder lists raises InvalidOperationException.
        /// </summary>
        private static ProjectCollection GetContainingProjectCollection(Project project)
        {
            if (project.IsChild == false)
            {
                return project.Library.Projects;
            }
            else
            {
                Folder parent = GetParentFolderOfProject(project);

                if (parent != null)
                {
                    return parent.Projects;
                }
                else
                {
                    CoreShared.ThrowInvalidOperationException("Cannot find containing project collection.");
                }
            }

            return null;
        }
        
        /// <summary>
        /// Unlike folders and projects, no IsChild flag is consulted. A scenario found in a
        /// folder's Scenarios takes precedence over one found in a project's Scenarios.
        /// </summary>
        private static ScenarioCollection GetContainingScenarioCollection(Scenario scenario)
        {
            Folder parent = GetParentFolderOfScenario(scenario);

            if (parent != null)
            {
                return parent.Scenarios;
            }
            else
            {
                Project project = GetParentProjectOfScenario(scenario);

                if (project != null)
                {
                    return project.Scenarios;
                }
                else
                {
                    CoreShared.ThrowInvalidOperationException("Cannot find containing scenario collection.");
                }
            }

            return null;
        }

        /// <summary>
        /// Scans only the folders listed in folder.Library.Folders, testing each one's direct
        /// Folders collection, and returns the first that contains the folder. The cost grows
        /// linearly with the size of that list. Top-level folders return null without scanning.
        /// </summary>
        private static Folder GetParentFolder(Folder folder)
        {
            if (folder.IsChild == false)
            {
                return null;
            }

            foreach (Folder i in folder.Library.Folders)
            {
                if (i.Folders.Contains(folder))
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks each project in the library for the folder among its direct Folders. Null means
        /// the folder is top-level or sits inside another folder.
        /// </summary>
        private static Project GetParentProject(Folder folder)
        {
            if (folder.IsChild == false)
            {
                return null;
            }

            foreach (Project p in folder.Library.Projects)
            {
                if (p.Folders.Contains(folder))
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// The same scan as GetParentFolder, but it tests each folder's Projects collection for the
        /// project.
        /// </summary>
        private static Folder GetParentFolderOfProject(Project project)
        {
            if (project.IsChild == false)
            {
                return null;
            }

            foreach (Folder i in project.Library.Folders)
            {
                if (i.Projects.Contains(project))
                {
                    return i;
                }
            }

            return null;
        }
        
        /// <summary>
        /// There is no IsChild shortcut here: every folder in the library list is tested, and null
        /// is returned when none holds the scenario.
        /// </summary>
        private static Folder GetParentFolderOfScenario(Scenario scenario)
        {
            foreach (Folder f in scenario.Library.Folders)
            {
                if (f.Scenarios.Contains(scenario))
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// This is the second step after a folder search for a scenario's container. It returns the
        /// first project whose direct Scenarios list contains the scenario.
        /// </summary>
        private static Project GetParentProjectOfScenario(Scenario scenario)
        {
            foreach (Project i in scenario.Library.Projects)
            {
                if (i.Scenarios.Contains(scenario))
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Child processes return at once and skip authentication entirely. Authentication runs
        /// inside the scope that Synchronizer.Create returns, which is disposed when the block
        /// exits.
        /// </summary>
        private void AuthenticateSession()
        {
            if (Session.IsChildProcess == true)
            {
                return;
            }

            using (Synchronizer.Create())
            {
                try
                {
                    // Runs the sign-in on the thread pool and blocks until it finishes. Any
                    // failure surfaces through Wait and lands in the catch below, as does any
                    // exception from ValidateAuthState.
                    Task.Run(() => PelbeRex.Process.Auth.AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken()).Wait();
                    ValidateAuthState();
                }
                catch (Exception)
                {
                    // The legacy path applies only when a license file exists on disk. Any failure
                    // in validating or updating it prints the message and ends the process with
                    // exit code -1.
                    if (File.Exists(Licensing.GetLicenseFileName()))
                    {
                        try
                        {
                            ValidateLegacyLicense();
                            Licensing.UpdateLicenseDataFile();
                            PelbeRex.Process.Auth.AuthState.OnSignInWithLegacyLicenseFile();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            Environment.Exit(-1);
                        }
                    }
                    else
                    {
                        // With no legacy file present, the original exception is rethrown
                        // unchanged, keeping its stack trace.
                        throw;
                    }
                }
            }            
        }

        /// <summary>
        /// Maps each failing auth status to its own localized auth exception. Statuses not listed
        /// pass through to the expiry warning. For example, Auth_LicenseExpired on a trial account
        /// formats the expired message with "trial".
        /// </summary>
        private static void ValidateAuthState()
        {
            LicenseValidationStatus status = PelbeRex.Process.Auth.AuthState.ValidateAuthState();

            if (status == LicenseValidationStatus.Auth_FetchError)
            {
                CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_FETCH_ERROR);
            }

            if (status == LicenseValidationStatus.Auth_NotSignedIn)
            {
                CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_NOT_SIGNED_IN);
            }
            
            if (status == LicenseValidationStatus.Auth_AccessDisabled)
            {
                CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_DISABLED);
            }

            if (status == LicenseValidationStatus.Auth_MaxDevicesExceeded)
            {
                CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_MAX_DEVICES_EXCEEDED);
            }

            if (status == LicenseValidationStatus.Auth_OfflineGracePeriodSurpassed)
            {
                CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_OFFLINE_GRACE_PERIOD_SURPASSED);
            }

            if (status == LicenseValidationStatus.Auth_LicenseExpired)
            {
                CoreShared.ThrowAuthException(string.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_EXPIRED, PelbeRex.Process.Auth.AuthState.IsTrialLicense() ? "trial" : "license"));
            }

            // Writes a warning message if the license is approaching expiry.
            if (PelbeRex.Process.Auth.AuthState.IsLicenseSubscribed() == false && PelbeRex.Process.Auth.AuthState.IsLicenseFreeTier() == false)
            {
                // Subscribed and free-tier licenses are never warned about. A null timespan also
                // skips the warning.
                TimeSpan? t = PelbeRex.Process.Auth.AuthState.GetLicenseTimespan();
                
                if (t != null)
                {
                    // TimeSpan.Days counts only whole days. For example, 2 days 20 hours gives 2,
                    // which is compared against LicenseExpiryWarningDays.
                    if (t.Value.Days <= PelbeRex.Process.Auth.AuthState.LicenseExpiryWarningDays)
                    {
                        Console.WriteLine(string.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_LICENSE_EXPIRING_PREFIX, PelbeRex.Process.Auth.AuthState.IsTrialLicense() ? "trial" : "license",
                            PelbeRex.Process.Auth.AuthState.GetLicenseExpiringMessageSuffix(t.Value.Days)));
                    }
                }
            }
        }

        /// <summary>
        /// Checks the legacy license file. Versions at or below LicenseVersionLegacy are rejected
        /// as expired before ValidateLicense is even called. Expired and invalid machine-code
        /// statuses throw. Any other status besides OK passes silently.
        /// </summary>
        private static void ValidateLegacyLicense()
        {
            // We want to force the user to purchase an update if the license is an older version
            if (Licensing.GetLicenseVersion() <= Licensing.LicenseVersionLegacy)
            {
                CoreShared.ThrowAuthException(string.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_EXPIRED, "license"));
            }

            LicenseValidationStatus status = Licensing.ValidateLicense();

            if (status == LicenseValidationStatus.Auth_LicenseExpired)
            {
                CoreShared.ThrowAuthException(string.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_EXPIRED, "license"));
            }
            else if (status == LicenseValidationStatus.MachineCodeInvalid)
            {
                CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_MACHINE_CODE_INVALID);
            }
            else if (status == LicenseValidationStatus.OK)
            {
                int maximum = Licensing.GetMaximumDays();
                int consumed = Licensing.GetDaysConsumed();
                // For example, with a maximum of 365 days and 360 consumed, remaining is 5. A
                // warning prints when that is at or below LicenseExpiryWarningDays.
                int remaining = maximum - consumed;

                // Write a warning to STD-OUT if the license is approaching expiry
                if (remaining <= PelbeRex.Process.Auth.AuthState.LicenseExpiryWarningDays)
                {
                    Console.WriteLine(string.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_LICENSE_EXPIRING_PREFIX, "license", PelbeRex.Process.Auth.AuthState.GetLicenseExpiringMessageSuffix(remaining)));
                }
            }
        }

        /// <summary>
        /// Child processes skip the limit check. Configuring exactly the licensed number of
        /// parallel jobs is allowed; only a larger number throws.
        /// </summary>
        private void CheckParallelJobLimit(Library library)
        {
            if (!Session.IsChildProcess)
            {
                int confJobs = library.GetConfiguredParallelJobs();
                int licenseJobs = PelbeRex.Process.Auth.AuthState.GetLicenseMaxAuthorizedParallelJobs();

                if (confJobs > licenseJobs)
                {
                    CoreShared.ThrowAuthException(PelbeRex.Core.Properties.Resources.CORE_AUTH_MAX_JOBS_EXCEEDED, licenseJobs);
                }
            }
        }

        // The sheets a bulk export writes, gathered by CollectExportSheets.
        private struct ExportSheetsHolder
        {
            /// <summary>
            /// A struct field starts out null, so the list must be created before
            /// CollectExportSheets adds to it.
            /// </summary>
            public List<DataSheet> ExportSheets;
        }

        // The column whose attributes are being listed.
        private struct ColumnContext
        {
            /// <summary>
            /// GetDataSizeText reads the printed data size from this column metadata.
            /// </summary>
            public DataSheetColumnMetaData ColumnMetaData;
        }
        
        /// <summary>
        /// The holder is passed by ref, so the caller's struct is used rather than a copy. Only
        /// sheets whose HasData returns true for the given store are added, in feed order and then
        /// sheet order.
        /// </summary>
        private static void CollectExportSheets(DataFeedCollection feeds, DataStore store, ref ExportSheetsHolder holder)
        {
            foreach (DataFeed feed in feeds)
            {
                foreach (DataSheet sheet in feed.DataSheets)
                {
                    if (sheet.HasData(store))
                    {
                        holder.ExportSheets.Add(sheet);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty becomes "N/A". Whitespace-only text is kept, unlike StringOrNotAvailable.
        /// </summary>
        internal static string ValueOrNotAvailable(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "N/A";
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// The schema version is looked up by package name and shown with four decimals, so 2
        /// prints as "2.0000". A package with no name gets "N/A" without any lookup.
        /// </summary>
        internal static string GetPackageSchemaVersionText(Package package, DataStore store)
        {
            if (string.IsNullOrEmpty(package.Name))
            {
                return "N/A";
            }
            else
            {
                return Library.GetPackageSchemaVersion(package.Name, store).ToString("0.0000");
            }
        }

        /// <summary>
        /// The order of checks sets the priority. General failure or missing beats any resolution
        /// status, which beats metadata warnings. For example, GeneralStatus MetaDataMissing
        /// together with ResolutionStatus SchemaWarningSevere yields "Warning - " plus the
        /// resolution message.
        /// </summary>
        internal static string GetPackageStatusText(Package package)
        {
            if (package.GeneralStatus.Code == PackageStatusCode.PackageFailed)
            {
                return $"Failed - {package.GeneralStatus.Message}";
            }
            else if (package.GeneralStatus.Code == PackageStatusCode.PackageMissing)
            {
                return $"Missing - {package.GeneralStatus.Message}";
            }
            else if (package.ResolutionStatus.Code == PackageStatusCode.PackageFailed)
            {
                return $"Failed - {package.ResolutionStatus.Message}";
            }
            else if (package.ResolutionStatus.Code == PackageStatusCode.SchemaWarningBenign)
            {
                return $"Info - {package.ResolutionStatus.Message}";
            }
            else if (package.ResolutionStatus.Code == PackageStatusCode.SchemaWarningSevere)
            {
                return $"Warning - {package.ResolutionStatus.Message}";
            }
            else if (package.GeneralStatus.Code == PackageStatusCode.MetaDataMissing)
            {
                return $"Warning - {package.GeneralStatus.Message}";
            }
            else if (package.GeneralStatus.Code == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
            {
                return $"Warning - {package.GeneralStatus.Message}";
            }
            else
            {
                return "OK";
            }
        }

        /// <summary>
        /// Only null maps to "N/A". An empty owner string is returned as is.
        /// </summary>
        internal static string GetLibraryOwnerText(Library library)
        {
            if (library.Owner != null)
            {
                return library.Owner;
            }
            else
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Uses the current culture's short date and time formats, for example "date at time".
        /// </summary>
        internal static string GetLibraryLastModifiedText(Library library)
        {
            return $"{library.LastModified.ToShortDateString()} at {library.LastModified.ToShortTimeString()}";
        }

        internal static string GetLibraryReadOnlyText(Library library)
        {
            if (library.IsReadOnly)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        internal static string GetUseCondaText(Library library)
        {
            if (library.UseConda())
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }
       
        /// <summary>
        /// Turns RunStatus into a one-letter code. Any status other than the four named ones,
        /// including values added later, maps to "F".
        /// </summary>
        internal static string GetRunStatusCode(Scenario scenario)
        {
            if (scenario.RunStatus == RunStatus.None)
            {
                return "N";
            }
            else if (scenario.RunStatus == RunStatus.Information)
            {
                return "I";
            }
            else if (scenario.RunStatus == RunStatus.Warning)
            {
                return "W";
            }
            else if (scenario.RunStatus == RunStatus.Success)
            {
                return "S";
            }
            else
            {
                return "F";
            }
        }

        /// <summary>
        /// "N/A" is returned for top-level folders and for child folders that no folder in the
        /// library list contains.
        /// </summary>
        internal static string GetParentFolderId(Folder folder)
        {
            Folder f = GetParentFolder(folder);

            if (f == null)
            {
                return "N/A";
            }
            else
            {
                return Convert.ToString(f.Id);
            }
        }

        /// <summary>
        /// Walks up through parent folders until some project directly holds one of them. For
        /// example, with C inside B inside A and A inside project 12, C and B have no project, A
        /// does, so the result is "12". The recursion ends when a folder has no parent folder.
        /// </summary>
        internal static string GetContainingProjectId(Folder folder)
        {
            Project p = GetParentProject(folder);

            if (p == null)
            {
                folder = GetParentFolder(folder);

                if (folder == null)
                {
                    return "N/A";
                }
                else
                {
                    return GetContainingProjectId(folder);
                }
            }
            else
            {
                return Convert.ToString(p.Id);
            }
        }

        /// <summary>
        /// As with the library owner, only null maps to "N/A".
        /// </summary>
        internal static string GetFolderOwnerText(Folder folder)
        {
            if (folder.Owner != null)
            {
                return folder.Owner;
            }
            else
            {
                return "N/A";
            }
        }

        internal static string GetFolderLastModifiedText(Folder folder)
        {
            return $"{folder.LastModified.ToShortDateString()} at {folder.LastModified.ToShortTimeString()}"; 
        }

        internal static string GetFolderReadOnlyText(Folder folder)
        {
            if (folder.IsReadOnly)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        internal static string GetProjectOwnerText(Project project)
        {
            if (project.Owner != null)
            {
                return project.Owner;
            }
            else
            {
                return "N/A";
            }
        }

        internal static string GetProjectLastModifiedText(Project project)
        {
            return $"{project.LastModified.ToShortDateString()} at {project.LastModified.ToShortTimeString()}";
        }

        internal static string GetProjectReadOnlyText(Project project)
        {
            if (project.IsReadOnly)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        internal static string GetProjectActiveText(Project project)
        {
            if (project.IsActive)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        internal static string GetScenarioIsResultText(Scenario scenario)
        {
            if (scenario.IsResult)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        /// <summary>
        /// ParentScenario is read only for result scenarios. Other scenarios get an empty string
        /// rather than "N/A". The id is formatted with the invariant culture.
        /// </summary>
        internal static string GetParentScenarioIdText(Scenario scenario)
        {
            if (scenario.IsResult)
            {
                return Convert.ToString(scenario.ParentScenario.Id, CultureInfo.InvariantCulture);
            }
            else
            {
                return string.Empty;
            }
        }

        internal static string GetScenarioOwnerText(Scenario scenario)
        {
            if (scenario.Owner != null)
            {
                return scenario.Owner;
            }
            else
            {
                return "N/A";
            }
        }

        internal static string GetScenarioLastModifiedText(Scenario scenario)
        {
            return $"{scenario.LastModified.ToShortDateString()} at {scenario.LastModified.ToShortTimeString()}";
        }

        internal static string GetScenarioReadOnlyText(Scenario scenario)
        {
            if (scenario.IsReadOnly)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        internal static string GetScenarioActiveText(Scenario scenario)
        {
            if (scenario.IsActive)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        internal static string GetScenarioMergeDepsText(Scenario scenario)
        {
            if (scenario.MergeDependencies)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }
        
        /// <summary>
        /// Whitespace-only serialized output is normalized to an empty string.
        /// </summary>
        internal static string GetIgnoredDependenciesText(Scenario scenario)
        {
            string ignoreDependencies = scenario.SerializeIgnoreDependencies();

            if (!string.IsNullOrWhiteSpace(ignoreDependencies))
            {
                return ignoreDependencies;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any scope other than Library or Project is reported as "Scenario".
        /// </summary>
        internal static string GetDataScopeText(DataSheetMetaData metaData)
        {
            if (metaData.DataFeedMetaData.DataScope == DataScope.Library)
            {
                return "Library";
            }
            else if (metaData.DataFeedMetaData.DataScope == DataScope.Project)
            {
                return "Project";
            }
            else
            {
                return "Scenario";
            }
        }

        internal static string GetSingleRowText(DataSheetMetaData metaData)
        {
            if (metaData.IsSingleRow)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        /// <summary>
        /// A value member is shown only for project-scoped sheets that can validate; every other
        /// sheet gets "N/A".
        /// </summary>
        internal static string GetValueMemberText(DataSheetMetaData metaData)
        {
            string valueMember = "N/A";

            if (metaData.DataFeedMetaData.DataScope == DataScope.Project && metaData.CanValidate)
            {
                return metaData.ValueMember;
            }

            return valueMember;
        }

        /// <summary>
        /// This uses the same condition as GetValueMemberText, but returns DisplayMember.
        /// </summary>
        internal static string GetDisplayMemberText(DataSheetMetaData metaData)
        {
            string displayMember = "N/A";

            if (metaData.DataFeedMetaData.DataScope == DataScope.Project && metaData.CanValidate)
            {
                return metaData.DisplayMember;
            }

            return displayMember;
        }

        /// <summary>
        /// A DBNull Order shows "[Default]". Otherwise the pattern gives up to 17 fractional digits
        /// with no trailing zeros, and "#" drops a leading zero. So 3.0 shows "3", 2.5 shows "2.5",
        /// and 0.5 shows ".5".
        /// </summary>
        internal static string GetOrderText(DataRow row)
        {
            if (row["Order"] == DBNull.Value)
            {
                return "[Default]";
            }
            else
            {
                return Convert.ToDouble(row["Order"]).ToString("#.#################");
            }
        }

        /// <summary>
        /// Null becomes "N/A"; anything else uses the value's own ToString.
        /// </summary>
        internal static string ObjectToText(object value)
        {
            if (value == null) 
            {
                return "N/A";
            }
            else 
            {
                return value.ToString();
            }
        }

        internal static string BoolToText(bool value)
        {
            if (value)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }

        /// <summary>
        /// The dataSize argument only decides whether a size exists. The number printed is read
        /// from context.ColumnMetaData.DataSize and formatted with the invariant culture.
        /// </summary>
        private static string GetDataSizeText(int? dataSize, ref ColumnContext context)
        {
		    if (dataSize.HasValue)
            {
                return context.ColumnMetaData.DataSize.Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all become "N/A".
        /// </summary>
        internal static string StringOrNotAvailable(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "N/A";
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Any alignment other than Left or Right is shown as "Center".
        /// </summary>
        internal static string GetColumnAlignmentText(ColumnAlignment alignment)
        {
            if (alignment == ColumnAlignment.Left)
            {
                return "Left";
            }
            else if (alignment == ColumnAlignment.Right)
            {
                return "Right";
            }
            else
            {
                return "Center";
            }
        }

        /// <summary>
        /// Every mode other than Fill is shown as "None".
        /// </summary>
        internal static string GetAutoSizeModeText(AutoSizeMode mode)
        {
            if (mode == AutoSizeMode.Fill)
            {
                return "Fill";
            }
            else
            {
                return "None";
            }
        }

        /// <summary>
        /// Only exact lowercase "yes" or "no" are accepted. "Yes", "YES" or null raise an argument
        /// exception. The final return false is reached only if the throw helper returns. The
        /// --mergedeps, --useconda and --active parsers below follow the same rule.
        /// </summary>
        internal static bool ParseReadOnlyArgument(string value)
        {
            if (value == "no")
            {
                return false;
            }

            if (value == "yes")
            {
                return true;
            }

            CoreShared.ThrowArgumentException("The --readonly argument in not in the correct format.");
            return false;
        }

        internal static bool ParseMergeDepsArgument(string value)
        {
            if (value == "no")
            {
                return false;
            }

            if (value == "yes")
            {
                return true;
            }

            CoreShared.ThrowArgumentException("The --mergedeps argument in not in the correct format.");
            return false;
        }

        internal static bool ParseUseCondaArgument(string value)
        {
            if (value == "no")
            {
                return false;
            }

            if (value == "yes")
            {
                return true;
            }

            CoreShared.ThrowArgumentException("The --useconda argument is not in the correct format.");
            return false;
        }

        internal static bool ParseActiveArgument(string value)
        {
            if (value == "no")
            {
                return false;
            }

            if (value == "yes")
            {
                return true;
            }

            CoreShared.ThrowArgumentException("The --active argument is not in the correct format.");
            return false;
        }
    }
}
