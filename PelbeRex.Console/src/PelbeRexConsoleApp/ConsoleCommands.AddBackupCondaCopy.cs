/*
 * Implements the console's add, backup, conda, copy and reference commands as private members of
 * the partial ConsoleCommands class. Each Run method is a dispatcher: it tries its sub-switches in
 * a fixed order, runs the first one the HandleSwitchArgument or HandleArgument helper accepts, and
 * otherwise falls back to HelpOrAdditionalArg with a help printer. The worker methods read their
 * arguments through base-class helpers, open libraries with OpenLibrary, and change packages,
 * dependencies, datasheet rows, folders, projects or scenarios in memory. The dependency,
 * datasheet and copy workers then save the library they changed. The copy commands share one
 * pattern: pick source and target libraries, choose a target collection by argument precedence,
 * copy through a NewItemTracker, run post-copy hooks inside a transaction scope, then attach the
 * copy and save.
 */
using System;
using System.Data;
using System.Globalization;
using PelbeRex.Core;

namespace PelbeRexConsoleApp
{
/// <summary>
/// The PelbeRex Console Class
/// </summary>
partial class ConsoleCommands : PelbeRexConsole
{
    #region Instance Fields

    private PipelineRunner pipelineRunner;

    #endregion

    #region Private Methods

    /// <summary>
    /// Dispatches --add: the first of --package, --dependency or --pubsheet that its helper handles
    /// ends the method; if none matches, HelpOrAdditionalArg runs with the general add help.
    /// </summary>
    private void RunAdd()
    {
        if (HandleSwitchArgument("package", AddPackage, PrintAddPackageHelp)) { return; }
        if (HandleSwitchArgument("dependency", AddDependency, PrintAddDependencyHelp)) { return; }
        if (HandleSwitchArgument("pubsheet", AddPublishDatasheet, PrintAddPublishDatasheetHelp)) { return; }
        HelpOrAdditionalArg(PrintAddHelp);
    }

    /// <summary>
    /// Adds a package to the opened library, or replaces one already there with the same name,
    /// choosing the replacement path by comparing schema versions.
    /// </summary>
    private void AddPackage()
    {
        Library library = OpenLibrary();
        Package package = base.GetAddPackage();
        if (library.Packages.Contains(package.Name))
        {
            // Name and version both match what the library already has, so there is nothing to add
            // and the command fails.
            if (library.ContainsPackage(package.Name, package.Version)) { CoreShared.ThrowArgumentException(PelbeRex.Core.Properties.Resources.CORE_PACKAGE_VERSION_ALREADY_ADDED, package.Name, package.Version); }
            Package oldPackage = library.Packages[package.Name];
            // Going back to an older schema than the installed package is refused; for example
            // schema 3 over an installed schema 4 throws.
            if (package.SchemaVersion < oldPackage.SchemaVersion) { CoreShared.ThrowArgumentException(PelbeRex.Core.Properties.Resources.CORE_CHANGE_PACKAGE_TOO_OLD, package.Name); }

            // A newer schema takes the set-update path, while an equal schema (say 4 over 4, with
            // a different version) takes the plain atomic change.
            if (package.SchemaVersion > oldPackage.SchemaVersion)
            {
                CoreShared.ChangePackageAtomicSetUpdate(library, package);
            }
            else
            {
                CoreShared.ChangePackageAtomic(library, package);
            }
        }
        else
        {
            // The name is not in the library at all, so this is a straight add with no version or
            // schema checks.
            library.AddPackage(package);
        }
    }

    /// <summary>
    /// Makes each scenario from the dependency arguments a dependency of the --sid parent,
    /// inserting them at the slot from --pri. The counter i shifts each later dependency one slot
    /// further, so the new ones stay together in the order given.
    /// </summary>
    private void AddDependency()
    {
        int scenarioId = GetDatabaseIdArgument("sid");
        Library library = OpenLibrary();
        Scenario parent = PelbeRexConsole.GetScenario(scenarioId, library);
        ScenarioDependencyCollection dependencies = GetDependenciesFromArguments(library);
        int i = 0;

        foreach (Scenario dependency in dependencies)
        {
            // The checks run per dependency: a scenario cannot depend on itself, nor on a scenario
            // that already depends on the parent, since either would close a cycle.
            if (parent == dependency || dependency.DependencyExists(parent)) { CoreShared.ThrowArgumentException("A dependency was not created because doing so would create a circular relationship."); }
            // This check does not use the loop variable, so a result parent fails on the first
            // pass; with an empty dependency collection the loop never runs and no check is made.
            if (parent.IsResult) { CoreShared.ThrowArgumentException("The parent scenario cannot be a result scenario: ", scenarioId); }
            // Both scenarios must belong to the same project; the comparison is on the Project
            // objects.
            if (parent.Project != dependency.Project) { CoreShared.ThrowArgumentException("Dependencies cannot be created between scenarios in different projects."); }
            // A duplicate fails the whole command rather than being skipped.
            if (parent.Dependencies.Contains(dependency)) { CoreShared.ThrowArgumentException("The dependency already exists."); }

            // Priority is 1-based. With two existing dependencies, --pri=2 and --dids=456,789: 456
            // gets 2+0=2, not above the count of 2, so it is inserted at index 1; the count is now
            // 3 and 789 gets 2+1=3, inserted at index 2, right after 456.
            int priority = GetDependencyPriority(parent);
            priority += i;
            i++;
            // A slot past the end of the list, such as --pri=10 with three dependencies, appends
            // instead of calling Insert with an out-of-range index.
            if (priority > parent.Dependencies.Count)
            {
                parent.Dependencies.Add(dependency);
            }
            else
            {
                parent.Dependencies.Insert(priority - 1, dependency);
            }
        }
        // A throw inside the loop leaves this Save unreached, even for dependencies already
        // inserted in memory on earlier passes.
        library.Save();
    }

    /// <summary>
    /// Returns the 1-based insertion slot for a new dependency. An empty dependency list gives 1
    /// without reading --pri, and a missing or empty --pri also gives 1, so new dependencies then
    /// go to the front of an existing list.
    /// </summary>
    private int GetDependencyPriority(Scenario parent)
    {
        if (parent.Dependencies.Count == 0) { return 1; }

        string priStr = GetArgument("pri");
        if (string.IsNullOrEmpty(priStr)) { return 1; }

        // Capitalization doesn't matter b/c we are only parsing '1', '2', etc.
        bool result = int.TryParse(priStr, NumberStyles.Any, CultureInfo.InvariantCulture, out int priority);
        // Text that does not parse as an integer, such as --pri=abc, fails the command.
        if (!result) { CoreShared.ThrowArgumentException("The format for the --pri argument is not correct."); }

        // Zero and negative values are raised to 1, so --pri=0 and --pri=-3 both behave like
        // --pri=1.
        if (priority < 1) { priority = 1; }

        return priority;
    }

    /// <summary>
    /// Adds or updates the row for one datasheet in the library's core_PublishDatasheet sheet. Only
    /// scenario-scoped sheets from non-system packages are accepted; the row is found by name,
    /// created when absent, given the optional order, and the library is saved.
    /// </summary>
    private void AddPublishDatasheet()
    {
        Library library = OpenLibrary();
        DataSheet sheet = library.GetDataSheet("core_PublishDatasheet");

        // Name and order arguments
        string name = base.GetRequiredArgument("sheet");
        double? order = base.GetOptionalDoubleArgument("order");

        // Validate input
        DataSheetMetaData dataSheetMetaData = library.GetDataSheetMetaData(name);
        if (dataSheetMetaData.DataScope != DataScope.Scenario) { CoreShared.ThrowArgumentException("Only scenario scoped datasheets can be published."); }
        if (dataSheetMetaData.DataFeedMetaData.Package.IsSystem) { CoreShared.ThrowArgumentException("System datasheets can not be published."); }

        // See if the datasheet already exists and get its row
        string sheetName = dataSheetMetaData.Name.Replace("'", "''");
        // Single quotes in the name were doubled just before this because the DataView row filter
        // uses quoted string literals; a name like a_b'c yields the filter DatasheetName='a_b''c'.
        string filterExpression = string.Format(CultureInfo.InvariantCulture, "{0}='{1}'", "DatasheetName", sheetName);
        // Only current rows are searched, so rows marked deleted are not matched.
        DataView dv = new DataView(sheet.GetData(), filterExpression, null, DataViewRowState.CurrentRows);
        DataRow updateRow;
        // No match means a new row is added to the underlying table; with several matches only the
        // first is updated.
        if (dv.Count == 0)
        {
            updateRow = dv.Table.NewRow();
            dv.Table.Rows.Add(updateRow);
        }
        else
        {
            updateRow = dv[0].Row;
        }

        // Add values to the row
        updateRow["DatasheetName"] = dataSheetMetaData.Name;
        // Omitting --order writes DBNull, so re-adding an existing sheet without --order clears
        // its stored order rather than keeping it.
        updateRow["Order"] = order ?? (object)DBNull.Value;

        // Save to database
        sheet.Changes.Add(new ChangeRecord(this, "Add Publish Datasheet"));
        // The ChangeRecord just above registers the edit on the sheet before this save runs.
        library.Save();
    }

    /// <summary>
    /// Help for the add dispatcher; the options listed are the three switches tested in RunAdd.
    /// </summary>
    private static void PrintAddHelp()
    {
        System.Console.WriteLine("Adds an item");
        System.Console.WriteLine("usage: --add [arguments]");
        System.Console.WriteLine();
        System.Console.WriteLine("  --package     Adds a package to a library.");
        System.Console.WriteLine("  --dependency  Adds a dependency to a scenario.");
        System.Console.WriteLine("  --pubsheet    Adds a publish datasheet to a library.");
        System.Console.WriteLine("  --help        Prints help for an argument.");
    }

    private static void PrintAddPackageHelp()
    {
        System.Console.WriteLine("Adds a package to a library");
        System.Console.WriteLine("usage: --add --package [arguments]");
        System.Console.WriteLine();
        System.Console.WriteLine("  --pkg=name     The package name.");
        System.Console.WriteLine("  --lib=name     The library file name.");
        System.Console.WriteLine("  --ver=version  The version of the package to add. [optional]");
        System.Console.WriteLine();
        System.Console.WriteLine("Examples:");
        System.Console.WriteLine("  --add --package --pkg=testpkg --lib=test.ssim");
    }

    /// <summary>
    /// Help for --add --pubsheet; the examples show that --order takes fractional values, matching
    /// the double read in AddPublishDatasheet.
    /// </summary>
    private static void PrintAddPublishDatasheetHelp()
    {
        System.Console.WriteLine("Adds a publish datasheet to a library");
        System.Console.WriteLine("usage: --add --pubsheet [arguments]");
        System.Console.WriteLine();
        System.Console.WriteLine("  --lib=name     The library file name.");
        System.Console.WriteLine("  --sheet=name   The name of the sheet to add.             [Must be in the form pkgname_sheetname]");
        System.Console.WriteLine("  --order=value  Specifies the publish order of the sheet. [If the sheet exists, the order will be updated]");
        System.Console.WriteLine();
        System.Console.WriteLine("Examples:");
        System.Console.WriteLine("  --add --pubsheet --lib=test.lib --sheet=testpkg_Sheet1 --order=1");
        System.Console.WriteLine("  --add --pubsheet --lib=test.lib --sheet=testpkg_Sheet2 --order=1.5");
    }

    /// <summary>
    /// Help for --add --dependency; --pri is the 1-based slot computed by GetDependencyPriority.
    /// </summary>
    private static void PrintAddDependencyHelp()
    {
        System.Console.WriteLine("Adds a dependency to a scenario.");
        System.Console.WriteLine("usage: --add --dependency [arguments]");
        System.Console.WriteLine();
        System.Console.WriteLine("  --lib=name      The library file name.");
        System.Console.WriteLine("  --sid=id        The parent scenario Id.");
        System.Console.WriteLine("  --did(s)=id(s)  The dependency scenario Id(s).");
        System.Console.WriteLine("  --pri=value     The priority for the dependency.");
        System.Console.WriteLine();
        System.Console.WriteLine("Examples:");
        System.Console.WriteLine("  --add --dependency --lib=test.ssim --sid=123 --did=456");
        System.Console.WriteLine("  --add --dependency --lib=test.ssim --sid=123 --dids=456,789");
        System.Console.WriteLine("  --add --dependency --lib=test.ssim --sid=123 --did=456 --pri=2");
    }

    /// <summary>
    /// Dispatches --backup straight to BackupLibrary, with PrintBackupHelp as its help.
    /// </summary>
    private void RunBackup()
    {
        HandleArgument(BackupLibrary, PrintBackupHelp);
    }

    /// <summary>
    /// Backs up the opened library. External data is included when the IncludeData field of the
    /// core_Backup sheet row is set, or else when --extdata is given; the switch can add data to a
    /// backup but cannot turn off a setting that is already true.
    /// </summary>
    private void BackupLibrary()
    {
        Library library = OpenLibrary();
        bool includeData = CoreShared.GetDataBool(library.GetDataSheet("core_Backup").GetDataRow(), "IncludeData");
        if (!includeData) { includeData = IsSwitchArgument("extdata"); }

        library.CreateBackup(includeData);

        PrintQuiet("Backup complete.");
    }

    private static void PrintBackupHelp()
    {
        Console.WriteLine("Creates a backup of a library");
        Console.WriteLine("usage: --backup [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name  The library file name.");
        Console.WriteLine("  --extdata   Include external data.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine("  --backup --lib=test.ssim");
        Console.WriteLine("  --backup --lib=test.ssim --extdata");
    }

    /// <summary>
    /// Dispatches --conda. The order matters: --install is tested before --path, so --install
    /// --path=x runs InstallConda, which reads --path as the install location, instead of
    /// SetCondaPath.
    /// </summary>
    private void RunConda()
    {
        if (HandleSwitchArgument("install", InstallConda, PrintCondaHelp)) { return; }
        if (HandleArgument("path", SetCondaPath, PrintCondaHelp)) { return; }
        if (HandleSwitchArgument("createenv", CreateCondaEnvironment, PrintCondaHelp)) { return; }
        if (HandleSwitchArgument("config", ShowCondaConfig, PrintCondaHelp)) { return; }
        if (HandleSwitchArgument("clear", ClearCondaPath, PrintCondaHelp)) { return; }
        HelpOrAdditionalArg(PrintCondaHelp);
    }

    /// <summary>
    /// Installs conda into the --path location with the installer named by --software, defaulting
    /// to miniforge. Under Mono it refuses, and when IsCondaInstalled reports an installation at
    /// that location it throws instead of reinstalling.
    /// </summary>
    private void InstallConda()
    {
        if (CoreShared.IsRunningOnMono) { CoreShared.ThrowArgumentException("You must install conda manually when running under Mono."); }
        string location = GetArgument("path");
        string condaInstaller = GetArgument("software");

        if (string.IsNullOrEmpty(condaInstaller)) { condaInstaller = "miniforge"; }
        if (!CoreShared.IsCondaInstalled(location))
        {
            CoreShared.EnsureCondaInstalled(location, condaInstaller);
        }
        else
        {
            throw new ArgumentException("Conda is already installed at that location.");
        }
    }

    /// <summary>
    /// Stores the conda path from the required --path value; validation is called before the path
    /// is stored, and the success line prints only after both calls return.
    /// </summary>
    private void SetCondaPath()
    {
        string pathArgument = GetRequiredArgument("path");

        CoreShared.ValidateCondaPath(pathArgument);
        CoreShared.SetCondaPath(pathArgument);

        Console.WriteLine("Conda path successfully set.");
    }

    /// <summary>
    /// Creates the conda environment for an installed package named by --pkg and the version from
    /// GetPackageVersion. It stops with a conda exception when no conda installation is found
    /// (checked with a null location) or the package is not installed, and returns with a message
    /// when IsPackageCondaEnvironmentMissing is false.
    /// </summary>
    private void CreateCondaEnvironment()
    {
        if (!CoreShared.IsCondaInstalled(null))
        {
            CoreShared.ThrowCondaException("No conda installation found. Install conda using --install or set the path to your conda installation using --path=name.");
        }

        PackageManager packageManager = new PackageManager();

        string packageName = GetRequiredArgument("pkg");
        string packageVersion = GetPackageVersion();

        if (!packageManager.IsPackageInstalled(packageName, packageVersion))
        {
            CoreShared.ThrowCondaException("The package '{0}' is not installed.", packageName);
        }

        Package packageObject = packageManager.GetInstalledPackage(packageName, packageVersion);

        if (!CoreShared.IsPackageCondaEnvironmentMissing(packageObject))
        {
            Console.WriteLine(string.Format("The conda environment for package '{0}' either already exists or this package does not use conda environments.", packageName));
            return;
        }

        // The wait notice is written before the call because creating environments can run for
        // minutes.
        Console.WriteLine("Creating conda environment. Please wait... (this may take a few minutes)");
        CoreShared.CreateMissingEnvironments(packageObject);
    }

    /// <summary>
    /// Prints the stored conda path; a null or empty path prints a notice and skips validation,
    /// otherwise the path is validated before it is shown.
    /// </summary>
    private void ShowCondaConfig()
    {
        string condaLocation = CoreShared.GetCondaPath();

        if (string.IsNullOrEmpty(condaLocation))
        {
            Console.WriteLine("No conda configuration yet.");
            return;
        }

        CoreShared.ValidateCondaPath(condaLocation);
        Console.WriteLine("Conda path is currently: {0}", condaLocation);
    }

    /// <summary>
    /// Removes the stored conda path and confirms on the console.
    /// </summary>
    private void ClearCondaPath()
    {
        CoreShared.ClearCondaPath();
        Console.WriteLine("Conda path successfully removed.");
    }

    /// <summary>
    /// Prints the local-environment warning once when any package in the library has a conda
    /// transformer and library.UseConda() is false.
    /// </summary>
    private void WarnIfCondaNotUsed(Library library)
    {
        //Determine if this is a conda transformer and that we are not using conda
        bool usingLocalEnvironment = false;
        foreach (Package package in library.Packages)
        {
            foreach (TransformerMetaData transformerMetaData in package.TransformerMetaData)
            {
                if (CoreShared.IsCondaTransformer(transformerMetaData) && !library.UseConda())
                {
                    usingLocalEnvironment = true;
                    // This break leaves only the inner loop; the outer loop keeps scanning
                    // packages, but the flag stays true, so the outcome is the same.
                    break;
                }
            }
        }

        if (usingLocalEnvironment)
        {
            Console.WriteLine(PelbeRex.Core.Properties.Resources.CORE_CONDA_USING_LOCAL_ENVIRONMENT);
        }
    }

    /// <summary>
    /// Help for --conda, passed as the help action for every conda switch in RunConda.
    /// </summary>
    private static void PrintCondaHelp()
    {
        Console.WriteLine("Configures conda support");
        Console.WriteLine("usage: --conda [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --install        Install the latest release of Miniforge or Miniconda.");
        Console.WriteLine("  --path=name      Set the path to the conda installation folder.");
        Console.WriteLine("  --software=name  Specify the conda installer to use. Options are Miniforge (Default) or Miniconda.");
        Console.WriteLine("  --createenv      Create the conda environment for a PelbeRex package.");
        Console.WriteLine("  --config         List the conda configuration.");
        Console.WriteLine("  --clear          Removes the path to the conda installation.");
        Console.WriteLine("  --pkg=name       The name of the PelbeRex package.");
        Console.WriteLine("  --ver=value      The version of the PelbeRex package.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine("  --conda --install --path=\"c:\\Users\\Administrator\\PelbeRex\\Conda\"");
        Console.WriteLine("  --conda --path=\"c:\\miniconda3\"");
        Console.WriteLine("  --conda --createenv --pkg=helloworldConda --ver=1.0.0");
        Console.WriteLine("  --conda --config");
        Console.WriteLine("  --conda --clear");
    }

    /// <summary>
    /// Dispatches --copy to the folder, project or scenario copy; the first switch handled wins.
    /// </summary>
    private void RunCopy()
    {
        if (HandleSwitchArgument("folder", CopyFolder, PrintCopyFolderHelp)) { return; }
        if (HandleSwitchArgument("project", CopyProject, PrintCopyProjectHelp)) { return; }
        if (HandleSwitchArgument("scenario", CopyScenario, PrintCopyScenarioHelp)) { return; }
        HelpOrAdditionalArg(PrintCopyHelp);
    }

    /// <summary>
    /// Copies a folder with all its contents, into the same library or into --tlib. The target
    /// collection follows a precedence: --tfid, then --tpid, then the root of a different target
    /// library, then the folder's own parent folder or parent project, else the library root;
    /// --targetroot overrides all of these.
    /// </summary>
    private void CopyFolder()
    {
        int folderId = GetDatabaseIdArgument("fid");
        string sourceLibraryPath = GetOpenLibraryName("slib");
        string targetLibraryPath = sourceLibraryPath;
        // Without --tlib the target path equals the source path, so the copy stays in the source
        // library.
        if (GetArgument("tlib") != null) { targetLibraryPath = GetOpenLibraryName("tlib"); }

        Library sourceLibrary = OpenLibrary(sourceLibraryPath);
        Library copyLibrary = sourceLibrary;
        // Paths are compared ignoring case; when they match, copyLibrary is the same object as
        // sourceLibrary, which the reference comparison below relies on to detect a cross-library
        // copy.
        if (string.Compare(targetLibraryPath, sourceLibraryPath, StringComparison.OrdinalIgnoreCase) != 0) { copyLibrary = OpenLibrary(targetLibraryPath); }

        Folder folder = PelbeRexConsole.GetFolder(folderId, sourceLibrary);
        string name = base.GetArgument("name");
        bool flatten = IsSwitchArgument("flatten");
        bool targetRoot = IsSwitchArgument("targetroot");

        FolderCollection targetCollection;
        if (GetArgument("tfid") != null)
        {
            targetCollection = PelbeRexConsole.GetFolder(GetDatabaseIdArgument("tfid"), copyLibrary).Folders;
        }
        else if (GetArgument("tpid") != null)
        {
            targetCollection = PelbeRexConsole.GetProject(GetDatabaseIdArgument("tpid"), copyLibrary).Folders;
        }
        else if (copyLibrary != sourceLibrary)
        {
            targetCollection = copyLibrary.Folders;
        }
        else
        {
            // Same-library copy with no target given: the copy goes beside the original, under its
            // parent folder, else its parent project, else the library root.
            Folder parentFolder = GetParentFolder(folder);
            Project parentProject = GetParentProject(folder);

            if (parentFolder == null && parentProject == null) { targetCollection = copyLibrary.Folders; }
            else if (parentFolder == null) { targetCollection = parentProject.Folders; }
            else { targetCollection = parentFolder.Folders; }
        }

        // --targetroot is applied last, so it wins even when --tfid or --tpid was given, although
        // those ids were still looked up above.
        if (targetRoot) { targetCollection = copyLibrary.Folders; }

        if (name == null) { name = folder.Name; }
        // Folder copies always include children; only flattening is optional.
        CopyOption folderCopyOption = CopyOption.CopyFolders | CopyOption.CopyProjects | CopyOption.CopyScenarios | CopyOption.CopyChildren;
        // --flatten only adds FlattenDependencies on top of the fixed options.
        if (flatten) { folderCopyOption |= CopyOption.FlattenDependencies; }
        // The tracker collects the items created by the copy; the same tracker then goes to
        // dependency resolution and to OnProjectCopied, so these three calls must stay in this
        // order.
        NewItemTracker tracker = new NewItemTracker();
        Folder folderCopy = copyLibrary.CopyFolderInternal(folder, name, folderCopyOption, tracker);
        Library.ResolveDependenciesAfterCopy(folderCopyOption, tracker);

        // OnProjectCopied runs with a data store created inside a transaction scope, and the store
        // is disposed before the scope ends.
        using (Session.CreateTransactionScope())
        {
            using (DataStore store = copyLibrary.CreateDataStore())
            {
                copyLibrary.OnProjectCopied(tracker, store);
            }
        }

        // The copy is added to the library's Folders in every case; the Contains check keeps it
        // from being added twice when the target collection is that same root collection.
        copyLibrary.Folders.Add(folderCopy);
        if (!targetCollection.Contains(folderCopy)) { targetCollection.Add(folderCopy); }
        copyLibrary.Save();

        // The new id is printed after the save.
        PrintQuiet("Folder Id is: {0}", folderCopy.Id);
    }

    /// <summary>
    /// Copies a project, into the same library or into --tlib. The target is the --tfid folder,
    /// else the root of a different library, else the original's parent folder, else the root, with
    /// --targetroot overriding; children are copied only with --copychildren.
    /// </summary>
    private void CopyProject()
    {
        int projectId = GetDatabaseIdArgument("pid");
        string sourceLibraryPath = GetOpenLibraryName("slib");
        string targetLibraryPath = sourceLibraryPath;
        if (GetArgument("tlib") != null) { targetLibraryPath = GetOpenLibraryName("tlib"); }

        Library sourceLibrary = OpenLibrary(sourceLibraryPath);
        Library copyLibrary = sourceLibrary;

        if (string.Compare(targetLibraryPath, sourceLibraryPath, StringComparison.OrdinalIgnoreCase) != 0) { copyLibrary = OpenLibrary(targetLibraryPath); }

        Project project = PelbeRexConsole.GetProject(projectId, sourceLibrary);
        string name = base.GetArgument("name");
        bool flatten = IsSwitchArgument("flatten");
        bool targetRoot = IsSwitchArgument("targetroot");
        bool copyChildren = IsSwitchArgument("copychildren");

        ProjectCollection targetCollection;
        if (GetArgument("tfid") != null)
        {
            // GetTargetFolder is given the target library; unlike CopyFolder there is no --tpid
            // branch here.
            targetCollection = GetTargetFolder(copyLibrary).Projects;
        }
        else if (copyLibrary != sourceLibrary)
        {
            targetCollection = copyLibrary.Projects;
        }
        else
        {
            Folder parentFolder = GetParentFolderOfProject(project);
            if (parentFolder == null) { targetCollection = copyLibrary.Projects; }
            else { targetCollection = parentFolder.Projects; }
        }

        if (targetRoot) { targetCollection = copyLibrary.Projects; }

        if (name == null) { name = project.Name; }
        // Options start empty, so a plain copy takes only the project itself. For example
        // --copychildren --flatten gives CopyFolders, CopyProjects, CopyScenarios, CopyChildren
        // and FlattenDependencies, while --flatten alone gives just FlattenDependencies.
        CopyOption copyOption = 0;
        if (copyChildren) { copyOption |= CopyOption.CopyFolders | CopyOption.CopyProjects | CopyOption.CopyScenarios | CopyOption.CopyChildren; }
        if (flatten) { copyOption |= CopyOption.FlattenDependencies; }

        NewItemTracker tracker = new NewItemTracker();
        Project projectCopy = copyLibrary.CopyProjectInternal(project, name, copyOption, tracker);
        Library.ResolveDependenciesAfterCopy(copyOption, tracker);

        using (Session.CreateTransactionScope())
        {
            using (DataStore store = copyLibrary.CreateDataStore())
            {
                copyLibrary.OnProjectCopied(tracker, store);
            }
        }

        // As in CopyFolder, the copy joins the library's Projects and then the target collection
        // if not already in it.
        copyLibrary.Projects.Add(projectCopy);
        if (!targetCollection.Contains(projectCopy)) { targetCollection.Add(projectCopy); }
        copyLibrary.Save();

        PrintQuiet("Project Id is: {0}", projectCopy.Id);
    }

    /// <summary>
    /// Copies one scenario into a target project. The target follows a precedence: --tfid, --tpid,
    /// --pid, --targetroot, a different target library, else the scenario's own project; a
    /// cross-library copy flattens dependencies whatever --flatten says.
    /// </summary>
    private void CopyScenario()
    {
        int scenarioId = GetDatabaseIdArgument("sid");
        string sourceLibraryPath = GetOpenLibraryName("slib");
        string targetLibraryPath = sourceLibraryPath;
        if (GetArgument("tlib") != null) { targetLibraryPath = GetOpenLibraryName("tlib"); }

        Library sourceLibrary = OpenLibrary(sourceLibraryPath);
        Library targetLibrary = sourceLibrary;

        if (string.Compare(targetLibraryPath, sourceLibraryPath, StringComparison.OrdinalIgnoreCase) != 0) { targetLibrary = OpenLibrary(targetLibraryPath); }

        Scenario scenario = PelbeRexConsole.GetScenario(scenarioId, sourceLibrary);

        Project targetProject;
        ScenarioCollection targetCollection;
        if (GetArgument("tfid") != null)
        {
            Folder folder = PelbeRexConsole.GetFolder(GetDatabaseIdArgument("tfid"), targetLibrary);
            targetProject = CoreShared.GetParentProjectForFolder(folder);
            targetCollection = folder.Scenarios;
            // A folder with no parent project cannot hold the scenario directly, so a copy of the
            // scenario's project is made inside that folder and the scenario goes into that
            // project's Scenarios instead.
            if (targetProject == null) { targetProject = CopyProjectForTarget(scenario.Project, targetLibrary, folder); targetCollection = targetProject.Scenarios; }
        }
        else if (GetArgument("tpid") != null)
        {
            targetProject = PelbeRexConsole.GetProject(GetDatabaseIdArgument("tpid"), targetLibrary);
            targetCollection = targetProject.Scenarios;
        }
        else if (GetArgument("pid") != null)
        {
            // Here --pid names a project in the target library, read the same way as --tpid but
            // with lower precedence.
            targetProject = PelbeRexConsole.GetProject(GetDatabaseIdArgument("pid"), targetLibrary);
            targetCollection = targetProject.Scenarios;
        }
        else if (IsSwitchArgument("targetroot"))
        {
            // --targetroot makes a copy of the source project with no folder in the target library
            // and puts the scenario there.
            targetProject = CopyProjectForTarget(scenario.Project, targetLibrary, null);
            targetCollection = targetProject.Scenarios;
        }
        else if (targetLibrary != sourceLibrary)
        {
            // Cross-library copy with no target given: the source project is copied into the
            // target library to hold the scenario.
            targetProject = CopyProjectForTarget(scenario.Project, targetLibrary, null);
            targetCollection = targetProject.Scenarios;
        }
        else
        {
            targetProject = scenario.Project;
            targetCollection = targetProject.Scenarios;
        }

        string name = base.GetArgument("name");
        bool flatten = IsSwitchArgument("flatten");

        if (name == null) { name = scenario.Name; }
        // Flattening is forced across libraries; within one library it follows --flatten.
        if (targetLibrary != sourceLibrary) { flatten = true; }

        Scenario scenarioCopy = targetLibrary.CopyScenario(scenario, name, targetProject, flatten);

        // Library.Scenarios gets the copy first; the target collection gets it only if not already
        // present.
        targetLibrary.Scenarios.Add(scenarioCopy);
        if (!targetCollection.Contains(scenarioCopy)) { targetCollection.Add(scenarioCopy); }

        targetLibrary.Save();
        PrintQuiet("Scenario Id is: {0}", scenarioCopy.Id);
    }

    /// <summary>
    /// Creates a copy of a project in the given library to serve as a container for copied
    /// scenarios, adds it to library.Projects and, when a folder is given, to that folder's
    /// Projects. It does not save; in CopyScenario the later targetLibrary.Save writes it.
    /// </summary>
    internal static Project CopyProjectForTarget(Project project, Library library, Folder folderInLibrary)
    {
        // Create placeholder project and add to library
        Project copyProject = library.CopyProjectInternal(project, project.Name, 0, null);
        // The copy above passed copy options 0 and a null tracker, so this tracker is new and
        // empty when handed to OnProjectCopied.
        NewItemTracker tracker = new NewItemTracker();

        using (Session.CreateTransactionScope())
        {
            using (DataStore store = library.CreateDataStore())
            {
                library.OnProjectCopied(tracker, store);
            }
        }

        library.Projects.Add(copyProject);

        // Add to folder
        if (folderInLibrary != null) { folderInLibrary.Projects.Add(copyProject); }

        return copyProject;
    }

    /// <summary>
    /// Help for the copy dispatcher, listing the three switches tested in RunCopy.
    /// </summary>
    private static void PrintCopyHelp()
    {
        Console.WriteLine("Copies an item");
        Console.WriteLine("usage: --copy [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --folder    Copies a folder.");
        Console.WriteLine("  --project   Copies a project.");
        Console.WriteLine("  --scenario  Copies a scenario.");
        Console.WriteLine("  --help      Prints help for an argument.");
    }

    private static void PrintCopyFolderHelp()
    {
        Console.WriteLine("Copies a folder");
        Console.WriteLine("usage: --copy --folder [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --slib=name   The source library file name.");
        Console.WriteLine("  --tlib=name   The target library file name.     [Optional]");
        Console.WriteLine("  --fid=id      The Id of the folder to copy.");
        Console.WriteLine("  --name=name   The name for the new project.     [Optional]");
        Console.WriteLine("  --tfid=id     The Id of the target folder.      [Optional]");
        Console.WriteLine("  --tpid=id     The Id of the target project.     [Optional]");
        Console.WriteLine("  --targetroot  Copies to the library root.");
        Console.WriteLine("  --flatten     Flattens scenario dependencies.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine("  --copy --folder --slib=test.ssim --pid=123");
        Console.WriteLine("  --copy --folder --slib=test.ssim --pid=123 --name=CopyName");
        Console.WriteLine("  --copy --folder --slib=test1.ssim --tlib=test2.ssim --pid=123 --copychildren");
    }

    /// <summary>
    /// Help for --copy --project; its options are the arguments read in CopyProject.
    /// </summary>
    private static void PrintCopyProjectHelp()
    {
        Console.WriteLine("Copies a project");
        Console.WriteLine("usage: --copy --project [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --slib=name     The source library file name.");
        Console.WriteLine("  --tlib=name     The target library file name.      [Optional]");
        Console.WriteLine("  --pid=id        The Id of the project to copy.");
        Console.WriteLine("  --name=name     The name for the new project.      [Optional]");
        Console.WriteLine("  --tfid=id       The Id of the target folder.       [Optional]");
        Console.WriteLine("  --targetroot    Copies to the library root.");
        Console.WriteLine("  --copychildren  Copies the project's children.");
        Console.WriteLine("  --flatten       Flattens scenario dependencies.    [Ignored unless combined with --copychildren]");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine("  --copy --project --slib=test.ssim --pid=123");
        Console.WriteLine("  --copy --project --slib=test.ssim --pid=123 --name=CopyName");
        Console.WriteLine("  --copy --project --slib=test1.ssim --tlib=test2.ssim --pid=123 --copychildren");
    }

    private static void PrintCopyScenarioHelp()
    {
        Console.WriteLine("Copies a scenario");
        Console.WriteLine("usage: --copy --scenario [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --slib=name   The source library file name.");
        Console.WriteLine("  --tlib=name   The target library file name.       [Optional]");
        Console.WriteLine("  --sid=id      The Id of the scenario to copy.");
        Console.WriteLine("  --name=name   The name for the new scenario.      [Optional]");
        Console.WriteLine("  --tfid=id     The Id of the target folder.        [Optional]");
        Console.WriteLine("  --tpid=id     The Id of the target project.       [Optional]");
        Console.WriteLine("  --targetroot  Copies to the library root.");
        Console.WriteLine("  --flatten     Flattens scenario dependencies.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine("  --copy --scenario --slib=test.ssim --sid=123");
        Console.WriteLine("  --copy --scenario --slib=test.ssim --sid=123 --name=CopyName");
        Console.WriteLine("  --copy --scenario --slib=test1.ssim --tlib=test2.ssim --sid=123 --name=CopyName --flatten");
    }

    /// <summary>
    /// Dispatches the external-reference commands; all five switches share one help printer, which
    /// is also the fallback.
    /// </summary>
    private void RunReference()
    {
        if (HandleSwitchArgument("createref", CreateExternalReference, PrintExternalReferenceHelp))  { return; }
        if (HandleSwitchArgument("deleteref", DeleteExternalReference, PrintExternalReferenceHelp))  { return; }
        if (HandleSwitchArgument("listref", ListExternalReferences, PrintExternalReferenceHelp))  { return; }
        if (HandleSwitchArgument("localize", LocalizeDataSheets, PrintExternalReferenceHelp))  { return; }
        if (HandleSwitchArgument("externalize", ExternalizeDataSheets, PrintExternalReferenceHelp))  { return; }
        HelpOrAdditionalArg(PrintExternalReferenceHelp);
    }

    #endregion
}
}
