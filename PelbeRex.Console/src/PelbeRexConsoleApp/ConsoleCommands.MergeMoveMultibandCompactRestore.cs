/*
 * Implements a group of console commands: help text for the list subcommands, merging parallel job
 * output into a result scenario, moving folders, projects and scenarios, applying or removing
 * multibanding, compacting and restoring libraries, and routing package-removal subcommands. Each
 * Run or Handle method passes a worker method and a help printer to HandleArgument or
 * HandleSwitchArgument. Each worker reads its ids and names from the command-line arguments and
 * opens a library with OpenLibrary. It then finds the items through helpers such as GetScenario
 * and GetFolder, changes them, and calls lib.Save. The help printers are static, write only to the
 * console, and share no state with the workers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PelbeRex.Core;
using PelbeRex.Process.Auth;

namespace PelbeRexConsoleApp
{
    internal partial class ConsoleCommands : PelbeRexConsole
    {
        /// <summary>
        /// Prints usage for listing folders. The --lib, --file, --noheaders and --csv options shown
        /// here are repeated across most of the list help printers below.
        /// </summary>
        private static void PrintListFoldersHelp()
        {
            Console.WriteLine("Lists folders for a library");
            Console.WriteLine("usage: --list --folders [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name");
            Console.WriteLine("  --file=name  The output file name.    [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --folders --lib=test.ssim");
            Console.WriteLine("  --list --folders --lib=\"my lib.ssim\"");
            Console.WriteLine("  --list --folders --lib=c:\\mylibs\\test.ssim --noheaders");
            Console.WriteLine("  --list --folders --lib=test.ssim --csv --file=folders.csv");
        }
        /// <summary>
        /// Prints usage for listing projects, using the same option set as the folder listing.
        /// </summary>
        private static void PrintListProjectsHelp()
        {
            Console.WriteLine("Lists projects for a library");
            Console.WriteLine("usage: --list --projects [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name");
            Console.WriteLine("  --file=name  The output file name.    [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --projects --lib=test.ssim");
            Console.WriteLine("  --list --projects --lib=\"my lib.ssim\"");
            Console.WriteLine("  --list --projects --lib=c:\\mylibs\\test.ssim --noheaders");
            Console.WriteLine("  --list --projects --lib=test.ssim --csv --file=projects.csv");
        }
        /// <summary>
        /// Prints usage for listing scenarios. This is the only list help that offers --pid, which
        /// narrows the listing to a single project.
        /// </summary>
        private static void PrintListScenariosHelp()
        {
            Console.WriteLine("Lists scenarios for a library");
            Console.WriteLine("usage: --list --scenarios [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --pid=id     The Id of the project.  [Optional]");
            Console.WriteLine("  --file=name  The output file name.");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --scenarios --lib=test.ssim");
            Console.WriteLine("  --list --scenarios --lib=test.ssim --pid=123");
            Console.WriteLine("  --list --scenarios --lib=\"my lib.ssim\"");
            Console.WriteLine("  --list --scenarios --lib=c:\\mylibs\\test.ssim --noheaders");
            Console.WriteLine("  --list --scenarios --lib=test.ssim --csv --file=scenarios.csv");
        }
        /// <summary>
        /// Prints usage for listing data sheets. The --scope filter accepts Library, Project or
        /// Scenario, and --includesys adds system datasheets, which are left out by default
        /// according to the text.
        /// </summary>
        private static void PrintListDataSheetsHelp()
        {
            Console.WriteLine("Lists data sheets for a library");
            Console.WriteLine("usage: --list --datasheets [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name     The library file name.");
            Console.WriteLine("  --scope=value  An optional scope filter.   [Library/Project/Scenario]");
            Console.WriteLine("  --includesys   Include system datasheets.  [Default is False]");
            Console.WriteLine("  --file=name    The output file name.       [Optional]");
            Console.WriteLine("  --noheaders    Omit column header.");
            Console.WriteLine("  --csv          Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --datasheets --lib=test.ssim");
            Console.WriteLine("  --list --datasheets --lib=\"my lib.ssim\" --noheaders --scope=Library");
            Console.WriteLine("  --list --datasheets --lib=c:\\mylibs\\test.ssim --csv --file=datasheets.csv");
        }
        /// <summary>
        /// Prints usage for listing a scenario's dependencies. The scenario is chosen with --sid.
        /// </summary>
        private static void PrintListDependenciesHelp()
        {
            Console.WriteLine("Lists dependencies for a scenario");
            Console.WriteLine("usage: --list --dependencies [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --sid=id     The Id of the scenario.");
            Console.WriteLine("  --file=name  The output file name.   [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --dependencies --lib=test.ssim --sid=123");
            Console.WriteLine("  --list --dependencies --lib=\"my lib.ssim\" --sid=123 --noheaders");
            Console.WriteLine("  --list --dependencies --lib=c:\\mylibs\\test.ssim --sid=123 --csv --file=deps.csv");
        }
        /// <summary>
        /// Prints usage for listing a scenario's data sources. The scenario is chosen with --sid.
        /// </summary>
        private static void PrintListDataSourcesHelp()
        {
            Console.WriteLine("Lists the data sources for a scenario");
            Console.WriteLine("usage: --list --datasources [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --sid=id     The Id of the scenario.");
            Console.WriteLine("  --file=name  The output file name.     [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --datasources --lib=test.ssim --sid=123");
            Console.WriteLine("  --list --datasources --lib=\"my lib.ssim\" --sid=123 --noheaders");
            Console.WriteLine("  --list --datasources --lib=c:\\mylibs\\test.ssim --sid=123 --csv --file=data.csv");
        }
        /// <summary>
        /// Prints usage for listing publish datasheets. It shows a single example, with no CSV or
        /// file output.
        /// </summary>
        private static void PrintListPublishSheetsHelp()
        {
            Console.WriteLine("Lists publish datasheets for a library");
            Console.WriteLine("usage: --list --pubsheets [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --file=name  The output file name.    [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --pubsheets --lib=test.ssim");
        }
        /// <summary>
        /// Prints usage for listing the run log of a result scenario chosen with --sid.
        /// </summary>
        private static void PrintListRunLogHelp()
        {
            Console.WriteLine("Lists the run log for a result scenario");
            Console.WriteLine("usage: --list --runlog [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --sid=id     The Id of the scenario.");
            Console.WriteLine("  --file=name  The output file name.     [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --runlog --lib=test.ssim --sid=123");
            Console.WriteLine("  --list --runlog --lib=\"my lib.ssim\" --sid=123 --noheaders");
            Console.WriteLine("  --list --runlog --lib=c:\\mylibs\\test.ssim --sid=123 --csv --file=runlog.csv");
        }
        /// <summary>
        /// Prints usage for listing a data sheet's columns. The --extprops and --allprops switches
        /// choose how many column properties are shown.
        /// </summary>
        private static void PrintListColumnsHelp()
        {
            Console.WriteLine("Lists the columns for a data sheet");
            Console.WriteLine("usage: --list --columns [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name    The library file name.");
            Console.WriteLine("  --sheet=name  The data sheet name.");
            Console.WriteLine("  --extprops    Lists extended column properties.");
            Console.WriteLine("  --allprops    Lists all column properties.");
            Console.WriteLine("  --file=name   The output file name.              [Optional]");
            Console.WriteLine("  --noheaders   Omit column headers.");
            Console.WriteLine("  --csv         Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --columns --lib=test.ssim --sheet=name");
            Console.WriteLine("  --list --columns --lib=\"my lib.ssim\" --sheet=name --noheaders");
            Console.WriteLine("  --list --columns --lib=c:\\mylibs\\test.ssim --sheet=name --csv --file=columns.csv");
        }
        /// <summary>
        /// Prints usage for listing a description. Passing --pid or --sid selects a project or
        /// scenario; leaving both out selects the library's own description.
        /// </summary>
        private static void PrintListDescriptionHelp()
        {
            Console.WriteLine("Lists the description for an item");
            Console.WriteLine("usage: --list --description [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name    The library file name.");
            Console.WriteLine("  --pid/sid=id  The Id of the project or scenario.  [Optional for library description]");
            Console.WriteLine("  --file=name   The output file name.               [Optional]");
            Console.WriteLine("  --noheaders   Omit column headers.");
            Console.WriteLine("  --csv         Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --description --lib=test.ssim");
            Console.WriteLine("  --list --description --lib=\"my lib.ssim\" --sid=123 --noheaders");
            Console.WriteLine("  --list --description --lib=c:\\mylibs\\test.ssim --sid=123 --csv --file=description.csv");
        }
        /// <summary>
        /// Prints usage for listing the data providers available to a library.
        /// </summary>
        private static void PrintListDataProvidersHelp()
        {
            Console.WriteLine("Lists available data providers");
            Console.WriteLine("usage: --list --dataproviders [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --file=name  The output file name.   [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --dataproviders --lib=test.ssim");
            Console.WriteLine("  --list --dataproviders --lib=test.ssim --noheaders");
            Console.WriteLine("  --list --dataproviders --lib=test.ssim --csv --file=providers.csv");
        }
        /// <summary>
        /// Prints usage for listing the library's update log.
        /// </summary>
        private static void PrintListUpdateLogHelp()
        {
            Console.WriteLine("Lists the library update log");
            Console.WriteLine("usage: --list --updatelog [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name   The library file name.");
            Console.WriteLine("  --file=name  The output file name.   [Optional]");
            Console.WriteLine("  --noheaders  Omit column headers.");
            Console.WriteLine("  --csv        Formats output as CSV.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --list --updatelog --lib=test.ssim");
            Console.WriteLine("  --list --updatelog --lib=test.ssim --noheaders");
            Console.WriteLine("  --list --updatelog --lib=test.ssim --csv --file=updatelog.csv");
        }
        /// <summary>
        /// Entry point for --merge. It runs MergeJobsIntoScenario as the worker, with
        /// PrintMergeHelp as the help text.
        /// </summary>
        private void RunMergeCommand()
        {
            this.HandleArgument(MergeJobsIntoScenario, PrintMergeHelp);
        }
        /// <summary>
        /// Combines the output of parallel jobs into one result scenario. Job settings come from
        /// the file named by --cfg. Run logs are merged and saved first, then the job data is
        /// merged. A failed merge is recorded on the scenario rather than rethrown, so the command
        /// still prints the result scenario Id either way.
        /// </summary>
        private void MergeJobsIntoScenario()
        {
            // Ensure licensed
            AuthenticateSession();
            // The license check runs before --cfg is read. Without the split-and-merge feature,
            // the command prints the message and returns without resolving the config or opening
            // any library.
            if (!AuthState.GetLicenseAllowSplitAndMerge())
            {
                this.PrintQuiet(string.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_FEATURE_NOT_ALLOWED, "The Merge command"));
                return;
            }

            ParallelJobConfig jobConfig = new ParallelJobConfig();
            // Resolves and validates the --cfg path before anything is loaded, so a missing or
            // nonexistent Jobs.xml stops the command before a library is opened.
            string jobConfigFileName = GetJobConfigFullPath();
            jobConfig.Load(jobConfigFileName);

            Library lib;

            // An explicit --lib overrides the source library named in the job config. Otherwise
            // the library recorded in Jobs.xml is opened.
            if (!(this.GetArgument("lib") is null))
            {
                lib = this.OpenLibrary();
            }
            else
            {
                lib = this.OpenLibrary(jobConfig.SourceLibraryName);
            }

            Scenario sourceScenario;

            // The --sid argument works the same way: when it is given, it replaces the
            // SourceScenarioId stored in the job config.
            if (!(this.GetArgument("sid") is null))
            {
                sourceScenario = GetScenario(this.GetDatabaseIdArgument("sid"), lib);
            }
            else
            {
                sourceScenario = GetScenario(jobConfig.SourceScenarioId, lib);
            }

            // A non-result scenario is never merged into directly. A new result scenario is
            // created from it and replaces sourceScenario, so every later step and the printed Id
            // refer to the new scenario. A scenario that is already a result is used as it is.
            if (sourceScenario.IsResult == false)
            {
                // Create a result scenario to house the merged result from the jobs
                sourceScenario = lib.CreateResultScenario(sourceScenario);
            }

            // The transformer is chosen from the arguments (the help lists --trx) and is bound to
            // the target scenario, which by this point is a result scenario.
            Transformer trx = GetTransformerFromArguments(sourceScenario);
            // The job folder is the directory that holds the config file. For example,
            // --cfg=c:\mylibs\Jobs.xml gives c:\mylibs, and the transformer uses this as its
            // JobFolderName.
            string jobFolder = Path.GetDirectoryName(jobConfigFileName);
            trx.JobFolderName = jobFolder;

            // Merge the run logs
            trx.MergeRunLogs();
            // Saving here, before the data merge, stores the merged run logs even if the Merge
            // call below throws.
            lib.Save();

            // Merge the jobs
            try
            {
                // Any exception from Merge is caught and not rethrown. The scenario is marked
                // RunStatus.Failure, the message is recorded with a "MERGE FAILED: " prefix, and
                // the library is saved again so the failure status is kept.
                trx.Merge();
            }
            catch (Exception ex)
            {
                sourceScenario.RunStatus = RunStatus.Failure;
                sourceScenario.RecordStatus(StatusType.Failure, "MERGE FAILED: " + ex.Message);
                lib.Save();
            }

            // The message depends on the scenario's RunStatus, not on whether an exception was
            // caught. A Failure status on the scenario by any path produces the failure text that
            // points to the run log.
            if (sourceScenario.RunStatus == RunStatus.Failure)
            {
                this.PrintQuiet("Result scenario Id is: {0}. MERGE FAILED. See scenario run log.", sourceScenario.Id);
            }
            else
            {
                this.PrintQuiet("Result scenario Id is: {0}", sourceScenario.Id);
            }
        }

        /// <summary>
        /// Returns the absolute path of the --cfg file. Path.GetFullPath resolves relative names
        /// against the current directory. For example, Jobs.xml run from c:\work becomes
        /// c:\work\Jobs.xml. An empty or missing argument, or a path with no file, is reported
        /// through CoreShared.ThrowArgumentException.
        /// </summary>
        private string GetJobConfigFullPath()
        {
            // Resolve configuration file
            string jobConfigFileName = this.GetArgument("cfg");

            if (string.IsNullOrEmpty(jobConfigFileName))
            {
                CoreShared.ThrowArgumentException("The --cfg argument is required.");
            }

            jobConfigFileName = Path.GetFullPath(jobConfigFileName);

            if (!File.Exists(jobConfigFileName))
            {
                CoreShared.ThrowArgumentException("The configuration file does not exist: {0}", jobConfigFileName);
            }

            return jobConfigFileName;
        }

        /// <summary>
        /// Prints usage for --merge. Only --cfg is required; --lib, --sid and --trx override values
        /// from the job config or choose the transformer.
        /// </summary>
        private static void PrintMergeHelp()
        {
            Console.WriteLine("Merges multiple jobs into a single scenario");
            Console.WriteLine("usage: --merge [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --cfg=name  The path to the \"Jobs.xml\" file.");
            Console.WriteLine("  --lib=name  The target library file name.                 [Optional]");
            Console.WriteLine("  --sid=id    The target scenario (or result scenario) Id.  [Optional]");
            Console.WriteLine("  --trx=name  The name of the transformer for the merge.    [Optional]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --merge --cfg=c:\\mylibs\\Jobs.xml");
            Console.WriteLine("  --merge --cfg=c:\\mylibs\\Jobs.xml --lib=test.ssim --sid=123 --trx=abc");
        }
        /// <summary>
        /// Dispatches --move to one of three workers. The checks run in order and the first switch
        /// that is handled ends dispatch, so --folder takes precedence over --project, which takes
        /// precedence over --scenario. If none matches, the general move help or an
        /// unknown-argument message is shown.
        /// </summary>
        private void HandleMoveCommand()
        {
            if (this.HandleSwitchArgument("folder", MoveFolder, PrintMoveFolderHelp))
            {
                return;
            }

            if (this.HandleSwitchArgument("project", MoveProject, PrintMoveProjectHelp))
            {
                return;
            }

            if (this.HandleSwitchArgument("scenario", MoveScenario, PrintMoveScenarioHelp))
            {
                return;
            }

            this.HelpOrAdditionalArg(PrintMoveHelp);
        }
        /// <summary>
        /// Moves a folder (--fid) under a target folder (--tfid), a project (--tpid) or the library
        /// root (--targetroot). If several are given, they are checked in that order. Every branch
        /// is validated before anything is removed, so a rejected move leaves the collections
        /// untouched.
        /// </summary>
        private void MoveFolder()
        {
            int folderId = this.GetDatabaseIdArgument("fid");
            Library lib = this.OpenLibrary();
            Folder sourceFolder = GetFolder(folderId, lib);
            // The parent project is captured before the move so it can be compared with the
            // target's parent project. This comparison enforces the rule that a folder stays
            // inside the same project.
            Project sourceFolderParentProject = CoreShared.GetParentProjectForFolder(sourceFolder);
            Project targetFolderParentProject = null;
            FolderCollection sourceFolderCol = GetContainingFolderCollection(sourceFolder);
            FolderCollection targetFolderCol = null;

            if (!(this.GetArgument("tfid") is null))
            {
                Folder targetFolder = GetFolder(this.GetDatabaseIdArgument("tfid"), lib);
                targetFolderParentProject = CoreShared.GetParentProjectForFolder(targetFolder);
                targetFolderCol = targetFolder.Folders;

                // Moving a folder into itself is rejected.
                if (targetFolder == sourceFolder)
                {
                    CoreShared.ThrowArgumentException("The target folder is the same as the source folder.");
                }

                // The target is searched for among the source folder's child folders. Finding it
                // there means the move would place the folder beneath its own descendant.
                if (CoreShared.FolderCollectionContainsFolder(sourceFolder.Folders, targetFolder))
                {
                    CoreShared.ThrowArgumentException("The target folder is a child of the source folder.");
                }
            }
            else if (!(this.GetArgument("tpid") is null))
            {
                Project targetProject = GetProject(this.GetDatabaseIdArgument("tpid"), lib);
                targetFolderParentProject = targetProject;
                targetFolderCol = targetProject.Folders;
            }
            else if (this.IsSwitchArgument("targetroot"))
            {
                // With --targetroot, targetFolderParentProject stays null, so only a folder whose
                // parent project is also null can pass the project check below.
                targetFolderCol = lib.Folders;
            }
            else
            {
                CoreShared.ThrowArgumentException("The --tfid, --tpid, or --targetroot argument must be specified.");
            }

            // A folder must keep the same parent project, compared by reference. For example, a
            // folder inside project 5 moved with --targetroot compares project 5 with null and is
            // rejected. The same folder moved with --tpid=5 passes.
            if (sourceFolderParentProject != targetFolderParentProject)
            {
                CoreShared.ThrowInvalidOperationException("A folder cannot change projects.");
            }

            // The folder is removed from its current collection only when IsChild is true. The
            // Contains check below then keeps it from being added twice to a collection that
            // already holds it.
            if (sourceFolder.IsChild)
            {
                sourceFolderCol.Remove(sourceFolder);
            }

            if (!targetFolderCol.Contains(sourceFolder))
            {
                targetFolderCol.Add(sourceFolder);
            }

            lib.Save();
        }
        /// <summary>
        /// Moves a project (--pid) either into a folder (--tfid) or to the library root
        /// (--targetroot). It follows the same remove-if-child, add-if-absent steps as MoveFolder
        /// and saves the library at the end.
        /// </summary>
        private void MoveProject()
        {
            int projectId = this.GetDatabaseIdArgument("pid");
            Library lib = this.OpenLibrary();
            Project sourceProject = GetProject(projectId, lib);
            ProjectCollection sourceProjectCol = GetContainingProjectCollection(sourceProject);
            ProjectCollection targetProjectCol = null;

            if (!(this.GetArgument("tfid") is null))
            {
                Folder targetFolder = GetFolder(this.GetDatabaseIdArgument("tfid"), lib);
                targetProjectCol = targetFolder.Projects;

                // A target folder that belongs to a project is rejected, because that would nest
                // one project inside another. Only folders with no parent project can hold
                // projects.
                if (!(CoreShared.GetParentProjectForFolder(targetFolder) is null))
                {
                    CoreShared.ThrowArgumentException("A project cannot be a child of another project.");
                }
            }
            else if (this.IsSwitchArgument("targetroot"))
            {
                targetProjectCol = lib.Projects;
            }
            else
            {
                // With neither --tfid nor --targetroot, the move is reported as an argument error
                // before the project is removed from its current collection.
                CoreShared.ThrowArgumentException("The --tfid or --targetroot argument must be specified.");
            }

            if (sourceProject.IsChild)
            {
                sourceProjectCol.Remove(sourceProject);
            }

            if (!targetProjectCol.Contains(sourceProject))
            {
                targetProjectCol.Add(sourceProject);
            }

            lib.Save();
        }
        /// <summary>
        /// Moves a scenario (--sid) to a folder (--tfid) or to a project's top-level scenarios
        /// (--tpid). The scenario must stay in its own project. Unlike the folder and project
        /// moves, removal and addition here are unconditional and do not depend on IsChild or
        /// Contains.
        /// </summary>
        private void MoveScenario()
        {
            int scenarioId = this.GetDatabaseIdArgument("sid");
            Library lib = this.OpenLibrary();
            Scenario sourceScenario = GetScenario(scenarioId, lib);
            ScenarioCollection sourceCol = GetContainingScenarioCollection(sourceScenario);
            ScenarioCollection targetCol = null;

            if (!(this.GetArgument("tfid") is null))
            {
                Folder targetFolder = GetFolder(this.GetDatabaseIdArgument("tfid"), lib);
                Project targetFolderParentProject = CoreShared.GetParentProjectForFolder(targetFolder);

                // Scenarios cannot live in folders outside a project, so a target folder with no
                // parent project is rejected before the project comparison.
                if (targetFolderParentProject is null)
                {
                    CoreShared.ThrowArgumentException("A scenario must have a parent project.");
                }

                // The target folder must belong to the same project as the scenario. For example,
                // a scenario in project 7 can move to any folder within project 7 but not into
                // project 8.
                if (targetFolderParentProject != sourceScenario.Project)
                {
                    CoreShared.ThrowArgumentException("A scenario cannot change projects.");
                }

                targetCol = targetFolder.Scenarios;
            }
            else if (!(this.GetArgument("tpid") is null))
            {
                Project targetProject = GetProject(this.GetDatabaseIdArgument("tpid"), lib);

                // With --tpid, the project must be the scenario's own. The effect is to move the
                // scenario out of any folder and back to the project's Scenarios collection.
                if (targetProject != sourceScenario.Project)
                {
                    CoreShared.ThrowArgumentException("A scenario cannot change projects.");
                }

                targetCol = targetProject.Scenarios;
            }
            else
            {
                CoreShared.ThrowArgumentException("The --tfid or --tpid argument must be specified.");
            }

            // Both collections are known to be set here, because every branch that leaves one null
            // is reported as an argument error above.
            sourceCol.Remove(sourceScenario);
            targetCol.Add(sourceScenario);
            lib.Save();
        }
        /// <summary>
        /// Prints the top-level --move help, listing the three move subcommands.
        /// </summary>
        private static void PrintMoveHelp()
        {
            Console.WriteLine("Moves an item");
            Console.WriteLine("usage: --move [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --folder    Moves a folder.");
            Console.WriteLine("  --project   Moves a project.");
            Console.WriteLine("  --scenario  Moves a scenario.");
            Console.WriteLine("  --help      Prints help for an argument.");
        }
        /// <summary>
        /// Prints usage for --move --folder. The three target options are alternatives, and
        /// MoveFolder uses the first one present, in the order tfid, tpid, targetroot.
        /// </summary>
        private static void PrintMoveFolderHelp()
        {
            Console.WriteLine("Moves a folder");
            Console.WriteLine("usage: --move --folder [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name    The library file name.");
            Console.WriteLine("  --fid=id      The Id of the folder to move.");
            Console.WriteLine("  --tfid=id     The Id of the target folder.      [Required if --tpid and --targetroot not specified]");
            Console.WriteLine("  --tpid=id     The Id of the target project.     [Required if --tfid and --targetroot not specified]");
            Console.WriteLine("  --targetroot  Moves to the library root.        [Required if --tfid and --tpid not specified]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --move --folder --lib=test.ssim --fid=123 --tfid=345");
            Console.WriteLine("  --move --folder --lib=test.ssim --fid=123 --tpid=678");
            Console.WriteLine("  --move --folder --lib=test.ssim --fid=123 --targetroot");
        }
        /// <summary>
        /// Prints usage for --move --project, which accepts either a target folder or the library
        /// root.
        /// </summary>
        private static void PrintMoveProjectHelp()
        {
            Console.WriteLine("Moves a project");
            Console.WriteLine("usage: --move --project [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name    The library file name.");
            Console.WriteLine("  --pid=id      The Id of the project to move.");
            Console.WriteLine("  --tfid=id     The Id of the target folder.      [Required if --targetroot not specified]");
            Console.WriteLine("  --targetroot  Moves to the library root.        [Required if --tfid not specified]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --move --project --lib=test.ssim --pid=123 --tfid=345");
            Console.WriteLine("  --move --project --lib=test.ssim --pid=123 --targetroot");
        }
        /// <summary>
        /// Prints usage for --move --scenario, which accepts either a target folder or a target
        /// project within the scenario's own project.
        /// </summary>
        private static void PrintMoveScenarioHelp()
        {
            Console.WriteLine("Moves a scenario");
            Console.WriteLine("usage: --move --scenario [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine("  --sid=id    The Id of the scenario to move.");
            Console.WriteLine("  --tfid=id   The Id of the target folder.       [Required if --tpid not specified]");
            Console.WriteLine("  --tpid=id   The Id of the target project.      [Required if --tfid not specified]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --move --scenario --lib=test.ssim --sid=123 --tfid=345");
            Console.WriteLine("  --move --scenario --lib=test.ssim --sid=123 --tpid=678");
        }
        /// <summary>
        /// Dispatches the multiband subcommands in the order apply, remove, rebuild, then --folder
        /// conversion. The --folder case is registered without a help printer. If nothing matches,
        /// the multiband help or an unknown-argument message is shown.
        /// </summary>
        private void HandleMultibandCommand()
        {
            if (this.HandleSwitchArgument("mbapply", ApplyMultibanding, PrintMultibandHelp))
            {
                return;
            }

            if (this.HandleSwitchArgument("mbremove", RemoveMultibanding, PrintMultibandHelp))
            {
                return;
            }

            if (this.HandleSwitchArgument("mbrebuild", RebuildMultibanding, PrintMultibandHelp))
            {
                return;
            }

            if (this.HandleSwitchArgument("folder", ConvertSinglesToMultibandFiles))
            {
                return;
            }

            this.HelpOrAdditionalArg(PrintMultibandHelp);
        }

        /// <summary>
        /// Applies multibanding to the result scenario named by --sid and saves the library. The
        /// save also runs when ApplyMultibandToScenario returns early with a message.
        /// </summary>
        private void ApplyMultibanding()
        {
            Library lib = this.OpenLibrary();
            Scenario rs = GetResultScenario(this.GetDatabaseIdArgument("sid"), lib);
            ApplyMultibandToScenario(rs);
            lib.Save();
        }

        /// <summary>
        /// Removes multibanding from the result scenario named by --sid. MultiBandGrouping.None is
        /// passed as the grouping for the removal.
        /// </summary>
        private void RemoveMultibanding()
        {
            Library lib = this.OpenLibrary();
            Scenario rs = GetResultScenario(this.GetDatabaseIdArgument("sid"), lib);
            Spatial.RemoveMultiBanding(rs, MultiBandGrouping.None);
            lib.Save();
        }

        /// <summary>
        /// Rebuilds the multiband datasheets for the whole library. No scenario argument is read.
        /// </summary>
        private void RebuildMultibanding()
        {
            Library lib = this.OpenLibrary();
            Spatial.RebuildMultibandDatasheets(lib);
            lib.Save();
        }

        /// <summary>
        /// Chooses a grouping and applies multibanding to one scenario. An explicit --mbgroup takes
        /// precedence over the library's stored grouping. The method stops with a console message,
        /// without applying anything, when the scenario has no multiband-able datasheets or the
        /// resulting grouping is None.
        /// </summary>
        private void ApplyMultibandToScenario(Scenario scenario)
        {
            MultiBandGrouping group = MultiBandGrouping.None;

            if (!(this.GetArgument("mbgroup") is null))
            {
                // The value is upper-cased with the invariant culture, so matching ignores case.
                // For example, --mbgroup=timestep selects Timestep. NONE is not an accepted value,
                // so an explicit switch can never produce None.
                switch (this.GetArgument("mbgroup").ToUpper(CultureInfo.InvariantCulture))
                {
                    case "ITERATION":
                        group = MultiBandGrouping.Iteration;
                        break;
                    case "TIMESTEP":
                        group = MultiBandGrouping.Timestep;
                        break;
                    case "ALL":
                        group = MultiBandGrouping.All;
                        break;
                    default:
                        CoreShared.ThrowArgumentException("The group argument must be one of: ITERATION|TIMESTEP|ALL");
                        break;
                }
            }
            else
            {
                // Without --mbgroup, the grouping comes from the library. This is the only path by
                // which group can still be None when the check below runs.
                group = Spatial.GetInternalMultiBandGrouping(scenario.Library);
            }

            // The datasheet check runs before the grouping check. A scenario with nothing to
            // multiband reports that, even if the library's grouping is also None.
            if (Spatial.GetMultiBandDataSheets(scenario).Count == 0)
            {
                Console.WriteLine("No multiband-able datasheets were found.");
                return;
            }

            if (group == MultiBandGrouping.None)
            {
                Console.WriteLine("The multiband grouping for the library is 'None'. Use the --mbgroup switch to override.");
                return;
            }

            Spatial.ApplyMultiBanding(scenario, group);
        }

        /// <summary>
        /// Builds a multiband file from the single-band GeoTIFFs in the input folder. It passes
        /// them to the Spatial wrapper together with the output file, a VRT file name and a
        /// compression type. Directory.GetFiles is called without a search option, so only the top
        /// level of the folder is scanned.
        /// </summary>
        private void ConvertSinglesToMultibandFiles()
        {
            string inputFolderName = this.GetInputFolderName();
            string outputFile = this.GetRequiredArgument("mbfile");
            string vrtFile = this.GetRequiredArgument("vrtfile");
            string compType = this.GetRequiredArgument("comptype");
            // LZW is the starting value and is replaced only when the comptype value is not blank.
            // Otherwise Spatial.CompressionTypeFromString maps the text to a
            // GeoTiffCompressionType.
            GeoTiffCompressionType ct = GeoTiffCompressionType.LZW;
            string[] tiffFiles = Directory.GetFiles(inputFolderName, "*.tif");

            if (!string.IsNullOrWhiteSpace(compType))
            {
                ct = Spatial.CompressionTypeFromString(compType);
            }

            Spatial.ConvertSinglesToMultiband_GDTWrapper(tiffFiles, ct, vrtFile, outputFile);
        }
        /// <summary>
        /// Prints usage for the multiband apply, remove and rebuild switches. The --mbgroup text
        /// matches the three values ApplyMultibandToScenario accepts.
        /// </summary>
        private static void PrintMultibandHelp()
        {
            Console.WriteLine("Applies multibanding to a result scenario.");
            Console.WriteLine("usage: --multiband [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name      The library file name.");
            Console.WriteLine("  --sid=id        The result scenario Id.");
            Console.WriteLine("  --mbapply       Applies multibanding to a result scenario.");
            Console.WriteLine("  --mbgroup=type  Multiband grouping type. Choices: Iteration|Timestep|All            [Optional]");
            Console.WriteLine("  --mbremove      Removes multibanding from a result scenario.");
            Console.WriteLine("  --mbrebuild     Rebuilds the multiband data for all result scenarios in a library.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --mbapply   --lib=test.ssim --sid=123 --mbgroup=All");
            Console.WriteLine("  --mbremove  --lib=test.ssim --sid=123 ");
            Console.WriteLine("  --mbrebuild --lib=test.ssim");
        }
        /// <summary>
        /// Entry point for --compact. It runs CompactLibraryCommand, with PrintCompactHelp as the
        /// help text.
        /// </summary>
        private void RunCompact()
        {
            this.HandleArgument(CompactLibraryCommand, PrintCompactHelp);
        }
        /// <summary>
        /// Opens the library from --lib and compacts it, printing progress before and after. Unlike
        /// the other library-changing workers here, it does not call lib.Save.
        /// </summary>
        private void CompactLibraryCommand()
        {
            Library lib = this.OpenLibrary();
            Console.WriteLine("Compacting library...");
            lib.CompactLibrary(lib);
            Console.WriteLine("Library successfully compacted.");
        }
        /// <summary>
        /// Prints usage for --compact, whose only argument is the library.
        /// </summary>
        private static void PrintCompactHelp()
        {
            Console.WriteLine("Compacts a library");
            Console.WriteLine("usage: --compact [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --compact --lib=test.ssim");
        }

        /// <summary>
        /// Entry point for --restore. It runs RestoreLibrary, with PrintRestoreHelp as the help
        /// text.
        /// </summary>
        private void RunRestore()
        {
            this.HandleArgument(RestoreLibrary, PrintRestoreHelp);
        }
        /// <summary>
        /// Here --lib names the backup file, not a library, and no library is opened. The backup
        /// path and the optional --folder value, which may be null, go to
        /// CoreShared.ExtractLibraryFromBackup. The path it returns is what the success message
        /// reports.
        /// </summary>
        private void RestoreLibrary()
        {
            string FullLibraryName = this.GetArgument("lib");
            string folder = this.GetArgument("folder");
            string libFile = CoreShared.ExtractLibraryFromBackup(FullLibraryName, folder);
            this.PrintQuiet(string.Format("Library successfully restored to: {0}.", libFile));
        }

        /// <summary>
        /// Prints usage for --restore. It describes --lib as the .ssimbak backup path and --folder
        /// as the output location.
        /// </summary>
        private static void PrintRestoreHelp()
        {
            Console.WriteLine("Restores a .ssimbak file to a PelbeRex library");
            Console.WriteLine("usage: --restore [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name     Path to the .ssimbak library backup file.");
            Console.WriteLine("  --folder=name  The output folder name. The default is the folder containing the .ssimbak file.");
            Console.WriteLine("  --help         Prints help for an argument.");
        }
        /// <summary>
        /// Dispatches the removal subcommands in the order package, dependency, then publish
        /// datasheet. The first one handled ends dispatch. Otherwise the general removal help or an
        /// unknown-argument message is shown.
        /// </summary>
        private void HandlePackageCommand()
        {
            if (HandleSwitchArgument("package", RemovePackage, PrintRemovePackageHelp))
            {
                return;
            }

            if (HandleSwitchArgument("dependency", RemoveDependencies, PrintRemoveDependencyHelp))
            {
                return;
            }

            if (HandleSwitchArgument("pubsheet", RemovePublishDatasheet, PrintRemovePublishDatasheetHelp))
            {
                return;
            }

            HelpOrAdditionalArg(PrintRemoveHelp);
        }
    }
}
