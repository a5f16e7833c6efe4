/*
 * Runs a scenario through its stages and reports status and progress while doing so. Run takes the
 * runner's lock to set up a result scenario, writes a header log, validates, runs each entry in
 * Stages while tracking CurrentStage under the same lock, and then maps the result scenario's run
 * status onto Status. Any exception becomes a Failure status recorded on the result scenario. The
 * footer log, clearing of CurrentStage and a library save happen in finally whatever the outcome.
 * The Raise methods fire events and keep a step counter that drives percentage messages, and
 * ReportStatus switches their output to prefixed console lines. FinalizeRun is not called by Run;
 * it adds a result that did not fail to the project afterwards.
 */
using System;
using System.Collections.Generic;
using PelbeRex.Process;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PelbeRex.Core
{
    internal class Pipeline
    {
        // Internal constructors

        public Pipeline(Scenario scenario, PipelineRunner runner)
        {
            // Only copies references from the scenario and runner; this constructor creates no
            // stages.
            Init(scenario, runner);
        }

        public Pipeline(Scenario scenario, DataStore store, PipelineRunner runner)
        {
            List<int> pipelineStageIds;

            Init(scenario, runner);

            // Stage ids come from the scenario given here. Validate instead looks them up on the
            // scenario that PrioritizeDataFeeds picks for "core_Pipeline".
            pipelineStageIds = CoreShared.GetPipelineStageIds(scenario, store);

            foreach (int id in pipelineStageIds)
            {
                // One PipelineStage is built per id, given this pipeline and loaded from the store
                // by that id.
                PipelineStage stage = new PipelineStage(this);
                stage.InitFromStage(id, store);
            }
        }

        // Properties

        public Session Session { get; set; }
        public Library Library { get; set; }
        public Project Project { get; set; }
        public Scenario Scenario { get; set; }
        public Scenario ResultScenario { get; set; }
        public PipelineStage CurrentStage { get; set; }
        public bool IsInplace { get; set; }
        public bool IsChildProcess { get; set; } = false;
        public bool IsConsoleProcess { get; set; }
        public int VerboseLevel { get; set; }
        /// <summary>
        /// CurrentStage is set only inside RunStages and cleared in its finally and in Run's
        /// finally, so this is true only while a stage is running.
        /// </summary>
        public bool IsActive { get { return this.CurrentStage != null; } }
        public bool ForceMultiProcessing { get; set; } = false;
        public string ResultScenarioError { get; set; }

        public List<PipelineStage> Stages
        {
            get { return this._stages; }
        }

        public PipelineRunner Runner { get; set; }

        public bool ReportStatus { get; set; } = false;

        /// <summary>
        /// Started at the end of PreRun and stopped in PostRun, and only when IsChildProcess is
        /// false. The elapsed time therefore covers validation and the stages, not the header log.
        /// </summary>
        public Stopwatch Timer { get; set; } = new Stopwatch();

        public int MaxJobs { get; set; }
        public Guid PipelineRunId { get; set; } = Guid.NewGuid();

        // Internal members

        internal string PipelineRunError = null;

        // Public members

        public TaskStatus Status;
        /// <summary>
        /// Set by Cancel alongside Status.
        /// </summary>
        public string StatusMessage;

        // Status and progress reporting events

        public event EventHandler<StatusEventArgs> StatusReady = delegate { };
        /// <summary>
        /// Each event starts with an empty handler, so the null-conditional invokes below always
        /// reach at least that handler.
        /// </summary>
        public event EventHandler<ProgressEventArgs> BeginProgress = delegate { };
        public event EventHandler<ProgressEventArgs> StepProgress = delegate { };
        public event EventHandler<ProgressEventArgs> CompleteProgress = delegate { };
        public event EventHandler<TransformerEventArgs> BeginTransformer = delegate { };
        public event EventHandler<TransformerEventArgs> CompleteTransformer = delegate { };

        // Private members

        List<PipelineStage> _stages = new List<PipelineStage>();
        /// <summary>
        /// Starts at 1 so a step raised before RaiseBeginProgress divides by 1. Example: after
        /// RaiseBeginProgress(8) and three steps, the percentage is 3 / 8 * 100 = 37.5.
        /// </summary>
        private int _totalSteps = 1;
        /// <summary>
        /// Reset only by RaiseCompleteProgress; RaiseBeginProgress leaves it unchanged.
        /// </summary>
        private int _currentStep = 0;

        /// <summary>
        /// The scenario must be non-null, because its Session, Library and Project are read
        /// straight away.
        /// </summary>
        private void Init(Scenario scenario, PipelineRunner runner)
        {
            this.Session = scenario.Session;
            this.Library = scenario.Library;
            this.Project = scenario.Project;
            this.Scenario = scenario;
            this.Runner = runner;
        }

        // Public methods

        public void Run()
        {
            try
            {
                // Creating the result scenario is serialized with any other code that locks
                // Runner.LockObject.
                lock (this.Runner.LockObject)
                {
                    this.Activate();
                }

                // A Cancel before this point throws here, so the catch block runs and HandleError
                // overwrites Canceled with Failure; PipelineRunError then holds the cancel
                // message.
                if (this.Status == TaskStatus.Canceled)
                {
                    CoreShared.ThrowTransformerFailedException(Properties.Resources.CORE_SIMULATION_CANCELED);
                }

                // Running is set only after the cancel check has passed.
                this.Status = TaskStatus.Running;

                this.PreRun();
                this.RunStages();
                this.SetPipelineSucceeded();
            }
            catch (Exception e)
            {
                // HandleError records the failure on the result scenario if it exists; the message
                // is also kept in PipelineRunError.
                this.HandleError(e);
                this.PipelineRunError = e.Message;
            }
            finally
            {
                // Runs on success and failure alike. ResultScenario may still be null if Activate
                // threw, and PostRun checks for that.
                this.PostRun();

                lock (this.Runner.LockObject)
                {
                    this.CurrentStage = null;
                    // The library is saved under the lock even after a failure, so whatever was
                    // recorded on the result scenario is kept.
                    this.Library.Save();
                }
            }
        }

        /// <summary>
        /// Status is set first, so a Run that has not yet passed its cancel check throws there. Any
        /// stage already running is asked to cancel.
        /// </summary>
        public virtual void Cancel()
        {
            this.Status = TaskStatus.Canceled;
            this.StatusMessage = Properties.Resources.CORE_SIMULATION_CANCELED;

            if (this.CurrentStage != null)
                this.CurrentStage.Cancel();
        }

        /// <summary>
        /// The event always fires. In ReportStatus mode the message goes only to the console and is
        /// not recorded. Otherwise it is recorded only at VerboseLevel 1 or higher and when not
        /// null. Activate passes null to clear the status, so that call reaches the event but is
        /// never recorded.
        /// </summary>
        public void RaiseStatusReady(string message)
        {
            this.StatusReady?.Invoke(this, new StatusEventArgs(message));

            if (this.ReportStatus)
            {
                Console.Out.WriteLine("ssim-task-status=" + message);
                return;
            }

            if ((this.VerboseLevel >= 1) && (message != null))
                this.ResultScenario?.RecordStatus(StatusType.Status, message);
        }
 
        /// <summary>
        /// The event is raised before _totalSteps changes, so handlers see the new total only
        /// through the argument.
        /// </summary>
        public void RaiseBeginProgress(int totalSteps)
        {
            this.BeginProgress?.Invoke(this, new ProgressEventArgs(this, totalSteps));
            this._totalSteps = totalSteps;

            if (this.ReportStatus)
            {
                Console.Out.WriteLine("{0}{1}", "ssim-task-start=", totalSteps);
            }
        }
        public void RaiseStepProgress()
        {
            // Each call counts exactly one step, both in the event argument and in _currentStep.
            this.StepProgress?.Invoke(this, new ProgressEventArgs(this, 1));
            this._currentStep++;

            if (this.ReportStatus)
            {
                Console.Out.WriteLine("{0}{1}", "ssim-task-step=", 1);
                return;
            }

            // This branch assumes CurrentStage and its CurrentTransformer are set, so it must be
            // called only while a stage is running.
            if (this.VerboseLevel >= 1)
            {
                // Rounds to two decimals. Example: step 1 of 3 gives 33.333..., which is recorded
                // as "33.33% complete."
                double pct = Math.Round((Convert.ToDouble(this._currentStep) / Convert.ToDouble(this._totalSteps) * 100), 2,  MidpointRounding.AwayFromZero);
                string currentTransformerDisplayName = this.CurrentStage.CurrentTransformer.DisplayName;
                this.ResultScenario?.RecordStatus(StatusType.Status, string.Format("{0}: {1}% complete.", currentTransformerDisplayName, pct));
            }
        }
        public void RaiseCompleteProgress()
        {
            this.CompleteProgress?.Invoke(this, new ProgressEventArgs(this, 0));
            // Resets the counter so the next progress sequence starts from zero.
            this._currentStep = 0;

            if (this.ReportStatus)
            {
                Console.Out.WriteLine("{0}{1}", "ssim-task-end=", Boolean.TrueString);
            }
        }

        public void RaiseBeginTransformer(Transformer transformer)
        {
            this.BeginTransformer?.Invoke(this, new TransformerEventArgs(transformer));
        }

        public void RaiseCompleteTransformer(Transformer transformer)
        {
            this.CompleteTransformer?.Invoke(this, new TransformerEventArgs(transformer));
        }

        /// <summary>
        /// Throws if the pipeline has no stages; it is called at the start of RunStages.
        /// </summary>
        public void Validate()
        {
            List<int> pipelineStageIds;

            // The data store is used only for the lookup and is disposed when the block ends.
            using (DataStore store = this.Library.CreateDataStore())
            {
                // PrioritizeDataFeeds returns a map keyed by data feed name. The scenario under
                // "core_Pipeline" is the one whose pipeline definition is used to count stages.
                pipelineStageIds = CoreShared.GetPipelineStageIds(Scenario.PrioritizeDataFeeds(this.Scenario, store)["core_Pipeline"].Scenario, store);

                if (pipelineStageIds.Count == 0)
                {
                    CoreShared.ThrowPipelineException("The pipeline has no stages defined for scenario Id: {0}", this.Scenario.Id);
                }
            }
        }

        // Private methods

        private void RunStages()
        {
            // An empty pipeline fails here before any stage runs, and the exception reaches Run's
            // catch block.
            this.Validate();

            try
            {
                foreach (PipelineStage stage in this.Stages)
                {
                    // Each stage becomes current under the lock before it runs, so code holding
                    // the lock sees which stage is active.
                    lock (this.Runner.LockObject)
                        this.CurrentStage = stage;

                    stage.Run();
                }
            }
            finally
            {
                // Cleared even when a stage throws, so IsActive goes false and Cancel no longer
                // reaches a finished stage.
                lock (this.Runner.LockObject)
                    this.CurrentStage = null;
            }
        }

        private void Activate()
        {
            try
            {
                // In place, results are written into the source scenario itself and no new
                // scenario is created.
                if (this.IsInplace)
                {
                    this.ResultScenario = this.Scenario;
                }
                else
                {
                    this.RaiseStatusReady(string.Format("Preparing scenario '{0}'", this.Scenario.DisplayName));
                    this.ResultScenario = this.Library.CreateResultScenario(this.Scenario);
                    // A null status clears the "Preparing" message for event listeners;
                    // RaiseStatusReady never records it.
                    this.RaiseStatusReady(null);
                }

                this.ResultScenario.VerboseLevel = this.VerboseLevel;

                // A Warning or Information status already on the scenario is kept; anything else
                // is reset to Success. SetPipelineSucceeded later maps this value onto Status.
                if (this.ResultScenario.RunStatus != RunStatus.Warning && this.ResultScenario.RunStatus != RunStatus.Information)
                {
                    this.ResultScenario.RunStatus = RunStatus.Success;
                }
            }
            catch (Exception e)
            {
                // The message is saved for callers and the exception is rethrown so Run still
                // handles it as a failure.
                this.ResultScenarioError = "Unable to create result scenario. More information:" + Environment.NewLine + Environment.NewLine + e.Message;
                throw;
            }
        }

        private void RecordProcessorGroupStatus()
        {
            // Nothing is recorded without a scheduler. If the groups are invalid, only the warning
            // is recorded, not the group list.
            if (this.Runner.ProcessorGroupScheduler == null)
            {
                return;
            }

            if (this.Runner.ProcessorGroupsNotValidErrorMessage != null)
            {               
                this.ResultScenario.RecordStatus(StatusType.Warning, this.Runner.ProcessorGroupsNotValidErrorMessage);
                return;
            }

            this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
            this.ResultScenario.RecordStatus(StatusType.Status, "Using processor groups:");

            foreach (ProcessorGroup grp in this.Runner.ProcessorGroupScheduler.Groups)
            {
                string grpInfo = string.Format("Group {0} with {1} processor(s)", grp.Group, grp.MaxProcessors);
                this.ResultScenario.RecordStatus(StatusType.Status, grpInfo);
            }

            if (this.Runner.ExplicitProcessorAffinityEnabled)
            {
                this.ResultScenario.RecordStatus(StatusType.Status, "Explicit processor affinity enabled.");
            }
        }

        private void RecordPackageMetaDataStatus()
        {
            // Only the parent process records package notes, so they are not repeated for child
            // processes.
            if (this.IsChildProcess)
            {
                return;
            }

            bool isFirst = true;

            // Package versions are compared against the original schema version of the "core"
            // package.
            Package corePackage = this.Library.Packages["core"];

            foreach (Package package in this.Library.Packages)
            {
                if (package.IsSystem)
                {
                    continue;
                }

                if (package.GeneralStatus.Code == PackageStatusCode.MetaDataMissing || package.GeneralStatus.Code == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
                {
                    // The blank separator line is written once, before the first package that has
                    // a note.
                    if (isFirst)
                    {
                        this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                        isFirst = false;
                    }

                    // Missing metadata records a warning. Metadata built for an older version than
                    // core records a different warning. A package whose metadata is not older
                    // records nothing.
                    if (package.ExternalMetaData == null)
                    {
                        // Not supported, package cannot run
                        string msg = string.Format(Properties.Resources.CORE_PACKAGE_METADATA_MISSING, package.Name);
                        this.ResultScenario.RecordStatus(StatusType.Warning, msg);
                    }
                    else if (package.ExternalMetaData.BuiltForVersion < corePackage.SchemaVersionOriginal)
                    {
                        // Supported, but upgrade is recommended

                        string msg = string.Format(Properties.Resources.CORE_PACKAGE_BUILT_FOR_PELBEREX_WARNING, 
                            package.Name, package.ExternalMetaData.BuiltForVersionRaw);

                        this.ResultScenario.RecordStatus(StatusType.Warning, msg);
                    }
                }
            }
        }

        private void RecordExcludeExternalFilesStatus()
        {
            if (this.IsChildProcess)
            {
                return;
            }

            // A note is recorded only when the library excludes external files from result
            // scenarios.
            if (this.Library.ExcludeExternalFilesForResultScenario() == false)
            {
                return;
            }

            this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
            this.ResultScenario.RecordStatus(StatusType.Information, "External input files have been excluded from this result scenario.");
        }

        private void PreRun()
        {
            // Child processes write no header and do not start the timer.
            if (this.IsChildProcess == false)
            {
                string vs = string.Format("PelbeRex Version: {0}", VersionUtils.GetAbbreviatedSystemVersionString());
                this.ResultScenario.RecordStatus(StatusType.Status, vs);

                string os = string.Format("Operating System: {0}", PipelineUtils.GetOsInformation());
                this.ResultScenario.RecordStatus(StatusType.Status, os);

                this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                this.ResultScenario.RecordStatus(StatusType.Status, "Packages:");

                // Distinct drops duplicate version lines before they are joined into one status
                // entry.
                string pk = string.Join(Environment.NewLine, this.Runner.GetLibraryPackageVersionInfo().Distinct());
                this.ResultScenario.RecordStatus(StatusType.Status, pk);

                this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);

                string ps = string.Format("Parent Scenario is: {0}", this.Scenario.DisplayName);
                this.ResultScenario.RecordStatus(StatusType.Status, ps);

                string rs = string.Format("Result scenario is: {0}", this.ResultScenario.DisplayName);
                this.ResultScenario.RecordStatus(StatusType.Status, rs);

                this.RecordProcessorGroupStatus();
                this.RecordPackageMetaDataStatus();
                this.RecordExcludeExternalFilesStatus();

                this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                this.ResultScenario.RecordStatus(StatusType.Status, "--------------------------------------------");

                string beginInfo = string.Format("STARTING SIMULATION: {0} : {1}", DateTime.Now.Date.ToShortDateString(), DateTime.Now.ToLongTimeString());
                this.ResultScenario.RecordStatus(StatusType.Status, beginInfo);

                this.ResultScenario.RecordStatus(StatusType.Status, "--------------------------------------------");
                this.Timer.Start();
            }
        }

        private void PostRun()
        {
            // Only the process that started the timer stops it and writes the footer.
            if (this.IsChildProcess == false)
            {
                this.Timer.Stop();

                // ResultScenario is null when Activate failed, so the footer is skipped in that
                // case.
                if (this.ResultScenario != null)
                {
                    string endInfo = string.Format("SIMULATION COMPLETE: {0} : {1}", DateTime.Now.Date.ToShortDateString(), DateTime.Now.ToLongTimeString());
                    string totalInfo = CoreShared.FormatTimespan3("Total simulation time", this.Timer.Elapsed);
                    
                    this.ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                    this.ResultScenario.RecordStatus(StatusType.Status, "--------------------------------------------");
                    this.ResultScenario.RecordStatus(StatusType.Status, endInfo);

                    this.ResultScenario.RecordStatus(StatusType.Status, "--------------------------------------------");
                    this.ResultScenario.RecordStatus(StatusType.Status, totalInfo);
                }
            }
        }

        protected void SetPipelineSucceeded()
        {
            // Warning and Information on the result scenario carry over into Status; any other
            // value counts as Success.
            if (this.ResultScenario.RunStatus == RunStatus.Warning)
                this.Status = TaskStatus.Warning;
            else if (this.ResultScenario.RunStatus == RunStatus.Information)
                this.Status = TaskStatus.Information;
            else
                this.Status = TaskStatus.Success;
        }

        private void HandleError(Exception e)
        {
            // Failure replaces any earlier status, including Canceled.
            this.Status = TaskStatus.Failure;

            if (this.ResultScenario != null)
            {
                this.ResultScenario.RunStatus = RunStatus.Failure;
                this.ResultScenario.RecordStatus(StatusType.Failure, e.Message);
                
                // When the failure looks like it came from a long path, an extra Information entry
                // with advice is recorded after the failure message.
                if (CoreShared.IsLikelyLongPathFailure(e, this.Session))
                {
                    string info = "This failure may have occurred because long path support is not enabled for this installation of Windows." + Environment.NewLine +
                                  "To enable long paths on Windows, see: https://forum.example/topic/enabling-long-path-support-in-windows/" + Environment.NewLine +
                                  "Alternatively, you may be able to resolve the problem by moving this library to a location with a shorter path.";
                    
                    this.ResultScenario.RecordStatus(StatusType.Information, info);
                }
            }
        }

        public void FinalizeRun()
        {
            // Only a result that exists and did not fail is marked active and added to the
            // project's results. The library is then saved only if it has unsaved changes.
            if ((this.ResultScenario != null) && (this.ResultScenario.RunStatus != RunStatus.Failure))
            {
                this.ResultScenario.IsActive = true;
                this.Project.Results.Add(this.ResultScenario);
            }

            if (this.Library.HasChanges())
            {
                this.Library.Save();
            }
        }
    }
}
