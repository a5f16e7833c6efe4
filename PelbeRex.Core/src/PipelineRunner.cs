/*
 * Runs every pipeline of one run. Run first clears the old multi-process job folder, then holds a
 * ModelRunLocker around RunCore, and deletes run data in a finally block. RunCore writes an
 * analytics RunStart event for each pipeline that is not a child process. It then runs the
 * pipelines one after another, or in parallel with the job budget split between them, and writes a
 * RunSuccess or RunFailure event for each. The constructor reads the processor-group settings from
 * library data sheets and builds a scheduler only when the host supports groups and the settings
 * are turned on and valid. The verbose level controls two things: level 1 or more prints the
 * console header and footer, whose stopwatch brackets the run, and level 3 or more starts a
 * performance-metrics logger. While run data is being deleted, IsActive reports true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelbeRex.Analytics;
using PelbeRex.Analytics.Events;
using PelbeRex.Core.Properties;
using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core
{
    /// <summary>
    /// Coordinates execution of all pipelines for a run.
    /// Manages locking, processor-group scheduling, verbose header output and
    /// performance metrics logging.
    /// </summary>
    /// <remarks>
    /// Lifecycle responsibilities:
    /// <list type="bullet">
    /// <item><description>Pre-run cleanup of the multi-process job folder.</description></item>
    /// <item><description><see cref="ModelRunLocker"/> acquisition for the duration of the run.</description></item>
    /// <item><description>Processor-group scheduler construction when the host OS supports it and the user has configured the option.</description></item>
    /// <item><description>Verbose-header emission, optional perf-metrics logger startup, per-pipeline run, and footer emission.</description></item>
    /// <item><description>Analytics events bracketing the run (<c>RunStart</c> / <c>RunSuccess</c> / <c>RunFailure</c>).</description></item>
    /// <item><description>Post-run cleanup that removes the multi-process job folder and the library transfer folder when <c>Library.AutoDeleteRunData()</c> is true.</description></item>
    /// </list>
    /// Multi-thread vs. single-thread dispatch is chosen in <see cref="Run"/> based on
    /// <see cref="RunIsMultiThread"/>.
    /// </remarks>
    internal class PipelineRunner
    {
        /// <summary>
        /// Backing field for the Library property; it is set once, by the constructor.
        /// </summary>
        private Library _library;

        /// <summary>
        /// Both Cancel overloads lock on this object, and LockObject exposes the same instance to
        /// outside code.
        /// </summary>
        private readonly object _lockObject = new object();

        private Library Library
        {
            get
            {
                return _library;
            }

            set
            {
                _library = value;
            }
        }

        /// <summary>
        /// Callers fill this list before calling Run. Validate rejects the list when it is empty.
        /// </summary>
        public List<Pipeline> Pipelines = new List<Pipeline>();

        /// <summary>
        /// Times the run from the end of the header to the footer. It is only started or stopped
        /// when verbose output is on and this is not a child process.
        /// </summary>
        private Stopwatch _runStopwatch = new Stopwatch();

        public object LockObject
        {
            get
            {
                return _lockObject;
            }
        }

        /// <summary>
        /// Stays null unless CreateProcessorGroupScheduler passes the supported, configured and
        /// valid checks.
        /// </summary>
        public ProcessorGroupScheduler ProcessorGroupScheduler { get; set; }

        /// <summary>
        /// Set only when processor groups are configured but fail ProcessorGroupsAreValid. It then
        /// holds the first failure found.
        /// </summary>
        public string ProcessorGroupsNotValidErrorMessage { get; set; }

        public bool ExplicitProcessorAffinityEnabled { get; set; }

        public bool AreProcessorGroupsValid { get; set; }

        public bool IsMultiProcessing { get; set; }

        public bool IsMultiScenario { get; set; }

        /// <summary>
        /// The scheduler and the library flags are read once, here, so later changes to the library
        /// settings do not reach this runner. A null scenario list becomes an empty list, so the
        /// header can still enumerate it.
        /// </summary>
        public PipelineRunner(Library library, List<Scenario> scenarios = null, int verboseLevel = 0, int perfMetricsIntervalMs = 5000)
        {
            this.Library = library;

            CreateProcessorGroupScheduler(library);
            ExplicitProcessorAffinityEnabled = ExplicitProcessorAffinityIsEnabled(library);
            IsMultiProcessing = library.IsMultiProcessingEnabled();
            IsMultiScenario = library.IsMultiScenarioEnabled();

            this._verboseLevel = verboseLevel;
            this._perfMetricsIntervalMs = perfMetricsIntervalMs;
            this._scenarios = scenarios ?? new List<Scenario>();
        }

        /// <summary>
        /// The level is compared as a threshold: 1 or more prints the header and footer, 3 or more
        /// starts the metrics logger.
        /// </summary>
        private int _verboseLevel;

        private int _perfMetricsIntervalMs;

        private List<Scenario> _scenarios;

        /// <summary>
        /// Gets the performance metrics logger (null when verbose level is below 3).
        /// </summary>
        internal PerformanceMetricsLogger PerformanceMetricsLogger { get; private set; }

        private Stopwatch GetRunStopwatch()
        {
            return _runStopwatch;
        }

        private void SetRunStopwatch(Stopwatch value)
        {
            _runStopwatch = value;
        }

        /// <summary>
        /// Raised with a status text when run-data deletion starts, and with null when it ends.
        /// </summary>
        public event EventHandler<StatusEventArgs> StatusReady;

        /// <summary>
        /// The old job folder is removed before the lock is taken. The finally block runs
        /// DeleteRunData even when taking the lock or running the pipelines throws.
        /// </summary>
        public void Run()
        {
            try
            {
                DeleteMultiRunDirectory();

                // The locker is disposed when RunCore returns or throws. Its argument is true for
                // child processes or when the license allows multiple runs.
                using (new ModelRunLocker(AllowMultipleModelRuns()))
                {
                    RunCore();
                }
            }
            finally
            {
                DeleteRunData();
            }
        }

        /// <summary>
        /// Cancels every pipeline while holding LockObject.
        /// </summary>
        public void Cancel()
        {
            lock (LockObject)
            {
                foreach (Pipeline pipeline in Pipelines)
                {
                    pipeline.Cancel();
                }
            }
        }

        public void Cancel(Pipeline pipeline)
        {
            lock (LockObject)
            {
                pipeline.Cancel();
            }
        }

        /// <summary>
        /// Deletion counts as activity, so anyone polling this does not treat the run as finished
        /// while folders are still being removed.
        /// </summary>
        public bool IsActive()
        {
            if (_isDeletingRunData)
            {
                return true;
            }

            foreach (Pipeline pipeline in Pipelines)
            {
                if (pipeline.IsActive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Delegates to each pipeline in list order. Run does not call this itself.
        /// </summary>
        public void FinalizeRun()
        {
            foreach (Pipeline pipeline in Pipelines)
            {
                pipeline.FinalizeRun();
            }
        }

        /// <summary>
        /// An empty list throws through CoreShared.ThrowPipelineException before any pipeline is
        /// checked.
        /// </summary>
        public void Validate()
        {
            if (Pipelines.Count == 0)
            {
                CoreShared.ThrowPipelineException("Cannot run. No pipelines have been defined.");
            }

            foreach (Pipeline pipeline in Pipelines)
            {
                pipeline.Validate();
            }
        }

        /// <summary>
        /// Sums the job counts of each pipeline's current stage. A pipeline with no current stage
        /// adds 0; for example, stages with 3 and 4 jobs plus one null stage give 7.
        /// </summary>
        public int GetJobCount()
        {
            int result = 0;

            foreach (Pipeline pipeline in Pipelines)
            {
                if (pipeline.CurrentStage != null)
                {
                    result += pipeline.CurrentStage.GetJobCount();
                }
            }

            return result;
        }

        /// <summary>
        /// A single pipeline never runs multi-threaded. Otherwise both multi-processing and
        /// multi-scenario must be enabled.
        /// </summary>
        public bool RunIsMultiThread()
        {
            if (Pipelines.Count == 1)
            {
                return false;
            }

            if (!IsMultiProcessing)
            {
                return false;
            }

            return IsMultiScenario;
        }

        private void RunCore()
        {
            if (_verboseLevel >= 1)
            {
                LogRunHeader();
            }

            // The metrics file path comes from treating the connection string as a file path and
            // swapping its extension, so "lib.db" becomes "lib.perf.csv". Any failure while
            // creating the logger is swallowed, and the run goes on without metrics.
            if (_verboseLevel >= 3)
            {
                try
                {
                    string metricsPath = Path.ChangeExtension(
                        this.Library.Connection.ConnectionString, ".perf.csv");
                    this.PerformanceMetricsLogger = new PerformanceMetricsLogger(
                        metricsPath, _perfMetricsIntervalMs);
                }
                catch (Exception)
                {
                    this.PerformanceMetricsLogger = null;
                }
            }

            try
            {
                {
                    // Child-process pipelines get no RunStart event. The package list keeps each
                    // distinct (Name, Version) pair from the data feeds that have package
                    // metadata. For example, three feeds where two share package A at the same
                    // version give two pairs. The names and versions arrays line up by index.
                    foreach (Pipeline p in Pipelines.Where(p =>!p.IsChildProcess))
                    {
                        var packageNames = p.Scenario.DataFeeds.Select(df => df.MetaData?.Package).Where(pkg => pkg != null).GroupBy(pkg => (pkg.Name, pkg.Version)).Select(g => g.Key).ToList();

                        string[] pkgNames = packageNames.Select(pn => pn.Name).ToArray();
                        string[] pkgVersions = packageNames.Select(pv => pv.Version).ToArray();

                        AnalyticsManager.WriteEventToLog(new RunStart(p.PipelineRunId, pkgNames, pkgVersions, this.Library.UseConda(),  this.Library.GetMaxParallelJobs()));
                    }
                }

                // Both paths block until every pipeline has finished running.
                if (RunIsMultiThread())
                {
                    RunMultiThread();
                }
                else
                {
                    RunSingleThread();
                }

                {
                    // Success and Information count as success. Failure logs the pipeline's error,
                    // and any other status writes no event.
                    foreach (Pipeline p in Pipelines.Where(p =>!p.IsChildProcess))
                    {
                        if (p.Status == TaskStatus.Success || p.Status == TaskStatus.Information)
                        {
                            AnalyticsManager.WriteEventToLog<RunSuccess>(new RunSuccess(p.PipelineRunId));
                        }

                        if (p.Status == TaskStatus.Failure)
                        {
                            AnalyticsManager.WriteEventToLog<RunFailure>(new RunFailure(p.PipelineRunId, p.PipelineRunError));
                        }
                    }
                }

                // The footer is reached only when dispatch returns normally; an exception skips it
                // but still reaches the finally block.
                if (_verboseLevel >= 1)
                {
                    LogRunFooter();
                }
            }
            finally
            {
                // Disposes the logger and clears the property, so it is null again after the run
                // whatever the verbose level was.
                this.PerformanceMetricsLogger?.Dispose();
                this.PerformanceMetricsLogger = null;
            }
        }

        /// <summary>
        /// Each pipeline gets the whole job budget, and the pipelines run one after another.
        /// </summary>
        private void RunSingleThread()
        {
            int maxJobs = Library.GetMaxParallelJobs();

            foreach (Pipeline p in Pipelines)
            {
                p.MaxJobs = maxJobs;
                p.Run();
            }
        }

        /// <summary>
        /// Splits the library's job budget across the pipelines, then runs them all at once.
        /// </summary>
        private void RunMultiThread()
        {
            int maxJobs = Library.GetMaxParallelJobs();

            // When the budget is 1, or there are at least as many pipelines as jobs, each pipeline
            // gets 1. For example, a budget of 4 with 6 pipelines gives each pipeline 1, for 6
            // jobs in total.
            if (maxJobs == 1 || Pipelines.Count >= maxJobs)
            {
                foreach (Pipeline p in Pipelines)
                {
                    p.MaxJobs = 1;
                }
            }
            else
            {
                // Hands out the budget one job at a time, round-robin, adding to each pipeline's
                // existing MaxJobs. For example, a budget of 5 with 2 pipelines hands out p1, p2,
                // p1, p2, p1, so p1 gets 3 more jobs and p2 gets 2.
                int maxJobsRemaining = maxJobs;

                while (maxJobsRemaining > 0)
                {
                    foreach (Pipeline p in Pipelines)
                    {
                        p.MaxJobs += 1;
                        maxJobsRemaining--;

                        if (maxJobsRemaining == 0)
                        {
                            // The break only leaves the foreach; the while condition then ends the
                            // loop because the counter is 0.
                            break; // Jump out of inner loop
                        }
                    }
                }
            }

            // Parallel.ForEach blocks until every pipeline's Run returns. Every pipeline here is
            // forced into multi-processing mode.
            Parallel.ForEach(Pipelines, p =>
            {
                p.ForceMultiProcessing = true;
                p.Run();
            });
        }

        /// <summary>
        /// Every exception is swallowed, including one from resolving the folder name, so leftover
        /// data never stops a run. The finally block clears the status and resets the flag even
        /// when deletion fails.
        /// </summary>
        private void DeleteMultiRunDirectory()
        {
            try
            {
                string dirName = Library.GetBaseMPDirectoryName();

                try
                {
                    _isDeletingRunData = true;

                    RaiseStatusReady(Resources.CORE_DELETING_JOB_DATA);

                    CoreShared.DeleteDirectoryIfExists(dirName);
                }
                finally
                {
                    RaiseStatusReady(null);

                    _isDeletingRunData = false;
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        /// <summary>
        /// Child processes return at once, as does a library with auto-delete turned off. Otherwise
        /// both the multi-process folder and the library transfer folder are removed, and errors
        /// are ignored.
        /// </summary>
        private void DeleteRunData()
        {
            if (Library.Session.IsChildProcess)
            {
                return;
            }

            if (!Library.AutoDeleteRunData())
            {
                return;
            }

            try
            {
                try
                {
                    _isDeletingRunData = true;

                    RaiseStatusReady(Resources.CORE_DELETING_JOB_DATA);

                    // Multi-process transfer

                    CoreShared.DeleteDirectoryIfExists(Library.GetBaseMPDirectoryName());

                    // Library transfer

                    CoreShared.DeleteDirectoryIfExists(Library.GetBaseDataTransferDirectoryName());
                }
                finally
                {
                    RaiseStatusReady(null);

                    _isDeletingRunData = false;
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        private bool _isDeletingRunData;

        /// <summary>
        /// Nothing happens when no handler is attached. A null message signals that a status is
        /// cleared.
        /// </summary>
        public void RaiseStatusReady(string message)
        {
            StatusReady?.Invoke(this, new StatusEventArgs(message));
        }

        /// <summary>
        /// The checks run in order. The first two return silently, leaving both the scheduler and
        /// the error message null; only a validation failure records a message.
        /// </summary>
        internal void CreateProcessorGroupScheduler(Library library)
        {
            if (!Processor.ProcessorGroupsSupported())
            {
                return;
            }

            if (!ProcessorGroupsAreConfigured(library))
            {
                return;
            }

            if (!ProcessorGroupsAreValid(library, out string errorMessage))
            {
                ProcessorGroupsNotValidErrorMessage = errorMessage;

                return;
            }

            ProcessorGroupCollection groups = GetProcessorGroups(library);

            ProcessorGroupScheduler = new ProcessorGroupScheduler(groups);
        }

        /// <summary>
        /// Reads the single option row; when the sheet has no row, processor groups count as not
        /// configured.
        /// </summary>
        private static bool ProcessorGroupsAreConfigured(Library library)
        {
            DataRow dataRow = library.GetDataSheet("core_ProcessorGroupOption").GetDataRow();

            if (dataRow == null)
            {
                return false;
            }

            return CoreShared.GetDataBool(dataRow, "ConfigureProcessorGroups");
        }

        /// <summary>
        /// Reads the same option row as ProcessorGroupsAreConfigured, but the
        /// ExplicitProcessorAffinity column; no row means false.
        /// </summary>
        private static bool ExplicitProcessorAffinityIsEnabled(Library library)
        {
            DataRow dataRow = library.GetDataSheet("core_ProcessorGroupOption").GetDataRow();

            if (dataRow == null)
            {
                return false;
            }

            return CoreShared.GetDataBool(dataRow, "ExplicitProcessorAffinity");
        }

        /// <summary>
        /// Rows whose ProcessorsEnabled is 0 or less are left out. The group number is cast to
        /// ushort for ProcessorGroup.
        /// </summary>
        private static ProcessorGroupCollection GetProcessorGroups(Library library)
        {
            ProcessorGroupCollection result = new ProcessorGroupCollection();

            DataTable dt = library.GetDataSheet("core_ProcessorGroupValue").GetData();

            foreach (DataRow dr in dt.Rows)
            {
                int group = Convert.ToInt32(dr["ProcessorGroup"], CultureInfo.InvariantCulture);
                int processorsEnabled = Convert.ToInt32(dr["ProcessorsEnabled"], CultureInfo.InvariantCulture);

                if (processorsEnabled > 0)
                {
                    result.Add(new ProcessorGroup((ushort)group, processorsEnabled));
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the configured rows with the groups the OS reports. The number of rows must
        /// equal the number of OS groups. Each row's group must exist, its ProcessorsAvailable must
        /// equal that group's MaxProcessors, and its ProcessorsEnabled must not exceed it. For
        /// example, with OS groups 0 and 1 of 64 processors each, a row (1, 64, 80) fails the last
        /// check. The first failure sets the message and returns false.
        /// </summary>
        private static bool ProcessorGroupsAreValid(Library library, out string errorMessage)
        {
            errorMessage = null;

            ProcessorGroupCollection processorGroups = Processor.GetProcessorGroups();

            DataTable dt = library.GetDataSheet("core_ProcessorGroupValue").GetData();

            if (dt.Rows.Count == 0)
            {
                 errorMessage = "Not using processor groups because no groups are specified in the configuration.";

                return false;
            }

            if (dt.Rows.Count != processorGroups.Count)
            {
                errorMessage = "Not using processor groups because an invalid number of groups is specified in the configuration.";

                return false;
            }

            foreach (DataRow dr in dt.Rows)
            {
                int processorGroup = Convert.ToInt32(dr["ProcessorGroup"], CultureInfo.InvariantCulture);
                int processors = Convert.ToInt32(dr["ProcessorsAvailable"], CultureInfo.InvariantCulture);
                int processorsEnabled = Convert.ToInt32(dr["ProcessorsEnabled"], CultureInfo.InvariantCulture);

                if (!processorGroups.Contains(processorGroup))
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture,
                        "Not using processor groups because the group '{0}' does not exist.", processorGroup);

                    return false;
                }

                ProcessorGroup group = processorGroups[processorGroup];

                if (processors != group.MaxProcessors)
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture,
                        "Not using processor groups because 'Total Processors Available' is not valid for group '{0}'.", processorGroup);

                    return false;
                }

                if (processorsEnabled > group.MaxProcessors)
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture,
                        "Not using processor groups because 'Number of Processors to Use' is not valid for group '{0}'.", processorGroup);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Child processes always pass true to the locker; otherwise the license setting decides.
        /// </summary>
        private bool AllowMultipleModelRuns()
        {
            if (Library.Session.IsChildProcess)
            {
                return true;
            }

            return AuthState.GetLicenseAllowMultipleModelRuns();
        }

        /// <summary>
        /// Formats each package as "name -&gt; version". The header removes duplicates with
        /// Distinct.
        /// </summary>
        internal List<string> GetLibraryPackageVersionInfo()
        {
            return this.Library.Packages
                .Select(pkg => string.Format("{0} -> {1}", pkg.Name, pkg.Version))
                .ToList();
        }

        /// <summary>
        /// Prints nothing in a child process. The stopwatch starts only after the whole header is
        /// printed, and LogRunFooter stops it.
        /// </summary>
        private void LogRunHeader()
        {
            if (!Library.Session.IsChildProcess)
            {
                string versionString = VersionUtils.GetAbbreviatedSystemVersionString();
                string versionInfo = string.Format("PelbeRex Version: {0}", versionString);
                Console.Out.WriteLine(versionInfo);
                Console.Out.WriteLine(string.Format("Operating System: {0}", PipelineUtils.GetOsInformation()));
                Console.Out.WriteLine();
                Console.Out.WriteLine("Packages:");
                Console.Out.WriteLine(string.Join(Environment.NewLine, GetLibraryPackageVersionInfo().Distinct()));
                Console.Out.WriteLine();
                Console.Out.WriteLine("Scenarios:");
                var scenarioNames = _scenarios.Select(s => s.DisplayName).ToList();

                scenarioNames.ForEach(Console.Out.WriteLine);

                LogProcessorGroupInfoToConsole();

                LogPackagesThatRequireBuild();

                Console.Out.WriteLine();
                Console.Out.WriteLine("--------------------------------------------");
                string startText = string.Format(
                    "STARTING SIMULATION: {0} : {1}",
                    DateTime.Now.Date.ToShortDateString(),
                    DateTime.Now.ToLongTimeString());
                Console.Out.WriteLine(startText);
                Console.Out.WriteLine("--------------------------------------------");
                Console.Out.WriteLine();
                GetRunStopwatch().Start();
            }
        }

        /// <summary>
        /// Returns without output in a child process or when no scheduler was built. Otherwise it
        /// lists each group's number and processor count.
        /// </summary>
        internal void LogProcessorGroupInfoToConsole()
        {
            if (Library.Session.IsChildProcess)
            {
                return;
            }

            if (ProcessorGroupScheduler == null)
            {
                return;
            }

            if (this.ProcessorGroupsNotValidErrorMessage != null)
            {
                Console.Out.WriteLine(this.ProcessorGroupsNotValidErrorMessage);

                return;
            }

            Console.Out.WriteLine(Environment.NewLine);
            Console.Out.WriteLine("Using processor groups:");

            foreach (ProcessorGroup group in ProcessorGroupScheduler.Groups)
            {
                string message = string.Format("Group {0} with {1} processor(s)", group.Group, group.MaxProcessors);
                Console.Out.WriteLine(message);
            }

            if (ExplicitProcessorAffinityEnabled)
            {
                Console.Out.WriteLine("Explicit processor affinity enabled.");
            }
        }

        /// <summary>
        /// Only non-system packages whose status is missing metadata or a version mismatch are
        /// reported. A blank line is printed once, before the first report. A package with no
        /// external metadata gets the missing-metadata message. Otherwise a warning appears only
        /// when the package was built for a version older than the core package's original schema
        /// version.
        /// </summary>
        private void LogPackagesThatRequireBuild()
        {
            if (!Library.Session.IsChildProcess)
            {
                bool first = true;
                Package core = this.Library.Packages["core"];

                foreach (Package package in Library.Packages)
                {
                    // Don't consider system packages 

                    if (!package.IsSystem)
                    {
                        if (package.GeneralStatus.Code == PackageStatusCode.MetaDataMissing || package.GeneralStatus.Code == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
                        {
                            if (first)
                            {
                                Console.Out.WriteLine(Environment.NewLine);

                                first = false;
                            }

                            if (package.ExternalMetaData == null)
                            {
                                string message = string.Format(Resources.CORE_PACKAGE_METADATA_MISSING, package.Name);
                                Console.Out.WriteLine(message);
                            }
                            else
                            {
                                if (package.ExternalMetaData.BuiltForVersion < core.SchemaVersionOriginal)
                                {
                                    string message = string.Format(Resources.CORE_PACKAGE_BUILT_FOR_PELBEREX_WARNING, package.Name, package.ExternalMetaData.BuiltForVersionRaw);
                                    Console.Out.WriteLine(message);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the stopwatch that LogRunHeader started, and prints the end time and the total
        /// elapsed time formatted by CoreShared.FormatTimespan3.
        /// </summary>
        private void LogRunFooter()
        {
            if (!Library.Session.IsChildProcess)
            {
                GetRunStopwatch().Stop();

                string endText = string.Format(
                    "SIMULATION COMPLETE: {0} : {1}",
                    DateTime.Now.Date.ToShortDateString(),
                    DateTime.Now.ToLongTimeString());
                string timeInfo = CoreShared.FormatTimespan3("Total simulation time", GetRunStopwatch().Elapsed);
                Console.Out.WriteLine(Environment.NewLine);
                Console.Out.WriteLine("--------------------------------------------");
                Console.Out.WriteLine(endText);
                Console.Out.WriteLine("--------------------------------------------");
                Console.Out.WriteLine(timeInfo);
            }
        }
    }
}
