using PelbeRex.Core.Properties;
using PelbeRex.Process;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a per-process session object.
    /// </summary>
    public class Session
    {
        private bool m_IsChildProcess;
        private int? m_ParentProcessId;
        private LongPathsEnabledStatus m_LongPathsEnabled;
        private readonly Thread m_SessionThread = Thread.CurrentThread;
        private PipelineRunner m_PipelineRunner;
        private bool m_ExcelInstalled;

        /// <summary>
        /// Initializes a new instance of the <see cref="Session"/> class.
        /// </summary>
        internal Session()
        {
            // Runs first so that an invalid child-process launch throws before any other setup.
            InitChildJob();
            InitLongPathsEnabled();
            InitLicensing();
            InitExcelInstalled();
        }

        /// <summary>
        /// Determines whether this process is a child process.
        /// </summary>
        internal bool IsChildProcess
        {
            get
            {
                return m_IsChildProcess;
            }

            set
            {
                m_IsChildProcess = value;
            }
        }

        /// <summary>
        /// ID of the parent process.
        /// </summary>
        internal int? ParentProcessId
        {
            get
            {
                return m_ParentProcessId;
            }

            set
            {
                m_ParentProcessId = value;
            }
        }

        /// <summary>
        /// Gets the status of whether long paths are enabled in the OS.
        /// </summary>
        internal LongPathsEnabledStatus LongPathsEnabled
        {
            get
            {
                return m_LongPathsEnabled;
            }

            set
            {
                m_LongPathsEnabled = value;
            }
        }

        /// <summary>
        /// Gets whether this session is running on Mono.
        /// </summary>
        public bool IsRunningOnMono
        {
            get { return CoreShared.IsRunningOnMono; }
        }

        /// <summary>
        /// Gets the thread that started the session.
        /// </summary>
        internal Thread SessionThread
        {
            get { return m_SessionThread; }
        }

        /// <summary>
        /// Gets the pipeline runner. Null if the RunPipeline method has never been invoked.
        /// </summary>
        internal PipelineRunner PipelineRunner
        {
            get { return m_PipelineRunner; }
            set { m_PipelineRunner = value; }
        }

        /// <summary>
        /// Determines if a pipeline is active for this session.
        /// </summary>
        internal bool IsPipelineActive
        {
            get
            {
                if (PipelineRunner == null)
                {
                    return false;
                }

                return PipelineRunner.IsActive();
            }
        }

        /// <summary>
        /// Determines if Excel is installed
        /// </summary>
        public bool ExcelInstalled
        {
            get
            {
                return m_ExcelInstalled;
            }

            private set
            {
                m_ExcelInstalled = value;
            }
        }

        /// <summary>
        /// Gets the maximum number of process that can run in parallel with PelbeRex for this session.
        /// </summary>
        internal static int MaxParallelJobsDefault
        {
            get
            {
                // For example, 2 or fewer processors give 2, and 8 processors give 7, leaving one
                // core for this process.
                if (Environment.ProcessorCount <= 2)
                {
                    return 2;
                }
                else
                {
                    return Environment.ProcessorCount - 1;
                }
            }
        }

        /// <summary>
        /// Create a new data store.
        /// </summary>
        /// <param name="fileName">
        /// A string that represents the file name (that is, the absolute path to the file).
        /// </param>
        /// <returns>
        /// A new DataStore instance.
        /// </returns>
        public static DataStore CreateDataStore(string fileName)
        {
            return CreateDataStoreInternal(new DataStoreConnection("SQLite", fileName));
        }

        /// <summary>
        /// Create a new data store.
        /// </summary>
        /// <param name="conn">
        /// A new DataStoreConnection instance.
        /// </param>
        /// <returns>
        /// A new DataStore instance.
        /// </returns>
        public static DataStore CreateDataStore(DataStoreConnection conn)
        {
            return CreateDataStoreInternal(conn);
        }

        /// <summary>
        /// Creates a new PelbeRexTransactionScope instance.
        /// </summary>
        /// <returns>
        /// A new PelbeRexTransactionScope instance.
        /// </returns>
        public static PelbeRexTransactionScope CreateTransactionScope()
        {
            return new PelbeRexTransactionScope();
        }

        /// <summary>
        /// Creates a new library.
        /// </summary>
        /// <param name="fileName">
        /// A string that represents the file name (that is, the absolute path to the file).
        /// </param>
        /// <returns>
        /// A new Library instance.
        /// </returns>
        internal Library CreateLibrary(string fileName)
        {
            return Library.CreateLibrary(new DataStoreConnection("SQLite", fileName), this, null);
        }

        /// <summary>
        /// Creates a new library.
        /// </summary>
        /// <param name="fileName">
        /// A string that represents the file name (that is, the absolute path to the file).
        /// </param>
        /// <param name="packages">
        /// A collection of packages to install in the newly created library.
        /// </param>
        /// <returns>
        /// A new Library instance.
        /// </returns>
        internal Library CreateLibrary(string fileName, PackageCollectionKeyed packages)
        {
            return Library.CreateLibrary(new DataStoreConnection("SQLite", fileName), this, packages);
        }

        /// <summary>
        /// Opens a library.
        /// </summary>
        /// <param name="fileName">
        /// A string that represents the file name (that is, the absolute path to the file).
        /// </param>
        /// <param name="additionalParameters">
        /// A string that represents additional parameters passed to the client library. The value
        /// represents name-value pairs separated by a semicolon (";"), where the name and value are
        /// separated by an equal sign ("="). If not null or white space, the value is set to
        /// <see cref="DataStoreConnection.AdditionalParameters"/>.
        /// </param>
        /// <returns>
        /// A new Library instance.
        /// </returns>
        internal Library OpenLibrary(string fileName, string additionalParameters = null)
        {
            return Library.Open(new DataStoreConnection("SQLite", fileName, additionalParameters), this);
        }

        /// <summary>
        /// Opens a library that references an existing data store.
        /// </summary>
        /// <param name="fileName">
        /// A string that represents the file name (that is, the absolute path to the file).
        /// </param>
        /// <param name="store">
        /// An existing DataStore instance.
        /// </param>
        /// <returns>
        /// A new Library instance.
        /// </returns>
        internal Library OpenLibrary(string fileName, DataStore store)
        {
            return Library.Open(new DataStoreConnection("SQLite", fileName), store, this);
        }

        /// <summary>
        /// Creates a new (external) data store.
        /// </summary>
        /// <param name="connection">The connection to the data store.</param>
        /// <returns>
        /// A new DataStore instance.
        /// </returns>
        internal static DataStore CreateDataStoreInternal(DataStoreConnection connection)
        {
            try
            {
                // Make sure that the file isn't read-only
                if (File.Exists(connection.ConnectionString) && (File.GetAttributes(connection.ConnectionString) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    CoreShared.ThrowLibraryOpenException(Resources.CORE_FILE_IS_READ_ONLY);
                }

                DataStore data = new SQLiteDataStore();
                data.Initialize(connection);
                return data;
            }
            catch (Exception e)
            {
                // "throw e" resets the stack trace to this point.
                throw e;
            }
        }

        /// <summary>
        /// Gets the status of whether long paths are enabled in the OS.
        /// </summary>
        /// <returns>
        /// One of the LongPathMaxEnabledStatus enumation values.
        /// </returns>
        /// <remarks>
        /// All attempts to ascertain if long paths are enabled in the OS 
        /// are wrapped in try..catch statement because, by design, this property
        /// must always succeed.
        /// If the property cannot determine whether long paths are enabled through a 
        /// a diagnostic check, then the status is returned as "Undetermined".
        /// </remarks>
        private static LongPathsEnabledStatus GetLongPathsEnabled()
        {
            // Mono skips the native call and always reports Yes.
            if (CoreShared.IsRunningOnMono)
            {
                // If the application is running on Mono, assume that long paths are enabled.
                return LongPathsEnabledStatus.Yes;
            }

            try
            {
                // The native result counts as Yes only when it is exactly 1; any other value is
                // No, and an exception gives Undetermined.
                if (NativeMethods.RtlAreLongPathsEnabled() == 1)
                {
                    return LongPathsEnabledStatus.Yes;
                }
                else
                {
                    return LongPathsEnabledStatus.No;
                }
            }
            catch
            {
            }

            return LongPathsEnabledStatus.Undetermined;
        }

        /// <summary>
        /// Initialize child job.
        /// </summary>
        internal void InitChildJob()
        {
            // Check for child process
            if (Environment.CommandLine.Contains("ppid"))
            {
                CommandLineParser parser = new CommandLineParser(Environment.GetCommandLineArgs());
                string ppidArgument = parser.GetArgument("ppid");

                // Not a child process unless the parent process id argument is present
                if (string.IsNullOrEmpty(ppidArgument))
                {
                    return;
                }

                // Check for valid parent process id
                if (!int.TryParse(ppidArgument, out int parentProcessId))
                {
                    CoreShared.ThrowInvalidOperationException(Resources.CORE_CHILD_PROC_CONFIG_ERROR);
                }

                // Check pipe contents
                if (!CheckChildProcessPipeStream(parentProcessId))
                {
                    CoreShared.ThrowInvalidOperationException(Resources.CORE_CHILD_PROC_CONFIG_ERROR);
                }

                ParentProcessId = parentProcessId;
                IsChildProcess = true;
            }
        }

        /// <summary>
        /// Check the contents of the child process pipe.
        /// </summary>
        private static bool CheckChildProcessPipeStream(int parentProcessId)
        {
            try
            {
                // The pipe name is derived from both the parent and current process ids, so each
                // child connects to its own pipe.
                string pipeName = CoreShared.GetChildProcessPipeName(parentProcessId, System.Diagnostics.Process.GetCurrentProcess().Id);

                // Create pipe
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.In))
                {
                    // Connect has no timeout, so this blocks until the parent opens the pipe.
                    pipeClient.Connect();

                    // Get contents and confirm
                    using (StreamReader pipeReader = new StreamReader(pipeClient))
                    {
                        // The first line read from the pipe must decrypt to the pipe's own name;
                        // any mismatch or error counts as a failed check.
                        if (CoreShared.DecryptChildProcessPipeContents(pipeReader.ReadLine()) != pipeName)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Initialize Long Paths Enabled.
        /// </summary>
        private void InitLongPathsEnabled()
        {
            LongPathsEnabled = GetLongPathsEnabled();
        }

        /// <summary>
        /// Initialize Licensing.
        /// </summary>
        private void InitLicensing()
        {
            Licensing.Init();
        }

        /// <summary>
        /// Initialize whether Excel is installed.
        /// </summary>
        private void InitExcelInstalled()
        {
            try
            {
                // Check whether Excel is registered
                Type excelType = Type.GetTypeFromProgID("Excel.Application");
                ExcelInstalled = excelType != null;
            }
            catch
            {
                // Do nothing
            }
        }
    }
}
