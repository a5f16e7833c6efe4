using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Interface describing a Windows Forms based client application
    /// </summary>
    /// <remarks>
    /// This interface formalizes a number of the PelbeRex client features that are 
    /// currently specific to the PelbeRex Studio Windows Forms based client.
    /// </remarks>
    public interface IWinFormApplication
    {
        /// <summary>
        /// Add a new view to the application
        /// </summary>
        /// <param name="view">View to be added to the application</param>
        /// <param name="title">Title for the application window</param>
        /// <param name="tag">User defined value identifying the view</param>
        void HostView(
            PelbeRexView view,
            string title,
            object tag
        );

        /// <summary>
        /// Add a new view to the application
        /// </summary>
        /// <param name="view">View to be added to the application</param>
        /// <param name="title">Title for the application window</param>
        /// <param name="width">Width in pixels</param>
        /// <param name="height">Height in pixels</param>
        /// <param name="tag">User defined value identifying the view</param>
        void HostView(
            PelbeRexView view,
            string title,
            int width,
            int height,
            object tag
        );

        /// <summary>
        /// Add a new view to the application
        /// </summary>
        /// <param name="view">View to be added to the application</param>
        /// <param name="title">Title for the application window</param>
        /// <param name="position">Form position</param>
        /// <param name="width">Width in pixels</param>
        /// <param name="height">Height in pixels</param>
        /// <param name="tag">User defined value identifying the view</param>
        void HostView(
            PelbeRexView view,
            string title,
            Point position,
            int width,
            int height,
            object tag
        );

        /// <summary>
        /// Add a new view to the application
        /// </summary>
        /// <param name="view">View to be added to the application</param>
        /// <param name="title">Title for the application window</param>
        /// <param name="position">Form position</param>
        /// <param name="width">Width in pixels</param>
        /// <param name="height">Height in pixels</param>
        /// <param name="tag">User defined value identifying the view</param>
        void HostView(
            PelbeRexView view,
            string title,
            FormStartPosition position,
            int width,
            int height,
            object tag
        );

        /// <summary>
        /// Get a reference to a specific application view window.
        /// </summary>
        /// <param name="tag">User defined value identifying the view</param>
        /// <returns>Reference to the View.</returns>     
        PelbeRexView GetView(object tag);

        /// <summary>
        /// Activate a specific application view window
        /// </summary>
        /// <param name="tag">User defined value identifying the view</param>
        void ActivateView(object tag);

        /// <summary>
        /// Close a specific application view window
        /// </summary>
        /// <param name="tag">User defined value identifying the view</param>
        void CloseView(object tag);

        /// <summary>
        /// Set the title of the application view window
        /// </summary>
        /// <param name="tag">User defined value identifying the view</param>
        /// <param name="title">New title</param>
        void SetViewTitle(object tag, string title);

        /// <summary>
        /// Set the application status message
        /// </summary>
        /// <param name="message">String to display.</param>
        /// <remarks>
        /// The message string is displayed on the application status bar
        /// </remarks>
        void SetStatusMessage(string message);

        /// <summary>
        /// Set the application status message
        /// </summary>
        /// <param name="message">String to display that can include
        /// C# formatting commands.</param>
        /// <param name="args">Parameter values to substitute in the message</param>
        /// <remarks>
        /// The message string is displayed on the application status bar.  The
        /// message string can include C# formatting commands, and the formatting
        /// value parameters are specified in the args array.
        /// </remarks>
        void SetStatusMessage(string message, params object[] args);

        /// <summary>
        /// Set the application status message and doevents
        /// </summary>
        /// <param name="message">String to display.</param>
        /// <remarks>
        /// The message string is displayed on the application status bar. DoEvents is called
        /// to ensure that the message text is immediately displayed on the UI.
        /// </remarks>
        void SetStatusMessageWithEvents(string message);

        /// <summary>
        /// Set the application status message and doevents
        /// </summary>
        /// <param name="message">String to display that can include
        /// C# formatting commands.</param>
        /// <param name="args">Parameter values to substitute in the message</param>
        /// <remarks>
        /// The message string is displayed on the application status bar. DoEvents is called
        /// to ensure that the message text is immediately displayed on the UI.  The
        /// message string can include C# formatting commands, and the formatting
        /// value parameters are specified in the args array.
        /// </remarks>
        void SetStatusMessageWithEvents(string message, params object[] args);

        /// <summary>
        /// Start the application progress indicator
        /// </summary>
        /// <param name="totalTasks">Total number of steps</param>
        void StartProgressIndicator(int totalTasks);

        /// <summary>
        /// Step the application progress indicator
        /// </summary>
        void StepProgressIndicator();

        /// <summary>
        /// Complete the application progress indicator
        /// </summary>
        void CompleteProgressIndicator();

        /// <summary>
        /// Get the current library folder used for the Open dialog
        /// </summary>
        string GetCurrentLibraryFolder();

        /// <summary>
        /// Set the current library folder used for the Open dialog
        /// </summary>
        /// <param name="folderName">Folder name</param>
        void SetCurrentLibraryFolder(string folderName);

        /// <summary>
        /// Get the current add package folder used for the Add Package dialog
        /// </summary>
        string GetCurrentAddPackageFolder();

        /// <summary>
        /// Set the current add package folder used for the Add Package dialog
        /// </summary>
        /// <param name="folderName">Folder name</param>
        void SetCurrentAddPackageFolder(string folderName);

        /// <summary>
        /// Get the current provider name for the Add Digest dialog
        /// </summary>
        string GetCurrentDataProvider();

        /// <summary>
        /// Set the current provider name for the Add Digest dialog
        /// </summary>
        /// <param name="providerName">Provider Name</param>
        void SetCurrentDataProvider(string providerName);

        /// <summary>
        /// Get the bounds of the application area
        /// </summary>
        Rectangle GetWorkspaceBounds();

        /// <summary>
        /// Show the project explorer
        /// </summary>
        /// <param name="project">Project to show</param>
        /// <param name="dataSheetName">Current data sheet to display</param>
        void ShowProjectExplorer(Project project, string dataSheetName);

        /// <summary>
        /// Begin hour glass mode
        /// </summary>
        void BeginHourGlass();

        /// <summary>
        /// End hour glass mode
        /// </summary>
        void EndHourGlass();
    }
}
