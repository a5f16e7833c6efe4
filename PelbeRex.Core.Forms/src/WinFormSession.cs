using System;
using System.Reflection;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The session of a Windows Forms application: it knows the main form and the application
    /// that hosts views, creates the views, and reports model runs.
    /// </summary>
    public class WinFormSession : Session
    {
        private readonly Form m_MainForm;
        private readonly IWinFormApplication m_Application;

        /// <summary>
        /// Raised when a model run starts.
        /// </summary>
        public event EventHandler<EventArgs> ModelRunStarted;

        /// <summary>
        /// Raised when a model run completes.
        /// </summary>
        public event EventHandler<EventArgs> ModelRunCompleted;

        /// <summary>
        /// Initializes a new instance of the WinFormSession class.
        /// </summary>
        /// <param name="mainForm">The application's main form</param>
        /// <param name="application">The application that hosts the views</param>
        public WinFormSession(Form mainForm, IWinFormApplication application)
        {
            m_MainForm = mainForm;
            m_Application = application;
        }

        /// <summary>
        /// Gets the application's main form.
        /// </summary>
        public Form MainForm
        {
            get { return m_MainForm; }
        }

        /// <summary>
        /// Gets the application that hosts the views.
        /// </summary>
        public IWinFormApplication Application
        {
            get { return m_Application; }
        }

        /// <summary>
        /// Sets the application's status message.
        /// </summary>
        public void SetStatusMessage(string message)
        {
            m_Application.SetStatusMessage(message);
        }

        /// <summary>
        /// Sets the application's status message and lets pending events run.
        /// </summary>
        public void SetStatusMessageWithEvents(string message)
        {
            m_Application.SetStatusMessageWithEvents(message);
        }

        /// <summary>
        /// Creates a view of the given type for a library, project and scenario.
        /// </summary>
        public PelbeRexView CreatePelbeRexView(Type viewType, Library library, Project project, Scenario scenario)
        {
            PelbeRexView view = (PelbeRexView)Activator.CreateInstance(viewType);

            view.InitType(this, library, project, scenario);
            view.InitializeView();

            return view;
        }

        /// <summary>
        /// Creates a view of the given type for a project.
        /// </summary>
        public PelbeRexView CreatePelbeRexView(Type viewType, Project project)
        {
            return this.CreatePelbeRexView(viewType, project.Library, project, null);
        }

        /// <summary>
        /// Creates the view that a data feed's package names for it; the caller loads the data
        /// feed into it. A data feed without a view class gets the multi-row view.
        /// </summary>
        /// <param name="dataFeed">The data feed</param>
        /// <param name="controllingScenario">The scenario whose selection controls the view</param>
        public DataFeedView CreateDataFeedView(DataFeed dataFeed, Scenario controllingScenario)
        {
            DataFeedView view;
            DataFeedMetaData meta = dataFeed.MetaData;

            if (meta.ViewClassName == null)
            {
                view = new MultiRowDataFeedView();
            }
            else
            {
                view = (DataFeedView)CreateViewInstance(meta.ViewClassAssembly, meta.ViewClassName);
            }

            view.InitType(this, dataFeed.Library, dataFeed.Project, dataFeed.Scenario);
            view.SetControllingScenario(controllingScenario);
            view.InitializeView();

            return view;
        }

        /// <summary>
        /// Creates the view for a transformer from the view class its package names.
        /// </summary>
        public TransformerView CreateTransformerView(Transformer transformer)
        {
            TransformerMetaData meta = transformer.MetaData;

            if (meta.ViewClassName == null)
            {
                return null;
            }

            TransformerView view = (TransformerView)CreateViewInstance(meta.ViewClassAssembly, meta.ViewClassName);

            view.InitType(this, transformer.Library, transformer.Project, transformer.Scenario);
            view.InitializeView();
            view.LoadTransformer(transformer);

            return view;
        }

        /// <summary>
        /// Creates a multi-row view for project-scoped data.
        /// </summary>
        public MultiRowDataFeedView CreateMultiRowDataFeedView(Project project)
        {
            MultiRowDataFeedView view = new MultiRowDataFeedView();

            view.InitType(this, project.Library, project, null);
            view.InitializeView();

            return view;
        }

        /// <summary>
        /// Creates a multi-row view for scenario-scoped data.
        /// </summary>
        public MultiRowDataFeedView CreateMultiRowDataFeedView(Scenario scenario, Scenario controllingScenario)
        {
            MultiRowDataFeedView view = new MultiRowDataFeedView();

            view.InitType(this, scenario.Library, scenario.Project, scenario);
            view.SetControllingScenario(controllingScenario);
            view.InitializeView();

            return view;
        }

        /// <summary>
        /// Makes a backup copy of a library file before it is updated.
        /// </summary>
        internal string CreateUpdateBackup(string fileName, string extraMessage)
        {
            return Library.CreateUpdateBackup(fileName, extraMessage);
        }

        /// <summary>
        /// Raises the ModelRunStarted event.
        /// </summary>
        internal void OnModelRunStarted()
        {
            ModelRunStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the ModelRunCompleted event.
        /// </summary>
        internal void OnModelRunCompleted()
        {
            ModelRunCompleted?.Invoke(this, EventArgs.Empty);
        }

        private static object CreateViewInstance(string assemblyName, string className)
        {
            // The view classes of this library are found here even when the package names a
            // different assembly file for them.
            Type t = typeof(WinFormSession).Assembly.GetType(className);

            if (t != null)
            {
                return Activator.CreateInstance(t, true);
            }

            return Activator.CreateInstance(assemblyName, className).Unwrap();
        }
    }
}
