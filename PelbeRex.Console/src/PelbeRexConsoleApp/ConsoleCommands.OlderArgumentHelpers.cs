/*
 * Resolves what console commands act on from their command-line arguments: dependency scenarios, a
 * runnable transformer, a data provider and datasheet metadata. It also finds the collection that
 * holds a folder, project or scenario by scanning the library's folders and projects for one whose
 * child collection contains the item. Licensing gates runs: CheckLicense tries persisted sign-in
 * first and falls back to a legacy license file, and CheckParallelJobs compares configured jobs
 * with the licensed maximum; a child process skips both checks. The remaining static helpers turn
 * model values into display text such as "Yes", "No" or "N/A", and parse yes/no argument values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PelbeRex.Analytics;
using PelbeRex.Core;
using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRexConsoleApp
{
    internal partial class ConsoleCommands : PelbeRexConsole
    {
        // Determine dependency scenarios from the command arguments
        private ScenarioDependencyCollection GetDependencyScenarios(Library library) {
            ScenarioDependencyCollection dependencies = new ScenarioDependencyCollection();
            // When the all switch is present, did and dids are never read, and every dependency of
            // the scenario given by sid is copied into the result.
            if (this.IsSwitchArgument("all"))
            {
                int scenarioId = this.GetDatabaseIdArgument("sid");
                Scenario scenario = PelbeRexConsole.GetScenario(scenarioId, library);

                foreach (Scenario dependency in scenario.Dependencies)
                {
                    dependencies.Add(dependency);
                }
            }
            else
            {
                // A single did takes precedence over dids; GetArgument returning null means did
                // was not supplied, and only then is the dids list read.
                if (this.GetArgument("did") != null)
                {
                    int dependencyId = this.GetDatabaseIdArgument("did");
                    Scenario dependency = PelbeRexConsole.GetScenario(dependencyId, library);
                    dependencies.Add(dependency);
                }
                else
                {
                    // Each id is resolved with GetScenario and added in turn, so a list such as
                    // 7,3 resolves scenario 7 and then scenario 3.
                    int[] dependencyIds = this.GetMultiDatabaseIdArgument("dids");

                    foreach (int dependencyId in dependencyIds)
                    {
                        Scenario dependency = PelbeRexConsole.GetScenario(dependencyId, library);
                        dependencies.Add(dependency);
                    }
                }
            }

            // Ensure all tarhet projects are the same
            Project project = null;

            // Each scenario's project is compared with != against the previous scenario's project.
            // For projects A, A, B the third scenario triggers the exception. An empty collection
            // skips the loop and is returned empty.
            foreach (Scenario scenario in dependencies)
            {
                if (project != null && scenario.Project != project)
                {
                    CoreShared.ThrowArgumentException("All scenarios must belong to the same project.");
                }

                project = scenario.Project;
            }

            return dependencies;
        }

        // Find transformer
        private Transformer GetTransformer(Scenario scenario) {
            // A non-empty trx value names the transformer; a missing or empty value falls back to
            // the one pipeline transformer the library offers.
            string transformerName = this.GetArgument("trx");

            if (!string.IsNullOrEmpty(transformerName))
            {
                return PelbeRexConsoleApp.ConsoleCommands.FindNamedTransformer(transformerName, scenario);
            }
            else
            {
                return PelbeRexConsoleApp.ConsoleCommands.FindDefaultTransformer(scenario);
            }
        }
        /// <summary>
        /// Gathers the pipeline transformer metadata from all packages in the scenario's library
        /// and creates a transformer only when exactly one is found. For example, packages offering
        /// pipelines P1 and P2 give a count of 2, and the user is told to choose one with --trx.
        /// </summary>
        private static Transformer FindDefaultTransformer(Scenario scenario)
        {
            List<TransformerMetaData> pipelines = new List<TransformerMetaData>();

            foreach (Package package in scenario.Library.Packages)
            {
                foreach (TransformerMetaData metaData in package.TransformerMetaData)
                {
                    if (metaData.IsPipeline)
                    {
                        pipelines.Add(metaData);
                    }
                }
            }

            if (pipelines.Count == 0)
            {
                CoreShared.ThrowArgumentException("Cannot run because no runnable transformers were found.");
                // Keeps every code path returning a value after the exception helper call.
                return null;
            }
            else if (pipelines.Count == 1)
            {
                return scenario.Library.CreateTransformer(pipelines[0].Name, scenario, scenario);
            }
            else
            {
                CoreShared.ThrowArgumentException("Multiple runnable transformers exist. Please use the --trx argument.");
                return null;
            }
        }
        /// <summary>
        /// Looks up the metadata by name in the scenario's library and refuses names that are
        /// unknown or not pipelines, so only runnable transformers reach CreateTransformer.
        /// </summary>
        private static Transformer FindNamedTransformer(string transformerName, Scenario scenario)
        {
            TransformerMetaData metaData = scenario.Library.GetTransformerMetaData(transformerName);

            if (metaData == null)
            {
                CoreShared.ThrowArgumentException("Could not find transformer: {0}", transformerName);
            }

            if (!metaData.IsPipeline)
            {
                CoreShared.ThrowArgumentException("Not a runnable transformer: {0}", transformerName);
            }

            // The transformer is created with metaData.Name rather than the raw argument text, so
            // the name stored in the metadata is the one used.
            return scenario.Library.CreateTransformer(metaData.Name, scenario, scenario);
        }

        // Find the correct data provider given the file name
        private DataProvider GetDataProvider(string fileName, Library library) {
            string providerName = this.GetArgument("provider");

            // A null fileName means output goes to STDOUT, as the error message states. In that
            // case only core_csv and core_json are accepted, and core_csv is used when no provider
            // is given.
            if (fileName == null)
            {
                if (providerName == null || providerName == "core_csv")
                {
                    return library.CreateDataProvider("core_csv");
                }
                else if (providerName == "core_json")
                {
                    return library.CreateDataProvider("core_json");
                }
                else
                {
                    // Any other provider is refused for STDOUT; the message names the two allowed
                    // providers.
                    CoreShared.ThrowArgumentException("The provider must be '{0}' or '{1}' when exporting to STDOUT.", "core_csv", "core_json");
                }
            }

            // When writing to a file, an explicit provider overrides the extension and is passed
            // to CreateDataProvider as given.
            if (providerName != null)
            {
                return library.CreateDataProvider(providerName);
            }
            else
            {
                // Path.GetExtension includes the dot, and the comparisons ignore case. For
                // example, report.XLSX maps to core_excel and data.Csv to core_csv. A name without
                // an extension yields an empty string and reaches the error branch.
                string extension = Path.GetExtension(fileName);

                if (string.Equals(extension, ".xls", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    return library.CreateDataProvider("core_excel");
                }
                else if (string.Equals(extension, ".csv", StringComparison.OrdinalIgnoreCase))
                {
                    return library.CreateDataProvider("core_csv");
                }
                else if (string.Equals(extension, ".zip", StringComparison.OrdinalIgnoreCase))
                {
                    return library.CreateDataProvider("core_zip");
                }
                else if(string.Equals(extension, ".json", StringComparison.OrdinalIgnoreCase))
                {
                    return library.CreateDataProvider("core_json");
                }
                else
                {
                    CoreShared.ThrowArgumentException("The data provider could not be determined.  Use the --provider argument.");
                }
            }

            // Reached only after an exception helper call; it keeps all paths returning a value.
            return null;
        }

        // Find a datasheet meta-data
        private DataSheetMetaData GetDataSheetMetaData(Library library) {
            // The sheet name comes from GetRequiredArgument. The library's lookup result is
            // returned with no null check, so callers get whatever GetDataSheetMetaData returns
            // for an unknown name.
            string sheetName = this.GetRequiredArgument("sheet");
            DataSheetMetaData metaData = library.GetDataSheetMetaData(sheetName);
            return metaData;
        }

        // Find a folders collection
        private static FolderCollection GetContainingFolders(Folder folder)
        {
            // A folder that is not a child sits in the library's Folders collection. For a child
            // folder, a parent folder is tried first and then a parent project; the first one
            // found supplies the collection.
            if (!folder.IsChild)
            {
                return folder.Library.Folders;
            }

            Folder parentFolder = PelbeRexConsoleApp.ConsoleCommands.GetParentFolder(folder);

            if (parentFolder != null)
            {
                return parentFolder.Folders;
            }

            Project parentProject = PelbeRexConsoleApp.ConsoleCommands.GetParentProject(folder);

            if (parentProject != null)
            {
                return parentProject.Folders;
            }

            CoreShared.ThrowInvalidOperationException("Cannot find containing folder collection.");
            return null;
        }
        /// <summary>
        /// A non-child project sits in the library's Projects collection. For a child project, this
        /// method looks for its parent only among folders.
        /// </summary>
        private static ProjectCollection GetContainingProjects(Project project)
        {
            if (!project.IsChild)
            {
                return project.Library.Projects;
            }

            Folder parentFolder = PelbeRexConsoleApp.ConsoleCommands.GetProjectParentFolder(project);

            if (parentFolder != null)
            {
                return parentFolder.Projects;
            }

            CoreShared.ThrowInvalidOperationException("Cannot find containing project collection.");
            return null;
        }

        // Find scenarios collection
        private static ScenarioCollection GetContainingScenarios(Scenario scenario)
        {
            // Unlike the folder and project versions, there is no IsChild test here. Folders are
            // searched first, then projects, and the first collection that contains the scenario
            // is returned.
            Folder parentFolder = PelbeRexConsoleApp.ConsoleCommands.GetScenarioParentFolder(scenario);
            if (parentFolder != null)
            {
                return parentFolder.Scenarios;
            }

            Project parentProject = PelbeRexConsoleApp.ConsoleCommands.GetScenarioParentProject(scenario);
            if (parentProject != null)
            {
                return parentProject.Scenarios;
            }

            CoreShared.ThrowInvalidOperationException("Cannot find containing scenario collection.");
            return null;
        }

        // Find parent folder
        private static Folder GetParentFolder(Folder folder)
        {
            // A non-child folder has no parent folder. Otherwise the first folder in
            // folder.Library.Folders whose Folders collection contains this folder is returned, or
            // null if none does.
            if (!folder.IsChild)
            {
                return null;
            }

            foreach (Folder candidate in folder.Library.Folders)
            {
                if (candidate.Folders.Contains(folder))
                {
                    return candidate;
                }
            }

            return null;
        }

        // Find parent project
        private static Project GetParentProject(Folder folder)
        {
            // Same search as GetParentFolder, but over the library's projects. A non-child folder,
            // or one that no project contains, gives null.
            if (!folder.IsChild)
            {
                return null;
            }

            foreach (Project candidate in folder.Library.Projects)
            {
                if (candidate.Folders.Contains(folder))
                {
                    return candidate;
                }
            }

            return null;
        }

        // Find parent folder
        private static Folder GetProjectParentFolder(Project project)
        {
            // A non-child project gives null. Otherwise the first library folder whose Projects
            // collection contains the project is returned.
            if (!project.IsChild)
            {
                return null;
            }

            foreach (Folder candidate in project.Library.Folders)
            {
                if (candidate.Projects.Contains(project))
                {
                    return candidate;
                }
            }

            return null;
        }

        // Find parent folder
        private static Folder GetScenarioParentFolder(Scenario scenario)
        {
            // No IsChild test: every folder in scenario.Library.Folders is checked, and the first
            // one whose Scenarios collection contains the scenario is returned.
            foreach (Folder candidate in scenario.Library.Folders)
            {
                if (candidate.Scenarios.Contains(scenario))
                {
                    return candidate;
                }
            }

            return null;
        }

        // Find parent project
        private static Project GetScenarioParentProject(Scenario scenario)
        {
            // Same scan as GetScenarioParentFolder, over the library's projects, returning null
            // when no project contains the scenario.
            foreach (Project candidate in scenario.Library.Projects)
            {
                if (candidate.Scenarios.Contains(scenario))
                {
                    return candidate;
                }
            }

            return null;
        }

        // Check license
        private void CheckLicense() {
            // A child process skips the whole license check, as CheckParallelJobs does for its job
            // limit.
            if (this.Session.IsChildProcess)
            {
                // Is a child process
                return;
            }

            // The Synchronizer is disposed when the using block ends, whether validation succeeds,
            // falls back to the legacy path or throws.
            using (Synchronizer synchronizer = Synchronizer.Create())
            {
                try
                {
                    // The sign-in runs as a thread-pool task, and Wait blocks until it finishes. A
                    // failure inside the task surfaces as an AggregateException and is caught
                    // below like any other exception.
                    Task.Run(() => AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken()).Wait();
                    PelbeRexConsoleApp.ConsoleCommands.ValidateAuthState();
                }
                catch (Exception)
                {
                    // Any failure in sign-in or ValidateAuthState falls back to a legacy license
                    // file when that file exists. Without the file, throw rethrows the original
                    // exception and keeps its stack trace.
                    if (File.Exists(Licensing.GetLicenseFileName()))
                    {
                        PelbeRexConsoleApp.ConsoleCommands.ValidateLegacyLicense();
                        // These two calls run only if ValidateLegacyLicense returned without
                        // throwing. An exception from the legacy path leaves the catch block and
                        // reaches the caller.
                        Licensing.UpdateLicenseDataFile();
                        AuthState.OnSignInWithLegacyLicenseFile();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Each failing status is mapped to a resource message passed to
        /// ThrowInvalidOperationException. The catch passes only ex.Message on to the same helper,
        /// so the original exception's type is not carried further by this method.
        /// </summary>
        private static void ValidateAuthState() {
            try
            {
                LicenseValidationStatus status = AuthState.ValidateAuthState();

                if (status == LicenseValidationStatus.UnknownError)
                {
                    CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_AUTH_FETCH_ERROR);
                }
                else if (status == LicenseValidationStatus.NotSignedIn)
                {
                    CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_AUTH_NOT_SIGNED_IN);
                }
                else if (status == LicenseValidationStatus.AccountDisabled)
                {
                    CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_DISABLED);
                }
                else if (status == LicenseValidationStatus.OfflineGracePeriodCheckFailed)
                {
                    CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_AUTH_OFFLINE_GRACE_PERIOD_SURPASSED);
                }
                else if(status == LicenseValidationStatus.AccountExpired)
                {
                    // The format argument reads "trial" for a trial license and "license"
                    // otherwise.
                    CoreShared.ThrowInvalidOperationException(String.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_EXPIRED, AuthState.IsTrialLicense() ? "trial" : "license"));
                }
                else if (!AuthState.IsLicenseSubscribed() && !AuthState.IsLicenseFreeTier())
                {
                    // Only licenses that are neither subscribed nor free tier get an expiry
                    // warning, and a null timespan prints nothing. Days counts whole days only: 3
                    // days and 20 hours counts as 3, which warns when LicenseExpiryWarningDays is
                    // 3 or more.
                    TimeSpan? remaining = AuthState.GetLicenseTimespan();
                    if (remaining != null && remaining.Value.Days <= AuthState.LicenseExpiryWarningDays)
                    {
                        // The warning is only written to the console; the command goes on running.
                        Console.WriteLine(String.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_LICENSE_EXPIRING_PREFIX,
                            AuthState.IsTrialLicense() ? "trial" : "license", AuthState.GetLicenseExpiringMessageSuffix(remaining.Value.Days)));
                    }
                }
            }
            catch (Exception ex)
            {
                CoreShared.ThrowInvalidOperationException(ex.Message);
            }
        }
        /// <summary>
        /// License versions at or below LicenseVersionLegacy get the expired message before
        /// ValidateLicense is called. After that, Expired and MachineCodeInvalid throw, Valid may
        /// print a warning, and other statuses neither throw nor print here.
        /// </summary>
        private static void ValidateLegacyLicense() {
            if (Licensing.GetLicenseVersion() <= Licensing.LicenseVersionLegacy)
            {
                CoreShared.ThrowInvalidOperationException(String.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_EXPIRED, "license"));
            }

            LicenseValidationStatus status = Licensing.ValidateLicense();

            if (status == LicenseValidationStatus.Expired)
            {
                CoreShared.ThrowInvalidOperationException(String.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_ACCOUNT_EXPIRED, "license"));
            }
            else if (status == LicenseValidationStatus.MachineCodeInvalid)
            {
                CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_AUTH_MACHINE_CODE_INVALID);
            }
            else if (status == LicenseValidationStatus.Valid)
            {
                int maximumDays = Licensing.GetMaximumDays();
                int daysConsumed = Licensing.GetDaysConsumed();
                // For example, a maximum of 365 days with 360 consumed leaves 5, which warns when
                // LicenseExpiryWarningDays is 5 or more. Consumption past the maximum gives a
                // negative count, which is also at or below the limit.
                int daysRemaining = maximumDays - daysConsumed;

                if (daysRemaining <= AuthState.LicenseExpiryWarningDays)
                {
                    Console.WriteLine(String.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_LICENSE_EXPIRING_PREFIX, "license", AuthState.GetLicenseExpiringMessageSuffix(daysRemaining)));
                }
            }
        }

        // Check number of jobs
        private void CheckParallelJobs(Library library) {
            // For example, 8 configured jobs against 4 authorized stops the command, and the
            // message carries the authorized count; 4 against 4 passes.
            if (!this.Session.IsChildProcess)
            {
                int configuredJobs = library.GetConfiguredParallelJobs();
                int authorizedJobs = AuthState.GetLicenseMaxAuthorizedParallelJobs();
                if (configuredJobs > authorizedJobs)
                {
                    CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_AUTH_MAX_JOBS_EXCEEDED, authorizedJobs);
                }
            }
        }
        // Fill results sheets
        private static void AddResultSheets(DataFeedCollection feeds, DataStore store, ref c state)
        {
            // Walks every sheet of every feed and adds to state.ExportSheets only those whose
            // HasData is true for the given store. Feed order and sheet order set the order of the
            // additions.
            foreach (DataFeed feed in feeds)
            {
                foreach (DataSheet sheet in feed.DataSheets)
                {
                    if (sheet.HasData(store))
                    {
                        state.ExportSheets.Add(sheet);
                    }
                }
            }
        }
        /// <summary>
        /// A null or empty value shows as N/A.
        /// </summary>
        internal static string FormatOptional(string value)
        {
            return string.IsNullOrEmpty(value) ? "N/A" : value;
        }
        internal static string FormatSchemaVersion(Package package, DataStore store)
        {
            // A package without a name shows N/A. Otherwise the schema version read from the store
            // is formatted with exactly four decimals, so 2 becomes 2.0000.
            return string.IsNullOrEmpty(package.Name) ? "N/A" : Library.GetPackageSchemaVersion(package.Name, store).ToString("0.0000");
        }
        /// <summary>
        /// The checks run in a fixed order and the first match decides: general fatal error,
        /// missing file, resolution fatal error, resolution information, resolution warning, then
        /// general validation or schema problems. A package with both a resolution warning and a
        /// schema incompatibility therefore shows the resolution message.
        /// </summary>
        internal static string FormatPackageStatus(Package package)
        {
            if (package.GeneralStatus.Code == PackageStatusCode.FatalError)
            {
                return "Failed - " + package.GeneralStatus.Message;
            }
            if (package.GeneralStatus.Code == PackageStatusCode.FileMissing)
            {
                return "Missing - " + package.GeneralStatus.Message;
            }
            if (package.ResolutionStatus.Code == PackageStatusCode.FatalError)
            {
                return "Failed - " + package.ResolutionStatus.Message;
            }
            if (package.ResolutionStatus.Code == PackageStatusCode.Information)
            {
                return "Info - " + package.ResolutionStatus.Message;
            }
            if (package.ResolutionStatus.Code == PackageStatusCode.Warning)
            {
                return "Warning - " + package.ResolutionStatus.Message;
            }
            if (package.GeneralStatus.Code == PackageStatusCode.ValidationFailure || package.GeneralStatus.Code == PackageStatusCode.SchemaVersionIncompatible)
            {
                return "Warning - " + package.GeneralStatus.Message;
            }
            return "OK";
        }
        internal static string FormatLibraryOwner(Library library)
        {
            return library.Owner == null ? "N/A" : library.Owner;
        }
        internal static string FormatLibraryLastModified(Library library)
        {
            // The invariant culture only governs the "{0} at {1}" layout; ToShortDateString and
            // ToShortTimeString still follow the current culture's patterns.
            return string.Format(CultureInfo.InvariantCulture, "{0} at {1}", library.LastModified.ToShortDateString(), library.LastModified.ToShortTimeString());
        }
        internal static string FormatLibraryReadOnly(Library library)
        {
            return (!library.IsReadOnly) ? "No" : "Yes";
        }
        internal static string FormatLibraryUseConda(Library library)
        {
            return (!library.UseConda()) ? "No" : "Yes";
        }
        /// <summary>
        /// Each status maps to one letter, and Cancelled maps to I. Any status other than the four
        /// tested falls through to F.
        /// </summary>
        internal static string FormatRunStatus(Scenario scenario)
        {
            if (scenario.RunStatus == RunStatus.New)
            {
                return "N";
            }
            if (scenario.RunStatus == RunStatus.Cancelled)
            {
                return "I";
            }
            if (scenario.RunStatus == RunStatus.Waiting)
            {
                return "W";
            }
            if (scenario.RunStatus == RunStatus.Synchronized)
            {
                return "S";
            }
            return "F";
        }
        internal static string FormatParentFolderId(Folder folder)
        {
            // GetParentFolder returns null for a non-child folder and for one no folder contains,
            // and both cases show as N/A.
            Folder parentFolder = PelbeRexConsoleApp.ConsoleCommands.GetParentFolder(folder);
            return parentFolder == null ? "N/A" : System.Convert.ToString(parentFolder.Id);
        }
        internal static string FormatParentProjectId(Folder folder)
        {
            // Climbs through parent folders until one sits directly in a project. For example,
            // folder C in folder B in project P: C has no parent project, so B is tried and P's Id
            // is returned. A chain ending at a folder with no parent gives N/A.
            Project project = PelbeRexConsoleApp.ConsoleCommands.GetParentProject(folder);

            if (project == null)
            {
                folder = PelbeRexConsoleApp.ConsoleCommands.GetParentFolder(folder);

                if (folder == null)
                {
                    return "N/A";
                }

                return PelbeRexConsoleApp.ConsoleCommands.FormatParentProjectId(folder);
            }

            return System.Convert.ToString(project.Id);
        }
        internal static string FormatFolderOwner(Folder folder)
        {
            return folder.Owner == null ? "N/A" : folder.Owner;
        }
        internal static string FormatFolderLastModified(Folder folder)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} at {1}", folder.LastModified.ToShortDateString(), folder.LastModified.ToShortTimeString());
        }
        internal static string FormatFolderReadOnly(Folder folder)
        {
            return (!folder.IsReadOnly) ? "No" : "Yes";
        }
        internal static string FormatProjectOwner(Project project)
        {
            return project.Owner == null ? "N/A" : project.Owner;
        }
        internal static string FormatProjectLastModified(Project project)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} at {1}", project.LastModified.ToShortDateString(), project.LastModified.ToShortTimeString());
        }
        internal static string FormatProjectReadOnly(Project project)
        {
            return (!project.IsReadOnly) ? "No" : "Yes";
        }
        internal static string FormatProjectActive(Project project)
        {
            return (!project.IsActive) ? "No" : "Yes";
        }
        internal static string FormatScenarioIsResult(Scenario scenario)
        {
            return (!scenario.IsResult) ? "No" : "Yes";
        }
        internal static string FormatParentScenarioId(Scenario scenario)
        {
            // A scenario that is not a result gives an empty string rather than N/A. A result
            // scenario shows its parent scenario's Id, formatted with the invariant culture.
            return scenario.IsResult ? System.Convert.ToString(scenario.ParentScenario.Id, CultureInfo.InvariantCulture) : string.Empty;
        }
        internal static string FormatScenarioOwner(Scenario scenario)
        {
            return scenario.Owner == null ? "N/A" : scenario.Owner;
        }
        internal static string FormatScenarioLastModified(Scenario scenario)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} at {1}", scenario.LastModified.ToShortDateString(), scenario.LastModified.ToShortTimeString());
        }
        internal static string FormatScenarioReadOnly(Scenario scenario)
        {
            return (!scenario.IsReadOnly) ? "No" : "Yes";
        }
        internal static string FormatMergeDependencies(Scenario scenario)
        {
            return (!scenario.MergeDependencies ? "No" : "Yes");
        }
        internal static string FormatIgnoreDependencies(Scenario scenario)
        {
            // Null, empty or whitespace-only serialized text becomes an empty string; anything
            // else is returned unchanged.
            string ignoreDependencies = scenario.SerializeIgnoreDependencies();
            return string.IsNullOrWhiteSpace(ignoreDependencies) ? string.Empty : ignoreDependencies;
        }
        internal static string FormatDataScope(DataSheetMetaData metaData)
        {
            // Library and Project are named explicitly, and any other scope shows as Scenario.
            return (metaData.DataFeedMetaData.DataScope == DataScope.Library ? "Library" : (metaData.DataFeedMetaData.DataScope == DataScope.Project ? "Project" : "Scenario"));
        }
        internal static string FormatSingleRow(DataSheetMetaData metaData)
        {
            return (!metaData.IsSingleRow) ? "No" : "Yes";
        }
        internal static string FormatValidationMember(DataSheetMetaData metaData)
        {
            string notApplicable = "N/A";
            // DisplayMember is shown only for project-scoped sheets whose CanValidate is true;
            // every other sheet shows N/A.
            return metaData.DataFeedMetaData.DataScope == DataScope.Project && metaData.CanValidate == true ? metaData.DisplayMember : notApplicable;
        }
        internal static string FormatOrder(DataRow row)
        {
            // A DBNull Order shows [Default]. Otherwise the value is converted to double and
            // printed with up to 17 fractional digits and trailing zeros dropped, so 2.50 gives
            // 2.5. The # integer placeholder prints no leading zero, so 0.5 gives .5.
            return row["Order"] == System.DBNull.Value ? "[Default]" : System.Convert.ToDouble(row["Order"]).ToString("#.#################");
        }
        internal static string FormatObject(object value)
        {
            // A null value shows N/A; any other value shows its ToString text.
            return (value == null) ? "N/A" : value.ToString();
        }
        internal static string FormatBool(bool value)
        {
            return (!value) ? "No" : "Yes";
        }
        internal static string FormatText(string value)
        {
            // Unlike FormatOptional, whitespace-only text also becomes N/A.
            return string.IsNullOrWhiteSpace(value) ? "N/A" : value;
        }
        private static string FormatDataSize(System.Nullable<int> dataSize, ref b state)
        {
            return dataSize == null ? "N/A" : state.m.DataSize.Value.ToString(CultureInfo.InvariantCulture);
        }
        internal static string FormatAlignment(ColumnAlignment alignment)
        {
            // Left and Right are named explicitly, and any other alignment shows as Center.
            return (alignment == ColumnAlignment.Left ? "Left" : (alignment == ColumnAlignment.Right ? "Right" : "Center"));
        }
        internal static string FormatAutoSizeMode(AutoSizeMode mode)
        {
            // Only Fill is named; every other mode shows None.
            return (mode != AutoSizeMode.Fill ? "None" : "Fill");
        }
        /// <summary>
        /// Matching is exact and case-sensitive, and only "no" and "yes" are accepted. "Yes", an
        /// empty string and null all reach the error branch.
        /// </summary>
        internal static bool ParseReadOnlyArgument(string value)
        {
            bool result;

            if (value == "no")
            {
                result = false;
            }
            else if (value == "yes")
            {
                result = true;
            }
            else
            {
                CoreShared.ThrowArgumentException("The --readonly argument in not in the correct format.");
                // This assignment keeps result definitely assigned for the compiler after the
                // helper call.
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Applies the same exact, case-sensitive yes/no rule as ParseReadOnlyArgument and names
        /// --mergedeps in its error message.
        /// </summary>
        internal static bool ParseMergeDepsArgument(string value)
        {
            bool result;

            if (value == "no")
            {
                result = false;
            }
            else if (value == "yes")
            {
                result = true;
            }
            else
            {
                CoreShared.ThrowArgumentException("The --mergedeps argument in not in the correct format.");
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Applies the same yes/no rule, and its error message names --useconda.
        /// </summary>
        internal static bool ParseUseCondaArgument(string value)
        {
            bool result;

            if (value == "no")
            {
                result = false;
            }
            else if (value == "yes")
            {
                result = true;
            }
            else
            {
                CoreShared.ThrowArgumentException("The --useconda argument is not in the correct format.");
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Applies the same yes/no rule, and its error message names --active.
        /// </summary>
        internal static bool ParseActiveArgument(string value)
        {
            bool result;

            if (value == "no")
            {
                result = false;
            }
            else if (value == "yes")
            {
                result = true;
            }
            else
            {
                CoreShared.ThrowArgumentException("The --active argument is not in the correct format.");
                result = false;
            }

            return result;
        }
    }
}
