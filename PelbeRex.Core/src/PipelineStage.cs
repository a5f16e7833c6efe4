/*
 * Runs one stage of a pipeline: an ordered list of transformer records, each turned into a
 * transformer and run either in this process or as jobs in child console processes. Run walks the
 * records. For each one, a transformer is created under the runner's lock, its input data sheets
 * are marked for a forced save, begin and complete events are raised around the run, and output
 * sheets are saved. The multi-process path keeps a fixed order: split into jobs, check status, run
 * jobs on a thread pool, merge run logs, check status again, then merge. CurrentTransformer is
 * shared state that Cancel and GetJobCount read while a record runs, and
 * Pipeline.Runner.LockObject guards the steps that touch the library or start processes.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using PelbeRex.Core.Properties;
using PelbeRex.Process;

namespace PelbeRex.Core
{
    internal class PipelineStage
    {
        private Pipeline m_Pipeline;

        /// <summary>
        /// Starts empty so InitFromTransformer can append to it; InitFromStage replaces the whole
        /// list instead.
        /// </summary>
        private List<TransformerRecord> m_TrxRecords = new List<TransformerRecord>();
        /// <summary>
        /// Holds the transformer of the record now running; Run disposes it and sets it to null
        /// when it finishes.
        /// </summary>
        private Transformer m_CurrentTransformer;
        private TaskStatus m_Status;

        public Pipeline Pipeline
        {
            get
            {
                return m_Pipeline;
            }
            set
            {
                m_Pipeline = value;
            }
        }

        public Session Session
        {
            get
            {
                return this.Pipeline.Session;
            }
        }

        public Library Library
        {
            get
            {
                return this.Pipeline.Library;
            }
        }

        public Project Project
        {
            get
            {
                return this.Pipeline.Project;
            }
        }

        public Scenario Scenario
        {
            get
            {
                return this.Pipeline.Scenario;
            }
        }

        public Scenario ResultScenario
        {
            get
            {
                return this.Pipeline.ResultScenario;
            }
        }

        public List<TransformerRecord> TrxRecords
        {
            get
            {
                return m_TrxRecords;
            }
            set
            {
                m_TrxRecords = value;
            }
        }

        public Transformer CurrentTransformer
        {
            get
            {
                return m_CurrentTransformer;
            }
            set
            {
                m_CurrentTransformer = value;
            }
        }

        public TaskStatus Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
                // Setting a stage status also sets the owning pipeline's status to the same value.
                this.Pipeline.Status = value;
            }
        }

        public PipelineStage(Pipeline pipeline)
        {
            this.Pipeline = pipeline;
        }

        /// <summary>
        /// Replaces any records already held with the stage's transformers for the pipeline
        /// scenario, so calls made earlier are discarded.
        /// </summary>
        public void InitFromStage(int stageId, DataStore store)
        {  
            this.TrxRecords = CoreShared.GetPipelineTransformersForStage(this.Pipeline.Scenario, stageId, store);
        }

        /// <summary>
        /// Looks the record up by id within the scenario's project and appends it, so repeated
        /// calls build a list of several transformers.
        /// </summary>
        public void InitFromTransformer(int transformerId, DataStore store)
        {
            TransformerRecord trx = CoreShared.GetPipelineTransformerById(transformerId, this.Pipeline.Scenario.Project, store);
            this.TrxRecords.Add(trx);
        }

        /// <summary>
        /// Records run in list order; an exception from one stops the rest and propagates after the
        /// finally block has disposed the current transformer.
        /// </summary>
        public void Run()
        {
            try
            {
                foreach (TransformerRecord trx in this.TrxRecords)
                {
                    this.RunTransformerRecord(trx);
                }
            }
            finally
            {
                // Disposal and clearing happen under the same lock that guards transformer
                // creation, so locked steps on other threads see either a live transformer or
                // null.
                lock (this.Pipeline.Runner.LockObject)
                {
                    if (this.CurrentTransformer != null)
                    {
                        this.CurrentTransformer.Dispose();
                    }

                    this.CurrentTransformer = null;
                }
            }
        }

        /// <summary>
        /// Does nothing when no transformer is current, for example between records or after Run
        /// has completed.
        /// </summary>
        public void Cancel()
        {
            if (this.CurrentTransformer != null)
            {
                this.CurrentTransformer.Cancel();
            }
        }

        /// <summary>
        /// Counts the jobs created for the current transformer, and returns zero when no
        /// transformer is current.
        /// </summary>
        public int GetJobCount()
        {
            if (this.CurrentTransformer != null)
            {
                return this.CurrentTransformer.Tasks.Count;
            }

            return 0;
        }

        private void RunTransformerRecord(TransformerRecord trx)
        {
            // The timer wraps the whole record; on any exception it is flagged as a failure before
            // the rethrow, and the bare throw keeps the original stack trace.
            using (PipelineTransformerTimer timerTrx = new PipelineTransformerTimer(trx.DisplayName, this.ResultScenario, this.Pipeline.IsChildProcess))
            {
                try
                {
                    this.RunTransformerRecordEx(trx);
                }
                catch (Exception)
                {
                    timerTrx.IsFailure = true;
                    throw;
                }
            }
        }

        private void RunTransformerRecordEx(TransformerRecord trx)
        { 
            // Don't currently support modules as transformers, just allow
            // console to run in direct mode without error.

            if (trx.Name == "core_Snapshot")
            {
                // Returns before any transformer is created, so no begin or complete events are
                // raised for this record.
                return;
            }

            // Get the transformer now that it's time to run it, so that the user
            // has a chance to modify inputs via the pipeline.BeginTransformer event

            lock (this.Pipeline.Runner.LockObject)
            {
                // Created here rather than in the Init methods; the begin event that follows is
                // raised outside the lock.
                this.CurrentTransformer = this.CreateTransformerFromRecord(trx);

                // Ensure transformer input data sheet metadata are cached
                // before event handler (e.g. for caching benchmarks)

                this.FillCachedDataForTransformer(trx.Name, PipelineDataSheetType.Input);
            }

            try
            {
                // Raised before the run mode is chosen, because UseMultiProcessing reads the
                // current transformer's metadata and settings.
                this.Pipeline.RaiseBeginTransformer(this.CurrentTransformer);

                if (this.UseMultiProcessing())
                {
                    this.RunMultiProcess();
                }
                else
                {
                    this.RunSingleProcess();
                }

                // Child processes skip post processing, just as they skip Configure in
                // CreateTransformerFromRecord; only the parent process finishes the transformer's
                // work.
                if (!this.Pipeline.IsChildProcess)
                {
                    lock (this.Pipeline.Runner.LockObject)
                    {
                        using (new PipelineTimer(this.GetTransformerTimerLabel("post processing"), this.ResultScenario, this.Pipeline.IsChildProcess))
                        {
                            this.CurrentTransformer.SetStatusMessage("Post processing...");

                            foreach (ParallelTask task in this.CurrentTransformer.Tasks)
                            {
                                task.StatusMessage = "Post processing for: " + this.CurrentTransformer.DisplayName;
                            }

                            // Ensure transformer post process data sheet metadata are cached
                            // (e.g. for caching benchmarks)

                            this.FillCachedDataForTransformer(trx.Name, PipelineDataSheetType.Output);
                            this.CurrentTransformer.PostProcess();
                        }
                    }
                }
            }
            finally
            {
                // The complete event is raised even when running fails; the exception then still
                // propagates, so the saving step below is skipped.
                this.Pipeline.RaiseCompleteTransformer(this.CurrentTransformer);
            }

            // Saving runs whether or not post processing did; FillCachedDataForTransformer saves
            // the library when the transformer has output sheets.
            lock (this.Pipeline.Runner.LockObject)
            {
                using (new PipelineTimer(this.GetTransformerTimerLabel("saving results"), this.ResultScenario, this.Pipeline.IsChildProcess))
                {
                    this.CurrentTransformer.SetStatusMessage("Saving results...");

                    foreach (ParallelTask task in this.CurrentTransformer.Tasks)
                    {
                        task.StatusMessage = "Saving results for: " + this.CurrentTransformer.DisplayName;
                    }

                    // Ensure transformer post process data sheet metadata are cached
                    // (e.g. for caching benchmarks) just before transformer's
                    // complete run event is raised and regardless of whether
                    // pre-processing was actually performed

                    this.FillCachedDataForTransformer(trx.Name, PipelineDataSheetType.Output);
                }
            }
        }

        /// <summary>
        /// Builds the transformer for the pipeline scenario and result scenario, links it back to
        /// this stage and marks it Running.
        /// </summary>
        private Transformer CreateTransformerFromRecord(TransformerRecord trx)
        {
            Transformer result = this.Pipeline.Library.CreateTransformer(trx.Name, this.Pipeline.Scenario, this.Pipeline.ResultScenario);

            result.Id = trx.Id;
            result.Stage = this;
            result.Status = TaskStatus.Running;

            if (!this.Pipeline.IsChildProcess)
            {
                // Configure the transformer to be used.

                result.Configure();
            }

            return result;
        }

        /// <summary>
        /// Runs Initialize and then Transform on the calling thread; the finally block stops
        /// performance monitoring and clears the status message even when Transform throws.
        /// </summary>
        private void RunSingleProcess()
        {
            ParallelTask perfMetricsTask = null;

            try
            {
                this.CurrentTransformer.SetStatusMessage("Running");

                if (this.Pipeline.Runner.PerformanceMetricsLogger != null)
                {
                    // Create a parallel task encapsulating the current process to use
                    // for run-time performance monitoring

                    perfMetricsTask = new ParallelTask(this.CurrentTransformer.DisplayName, this.Pipeline.VerboseLevel, null);
                    // The monitored task wraps the current process because no child process exists
                    // in this mode.
                    perfMetricsTask.Process = System.Diagnostics.Process.GetCurrentProcess();
                    perfMetricsTask.StartPerformanceMonitoring(this.Pipeline.Runner.PerformanceMetricsLogger);
                }

                this.CurrentTransformer.Initialize();
                this.CurrentTransformer.Transform();
            }
            finally
            {
                if (perfMetricsTask != null)
                {
                    perfMetricsTask.StopPerformanceMonitoring();
                }

                this.CurrentTransformer.SetStatusMessage(null);
            }
        }

        /// <summary>
        /// The order matters: jobs must exist before they run, and run logs are merged before the
        /// second status check, so logs from failed jobs are gathered before the failure is thrown.
        /// </summary>
        private void RunMultiProcess()
        {
            try
            {
                using (new PipelineTimer(this.GetTransformerTimerLabel("creating jobs"), this.ResultScenario, this.Pipeline.IsChildProcess))
                {
                    this.CurrentTransformer.SetStatusMessage("Creating jobs...");

                    lock (this.Pipeline.Runner.LockObject)
                    {
                        this.CreateJobs();
                    }
                }

                // Throws before any child process starts if the transformer was canceled while
                // jobs were being created.
                this.HandleTransformerStatus();

                using (new PipelineTimer(this.GetTransformerTimerLabel("running jobs"), this.ResultScenario, this.Pipeline.IsChildProcess))
                {
                    this.CurrentTransformer.SetStatusMessage("Running jobs...");
                    this.RunJobs();
                }

                lock (this.Pipeline.Runner.LockObject)
                {
                    this.CurrentTransformer.SetStatusMessage("Merging run logs...");
                    this.CurrentTransformer.MergeRunLogs();
                }

                this.HandleTransformerStatus();

                using (new PipelineTimer(this.GetTransformerTimerLabel("merging jobs"), this.ResultScenario, this.Pipeline.IsChildProcess))
                {
                    this.CurrentTransformer.SetStatusMessage("Merging jobs...");
                    this.MergeJobs();
                }
            }
            finally
            {
                this.CurrentTransformer.SetStatusMessage(null);
            }
        }

        /// <summary>
        /// The split count is bounded by MaxJobs, and one queued task is created per split file;
        /// three files give three tasks.
        /// </summary>
        private void CreateJobs()
        {
            this.CurrentTransformer.Split(this.Pipeline.MaxJobs);

            foreach (string file in this.CurrentTransformer.GetSplitFiles())
            {
                ParallelTask task = this.CreateJobProcess(file);
                this.CurrentTransformer.Tasks.Add(task);
            }
        }

        private void RunJobs()
        {
            // Starts MaxJobs worker threads that drain a shared concurrent queue, so at most
            // MaxJobs child processes run at once; with MaxJobs 4 and 10 tasks, each thread takes
            // the next task as soon as its previous one ends.
            List<Thread> pool = new List<Thread>();

            ConcurrentQueue <ParallelTask> TaskQueue = new ConcurrentQueue<ParallelTask>();

            foreach (ParallelTask task in this.CurrentTransformer.Tasks)
            {
                TaskQueue.Enqueue(task);
            }

            for (int i = 0; i < this.Pipeline.MaxJobs; ++i)
            {
                Thread newThread = new Thread(() => 
                {
                    ParallelTask outTask = null;
                    // TryDequeue lets threads compete without a lock; a thread exits once the
                    // queue is empty, so surplus threads end at once when there are fewer tasks
                    // than MaxJobs.
                    while (TaskQueue.TryDequeue(out outTask))
                    {
                        this.RunJobProcess(outTask);
                    }
                });
          
                pool.Add(newThread);
            }

            foreach (Thread thread in pool)
            {
                thread.Start();
            }

            // Blocks until every worker has finished, so all tasks have exited before run logs are
            // merged.
            foreach (Thread thread in pool)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// The status messages are set outside the lock, and only the merge itself holds it.
        /// </summary>
        private void MergeJobs()
        {
            foreach (ParallelTask task in this.CurrentTransformer.Tasks)
            {
                task.StatusMessage = "Merging job data for: " + this.CurrentTransformer.DisplayName;
            }

            lock (this.Pipeline.Runner.LockObject)
            {
                CurrentTransformer.Merge();
            }
        }

        // Returns true if the use multiprocessing case formed when this.ForceMultiProcessing == true;
        // returns true in the normal use multiprocessing case; otherwise returns false.

        private bool UseMultiProcessing()
        {           
            // Do nothing if currently forked

            if (this.Pipeline.IsChildProcess)
            {
                // A child process never splits again, so jobs run only one level deep.
                return false;
            }

            // Use multiprocessing if requested

            if (this.Pipeline.ForceMultiProcessing)
            {
                // Forcing skips the runner and transformer capability checks below.
                return true;
            }

            // Do nothing if multiprocessing not requested

            if (!this.Pipeline.Runner.IsMultiProcessing)
            {
                return false;
            }

            // Do nothing if multiprocessing not supported by the transformer

            if (!CurrentTransformer.MetaData.IsMultiprocessing)
            {
                return false;
            }

            // Do nothing if transformer does not support spatial processing and if the maximum
            // number of jobs of the transformer does not exceed one

            if (!this.CurrentTransformer.IsSpatialMultiprocessing() && (this.CurrentTransformer.GetMaximumJobs() < 2))
            {
                return false;
            }

            // Otherwise we're ok to use multiprocessing

            return true;
        }

        /// <summary>
        /// Cancellation is checked first; otherwise the first failed task's status message becomes
        /// the exception text.
        /// </summary>
        private void HandleTransformerStatus()
        {
            if (this.CurrentTransformer.Status == TaskStatus.Canceled)
            {
                CoreShared.ThrowTransformerFailedException(Resources.CORE_SIMULATION_CANCELED);
            }

            foreach (ParallelTask task in this.CurrentTransformer.Tasks)
            {
                if (task.Status == TaskStatus.Failure)
                {
                    CoreShared.ThrowTransformerFailedException(task.StatusMessage);
                }
            }
        }

        /// <summary>
        /// Adds a "Force Save" change record to each result-scenario data sheet of the given type,
        /// then saves the library once; an empty collection causes no save.
        /// </summary>
        private void FillCachedDataForTransformer(string transformerName, PipelineDataSheetType dataSheetType)
        {
            TransformerMetaData tmd = this.Library.GetTransformerMetaData(transformerName);
            DataSheetMetaDataCollection dsmdCollection = CoreShared.GetDataSheetMetaDataForTransformer(tmd, dataSheetType);

            foreach (DataSheetMetaData dsmd in dsmdCollection)
            {
                // Pass a ForceSave flag so that cached input datasheet data are saved, even if otherwise unchanged

                ChangeRecord cr = new ChangeRecord(this.ResultScenario, "Force Save");
                this.ResultScenario.GetDataSheet(dsmd.Name).Changes.Add(cr);
            }

            if (dsmdCollection.Count > 0)
            {
                this.Library.Save();
            }
        }

        /// <summary>
        /// Only configures the child process and does not start it; RunJobProcess starts it later.
        /// Shell execution is off and the standard streams are redirected so output can be read
        /// asynchronously.
        /// </summary>
        private ParallelTask CreateJobProcess(string fileName)
        {
            ParallelTask task = new ParallelTask(fileName, this.Pipeline.VerboseLevel, this.ResultScenario);

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardInput = true;
            processInfo.UseShellExecute = false;

            string libraryName = Path.GetFullPath(task.FileName);
            string consolePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelbeRex.Console.exe");
            // Gives the child the full path of the job's split file, the transformer name, the
            // partial scenario id and this process id as parent; with VerboseLevel 2, the loop
            // below appends " --verbose --verbose".
            string processArgs = string.Format("--run --lib=\"{0}\" --trx={1} --sid={2} --ppid={3} --inplace", libraryName, this.CurrentTransformer.Name,
                this.CurrentTransformer.PartialScenarioId.Value, System.Diagnostics.Process.GetCurrentProcess().Id);

            bool useProcessorGroup = this.Pipeline.Runner.ProcessorGroupScheduler != null;

            if (useProcessorGroup)
            {
                // Each job asks the scheduler for a group; the processor number is added only when
                // explicit affinity is enabled.
                ProcessorGroup pg = this.Pipeline.Runner.ProcessorGroupScheduler.GetNextGroup();
                processArgs += string.Format(" --{0}={1}", "processorgroup", pg.Group);

                if (this.Pipeline.Runner.ExplicitProcessorAffinityEnabled)
                {
                    processArgs += string.Format(" --{0}={1}", "processor", pg.CurrentProcessor);
                }
            }

            for (int i = 0; i < this.Pipeline.VerboseLevel; i++)
            {
                processArgs += " --verbose";
            }

            // On Mono, the console executable is passed to the mono runtime as its first, quoted
            // argument.
            if (CoreShared.IsRunningOnMono)
            {
                processInfo.FileName = "mono";
                processInfo.Arguments = string.Format("\"{0}\" {1}", consolePath, processArgs);
            }
            else
            {
                processInfo.FileName = consolePath;
                processInfo.Arguments = processArgs;
            }

            task.Process = new System.Diagnostics.Process();
            task.Process.StartInfo = processInfo;
            task.StatusMessage = "Queued";

            return task;
        }

        /// <summary>
        /// Runs on a RunJobs worker thread. It starts the child, sends it one line over a named
        /// pipe, waits for it to exit and records success or failure on the task.
        /// </summary>
        private void RunJobProcess(object obj)
        {
            ParallelTask task = (ParallelTask)obj;

            // If we are canceled, just return
            if (task.Status == TaskStatus.Canceled)
            {
                return;
            }

            Thread.Sleep(2);

            // Handlers are attached before Start, and the asynchronous reads begin after Start,
            // which is the order Process requires.
            lock (this.Pipeline.Runner.LockObject)
            {
                task.StatusMessage = "Started";

                task.Process.ErrorDataReceived += new DataReceivedEventHandler(task.StandardErrorAsyncHandler);
                task.Process.OutputDataReceived += new DataReceivedEventHandler(task.StandardOutAsyncHandler);
                task.Process.Start();
                task.Process.BeginErrorReadLine();
                task.Process.BeginOutputReadLine();               
            }

            if (this.Pipeline.Runner.PerformanceMetricsLogger != null)
            {
                task.StartPerformanceMonitoring(this.Pipeline.Runner.PerformanceMetricsLogger);
            }

            // The pipe name comes from the parent and child process ids; the server blocks until
            // the child connects, writes a single line, and closes when the writer is disposed.
            string pipeId = CoreShared.GetChildProcessPipeName(System.Diagnostics.Process.GetCurrentProcess().Id, task.Process.Id);

            using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeId, PipeDirection.Out))
            {
                pipeServer.WaitForConnection();

                using (StreamWriter writer = new StreamWriter(pipeServer))
                {
                    writer.AutoFlush = true;
                    writer.WriteLine(CoreShared.EncryptChildProcessPipeContents(pipeId));
                }
            }

            // Monitoring stops only after the child has exited.
            task.Process.WaitForExit();
            task.StopPerformanceMonitoring();

            // A nonzero exit marks the task failed unless it was already canceled. Exit code 3
            // gives "Job Failed", a blank line, then "A child process exited abnormally with code
            // 3", the file name and any captured standard error.
            if (task.Process.ExitCode != 0)
            {
                if (task.Status != TaskStatus.Canceled)
                {
                    task.Status = TaskStatus.Failure;
                    task.StatusMessage = "Job Failed";

                    string error = string.Format("A child process exited abnormally with code {0}", Convert.ToString(task.Process.ExitCode));
                    error = error + Environment.NewLine + task.FileName;

                    if (!string.IsNullOrEmpty(task.StandardError))
                    {
                        error = error + "  More information:" + Environment.NewLine + Environment.NewLine + task.StandardError;
                    }

                    if (task.StatusMessage != null)
                    {
                        task.StatusMessage = task.StatusMessage + Environment.NewLine + Environment.NewLine + error;
                    }
                    else
                    {
                        task.StatusMessage = task.StatusMessage + error;
                    }
                }
            }
            else
            {
                task.Status = TaskStatus.Success;
            }
        }

        /// <summary>
        /// Builds labels such as "MyTransformer creating jobs" from the display name and action.
        /// </summary>
        private string GetTransformerTimerLabel(string action)
        {
            return this.CurrentTransformer.DisplayName + " " + action;
        }
    }
}
