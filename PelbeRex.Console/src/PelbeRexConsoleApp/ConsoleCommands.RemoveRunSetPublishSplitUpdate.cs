/*
 * Carries out the console's remove, run, set-property, publish, split and update commands, and
 * prints the help text for each. Each Execute method passes one worker and its help printer to
 * HandleArgument. Most workers open the library, check their arguments, change items and then
 * save. The run path authenticates, builds a PipelineRunner in the shared pipelineRunner field,
 * and queues pipelines in one of three ways: child process, named transformer, or the scenario's
 * own stages. CreatePipeline and the Ctrl+C handler use that same runner. Update takes a fixed
 * order of steps: backup, legacy upgrade, applicability check, transactional update, then table
 * configuration.
 */
namespace PelbeRexConsoleApp
{
    using PelbeRex.Analytics;
    using PelbeRex.Analytics.Events;
    using PelbeRex.Core;
    using PelbeRex.Process;
    using PelbeRex.Process.Auth;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;


    internal partial class ConsoleCommands : PelbeRexConsole
    {
        /// <summary>
        /// Takes the package name from --pkg and removes that package from the library. The name is
        /// checked against library.Packages before the indexer is used, so the indexer is only ever
        /// given a name that is present.
        /// </summary>
        private void RemovePackage()
        {
            Library library = OpenLibrary();
            string packageName = this.GetRequiredArgument("pkg");

            // An unknown package name is reported with the library's resource message, and the
            // name is filled into it.
            if (library.Packages.Contains(packageName) == false)
            {
                CoreShared.ThrowArgumentException(PelbeRex.Core.Properties.Resources.CORE_PACKAGE_NOT_ADDED_TO_LIBRARY, packageName);
            }

            Package package = library.Packages[packageName];

            library.RemovePackage(package);
        }

        /// <summary>
        /// Checks each scenario chosen by GetDependenciesFromArguments against the dependencies of
        /// the --sid scenario, asks for confirmation, and removes it. The scenario id is parsed
        /// before the library is opened, so a malformed --sid fails before any file work.
        /// </summary>
        private void RemoveDependencies()
        {
            int scenarioId = GetDatabaseIdArgument("sid");
            Library library = OpenLibrary();
            Scenario scenario = PelbeRexConsole.GetScenario(scenarioId, library);

            foreach (Scenario dependency in GetDependenciesFromArguments(library))
            {
                // Save only comes after the loop, so if this call throws, removals already made
                // earlier in the same call are never saved.
                if (scenario.Dependencies.Contains(dependency) == false)
                {
                    CoreShared.ThrowArgumentException(string.Format("The dependency relationship does not exist: {0}", dependency.Name));
                }

                // A "no" answer skips only this dependency; the loop goes on with the next listed
                // scenario.
                if (this.PromptUserYesNo(string.Format("Are you sure you want to delete dependency: {0}?", dependency.Name)))
                {
                    scenario.Dependencies.Remove(dependency);
                }
            }

            // One save covers every removal made in the loop.
            library.Save();
        }

        /// <summary>
        /// Deletes the row of the core_PublishDatasheet sheet whose DatasheetName column equals
        /// --sheet, records a change, and saves the library.
        /// </summary>
        private void RemovePublishDatasheet()
        {
            Library library = this.OpenLibrary();
            DataSheet publishSheet = library.GetDataSheet("core_PublishDatasheet");
            string sheetName = this.GetRequiredArgument("sheet");
            // Single quotes are doubled so that the name stays a single string literal in the
            // DataView filter expression. For example, a'b becomes DatasheetName='a''b'.
            string filter = string.Format("{0}='{1}'", "DatasheetName", sheetName.Replace("'", "''"));
            // CurrentRows leaves out rows already marked deleted, so a sheet removed earlier in
            // the session does not match again. The sort argument is null.
            DataView view = new DataView(publishSheet.GetData(), filter, null, DataViewRowState.CurrentRows);

            // Should always be 1 row and if not do nothing.

            if (view.Count == 1)
            {
                // The row is removed from the sheet's underlying table through CoreShared, not
                // through the view.
                CoreShared.DeleteTableRow(view.Table, view[0].Row);
            }

            // The change record and the save run whether or not a row was deleted, so zero or
            // several matches still end in a save.
            publishSheet.Changes.Add(new ChangeRecord(this, "Remove Publish Datasheet"));

            library.Save();
        }

        /// <summary>
        /// Top-level help for --remove, listing its three subcommands.
        /// </summary>
        private static void PrintRemoveHelp()
        {
            Console.WriteLine("Removes an item");
            Console.WriteLine("usage: --remove [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --package     Removes a packages from a library.");
            Console.WriteLine("  --dependency  Removes a dependency from a scenario.");
            Console.WriteLine("  --pubsheet    Removes a publish datasheet from a library.");
            Console.WriteLine("  --help        Prints help for an argument.");
        }

        /// <summary>
        /// Help for removing a package by --pkg name.
        /// </summary>
        private static void PrintRemovePackageHelp()
        {
            Console.WriteLine("Removes a package from a library");
            Console.WriteLine("usage: --remove --package [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --pkg=name  The package name.");
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --remove --package --pkg=testpkg --lib=test.ssim");
        }

        /// <summary>
        /// Help for removing dependencies; --all and --force are read outside this file.
        /// </summary>
        private static void PrintRemoveDependencyHelp()
        {
            Console.WriteLine("Removes a dependency");
            Console.WriteLine("usage: --remove --dependency [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name      The library file name.");
            Console.WriteLine("  --sid=id        The parent scenario Id.");
            Console.WriteLine("  --did(s)=id(s)  The dependency scenario Id(s).");
            Console.WriteLine("  --all           Overrides --did to remove all dependencies.");
            Console.WriteLine("  --force         Removes without prompting.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --remove --dependency --lib=test.ssim --sid=123 --did=456");
            Console.WriteLine("  --remove --dependency --lib=test.ssim --sid=123 --dids=456,789");
            Console.WriteLine("  --remove --dependency --lib=test.ssim --sid=123 --did=456 --force");
        }

        /// <summary>
        /// Help for removing a publish datasheet; the --sheet value must match the stored
        /// DatasheetName exactly.
        /// </summary>
        private static void PrintRemovePublishDatasheetHelp()
        {
            Console.WriteLine("Removes a publish datasheet from a library");
            Console.WriteLine("usage: --remove --pubsheet [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name    The library file name.");
            Console.WriteLine("  --sheet=name  The name of the sheet to remove. [Must be in the form pkgname_sheetname]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --remove --pubsheet --lib=test.ssim --sheet=testpkg_Sheet1");
        }

        /// <summary>
        /// The Ctrl+C handler is attached before the run starts. A cancel during the run then
        /// reaches pipelineRunner once it exists.
        /// </summary>
        private void ExecuteRun()
        {
            Console.CancelKeyPress += new ConsoleCancelEventHandler(OnCancelKeyPress);
            // HandleArgument receives the run worker and the run help printer.
            this.HandleArgument(RunScenarios, PrintRunHelp);
        }

        private void RunScenarios()
        {
            // The session is authenticated before the library is opened or any pipeline is built.
            AuthenticateSession();
            RunPipelines();
        }

        /// <summary>
        /// Builds the shared runner, applies library-wide checks, queues pipelines in one of three
        /// modes, and after the run turns the first failed pipeline into a transformer-failed
        /// exception.
        /// </summary>
        private void RunPipelines()
        {
            Library library = OpenLibrary();
            List<Scenario> scenarios = GetScenariosFromArguments(library);
            // --perfinterval is optional. Zero or negative values are rejected. When it is absent
            // the runner gets 5000 milliseconds through GetValueOrDefault.
            int? performanceInterval = GetOptionalIntegerArgument("perfinterval");

            // For example, --perfinterval=0 is rejected here, while leaving the argument out gives
            // an interval of 5000.
            if (performanceInterval.HasValue && (performanceInterval.Value <= 0))
            {
                CoreShared.ThrowArgumentException("Values for the --{0} argument must be greater than zero.", "perfinterval");
            }

            // Create the pipeline runner.

            pipelineRunner = new PipelineRunner(library, scenarios, GetSwitchArgumentCount("verbose"), performanceInterval.GetValueOrDefault(5000));

            // trx is null when --trx is not given, and that selects the per-stage mode further
            // down.
            string transformerName = GetArgument("trx");
            // First needs at least one scenario; LINQ's First throws InvalidOperationException on
            // an empty list.
            Scenario firstScenario = scenarios.First();

            // Set the active project of the Library.

            library.ActiveProject = firstScenario.Project;

            // These three checks run in order before anything is queued. Conda settings come
            // first, then the parallel job limit, then the multiple-run rule.
            PrepareCondaSettings(library);
            CheckParallelJobLimit(library);
            ValidateMultipleModelRuns();

            // A child process always takes the single-transformer path, even when --trx is
            // present. Only the parent process chooses between the transformer mode and the
            // per-stage mode.
            if (Session.IsChildProcess)
            {
                RunChildProcessPipeline(library, transformerName, firstScenario);
            }
            else if (transformerName != null)
            {
                // The start event is logged only for parent-process runs. The child branch above
                // writes no analytics event.
                AnalyticsManager.WriteEventToLog(new ApplicationStart(ApplicationType.CONSOLE));
                QueuePipelinesWithTransformer(library, transformerName, scenarios);
            }
            else
            {
                AnalyticsManager.WriteEventToLog(new ApplicationStart(ApplicationType.CONSOLE));
                QueueScenarioPipelines(library, scenarios);
            }

            // Here we need to re-throw the transformer failed exception if a pipeline or pipelines
            // failed to run.
            //
            // That way the console process that is waiting for us will see our exit code
            // and cascade the error...
            //
            // This is important otherwise we may continue to try to automate run even
            // after a run fails.

            foreach (Pipeline pipeline in pipelineRunner.Pipelines)
            {
                // Pipelines are checked in the order they were queued, and the first failure stops
                // the loop. A parent pipeline reports the scenario name; a child-process pipeline
                // uses a message with no scenario name.
                if ((pipeline.Status == TaskStatus.Failure) && (pipeline.IsChildProcess == false))
                {
                    CoreShared.ThrowTransformerFailedException(PelbeRex.Core.Properties.Resources.CORE_ERROR_SCENARIO_FAILED_TO_RUN, pipeline.Scenario.Name);
                }
                else if ((pipeline.Status == TaskStatus.Failure) && (pipeline.IsChildProcess == true))
                {
                    CoreShared.ThrowTransformerFailedException(PelbeRex.Core.Properties.Resources.CORE_ERROR_MP_SCENARIO_FAILED_TO_RUN);
                }
            }
        }

        /// <summary>
        /// Builds exactly one pipeline for the given scenario, with one stage taken from the named
        /// transformer. The pipeline is marked IsChildProcess and ReportStatus and added to the
        /// shared runner. Run is called after the store's using block has closed.
        /// </summary>
        private void RunChildProcessPipeline(Library library, string transformerName, Scenario scenario)
        {
            // Child process

            using (DataStore store = library.CreateDataStore())
            {
                // Processor affinity is applied only on this child-process path, before the
                // pipeline is built.
                ApplyProcessorGroup(scenario);

                var transformer = GetTransformerRecord(transformerName, scenario.Project, store);
                Pipeline pipeline = CreatePipeline(scenario, store);
                PipelineStage stage = new PipelineStage(pipeline);

                stage.InitFromTransformer(transformer.Id, store);
                pipeline.Stages.Add(stage);
                // IsChildProcess is what the failure loop in RunPipelines reads to choose between
                // its two messages.
                pipeline.IsChildProcess = true;
                pipeline.ReportStatus = true;
                pipelineRunner.Pipelines.Add(pipeline);
            }

            pipelineRunner.Run();
        }

        /// <summary>
        /// Looks up the transformer once, in the project of the first scenario, and gives every
        /// scenario a one-stage pipeline built from that same transformer id.
        /// </summary>
        private void QueuePipelinesWithTransformer(Library library, string transformerName, List<Scenario> scenarios)
        {
            // Console mode with specified transformer pipeline.

            using (DataStore store = library.CreateDataStore())
            {
                Project project = scenarios.First().Project;
                // GetTransformerRecord has already rejected unknown names, so transformer is not
                // null here.
                var transformer = GetTransformerRecord(transformerName, project, store);

                foreach (Scenario scenario in scenarios)
                {
                    Pipeline pipeline = CreatePipeline(scenario, store);
                    PipelineStage stage = new PipelineStage(pipeline);

                    stage.InitFromTransformer(transformer.Id, store);
                    pipeline.Stages.Add(stage);
                    pipelineRunner.Pipelines.Add(pipeline);
                }
            }

            pipelineRunner.Run();
        }

        /// <summary>
        /// Gives each scenario a pipeline whose stages come from CoreShared.GetPipelineStageIds,
        /// added in the order they are returned. A scenario with no stage ids still gets a
        /// pipeline, with zero stages.
        /// </summary>
        private void QueueScenarioPipelines(Library library, List<Scenario> scenarios)
        {
            // Console mode without specified transformer pipeline.

            using (DataStore store = library.CreateDataStore())
            {
                foreach (Scenario scenario in scenarios)
                {
                    Pipeline pipeline = CreatePipeline(scenario, store);

                    // Create a pipeline for the currently required stages for this scenario.

                    foreach (int stageId in CoreShared.GetPipelineStageIds(scenario, store))
                    {
                        PipelineStage stage = new PipelineStage(pipeline);

                        // Stages here are built from stage ids, not from a transformer id as in
                        // the other two modes.
                        stage.InitFromStage(stageId, store);
                        pipeline.Stages.Add(stage);
                    }

                    pipelineRunner.Pipelines.Add(pipeline);
                }
            }

            pipelineRunner.Run();
        }

        /// <summary>
        /// Every pipeline is tied to the shared pipelineRunner. It reads the --inplace switch and
        /// the --verbose switch count each time it is called, so all pipelines in one run get the
        /// same settings.
        /// </summary>
        private Pipeline CreatePipeline(Scenario scenario, DataStore store)
        {
            return new Pipeline(scenario, store, pipelineRunner)
            {
                IsConsoleProcess = true,
                IsInplace = IsSwitchArgument("inplace"),
                VerboseLevel = GetSwitchArgumentCount("verbose")
            };
        }

        /// <summary>
        /// Looks up the transformer by name in the project's pipeline through the store. A null
        /// result is reported as an argument error that names the transformer.
        /// </summary>
        private static TransformerRecord GetTransformerRecord(string transformerName, Project project, DataStore store)
        {
            TransformerRecord record = CoreShared.GetPipelineTransformerByName(transformerName, project, store);

            if (record == null)
            {
                CoreShared.ThrowArgumentException("The transformer was not found in the pipeline: {0}", transformerName);
            }

            return record;
        }

        /// <summary>
        /// Reads --processorgroup and, if it is present, --processor, and passes both to
        /// Processor.SetProcessorGroup. The group is cast to ushort. Nothing happens when
        /// --processorgroup is absent.
        /// </summary>
        private void ApplyProcessorGroup(Scenario scenario)
        {
            // Set Processor Affinity

            int? processorGroup = GetOptionalIntegerArgument("processorgroup");

            if (processorGroup.HasValue)
            {
                int? processor = GetOptionalIntegerArgument("processor");
                Processor.SetProcessorGroup((ushort)processorGroup.Value, processor.Value);
            }
        }

        /// <summary>
        /// Only Ctrl+C is handled, and only after a runner exists. Ctrl+Break, or Ctrl+C pressed
        /// before RunPipelines has built the runner, keeps the console's default behaviour.
        /// </summary>
        private void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Cancel simulation run if CTRL+C is pressed.

            if ((e.SpecialKey == ConsoleSpecialKey.ControlC) && (pipelineRunner != null))
            {
                // The runner is asked to cancel, and then the canceled message is printed.
                pipelineRunner.Cancel();
                Console.WriteLine(PelbeRex.Core.Properties.Resources.CORE_SIMULATION_CANCELED);

                // we don't want the ControlC to kill our app
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Conda settings are created only in the parent process, and only when the library uses
        /// Conda. The warning check runs in both parent and child.
        /// </summary>
        private void PrepareCondaSettings(Library library)
        {
            if ((Session.IsChildProcess == false) && (library.UseConda() == true))
            {
                CoreShared.CreateCondaSettings();
            }

            WarnIfCondaNotUsed(library);
        }

        /// <summary>
        /// The multiple-run permission is checked only in the parent process. A child process skips
        /// this check.
        /// </summary>
        private void ValidateMultipleModelRuns()
        {
            if ((Session.IsChildProcess == false) && (CoreShared.CanDoMultipleModelRuns() == false))
            {
                CoreShared.ThrowInvalidOperationException(PelbeRex.Core.Properties.Resources.CORE_MULTIPLE_RUNS_NOT_ALLOWED);
            }
        }

        /// <summary>
        /// Help for --run, including the optional --trx, --inplace and --perfinterval arguments.
        /// </summary>
        private static void PrintRunHelp()
        {
            Console.WriteLine("Runs a scenario");
            Console.WriteLine("usage: --run [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name      The library file name.");
            Console.WriteLine("  --sid(s)=id(s)  The Id(s) of the scenario to run.");
            Console.WriteLine("  --trx=name      The name of the transformer to run.           [Optional]");
            Console.WriteLine("  --inplace       Does an 'in-place run' where the result");
            Console.WriteLine("                  scenario the same as the scenario being run.");
            Console.WriteLine("  --perfinterval=ms  Performance metrics sampling interval in");
            Console.WriteLine("                  milliseconds. Requires --verbose x3.          [Optional]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --run --lib=test.ssim --sid=123");
            Console.WriteLine("  --run --lib=test.ssim --sid=123 --trx=core_Snapshot");
            Console.WriteLine("  --run --lib=test.ssim --sids=123,456");
        }

        /// <summary>
        /// HandleArgument receives the property worker and the set-property help printer.
        /// </summary>
        private void ExecuteSetProperty()
        {
            this.HandleArgument(SetProperties, PrintSetPropertyHelp);
        }

        /// <summary>
        /// The target is chosen by the first argument present, in the order --pid, --sid, --fid;
        /// with none of them the library itself is the target. Each branch sets a changed flag,
        /// requires at least one property, and nothing is saved until the final Save.
        /// </summary>
        private void SetProperties()
        {
            Library library = OpenLibrary();

            // If both --pid and --sid are given, only the project branch runs and --sid is not
            // read.
            if (GetArgument("pid") != null)
            {
                bool projectChanged = false;
                Project project = PelbeRexConsole.GetProject(GetDatabaseIdArgument("pid"), library);

                if (GetArgument("name") != null)
                {
                    string projectName = GetArgument("name");

                    // An empty or whitespace name such as --name= is rejected before SetName is
                    // called.
                    if (String.IsNullOrWhiteSpace(projectName))
                    {
                        CoreShared.ThrowArgumentException("The Project name cannot be null.");
                    }

                    project.SetName(projectName);
                    projectChanged = true;
                }

                if (GetArgument("owner") != null)
                {
                    project.Owner = GetArgument("owner");
                    projectChanged = true;
                }

                if (GetArgument("description") != null)
                {
                    string projectDescription = GetArgument("description");
                    // The two-character sequence backslash-n typed on the command line becomes a
                    // real line break. For example, a\nb is stored as two lines.
                    project.Description = projectDescription.Replace("\\n", Environment.NewLine);
                    projectChanged = true;
                }

                if (GetArgument("readonly") != null)
                {
                    project.IsReadOnly = ParseReadOnlyArgument(GetArgument("readonly"));
                    projectChanged = true;
                }

                // These arguments are refused for projects. Because of the else-if, only the
                // --mergedeps message appears when both are given. Properties set above are not
                // saved if this throws, because Save comes last.
                if (GetArgument("mergedeps") != null)
                {
                    CoreShared.ThrowArgumentException("The --mergedeps property is not valid for a Project.");
                }
                else if (GetArgument("ignoredeps") != null)
                {
                    CoreShared.ThrowArgumentException("The --ignoredeps property is not valid for a Project.");
                }

                // This catches a call with only --pid, or with arguments this branch does not read
                // such as --useconda or --active.
                if (projectChanged == false)
                {
                    CoreShared.ThrowArgumentException("At least one property is required.");
                }
            }
            else if (GetArgument("sid") != null)
            {
                bool scenarioChanged = false;
                Scenario scenario = PelbeRexConsole.GetScenario(GetDatabaseIdArgument("sid"), library);

                if (GetArgument("name") != null)
                {
                    string scenarioName = GetArgument("name");

                    if (String.IsNullOrWhiteSpace(scenarioName))
                    {
                        CoreShared.ThrowArgumentException("The Scenario name cannot be null.");
                    }

                    scenario.SetName(scenarioName);
                    scenarioChanged = true;
                }

                if (GetArgument("owner") != null)
                {
                    scenario.Owner = GetArgument("owner");
                    scenarioChanged = true;
                }

                if (GetArgument("description") != null)
                {
                    string scenarioDescription = GetArgument("description");
                    scenario.Description = scenarioDescription.Replace("\\n", Environment.NewLine);
                    scenarioChanged = true;
                }

                if (GetArgument("readonly") != null)
                {
                    scenario.IsReadOnly = ParseReadOnlyArgument(GetArgument("readonly"));
                    scenarioChanged = true;
                }

                // --mergedeps is parsed through ParseMergeDepsArgument and is accepted only in
                // this scenario branch.
                if (GetArgument("mergedeps") != null)
                {
                    scenario.MergeDependencies = ParseMergeDepsArgument(GetArgument("mergedeps"));
                    scenarioChanged = true;
                }

                if (GetArgument("ignoredeps") != null)
                {
                    string ignoreDependencies = GetArgument("ignoredeps");

                    // An empty or whitespace value, the literal text DBNull.Value, or the literal
                    // text True all become null before deserializing. The comparison is
                    // case-sensitive, so true is passed through unchanged.
                    if (String.IsNullOrWhiteSpace(ignoreDependencies) || ignoreDependencies == "DBNull.Value" || ignoreDependencies == "True")
                    {
                        ignoreDependencies = null;
                    }

                    scenario.DeserializeIgnoreDependencies(ignoreDependencies);
                    scenarioChanged = true;
                }

                if (GetArgument("active") != null)
                {
                    // --active is allowed only when the scenario is a result and
                    // IsParentPublishScenario holds for it. If either condition is false the
                    // scenario id is reported instead.
                    if ((scenario.IsResult == false) || (CoreShared.IsParentPublishScenario(scenario) == false))
                    {
                        CoreShared.ThrowArgumentException(PelbeRex.Core.Properties.Resources.CORE_SCENARIO_NOT_PUBLISHABLE, scenario.Id);
                    }

                    scenario.IsActive = ParseActiveArgument(GetArgument("active"));
                    scenarioChanged = true;
                }

                if (scenarioChanged == false)
                {
                    CoreShared.ThrowArgumentException("At least one property is required.");
                }
            }
            else if (GetArgument("fid") != null)
            {
                bool folderChanged = false;
                Folder folder = PelbeRexConsole.GetFolder(GetDatabaseIdArgument("fid"), library);

                if (GetArgument("name") != null)
                {
                    string folderName = GetArgument("name");

                    if (String.IsNullOrWhiteSpace(folderName))
                    {
                        CoreShared.ThrowArgumentException("The Folder name cannot be null.");
                    }

                    folder.SetName(folderName);
                    folderChanged = true;
                }

                if (GetArgument("owner") != null)
                {
                    folder.Owner = GetArgument("owner");
                    folderChanged = true;
                }

                if (GetArgument("description") != null)
                {
                    string folderDescription = GetArgument("description");
                    folder.Description = folderDescription.Replace("\\n", Environment.NewLine);
                    folderChanged = true;
                }

                if (GetArgument("readonly") != null)
                {
                    folder.IsReadOnly = ParseReadOnlyArgument(GetArgument("readonly"));
                    folderChanged = true;
                }

                if (GetArgument("mergedeps") != null)
                {
                    CoreShared.ThrowArgumentException("The --mergedeps property is not valid for a Folder.");
                }
                else if (GetArgument("ignoredeps") != null)
                {
                    CoreShared.ThrowArgumentException("The --ignoredeps property is not valid for a Folder.");
                }

                if (folderChanged == false)
                {
                    CoreShared.ThrowArgumentException("At least one property is required.");
                }
            }
            else
            {
                // Unlike the other branches, this one assigns the library name without a
                // whitespace check. --useconda is read only here.
                bool libraryChanged = false;

                if (GetArgument("name") != null)
                {
                    library.Name = GetArgument("name");
                    libraryChanged = true;
                }

                if (GetArgument("owner") != null)
                {
                    library.Owner = GetArgument("owner");
                    libraryChanged = true;
                }

                if (GetArgument("description") != null)
                {
                    string libraryDescription = GetArgument("description");
                    library.Description = libraryDescription.Replace("\\n", Environment.NewLine);
                    libraryChanged = true;
                }

                if (GetArgument("readonly") != null)
                {
                    library.IsReadOnly = ParseReadOnlyArgument(GetArgument("readonly"));
                    libraryChanged = true;
                }

                if (GetArgument("useconda") != null)
                {
                    bool useConda = ParseUseCondaArgument(GetArgument("useconda"));
                    // The UseConda flag is written as a single-row value into the core_Option
                    // datasheet, not as a library property.
                    library.DataFeeds.GetDataSheet("core_Option").SetSingleRowData("UseConda", useConda);
                    libraryChanged = true;
                }

                if (GetArgument("mergedeps") != null)
                {
                    CoreShared.ThrowArgumentException("The --mergedeps property is not valid for a Library.");
                }
                else if (GetArgument("ignoredeps") != null)
                {
                    CoreShared.ThrowArgumentException("The --ignoredeps property is not valid for a Library.");
                }

                if (libraryChanged == false)
                {
                    CoreShared.ThrowArgumentException("At least one property is required.");
                }
            }

            // One save covers whichever branch ran. It is reached only if the branch did not
            // throw.
            library.Save();
        }

        /// <summary>
        /// Help for --setprop, listing which properties are limited to scenarios or to the library.
        /// </summary>
        private static void PrintSetPropertyHelp()
        {
            Console.WriteLine("Sets an item property");
            Console.WriteLine("usage: --setprop [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name           The library file name.");
            Console.WriteLine("  --fid/pid/sid=id     The folder, project, or scenario Id.                         [Required if not library]");
            Console.WriteLine("  --name=name          The name of the item.");
            Console.WriteLine("  --owner=name         The owner of the item.");
            Console.WriteLine("  --description=text   The description of the item.");
            Console.WriteLine("  --readonly=yes/no    Whether the item is read-only.");
            Console.WriteLine("  --useconda=yes/no    Whether the library uses Conda environments or not.");
            Console.WriteLine("  --mergedeps=yes/no   Whether the scenario will merge dependencies at runtime.     [Scenarios only]");
            Console.WriteLine("  --ignoredeps=values  A list of datasheets to ignore when evaluating dependencies.  [Scenarios only]");
            Console.WriteLine("                       Multiple datasheets can be separated by a comma.");
            Console.WriteLine("                       To clear all values set this property to 'DBNull.Value'.");
            Console.WriteLine("  --active=yes/no      Whether the scenario is active and included for publishing.  [Scenarios only]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --setprop --lib=test.ssim --fid=123 --name=abc");
            Console.WriteLine("  --setprop --lib=test.ssim --pid=123 --name=abc --owner=def");
            Console.WriteLine("  --setprop --lib=test.ssim --sid=123 --name=\"My Scenario\" --readonly=yes");
            Console.WriteLine("  --setprop --lib=test.ssim --sid=123 --ignoredeps=datasheet1,datasheet2");
            Console.WriteLine("  --setprop --lib-test.ssim --useconda=yes");
        }

        /// <summary>
        /// HandleArgument receives the publish worker and the publish help printer.
        /// </summary>
        private void ExecutePublish()
        {
            this.HandleArgument(PublishLibrary, PrintPublishHelp);
        }

        /// <summary>
        /// Resolves the output folder, replaces an earlier publish output there, and publishes the
        /// parent and result scenarios of the library's active project.
        /// </summary>
        private void PublishLibrary()
        {
            Library library = OpenLibrary();
            string folderName = GetArgument("folder");

            if (folderName != null)
            {
                // A relative --folder is resolved against the current working directory.
                folderName = Path.GetFullPath(folderName);
            }
            else
            {
                // Use the library name as the default folder if none supplied

                folderName = library.GetFolderName(LibraryFolderType.Publish);
                // For example, a library named test under the publish folder P publishes to
                // P/test.
                folderName = Path.Combine(folderName, library.Name);
            }

            // An existing folder is deleted and then written again, but only after
            // CanPublishToFolder accepts it.
            if (Directory.Exists(folderName))
            {
                // Just extra safety here ensure the directory does not contain any files
                // that were not created by a publish operation, because we allow for
                // overwrite of an existing publish operation.

                if (CoreShared.CanPublishToFolder(folderName) == false)
                {
                    CoreShared.ThrowInvalidOperationException("Invalid attempt to overwrite existing non-publish folder: {0}", folderName);
                }

                CoreShared.DeleteDirectoryIfExists(folderName);
            }

            LibraryPublisher publisher = new LibraryPublisher(library.ActiveProject, true, true, true, true, 1.0);
            // Parent and result scenarios are both collected from ActiveProject, the same project
            // the publisher was created with.
            ScenarioCollection parentScenarios = CoreShared.GetPublishParentScenarios(library.ActiveProject);
            ScenarioResultCollection resultScenarios = CoreShared.GetPublishResultScenarios(library.ActiveProject);

            publisher.PublishToFolder(folderName, parentScenarios, resultScenarios, true, true, true, true, 1.0);

            // The printed path is the fully resolved folder.
            Console.WriteLine("Library successfully published to: {0}", folderName);
        }

        private static void PrintPublishHelp()
        {
            Console.WriteLine("Publishes a library");
            Console.WriteLine("usage: --publish [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name     The library file name.");
            Console.WriteLine("  --folder=name  The name the publish folder.  [Optional]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --publish --lib=test.ssim");
            Console.WriteLine("  --publish --lib=test.ssim --folder=c:\\publish");
        }

        /// <summary>
        /// HandleArgument receives the split worker and the split help printer.
        /// </summary>
        private void ExecuteSplit()
        {
            this.HandleArgument(SplitScenario, PrintSplitHelp);
        }

        /// <summary>
        /// Steps run in this order: authenticate, check the licence, open the library, check the
        /// job limit, resolve the scenario and transformer, prepare a fresh job folder, then split
        /// into at most the library's maximum number of parallel jobs.
        /// </summary>
        private void SplitScenario()
        {
            AuthenticateSession();

            // When the licence does not allow split and merge, the method prints a message and
            // returns normally instead of throwing, and no library is opened.
            if ( AuthState.GetLicenseAllowSplitAndMerge() == false ) {
                 PrintQuiet(String.Format(PelbeRex.Core.Properties.Resources.CORE_AUTH_FEATURE_NOT_ALLOWED, "The Split command" ));
                 return;
            }

            Library library = OpenLibrary();

            CheckParallelJobLimit(library);

            Scenario scenario = PelbeRexConsole.GetScenario(GetDatabaseIdArgument("sid"), library);
            int? maxJobs = library.GetMaxParallelJobs();
            Transformer transformer = GetTransformerFromArguments(scenario);
            // The job folder is created before Split runs, and its path is passed to the
            // transformer through JobFolderName.
            string jobFolder = GetJobFolderPath(scenario, this.Force);

            transformer.JobFolderName = jobFolder;
            transformer.Split(maxJobs.Value);
            // The partial scenario id set by Split is printed through PrintQuiet.
            PrintQuiet("Partial scenario Id is: {0}", transformer.PartialScenarioId);
        }

        /// <summary>
        /// Uses --out when it is given, otherwise the scenario's temporary folder with SSimJobs
        /// added. The returned path always exists when the method returns, because CreateDirectory
        /// runs last.
        /// </summary>
        private string GetJobFolderPath(Scenario scenario, bool force)
        {
            // Verify the output directory.

            string folderName = GetArgument("out");

            if (string.IsNullOrEmpty(folderName))
            {
                folderName = scenario.Library.GetFolderName(LibraryFolderType.Temporary, scenario, false);
                folderName = Path.Combine(folderName, "SSimJobs");
            }
            else
            {
                // For example, --out=split-123 resolves to split-123 under the current working
                // directory.
                folderName = Path.GetFullPath(folderName);
            }

            // An existing folder is deleted only when force is set; without it the call is refused
            // with the path, so earlier job files are never mixed in.
            if (Directory.Exists(folderName))
            {
                if (force == true)
                {
                    CoreShared.DeleteDirectoryIfExists(folderName);
                }
                else
                {
                    CoreShared.ThrowArgumentException("The directory exists: {0}", folderName);
                }
            }

            Directory.CreateDirectory(folderName);
            return folderName;
        }

        /// <summary>
        /// Help for --split; --out and --trx are optional.
        /// </summary>
        private static void PrintSplitHelp()
        {
            Console.WriteLine("Splits a scenario into multiple jobs");
            Console.WriteLine("usage: --split [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine("  --sid=id    The scenario (or result scenario) Id.");
            Console.WriteLine("  --out=name  The name the output folder.                 [Optional]");
            Console.WriteLine("  --trx=name  The name of the transformer for the split.  [Optional]");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --split --lib=test.ssim --sid=123");
            Console.WriteLine("  --split --lib=test.ssim --sid=123 --out=c:\\myfiles\\split-123 --trx=abc");
        }

        /// <summary>
        /// HandleArgument receives the update worker and the update help printer.
        /// </summary>
        private void ExecuteUpdate()
        {
            this.HandleArgument(UpdateLibrary, PrintUpdateHelp);
        }

        /// <summary>
        /// Upgrades the library file in this order: optional backup, legacy upgrade of libraries
        /// before version 3, a check that updates are pending, the transactional update, then table
        /// configuration using the package references collected before the update.
        /// </summary>
        private void UpdateLibrary()
        {
            PackageReferenceCollection updateReferences;
            string fileName = GetOpenLibraryName();

            // Backup library (if asked to) ....

            if (this.IsSwitchArgument("backup"))
            {
                PrintQuiet("Creating backup...");
                // The backup is made before any store is opened, so it holds the file exactly as
                // it was before this command.
                Library.CreateUpdateBackup(fileName, "PRE-UP");
            }

            // Create store in here (outside transaction scope)...

            using (DataStore store = PelbeRexConsole.CreateStoreAndEnsureValid(fileName))
            {
                // Check for Major version < 3... 

                if (Library.GetLibraryInfo(store).MajorVersion < 3)
                {
                    // Libraries with a major version below 3 need a package table built from the
                    // legacy tables before the normal update can run.
                    string message = string.Format(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_MUST_BE_UPDATED_FROM_2X, VersionUtils.GetAbbreviatedSystemVersionString());

                    if (this.PromptUserYesNo(message) == false)
                    {
                        // Declining ends the command with no change beyond any backup already
                        // made.
                        return;
                    }

                    Console.WriteLine("Updating library to version 3+...");
                    Library.CreatePackageTableFrom2xLegacyTables(store);
                }
            }

            // Check that update is applicable for library version...

            if (Library.IsUpdateRequired(fileName) == false)
            {
                // A library with nothing pending is reported as an argument error, so no
                // transaction is opened.
                CoreShared.ThrowArgumentException("The library has no unapplied updates.");
            }

            // Inform (user) on missing package references...

            using (DataStore store = Session.CreateDataStore(fileName))
            {
                // Missing packages only produce a warning. The references that need updates are
                // kept for the configuration step that runs after the update.
                PackageReferenceCollection missingReferences = Library.GetMissingPackageReferences(store);
                updateReferences = Library.GetPackageReferencesRequiringUpdates(store);

                if (missingReferences.Count > 0)
                {
                    Console.WriteLine("Some packages are missing. Update may be partial.");
                }
            }

            // Apply updates...

            PrintQuiet("Applying updates...");

            // The transaction is completed only when PerformUpdate returns. An exception leaves
            // the using block without Complete being called.
            try
            {
                using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
                {
                    using (DataStore store = Session.CreateDataStore(fileName))
                    {
                        Library.PerformUpdate(store);
                    }

                    scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Write inner exception to console so it can be logged.

                if (ex.InnerException != null)
                {
                    // The inner message is printed before rethrowing, and throw; keeps the
                    // original stack trace.
                    Console.WriteLine(ex.InnerException.Message);
                }

                throw;
            }

            // The library is opened again only after the transaction scope has closed, and
            // configured with the references collected before the update.
            OpenLibrary(fileName).ConfigureTablesPostUpdate(updateReferences);
            PrintQuiet("Update complete.");
        }

        /// <summary>
        /// Help for --update and its --backup switch.
        /// </summary>
        private static void PrintUpdateHelp()
        {
            Console.WriteLine("Updates a library");
            Console.WriteLine("usage: --update [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine("  --backup    Create a backup before updating.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --update --lib=abc.ssim");
            Console.WriteLine("  --update --lib=abc.ssim --backup");
        }

        /// <summary>
        /// Resolves --tfid to a folder and refuses it when CoreShared finds a parent project for
        /// it, so a project is never placed under another project.
        /// </summary>
        internal Folder GetTargetFolder(Library library)
        {
            Folder folder = PelbeRexConsole.GetFolder(this.GetDatabaseIdArgument("tfid"), library);

            if (CoreShared.GetParentProjectForFolder(folder) != null)
            {
                CoreShared.ThrowArgumentException("A project cannot be a child of another project.");
            }

            return folder;
        }
    }
}
