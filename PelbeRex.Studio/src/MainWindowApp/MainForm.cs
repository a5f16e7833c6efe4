/*
 * Implements the application's main window. The constructor builds command trees for the menus and
 * the toolbar, renders the strips from them and hooks every leaf command so that form validation
 * can cancel it. Idle-time passes then keep enabled states and focus highlights current. Edit and
 * most scenario commands are not handled here; they are routed by name to whichever hosted view
 * has focus, with the explorer pane checked before the tab area. One library per window is held in
 * m_Library, and opening another file while one is open starts a new process. Opening a library
 * first goes through version checks, installs of missing packages and package updates, and only
 * then shows the explorer. Views live in a single closable tab control or in detached forms, both
 * found by tag. Status text, progress and hourglass calls made through IWinFormApplication are
 * marshalled onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AboutDialog;
using App.CondaSettings;
using App.Publishing;
using ClosableTabs;
using DeselectAllMenu;
using DetachWindow;
using IconMenus;
using Settings;
using LibraryObjectMenu;
using LocalPackages;
using MenuItems;
using MultiProcessingUI;
using NewLibraryFromTemplate;
using LibraryUpdates;
using LibraryFiles;
using RemoveAllMenu;
using ScenarioMenu;
using SelectAllMenu;
using SplitContainers;
using Studio.Ui.Events;
using Studio.Ui.MenuTheme;
using Studio.Ui.Tabs;
using PelbeRex.Analytics;
using PelbeRex.Analytics.Events;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Core.Forms.Auth;
using PelbeRex.Process;
using PelbeRex.Process.Auth;
using PelbeRex.Studio.Properties;
using PelbeRex.Apex.Forms;
using FindScenarioDialog;
using NativeMethods = PelbeRex.Core.Forms.NativeMethods;
using TaskStatus = System.Threading.Tasks.TaskStatus;
using ToolStripItems;
using ToolStripRendering;
using ViewHosting;

namespace MainWindowApp
{
    #region Classes

    /// <summary>
    /// The PelbeRex Studio Main Form class.
    /// </summary>
    internal class MainForm
        : Form, IWinFormApplication
    {
        /// <summary>
        /// The single library open in this window. It is null until OpenLibrary succeeds, and
        /// RefreshLibrary replaces it with a newly opened instance. Most update handlers disable
        /// their command while it is null, and handlers such as OnExecuteSave dereference it
        /// directly, relying on that disabled state.
        /// </summary>
        private Library m_Library;
        private WinFormSession m_Session;
        /// <summary>
        /// Created once by ShowSessionExplorer. Its LibraryExplorer supplies the selection that the
        /// library commands, Compact and Save As read.
        /// </summary>
        private SessionExplorer m_SessionExplorer;
        /// <summary>
        /// Wraps the session explorer in the split container's left panel. It is null until
        /// ShowSessionExplorer runs, which is why OnApplicationIdle and RouteCommandToView test it
        /// before use.
        /// </summary>
        private ViewContainer m_ExplorerContainer;
        private System.ComponentModel.IContainer components;
        private StatusStrip StatusStripMain;
        private ToolStripProgressBar ProgressBarStatus;
        private ToolStripStatusLabel StatusLabelMessage;
        private Panel PanelApplicationBackground;
        private Panel PanelMainClientArea;
        private FlatSplitContainer SplitContainerMain;
        private ToolStrip ToolStripMain;
        private MenuStrip MenuStripMain;
        /// <summary>
        /// Hourglass held open between external BeginHourGlass and EndHourGlass calls. It is
        /// separate from the short-lived hourglasses that methods here create in using blocks.
        /// </summary>
        private HourGlass m_HourGlass;
        /// <summary>
        /// Set at the end of the first InitializeProfileButton call so that later sign-in events do
        /// not rebuild the profile item or start another image fetch.
        /// </summary>
        private bool m_ProfileButtonInitialized;
        /// <summary>
        /// True from the start of PublishAsync until one of its exits clears it. CanPublish reads
        /// it, so the Publish menu item and toolbar button stay disabled during a publish.
        /// </summary>
        private bool m_IsPublishing;
        /// <summary>
        /// Toolbar drop-down listing result scenarios, created by InitializeResultsDropDown and
        /// rebuilt by RefreshResultsDropDown whenever a results collection changes.
        /// </summary>
        private ToolStripDropDownButton m_ResultsDropDown;
        private MultiProcessingControl m_MultiProcessingControl;
        /// <summary>
        /// Toolbar host that places the job count control between the toolbar buttons. It is
        /// inserted by index after the Cancel All Runs button.
        /// </summary>
        private ToolStripControlHost m_MultiProcessingHost;
        /// <summary>
        /// Raised by RefreshMultiprocessingControl while it writes the combo. During that time the
        /// change handlers do not record a user edit and the Validating handler returns without
        /// checking.
        /// </summary>
        private bool m_SettingMultiprocessingText;
        /// <summary>
        /// Records that the user has changed the job count combo. Validating only checks the text
        /// while this is set, and OnMultiprocessingLostFocus clears it when it accepts the value.
        /// </summary>
        private bool m_MultiprocessingTextChanged;

        #region Native Methods

        /// <summary>
        /// Desktop Window Manager entry point that SetTitleBarColor uses to set an attribute on
        /// this form's window handle. It returns an HRESULT-style int, which the caller ignores.
        /// </summary>
        [DllImport("dwmapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int attributeValue, int attributeSize);

        #endregion

        #region Command Routing

        /// <summary>
        /// Shared execute handler for every Edit item, most Scenario items and most toolbar
        /// buttons. The work is done by the focused view's command of the same name, found by
        /// RouteCommandToView, and nothing happens here when no view accepts it.
        /// </summary>
        private void OnExecuteRoutedCommand(Command cmd)
        {
            RouteCommandToView(cmd, true);
        }

        /// <summary>
        /// Starts the command as disabled, so the item stays off unless RouteCommandToControls
        /// finds a focused view whose matching command enables itself. In that case the enabled and
        /// checked state are copied back onto this command.
        /// </summary>
        private void OnUpdateRoutedCommand(Command cmd)
        {
            cmd.IsEnabled = false;
            RouteCommandToView(cmd, false);
        }

        /// <summary>
        /// Searches only the area that held focus at the last idle pass, as recorded by
        /// OnApplicationIdle: the explorer pane first, then the tab control. It returns false for a
        /// command without a name, or when neither area is highlighted, which leaves the command
        /// disabled.
        /// </summary>
        private bool RouteCommandToView(Command cmd, bool execute)
        {
            if (cmd.Name == null)
            {
                return false;
            }

            if (m_ExplorerContainer != null && m_ExplorerContainer.IsHighlighted())
            {
                return RouteCommandToControls(cmd, m_SessionExplorer.Controls, execute);
            }

            if (SplitContainerMain.Panel2.Controls.Count > 0)
            {
                // Panel2 holds at most one control, the tab control added by
                // GetOrCreateTabControl, so index 0 is that control whenever the count is above
                // zero.
                ClosableTabControl tabControl = (ClosableTabControl)SplitContainerMain.Panel2.Controls[0];

                if (tabControl.IsHighlighted)
                {
                    return RouteCommandToControls(cmd, tabControl.Controls, execute);
                }
            }

            return false;
        }

        /// <summary>
        /// There are two passes. The first looks only at this level for a focused PelbeRexView
        /// that accepts the command. Only after that does the second pass recurse into children,
        /// depth first. A focused view near the top therefore wins over one nested deeper, and the
        /// first match ends the search.
        /// </summary>
        private static bool RouteCommandToControls(Command cmd, Control.ControlCollection controls, bool execute)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                Control control = controls[i];
                PelbeRexView view = control as PelbeRexView;

                if (view != null && control.ContainsFocus)
                {
                    // Looks up the view's own command with the same name. A view that lacks it
                    // yields null, which UpdateRoutedCommand treats as not accepting the command,
                    // and the loop moves on to the next sibling.
                    Command viewCommand = Command.FindCommand(cmd.Name, view.Commands);

                    // The view's command is updated before it is executed as well, so a keyboard
                    // shortcut or toolbar click cannot run a command that the view currently
                    // disables.
                    if (UpdateRoutedCommand(viewCommand))
                    {
                        if (execute)
                        {
                            ExecuteRoutedCommand(viewCommand);
                        }
                        else
                        {
                            // Update pass: the main menu or toolbar command takes over the view
                            // command's enabled and checked state, which the strip then displays.
                            cmd.IsEnabled = true;
                            cmd.IsChecked = viewCommand.IsChecked;
                        }

                        return true;
                    }
                }
            }

            for (int i = 0; i < controls.Count; i++)
            {
                Control child = controls[i];

                if (child.HasChildren && RouteCommandToControls(cmd, child.Controls, execute))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// IsRouted is raised only around OnExecute and lowered right after, so it reads true only
        /// while the view's handler runs. An exception thrown from the handler would leave it
        /// raised, since there is no finally block.
        /// </summary>
        private static void ExecuteRoutedCommand(Command cmd)
        {
            cmd.IsRouted = true;
            cmd.OnExecute();
            cmd.IsRouted = false;
        }

        /// <summary>
        /// Resets the view command to disabled, unchecked and visible before its own update handler
        /// runs, so the result reflects only what that handler sets. A null command, meaning the
        /// view has no such command, yields false.
        /// </summary>
        private static bool UpdateRoutedCommand(Command cmd)
        {
            if (cmd != null)
            {
                cmd.IsEnabled = false;
                cmd.IsChecked = false;
                cmd.IsVisible = true;
                cmd.IsRouted = true;
                cmd.OnUpdate();
                cmd.IsRouted = false;

                return cmd.IsEnabled;
            }

            return false;
        }

        /// <summary>
        /// These four commands act on the window itself (open, save, exit, find), so OnKeyDown runs
        /// them through UpdateCommand and executes them directly instead of routing them to a
        /// focused view.
        /// </summary>
        private static bool IsApplicationCommand(Command cmd)
        {
            if (cmd.Name == "ssim_open_library" ||
                cmd.Name == "ssim_save_all" ||
                cmd.Name == "ssim_exit" ||
                cmd.Name == "ssim_find")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same reset-then-update sequence as UpdateRoutedCommand, but without IsRouted, for
        /// commands that this form handles itself. It returns the enabled state that the update
        /// handler left.
        /// </summary>
        private static bool UpdateCommand(Command cmd)
        {
            cmd.IsEnabled = false;
            cmd.IsChecked = false;
            cmd.IsVisible = true;
            cmd.OnUpdate();

            return cmd.IsEnabled;
        }

        #endregion

        /// <summary>
        /// Top-level menus (File, Edit, Scenario, Window, Help and the hidden profile item).
        /// InitializeMainMenu renders them, and OnKeyDown searches them for shortcut keys.
        /// </summary>
        private readonly CommandCollection m_MenuCommands = new CommandCollection();

        /// <summary>
        /// Toolbar commands are separate Command instances from the menu ones even when the names
        /// match, such as ssim_save_all, so each strip updates its own items.
        /// </summary>
        private readonly CommandCollection m_ToolbarCommands = new CommandCollection();
        /// <summary>
        /// Forms currently showing views detached from the tab control. Entries are added by
        /// DetachTab and removed in OnDetachedFormClosed, and lookups by tag search this list after
        /// the tab control.
        /// </summary>
        private readonly List<DetachForm> m_DetachedForms = new List<DetachForm>();

        /// <summary>
        /// The trailing spaces are part of the displayed text and widen the first Edit item; the
        /// two New strings below do the same for the File and Scenario menus.
        /// </summary>
        private readonly string m_CutMenuText = "Cut                                        ";

        private readonly string m_NewMenuText = "New                                                  ";

        private readonly string m_NewEllipsisMenuText = "New...                                               ";

        #region Class Constructor: MainForm

        /// <summary>
        /// The MainForm class constructor.
        /// </summary>
        public MainForm()
            : base()
        {
            // The controls created by InitializeComponent must exist first, because every later
            // step here configures or fills them.
            InitializeComponent();

            CoreShared.SetCustomSystemEnvironment();

            // m_Session is read by most update handlers through IsPipelineActive, so it has to
            // exist before the first idle pass updates the toolbar.
            InitializeSession();
            // Command trees are built before InitializeMainMenu and InitializeToolbar render them.
            // HookCommandExecution walks both collections, so all three calls must follow these
            // Create calls, and a command added after hooking would run without validation.
            CreateFileMenu();
            CreateEditMenu();
            CreateScenarioMenu();
            CreateWindowMenu();
            CreateHelpMenu();
            CreateProfileButton();
            CreateToolbarCommands();

            InitializeLookAndFeel();
            InitializeStatusBar();
            // InitializeToolbar inserts the job count control and the results drop-down next to
            // named toolbar buttons and right-aligns the last button, so it depends on the order
            // set in CreateToolbarCommands.
            InitializeToolbar();

            InitializeMainMenu();

            HookCommandExecution();
            InitializeWindowState();

            // Hook into the application-wide model run events

            m_Session.ModelRunStarted += OnModelRunStarted;
            // Run start and completion restyle the status bar and lock or restore the job count
            // control; see OnModelRunStarted and OnModelRunCompleted.
            m_Session.ModelRunCompleted += OnModelRunCompleted;

            // Hook into the application-wide sign-in event

            AuthState.AddSigninHandler(OnSignIn);
            // Each sign-in also reconfigures analytics, in addition to setting up the profile item
            // through OnSignIn.
            AuthState.AddSigninHandler(AnalyticsManager.Configure);

            // Hook into the application-wide Idle event

            System.Windows.Forms.Application.Idle += OnApplicationIdle;

            // Turn keypress event previewing on

            KeyPreview = true;

            // Start the application as transparent

            Opacity = 0;

            // If the Analytics Session Uuid was already set via command line,
            // then we know the previous Studio launch was the result of an update.
            // In this case we do not want to log ApplicationStart analytics.

            if (!AnalyticsManager.AnalyticsSessionUuidSetFromCommandLine)
            {
                AnalyticsManager.WriteEventToLog(new ApplicationStart(PelbeRex.Analytics.Events.ApplicationType.STUDIO));
            }
        }

        #endregion

        /// <summary>
        /// This method is called when the application's main window 
        /// handle has been created.
        /// </summary>
        /// <param name="e" type="System.EventArgs">
        ///     <para>
        ///         The event arguments associated with this event.
        ///     </para>
        /// </param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The base call runs first. This override runs whenever a handle is created, so the
            // caption color is set again if the window handle is recreated.
            base.OnHandleCreated(e);

            SetTitleBarColor();
        }

        /// <summary>
        /// Called when the form is first shown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // The form has been fully transparent since construction and becomes visible only
            // here, before the sign-in and license dialogs appear over it.
            Opacity = 100;

            Shared.TryAuth0SignIn(m_Session, "Signing in to PelbeRex using your modelhub.example credentials. Please wait...");

            // License checks run in order. An account license is tried first, then a legacy
            // license file, and a valid legacy file is reported to AuthState as a legacy sign-in.
            bool isLicensed = Shared.TestForValidAuthLicense(this);

            if (!isLicensed)
            {
                isLicensed = Shared.TestForValidLegacyLicense();

                if (isLicensed)
                {
                    AuthState.OnSignInWithLegacyLicenseFile();
                }
            }

            // Still unlicensed, so the landing form decides. Closing it without a successful
            // sign-in closes the main window, and so does signing in to an account whose license
            // then fails the account check again.
            if (!isLicensed)
            {
                if (!ShowLandingForm())
                {
                    Close();
                    return;
                }

                if (AuthState.IsAuthenticated() && !Shared.TestForValidAuthLicense(this))
                {
                    Close();
                    return;
                }
            }

            // Reached only with a valid license, or after a landing-form outcome that did not
            // close the window.
            Shared.ShowLegacyLicenseExpiringWarningIfApplicable(this);

            // The starting job count is the license's parallel job limit capped at 32, the largest
            // entry in the combo: a limit of 64 shows 32 and a limit of 4 shows 4. This write
            // happens without the guard flag, so the change handlers record it as an edit.
            m_MultiProcessingControl.MultiprocessingCombo().Text =
                Math.Min(AuthState.GetLicenseMaxAuthorizedParallelJobs(), 32).ToString();

            // A library path supplied at startup is opened in this window. A path whose file does
            // not exist is reported and nothing is opened.
            string startupFileName = LibraryFileFactory.GetStartupFileName();

            if (startupFileName != null)
            {
                if (!File.Exists(startupFileName))
                {
                    CoreFormsShared.ErrorMessageBox(Resources.PgDwzEmt2f(), startupFileName);
                    return;
                }

                // No library is open yet at this point, so OpenLibrary loads the file into this
                // window and the analytics flag has no effect.
                OpenLibrary(startupFileName, false);
            }
        }

        /// <summary>
        /// Called when the form is closing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // If the close is already cancelled on entry, nothing is prompted and nothing is shut
            // down.
            if (e.Cancel)
            {
                return;
            }

            // With no library open there is nothing to save. The heartbeat timer and the analytics
            // session end, and the method returns before the base call.
            if (m_Library == null)
            {
                AuthState.StopHeartbeatTimer();
                AnalyticsManager.EndAnalyticsSession();
                return;
            }

            // Closing is refused while a model run pipeline is active, and the user is told why.
            if (m_Session.IsPipelineActive)
            {
                CoreFormsShared.InformationMessageBox(Resources.fUSNU2IS8X());
                e.Cancel = true;
                return;
            }

            // Yes saves, No reverts and Cancel keeps the window open. The result of SaveOrRevert
            // is not checked, so a save or revert that fails and is reported still lets the close
            // continue.
            if (m_Library.HasChanges())
            {
                DialogResult result = CoreFormsShared.ApplicationMessageBox(
                    "Save changes to the library '{0}'?", MessageBoxButtons.YesNoCancel, m_Library.Name);

                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                if (result == DialogResult.No)
                {
                    SaveOrRevert(SaveAction.Revert);
                }
                else
                {
                    SaveOrRevert(SaveAction.Save);
                }
            }

            // The heartbeat and analytics session end on every path that lets the window close.
            AuthState.StopHeartbeatTimer();
            AnalyticsManager.EndAnalyticsSession();

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Keeps keyboard focus in the multiprocessing combo when Tab or Enter
        /// is pressed while it holds an invalid value.
        /// </summary>
        /// <param name="msg">
        ///     The win32 event message that was received.
        /// </param>
        /// <param name="keyData">
        ///     The key that was pressed.
        /// </param>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true consumes the key, so Tab or Enter cannot move focus away from a job
            // count that fails validation. Other keys, other controls and valid values go to the
            // base handling.
            if (keyData == Keys.Tab || keyData == Keys.Return)
            {
                if (ActiveControl == m_MultiProcessingControl)
                {
                    if (!m_MultiProcessingControl.ValidateChildren())
                    {
                        m_MultiProcessingControl.MultiprocessingCombo().Focus();
                        return true;
                    }
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Called when a key is pressed.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The pressed key with its modifiers is matched against the shortcut keys in the menu
            // tree; for example, Ctrl+S finds ssim_save_all.
            Command command = Command.FindCommand(e.KeyCode | e.Modifiers, m_MenuCommands);

            if (command != null)
            {
                bool updateUI = false;

                // Application commands run their own update handler and execute directly. All
                // other commands are enabled only if a focused view accepts them, as in the menu
                // update pass.
                if (IsApplicationCommand(command))
                {
                    if (UpdateCommand(command))
                    {
                        // BeginInvoke queues the execution on the message loop, so the command
                        // runs after this key event has finished rather than inside it.
                        BeginInvoke(new CommandInvokeHandler(InvokeCommand), command, false);
                        updateUI = true;
                    }
                }
                else
                {
                    command.IsEnabled = false;
                    RouteCommandToView(command, false);

                    if (command.IsEnabled)
                    {
                        // true makes InvokeCommand route the command again when it runs, so the
                        // view that is focused at that moment receives it.
                        BeginInvoke(new CommandInvokeHandler(InvokeCommand), command, true);
                        updateUI = true;
                    }
                }

                // The key is marked handled and its key press suppressed only when a command will
                // run, so shortcuts that are disabled still reach the focused control.
                if (updateUI)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Sets the title bar color to match the UI.
        /// </summary>
        private void SetTitleBarColor()
        {
            // The color is passed by reference together with its size in bytes, which is 4 for an
            // int, as the native signature requires.
            int captionColor = 0x00F3F3F3;
            DwmSetWindowAttribute(Handle, 35, ref captionColor, Marshal.SizeOf(captionColor));
        }

        /// <summary>
        /// Runs each time the message queue empties. It refreshes toolbar button states from their
        /// update handlers and records which area holds focus, which RouteCommandToView reads
        /// later, so routing reflects focus at the last idle pass rather than at the moment of a
        /// click.
        /// </summary>
        private void OnApplicationIdle(object sender, EventArgs e)
        {
            Command.UpdateToolStrip(ToolStripMain);

            if (m_ExplorerContainer != null)
            {
                m_ExplorerContainer.SetIsHighlighted(m_ExplorerContainer.ContainsFocus);

                // The tab highlight is updated only once the explorer container exists, that is,
                // after a library has been opened.
                ClosableTabControl tabControl = GetTabControl();

                if (tabControl != null)
                {
                    tabControl.IsHighlighted = tabControl.ContainsFocus;
                }
            }
        }

        private void OnModelRunStarted(object sender, EventArgs e)
        {
            // Disables the job count controls for the length of the run; OnModelRunCompleted
            // restores the combo from the library's setting.
            DisableMultiprocessingControls();
            StatusLabelMessage.ForeColor = System.Drawing.Color.White;
            StatusStripMain.BackColor = ThemeColors2.StatusBarRunningBackground;
        }

        private void OnModelRunCompleted(object sender, EventArgs e)
        {
            // Multi-banding runs before the controls are restored and the status text is reset, so
            // its own status message is visible while it works.
            ApplyMultiBanding();
            RestoreMultiprocessingControls();
            StatusLabelMessage.ForeColor = System.Drawing.Color.Black;
            StatusStripMain.BackColor = ThemeColors2.StatusBarIdleBackground;
            ((IWinFormApplication)this).SetStatusMessage(string.Empty);
        }

        /// <summary>
        /// Fills the right panel's clip area with the application background, then draws a border
        /// around the tab area when a tab control is present.
        /// </summary>
        private void OnPanel2Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(CoreFormsConstants.COLOR_APPLICATION_BACKGROUND))
            {
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
            }

            if (SplitContainerMain.Panel2.Controls.Count > 0)
            {
                // The border is computed from the full client rectangle, not the clip rectangle,
                // so a partial repaint draws the same lines.
                Rectangle r = SplitContainerMain.Panel2.ClientRectangle;
                Padding p = SplitContainerMain.Panel2.Padding;

                ClosableTabControl tabControl = (ClosableTabControl)SplitContainerMain.Panel2.Controls[0];

                // The left border sits one pixel inside the panel's left padding. With padding 2
                // and a panel starting at x 0, the line is drawn at x 1.
                int x1 = r.X + p.Left - 1;
                int y1 = r.Y;
                // x2 and y2 are the last pixel column and row inside the panel; for example, an
                // 800 by 600 client area at the origin gives 799 and 599.
                int x2 = r.Right - 1;
                int y2 = r.Bottom - 1;

                using (Pen pen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
                {
                    // Three edges are drawn: left, bottom and right. The top is left open.
                    e.Graphics.DrawLine(pen, x1, y1, x1, y2);
                    e.Graphics.DrawLine(pen, x1, y2, x2, y2);
                    // The right edge starts below the tab header row, offset by the tab item
                    // height, so it does not cross the tab strip.
                    e.Graphics.DrawLine(pen, x2, y1 + tabControl.ItemSize.Height, x2, y2);
                }
            }
        }

        #region Initialize

        /// <summary>
        /// Initialize the WinForm session.
        /// </summary>
        private void InitializeSession()
        {
            m_Session = new WinFormSession(this, this);
        }

        /// <summary>
        /// Initialize the look and feel of the form
        /// </summary>
        private void InitializeLookAndFeel()
        {
            // Theme colors and paddings replace the values set in InitializeComponent. The
            // explorer panel starts collapsed, and ShowSessionExplorer opens it once a library is
            // loaded.
            this.BackColor = ThemeColors2.WindowBackground;

            // PanelApplicationBackground
            // ------------------------------
            PanelApplicationBackground.BackColor = ThemeColors2.WindowBackground;
            PanelApplicationBackground.Padding = new Padding(6, 4, 6, 0);

            // PanelMainClientArea
            // ------------------------------
            PanelMainClientArea.BackColor = ThemeColors2.WindowBackground;
            PanelMainClientArea.Padding = new Padding(0, 8, 0, 6);

            // SplitContainerMain
            // ------------------------------
            SplitContainerMain.Panel1Collapsed = true;
            SplitContainerMain.Panel1.Padding = new Padding(0, 0, 3, 0);
            SplitContainerMain.Panel2.Padding = new Padding(2, 0, 1, 1);
            // Invalidating every child after a splitter move repaints the border drawn by
            // OnPanel2Paint at its new position.
            SplitContainerMain.SplitterMoved += OnSplitterMoved;
            SplitContainerMain.Panel2.Paint += OnPanel2Paint;
        }

        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            this.Invalidate(true);
        }

        /// <summary>
        /// Initialize the Main Menu of the form.
        /// </summary>
        private void InitializeMainMenu()
        {
            // Menu items are created from m_MenuCommands here, so HookFileMenu and HookWindowMenu
            // can only find their items after this call.
            Command.FillToolStrip(MenuStripMain, m_MenuCommands);
            HookFileMenu();
            HookWindowMenu();
            // The themed renderer and zero padding replace the InitializeComponent look, and
            // images are scaled to 16 pixels instead of the 20 set there.
            MenuStripMain.Renderer = new ThemedMenuStripRenderer();
            MenuStripMain.Padding = new Padding(0);
            MenuStripMain.ImageScalingSize = new System.Drawing.Size(16, 16);
        }

        /// <summary>
        /// Initialize the Status Bar of the form.
        /// </summary>
        private void InitializeStatusBar()
        {
            // The status bar starts in idle colors with the progress bar hidden. OnModelRunStarted
            // and OnModelRunCompleted switch between the idle and running colors.
            StatusStripMain.BackColor = ThemeColors2.StatusBarIdleBackground;
            ProgressBarStatus.Visible = false;
            StatusLabelMessage.Text = "Ready";
            StatusLabelMessage.ForeColor = System.Drawing.Color.Black;

            // Replaces the 20-pixel image scaling size set in InitializeComponent.
            StatusStripMain.ImageScalingSize = new System.Drawing.Size(16, 16);
        }

        #endregion

        #region Library Operations

        internal Library GetLibrary()
        {
            if (m_Library == null)
            {
                return null;
            }

            return m_Library;
        }

        /// <summary>
        /// The recent list is loaded, updated and saved on every call rather than kept in a field,
        /// so the stored list changes immediately.
        /// </summary>
        private void AddToRecentLibraries(string fileName)
        {
            RecentLibraries recent = new RecentLibraries();
            recent.AddFile(fileName);
            recent.SaveList();
        }

        /// <summary>
        /// Requires ShowSessionExplorer to have run, because m_ExplorerContainer is used without a
        /// null check. Setting the highlight at once lets routed commands target the explorer
        /// before the next idle pass.
        /// </summary>
        internal void FocusExplorer()
        {
            m_ExplorerContainer.SetIsHighlighted(true);

            m_ExplorerContainer.HostedView().Focus();
        }

        #endregion

        #region Library Explorer Operations

        /// <summary>
        /// Returns the Library Explorer control.
        /// </summary>
        /// <returns></returns>
        internal LibraryExplorer GetLibraryExplorer()
        {
            // Null until a library has been opened and the session explorer created; the command
            // update handlers disable themselves on that null.
            if (m_SessionExplorer != null)
            {
                return m_SessionExplorer.LibraryExplorer;
            }

            return null;
        }

        /// <summary>
        /// Called from OpenLibrary when this window loads its library. LockWindowUpdate suppresses
        /// redrawing of the form while the explorer is added and the panel expanded, and the
        /// finally block unlocks it even if creation throws.
        /// </summary>
        internal void ShowSessionExplorer()
        {
            try
            {
                NativeMethods.LockWindowUpdate(this.Handle);

                m_SessionExplorer = new SessionExplorer(m_Session);

                m_ExplorerContainer = new ViewContainer("Explorer", m_SessionExplorer);
                SplitContainerMain.Panel1.Controls.Add(m_ExplorerContainer);
                SplitContainerMain.Panel1Collapsed = false;

                // Positions the splitter through the shared helper with the value 25, then
                // restyles the container for the visible explorer.
                CoreFormsShared.SetSplitterDistance(SplitContainerMain, 25);

                SplitContainerMain.BackColor = ThemeColors2.WindowBackground;
                SplitContainerMain.SplitterWidth = 4;

                // The explorer receives the library before it is focused, so the focused view
                // already shows the tree.
                m_SessionExplorer.SetLibrary(m_Library);

                FocusExplorer();
            }
            finally
            {
                NativeMethods.LockWindowUpdate(IntPtr.Zero);
            }
        }

        /// <summary>
        /// A handler for the active project changed event of the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnActiveProjectSet(object sender, ProjectEventArgs e)
        {
            // A change of active project can change the job settings and the results shown on the
            // toolbar, so both are rebuilt.
            RefreshToolbar();
        }

        /// <summary>
        /// A handler for the project created event of the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProjectCreated(object sender, ProjectEventArgs e)
        {
            // Deferred with BeginInvoke, so the results handlers are re-attached after this event
            // returns and the new project's results collection is included.
            this.BeginInvoke(new CoreFormsShared.DelegateNoArgs(AttachResultsEvents));
        }

        private void OnResultsCollectionChanged(object sender, EventArgs e)
        {
            // Any change to a project's results list rebuilds the toolbar results drop-down.
            RefreshResultsDropDown();
        }

        private void OnMultiprocessingOptionsChanged(object sender, EventArgs e)
        {
            // Library-level multiprocessing changes are reflected in the job count combo under the
            // guard flag.
            RefreshMultiprocessingControl();
        }

        private void OnDeletingProject(object sender, ProjectEventArgs e)
        {
            // Views belonging to a project or scenario about to be deleted are closed first, so no
            // tab or detached form keeps showing it.
            CloseProjectViews(e.Project);
        }

        private void OnDeletingScenario(object sender, ScenarioEventArgs e)
        {
            CloseScenarioViews(e.Scenario);
        }

        /// <summary>
        /// Detaches first, so calling this more than once still leaves each of the three handlers
        /// subscribed a single time.
        /// </summary>
        private void AttachLibraryEvents()
        {
            if (m_Library != null)
            {
                DetachLibraryEvents();

                m_Library.ActiveProjectSet += OnActiveProjectSet;
                m_Library.ProjectCreated += OnProjectCreated;
                m_Library.MultiprocessingOptionsChanged += OnMultiprocessingOptionsChanged;
            }
        }

        /// <summary>
        /// Safe to call when the handlers are not attached, because removing a handler that is not
        /// subscribed does nothing for C# events.
        /// </summary>
        private void DetachLibraryEvents()
        {
            if (m_Library != null)
            {
                m_Library.ActiveProjectSet -= OnActiveProjectSet;
                m_Library.ProjectCreated -= OnProjectCreated;
                m_Library.MultiprocessingOptionsChanged -= OnMultiprocessingOptionsChanged;
            }
        }

        /// <summary>
        /// Detaches first so projects that already had the handler do not get a second
        /// subscription. Only the projects present now are covered, which is why OnProjectCreated
        /// calls this again. m_Library must be set.
        /// </summary>
        private void AttachResultsEvents()
        {
            DetachResultsEvents();

            foreach (Project project in m_Library.Projects)
            {
                project.Results.CollectionChanged += OnResultsCollectionChanged;
            }
        }

        private void DetachResultsEvents()
        {
            foreach (Project project in m_Library.Projects)
            {
                project.Results.CollectionChanged -= OnResultsCollectionChanged;
            }
        }

        #endregion

        #region Command Operations

        /// <summary>
        /// Library commands need an open library, no active model run and a selected node in the
        /// explorer.
        /// </summary>
        private bool CanExecuteLibraryCommand()
        {
            if (m_Library == null)
            {
                return false;
            }

            if (m_Session.IsPipelineActive)
            {
                return false;
            }

            LibraryExplorer explorer = GetLibraryExplorer();

            if (explorer == null || explorer.SelectedNode == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save As needs the library command conditions plus exactly one selected node.
        /// </summary>
        private bool IsSingleNodeSelected()
        {
            if (!CanExecuteLibraryCommand())
            {
                return false;
            }

            if (GetLibraryExplorer().SelectedNodes.Count != 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Publishing needs no publish in progress, the library command conditions and an active
        /// project.
        /// </summary>
        private bool CanPublish()
        {
            if (m_IsPublishing)
            {
                return false;
            }

            if (!CanExecuteLibraryCommand())
            {
                return false;
            }

            if (m_Library.ActiveProject == null)
            {
                return false;
            }

            return true;
        }

        private Project GetActiveProject()
        {
            if (m_Library == null)
            {
                return null;
            }

            return m_Library.ActiveProject;
        }

        private void HookCommandExecution()
        {
            HookCommands(m_MenuCommands);
            HookCommands(m_ToolbarCommands);
        }

        /// <summary>
        /// Only leaf commands get the Executing handler; commands with children are submenus and
        /// are walked recursively.
        /// </summary>
        private void HookCommands(CommandCollection commands)
        {
            foreach (Command cmd in commands)
            {
                if (cmd.Commands.Count > 0)
                {
                    HookCommands(cmd.Commands);
                }
                else
                {
                    cmd.Executing += OnCommandExecuting;
                }
            }
        }

        /// <summary>
        /// Cancelling here stops any menu or toolbar command from running while the job count or
        /// another control inside the split container fails validation.
        /// </summary>
        private void OnCommandExecuting(object sender, CommandEventArgs e)
        {
            if (!ValidateForm())
            {
                e.Cancel = true;
            }
        }

        #endregion

        #region Form Validation

        private void InitializeWindowState()
        {
            WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// An enabled job count control is validated first and gets focus back on failure.
        /// Otherwise the result is the split container's own validation of its children.
        /// </summary>
        private bool ValidateForm()
        {
            if (m_MultiProcessingControl.Enabled)
            {
                if (!m_MultiProcessingControl.ValidateChildren())
                {
                    m_MultiProcessingControl.MultiprocessingCombo().Focus();
                    return false;
                }
            }

            return SplitContainerMain.Validate(true);
        }

        /// <summary>
        /// Applies multi-banding to the result scenarios of the completed run.
        /// </summary>
        private void ApplyMultiBanding()
        {
            // Nothing happens when the library's multi-band grouping is off.
            if (MultiBandGrouping.None == Spatial.GetInternalMultiBandGrouping(m_Library))
            {
                return;
            }

            List<Scenario> resultScenarios = new List<Scenario>();

            // Collects result scenarios from every pipeline of the runner that has one and whose
            // run status is not None.
            foreach (Pipeline pipeline in m_Session.PipelineRunner.Pipelines)
            {
                if (pipeline.ResultScenario != null)
                {
                    // Only pipelines whose result scenario actually started are included.
                    // None (not started) ones are skipped.
                    if (pipeline.ResultScenario.RunStatus != RunStatus.None)
                    {
                        resultScenarios.Add(pipeline.ResultScenario);
                    }
                }
            }

            if (resultScenarios.Count == 0)
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    // Only the first result scenario is checked for multi-band datasheets. If it
                    // has none, each collected scenario gets a warning status and the library is
                    // saved so that those warnings are stored.
                    if (Spatial.GetMultiBandDataSheets(resultScenarios.First()).Count == 0)
                    {
                        foreach (Scenario scenario in resultScenarios)
                        {
                            scenario.RecordStatus(StatusType.Warning, "Multibanding is enabled but no multiband-able datasheets were found.");
                        }

                        m_Library.Save();

                        return;
                    }

                    if (resultScenarios.Count > 0 && MultiBandGrouping.None != Spatial.GetInternalMultiBandGrouping(m_Library))
                    {
                        SetStatusMessageWithEventsInternal("Multi-banding result scenarios...");

                        Spatial.ApplyMultiBanding(resultScenarios);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported but not rethrown, so OnModelRunCompleted still
                    // restores the controls and the status bar.
                    CoreFormsShared.UnhandledException(this, "Unable to apply multi-banding.", ex);
                }
            }
        }

        /// <summary>
        /// Reopens the library from disk and discards unsaved changes after confirmation. Views,
        /// the results menu and the event handlers of the old instance are torn down before that
        /// instance is disposed, then rebuilt against the new instance in reverse order.
        /// </summary>
        private void RefreshLibrary()
        {
            try
            {
                if (m_Library.HasChanges() && CoreFormsShared.ApplicationMessageBox(
                    "The specified library has changes which will be discarded. Continue?", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }

                using (new HourGlass())
                {
                    // Under the hourglass the changes are reverted first; if the revert fails, the
                    // refresh stops with the old library untouched.
                    if (m_Library.HasChanges() && !SaveOrRevert(SaveAction.Revert))
                    {
                        return;
                    }

                    // The new connection is built from the old library's connection string before
                    // m_Library is disposed below.
                    DataStoreConnection connection = new DataStoreConnection("SQLite", m_Library.Connection.ConnectionString);

                    ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.gcbNBhMnYr());

                    LibraryExplorer explorer = GetLibraryExplorer();

                    m_ResultsDropDown.DropDownItems.Clear();

                    CloseAllViews();

                    // BeginRefreshTree and EndRefreshTree bracket the swap of the explorer's
                    // library.
                    explorer.BeginRefreshTree();

                    DetachLibraryEvents();
                    DetachResultsEvents();

                    m_Library.Dispose();

                    // The session opens the library again from the same store, and the new
                    // instance replaces m_Library.
                    m_Library = Library.Open(connection, m_Session);

                    AttachLibraryEvents();
                    AttachResultsEvents();

                    m_SessionExplorer.ResetLibrary(m_Library);

                    explorer.EndRefreshTree(true);

                    RefreshToolbar();

                    ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Empty);
                }
            }
            catch (Exception e)
            {
                CoreFormsShared.UnhandledException(this, Resources.kpYA07rZkq(), e);
            }
        }

        #endregion

        #region Handle Forms Keyboard Input

        /// <summary>
        /// Deferred target of OnKeyDown. Routed commands go through RouteCommandToView again at
        /// execution time, and application commands call OnExecute directly without another update.
        /// </summary>
        private void InvokeCommand(Command cmd, bool routeToView)
        {
            if (routeToView)
            {
                RouteCommandToView(cmd, true);
            }
            else
            {
                cmd.OnExecute();
            }
        }

        /// <summary>
        /// Tooltips are suspended around file operations and resumed in the callers' finally
        /// blocks, so they come back even after a failure.
        /// </summary>
        private void SuspendToolTips()
        {
            LibraryExplorer explorer = GetLibraryExplorer();

            if (explorer != null)
            {
                explorer.SuspendToolTips();
            }
        }

        private void ResumeToolTips()
        {
            LibraryExplorer explorer = GetLibraryExplorer();

            if (explorer != null)
            {
                explorer.ResumeToolTips();
            }
        }

        /// <summary>
        /// Removes any library at fileName and, per flag, its related folders before a new library
        /// is written there. It returns false after reporting an error, and callers such as
        /// ExtractBackupLibrary and SaveLibraryAs then stop.
        /// </summary>
        private bool DeleteLibrary(string fileName, bool deleteCustomData, bool deleteCustomExtData, bool deleteCustomTemp,
            bool deleteRelativeBackup, bool deleteCustomBackup, bool deleteRelativePublish, bool deleteCustomPublish)
        {
            try
            {
                SuspendToolTips();

                ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.P5xwC5C58r(), fileName);

                Library.Delete(fileName,
                    deleteCustomData,
                    deleteCustomExtData,
                    deleteCustomTemp,
                    deleteRelativeBackup,
                    deleteCustomBackup,
                    deleteRelativePublish,
                    deleteCustomPublish);

                return true;
            }
            catch (Exception e)
            {
                CoreFormsShared.UnhandledException(this, Resources.K0tw4oBcCf(), e);
            }
            finally
            {
                ResumeToolTips();
            }

            return false;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout: the status strip sits at the bottom, and a background panel
        /// fills the rest with the menu, the toolbar and the client area stacked inside it. Several
        /// of these values are replaced later by the Initialize methods.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            StatusStripMain = new System.Windows.Forms.StatusStrip();
            ProgressBarStatus = new System.Windows.Forms.ToolStripProgressBar();
            StatusLabelMessage = new System.Windows.Forms.ToolStripStatusLabel();
            PanelApplicationBackground = new System.Windows.Forms.Panel();
            PanelMainClientArea = new System.Windows.Forms.Panel();
            SplitContainerMain = new FlatSplitContainer();
            ToolStripMain = new System.Windows.Forms.ToolStrip();
            MenuStripMain = new System.Windows.Forms.MenuStrip();
            StatusStripMain.SuspendLayout();
            PanelApplicationBackground.SuspendLayout();
            PanelMainClientArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(SplitContainerMain)).BeginInit();
            SplitContainerMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatusStripMain
            // 
            StatusStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            StatusStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            ProgressBarStatus,
            StatusLabelMessage});
            StatusStripMain.Location = new System.Drawing.Point(0, 732);
            StatusStripMain.Name = "StatusStripMain";
            StatusStripMain.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            StatusStripMain.Size = new System.Drawing.Size(1342, 26);
            StatusStripMain.TabIndex = 2;
            StatusStripMain.Text = "statusStrip1";
            // 
            // ProgressBarStatus
            // 
            ProgressBarStatus.Name = "ProgressBarStatus";
            ProgressBarStatus.Size = new System.Drawing.Size(133, 18);
            // 
            // StatusLabelMessage
            // 
            StatusLabelMessage.Name = "StatusLabelMessage";
            StatusLabelMessage.Size = new System.Drawing.Size(50, 20);
            StatusLabelMessage.Text = "Ready";
            // 
            // PanelApplicationBackground
            // 
            PanelApplicationBackground.Controls.Add(PanelMainClientArea);
            PanelApplicationBackground.Controls.Add(ToolStripMain);
            PanelApplicationBackground.Controls.Add(MenuStripMain);
            PanelApplicationBackground.Dock = System.Windows.Forms.DockStyle.Fill;
            PanelApplicationBackground.Location = new System.Drawing.Point(0, 0);
            PanelApplicationBackground.Margin = new System.Windows.Forms.Padding(4);
            PanelApplicationBackground.Name = "PanelApplicationBackground";
            PanelApplicationBackground.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            PanelApplicationBackground.Size = new System.Drawing.Size(1342, 732);
            PanelApplicationBackground.TabIndex = 3;
            // 
            // PanelMainClientArea
            // 
            PanelMainClientArea.Controls.Add(SplitContainerMain);
            PanelMainClientArea.Dock = System.Windows.Forms.DockStyle.Fill;
            PanelMainClientArea.Location = new System.Drawing.Point(0, 50);
            PanelMainClientArea.Name = "PanelMainClientArea";
            PanelMainClientArea.Size = new System.Drawing.Size(1342, 682);
            PanelMainClientArea.TabIndex = 5;
            // 
            // SplitContainerMain
            // 
            SplitContainerMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(243)))), ((int)(((byte)(243)))));
            SplitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            SplitContainerMain.Location = new System.Drawing.Point(0, 0);
            SplitContainerMain.Margin = new System.Windows.Forms.Padding(4);
            SplitContainerMain.Name = "SplitContainerMain";
            SplitContainerMain.Size = new System.Drawing.Size(1342, 682);
            SplitContainerMain.SplitterDistance = 445;
            SplitContainerMain.SplitterWidth = 4;
            SplitContainerMain.TabIndex = 0;
            // 
            // ToolStripMain
            // 
            ToolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            ToolStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            ToolStripMain.Location = new System.Drawing.Point(0, 25);
            ToolStripMain.Name = "ToolStripMain";
            ToolStripMain.Size = new System.Drawing.Size(1342, 25);
            ToolStripMain.TabIndex = 4;
            ToolStripMain.Text = "toolStrip1";
            // 
            // MenuStripMain
            // 
            MenuStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            MenuStripMain.Location = new System.Drawing.Point(0, 1);
            MenuStripMain.Name = "MenuStripMain";
            MenuStripMain.Size = new System.Drawing.Size(1342, 24);
            MenuStripMain.TabIndex = 3;
            MenuStripMain.Text = "menuStrip1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1342, 758);
            this.Controls.Add(PanelApplicationBackground);
            this.Controls.Add(StatusStripMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MainForm";
            this.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "PelbeRex Studio {0}", VersionUtils.GetHumanReadableSystemVersionString());
            StatusStripMain.ResumeLayout(false);
            StatusStripMain.PerformLayout();
            PanelApplicationBackground.ResumeLayout(false);
            PanelApplicationBackground.PerformLayout();
            PanelMainClientArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(SplitContainerMain)).EndInit();
            SplitContainerMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Every Edit item uses the routed handlers, so the focused view does the work. Shortcut
        /// keys registered here are matched by OnKeyDown.
        /// </summary>
        private void CreateEditMenu()
        {
            Command _Command = new Command("ssim_edit_menu", "&Edit", null, null);

            m_MenuCommands.Add(_Command);

            _Command.AddCommand("ssim_cut", m_CutMenuText, Resources.fFJwMdQDrQ(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand, "Ctrl+X", Keys.X | Keys.Control);
            _Command.AddCommand("ssim_copy", "Copy", Resources.NMswkm0jYP(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand, "Ctrl+C", Keys.C | Keys.Control);
            _Command.AddCommand("ssim_paste", "Paste", Resources.tOqN0QVZEg(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand, "Ctrl+V", Keys.V | Keys.Control);
            _Command.AddCommand("ssim_paste_special", "Paste Special...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_select_all", "Select All",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand, "Ctrl+A", Keys.A | Keys.Control);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_setreadonly", "Read Only",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_delete", "Delete", Resources.jRowLi6Sb9(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand, "Del", Keys.Delete);
            _Command.AddCommand("ssim_delete_all", "Delete All",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_delete_results", "Delete Results",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_rename", "Rename...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand, "F2", Keys.F2);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_new_folder", "New Folder...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_new_project", "New Project...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_import", "Import...", Resources.O0FAkOtBVe(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_export", "Export...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_export_all", "Export All...", Resources.IqfAS7oRV0(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_localize_ext_ref", "Localize...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_externalize_ext_ref", "Externalize...",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
        }

        /// <summary>
        /// File items are handled by this form, except Backup, which uses the routed handlers and
        /// goes to the focused view.
        /// </summary>
        private void CreateFileMenu()
        {
            Command _Command = new Command("ssim_file_menu", "&File", null, null);

            m_MenuCommands.Add(_Command);

            // The New submenu and its first child both carry the name ssim_new_library.
            Command _NewLibraryCommand = new Command("ssim_new_library", m_NewMenuText);

            _Command.Commands.Add(_NewLibraryCommand);

            _NewLibraryCommand.AddCommand("ssim_new_library", "Empty Library...",
                OnExecuteNewLibrary, OnUpdateNewLibrary);
            _NewLibraryCommand.AddCommand("ssim_new_library_template", "From Online Template...",
                OnExecuteNewLibraryFromTemplate, OnUpdateNewLibraryFromTemplate);

            _Command.AddCommand("ssim_open_library", "Open...", Resources.oLUNVcOhGj(),
                OnExecuteOpenLibrary, OnUpdateOpenLibrary, "Ctrl+O", Keys.O | Keys.Control);
            // Has no execute handler; its children are the recent files, filled in by
            // OnFileMenuOpening each time the menu opens.
            _Command.AddCommand("ssim_recent_libraries", "Open Recent",
                null, OnUpdateRecentLibraries);

            _Command.AddSeparator();

            _Command.AddCommand("ssim_save_all", "Save", Resources.LpwNRoQZh9(),
                OnExecuteSave, OnUpdateSave, "Ctrl+S", Keys.S | Keys.Control);
            _Command.AddCommand("ssim_save_as", "Save As...",
                OnExecuteSaveAs, OnUpdateSaveAs);
            _Command.AddCommand("ssim_close_library", "Close",
                OnExecuteCloseLibrary, OnUpdateCloseLibrary);

            _Command.AddSeparator();
            _Command.AddCommand("ssim_publish_library", "Publish",
                OnExecutePublish, OnUpdatePublish);
            _Command.AddCommand("ssim_backup_library", "Backup",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_compact_library", "Compact",
                OnExecuteCompact, OnUpdateCompact);

            _Command.AddSeparator();

            _Command.AddCommand("ssim_edit_library", "Library Datasheets", Resources.smVAG6UuSj(),
                OnExecuteEditLibrary, OnUpdateEditLibrary);
            _Command.AddCommand("ssim_edit_project", "Project Datasheets", Resources.nn2Ndl4J2f(),
                OnExecuteEditProject, OnUpdateEditProject);

            _Command.AddSeparator();

            _Command.AddCommand("ssim_settings_configure", "Settings",
                OnExecuteSettings, OnUpdateSettings);
            _Command.AddCommand("ssim_manage_packages", "Local Packages",
                OnExecuteManagePackages, OnUpdateManagePackages);

            _Command.AddSeparator();

            // Exit has no update handler and is registered with Alt+F4 as its key.
            _Command.AddCommand("ssim_exit", "Exit",
                OnExecuteExit, null, "Alt-F4", Keys.F4 | Keys.Alt);
        }

        private void HookFileMenu()
        {
            Command.GetMenuItem(MenuStripMain, "ssim_file_menu").DropDownOpening += OnFileMenuOpening;
        }

        /// <summary>
        /// Rebuilds the Open Recent submenu from the saved list each time the File menu opens, so
        /// recent entries saved since the last opening are shown.
        /// </summary>
        private void OnFileMenuOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem recentItem = Command.GetMenuItem(
                ((ToolStripMenuItem)sender).DropDownItems, "ssim_recent_libraries");

            RecentLibraries recent = new RecentLibraries();

            recentItem.DropDownItems.Clear();

            foreach (string fileName in recent)
            {
                recentItem.DropDownItems.Add(new TaggedMenuItem(fileName, fileName, new EventHandler(OnRecentLibraryClick)));
            }
        }

        private void OnExecuteNewLibrary(Command cmd)
        {
            CreateEmptyLibrary();
        }

        /// <summary>
        /// Creating or opening a library is disabled during a model run; the same check appears in
        /// the template and open handlers.
        /// </summary>
        private void OnUpdateNewLibrary(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = true;
        }

        private void OnExecuteNewLibraryFromTemplate(Command cmd)
        {
            CreateLibraryFromTemplate();
        }

        private void OnUpdateNewLibraryFromTemplate(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = true;
        }

        private void OnExecuteOpenLibrary(Command cmd)
        {
            OpenLibraryWithDialog();
        }

        private void OnUpdateOpenLibrary(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = true;
        }

        private void OnExecuteSave(Command cmd)
        {
            // A data sheet cell still being edited, in any window, is ended first so that its
            // value is among the changes.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // OpenForms is copied to a list before the loop. The inner loop follows each
                // form's ActiveControl chain down through nested containers and ends grid editing
                // on each data feed view it passes.
                for (Control c = form.ActiveControl; c != null; c = (c as ContainerControl)?.ActiveControl)
                {
                    (c as MultiRowDataFeedView)?.EndGridEdit();
                }
            }

            // Saves only when the library reports changes; otherwise the command does nothing.
            if (m_Library.HasChanges())
            {
                SaveOrRevert(SaveAction.Save);
            }
        }

        /// <summary>
        /// Save is enabled whenever a library is open and no run is active, even without changes.
        /// </summary>
        private void OnUpdateSave(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = (m_Library != null);
        }

        private void OnExecuteSaveAs(Command cmd)
        {
            SaveLibraryAs();
        }

        private void OnUpdateSaveAs(Command cmd)
        {
            cmd.IsEnabled = IsSingleNodeSelected();
        }

        private void OnExecuteRefreshLibrary(Command cmd)
        {
            RefreshLibrary();
        }

        private void OnUpdateRefreshLibrary(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = (m_Library != null);
        }

        private void OnExecutePublish(Command cmd)
        {
            PublishAsync();
        }

        private void OnUpdatePublish(Command cmd)
        {
            cmd.IsEnabled = CanPublish();
        }

        /// <summary>
        /// Compacts each distinct library behind the selected explorer nodes. With more than one,
        /// each is confirmed separately and a No stops the rest. The status text in place before
        /// compacting is put back in the finally block, even after a failure.
        /// </summary>
        private void OnExecuteCompact(Command cmd)
        {
            List<Library> libraries = new List<Library>();
            LibraryExplorer explorer = GetLibraryExplorer();

            string previousStatus = StatusLabelMessage.Text;

            // GetNodeOrParentNode walks up to the library node, so several selected nodes in one
            // library collapse into a single entry.
            foreach (LibraryTreeNode node in explorer.SelectedNodes)
            {
                Library library = (Library)LibraryExplorer.GetNodeOrParentNode(node,
                    LibraryTreeNodeType.Library).NodeObject;

                if (!libraries.Contains(library))
                {
                    libraries.Add(library);
                }
            }

            try
            {
                foreach (Library library in libraries)
                {
                    if (libraries.Count > 1)
                    {
                        if (CoreFormsShared.ApplicationMessageBox(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Compacting library '{0}'.  Continue?", library.Name),
                            MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            break;
                        }
                    }

                    ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Compacting library: '{0}'", library.Name));

                    using (new HourGlass())
                    {
                        // The compaction is called on m_Library with the chosen library as its
                        // argument.
                        m_Library.CompactLibrary(library);
                    }
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.UnhandledException(this, "An error occurred while compacting the library.", ex);
            }
            finally
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents(previousStatus);
            }
        }

        /// <summary>
        /// Enabled when any explorer node is selected and no run is active; unlike Save, it does
        /// not test m_Library.
        /// </summary>
        private void OnUpdateCompact(Command cmd)
        {
            cmd.IsEnabled = false;

            if (m_Session.IsPipelineActive)
            {
                return;
            }

            LibraryExplorer explorer = GetLibraryExplorer();

            if (explorer == null)
            {
                return;
            }

            if (explorer.SelectedNodes.Count == 0)
            {
                return;
            }

            cmd.IsEnabled = true;
        }

        /// <summary>
        /// Close works by starting a new instance of this executable and closing this window, after
        /// saving or reverting changes as the user chose. Cancel leaves everything as it was.
        /// </summary>
        private void OnExecuteCloseLibrary(Command cmd)
        {
            bool hasChanges = false;
            SaveAction action = SaveAction.Revert;

            if (m_Library.HasChanges())
            {
                DialogResult result = CoreFormsShared.ApplicationMessageBox("Save changes before closing Library?", MessageBoxButtons.YesNoCancel);

                if (result == DialogResult.Cancel)
                {
                    return;
                }

                hasChanges = true;
                action = (result == DialogResult.Yes ?
                    SaveAction.Save : SaveAction.Revert);
            }

            using (new HourGlass())
            {
                if (hasChanges)
                {
                    if (!SaveOrRevert(action))
                    {
                        return;
                    }
                }

                // The new process is started from the entry assembly's path. The two-second sleep
                // runs under the hourglass before this window closes.
                System.Diagnostics.Process.Start(Assembly.GetEntryAssembly().Location);
                Thread.Sleep(2000);
            }

            // Closing goes through OnFormClosing, which asks again only if the library still
            // reports changes.
            m_Session.MainForm.Close();
        }

        private void OnUpdateCloseLibrary(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = (m_Library != null);
        }

        private void OnExecuteEditProject(Command cmd)
        {
            GetLibraryExplorer().EditProject();
        }

        /// <summary>
        /// Enabled only when a node other than the library node is selected and the library has an
        /// active project.
        /// </summary>
        private void OnUpdateEditProject(Command cmd)
        {
            LibraryExplorer explorer = GetLibraryExplorer();

            if (explorer == null)
            {
                cmd.IsEnabled = false;
                return;
            }

            bool isProjectNode = (explorer.SelectedNode != null && 
                explorer.SelectedNode.NodeType != LibraryTreeNodeType.Library);

            cmd.IsEnabled = isProjectNode && (GetActiveProject() != null);
        }

        private void OnExecuteEditLibrary(Command cmd)
        {
            GetLibraryExplorer().EditLibrary();
        }

        /// <summary>
        /// Enabled when any explorer node is selected, without testing for an active run.
        /// </summary>
        private void OnUpdateEditLibrary(Command cmd)
        {
            cmd.IsEnabled = false;

            LibraryExplorer explorer = GetLibraryExplorer();

            if (explorer != null)
            {
                if (explorer.SelectedNode != null)
                {
                    cmd.IsEnabled = true;
                }
            }
        }

        private void OnExecuteSettings(Command cmd)
        {
            // Shown as a modal dialog owned by this form.
            CondaSettingsForm settingsForm = new CondaSettingsForm();
            settingsForm.ShowDialog(this);
        }

        private void OnUpdateSettings(Command cmd)
        {
            cmd.IsEnabled = true;
        }

        /// <summary>
        /// Disabled during runs, and when the saved recent list holds no files.
        /// </summary>
        private void OnUpdateRecentLibraries(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            RecentLibraries recent = new RecentLibraries();

            cmd.IsEnabled = (recent.GetFileCount() > 0);
        }

        /// <summary>
        /// Reuses the packages view if one is already open under its tag; otherwise creates it,
        /// attaches the session and hosts it. The size and start position passed are ignored,
        /// because every HostView overload opens a tab.
        /// </summary>
        private void OnExecuteManagePackages(Command cmd)
        {
            if (((IWinFormApplication)this).GetView("ssim-manage-packages-view-tag") != null)
            {
                ((IWinFormApplication)this).ActivateView("ssim-manage-packages-view-tag");
                return;
            }

            LocalPackagesView packagesView = new LocalPackagesView();

            packagesView.AttachSession(m_Session, this);
            packagesView.InitType(m_Session, null, null, null);

            ((IWinFormApplication)this).HostView(packagesView, "Local Packages", 
                FormStartPosition.CenterScreen, 900, 650, "ssim-manage-packages-view-tag");
        }

        private void OnUpdateManagePackages(Command cmd)
        {
            if (m_Session.IsPipelineActive)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = true;
        }

        private void OnExecuteExit(Command cmd)
        {
            this.Close();
        }

        /// <summary>
        /// Help items have no update handlers.
        /// </summary>
        private void CreateHelpMenu()
        {
            Command _Command = new Command("ssim_help_menu", "&Help", null, null);

            m_MenuCommands.Add(_Command);

            _Command.AddCommand("ssim_help_view", "Online Documentation", Resources.RLSAR0f924(),
                OnExecuteHelpView, null);

            _Command.AddSeparator();

            _Command.AddCommand("ssim_view_profile_button", "View Profile",
                OnExecuteViewProfile, null);
            _Command.AddCommand("ssim_help_about", "About PelbeRex",
                OnExecuteAbout, null);
        }

        private void OnExecuteHelpView(Command cmd)
        {
            CoreFormsShared.LoadWebPage("http://docs.modelhub.example");
        }

        private void OnExecuteAbout(Command cmd)
        {
            AboutForm aboutForm = new AboutForm();
            aboutForm.ShowDialog(this);
        }

        /// <summary>
        /// Returns the name of the first data feed in the project whose sheets include
        /// dataSheetName. It returns null when the name is null or no feed contains it.
        /// </summary>
        private static string GetDataFeedName(string dataSheetName, Project project)
        {
            if (dataSheetName == null)
            {
                return null;
            }

            foreach (DataFeed dataFeed in project.DataFeeds)
            {
                if (dataFeed.DataSheets.Contains(dataSheetName))
                {
                    return dataFeed.Name;
                }
            }

            return null;
        }

        #region Status Operations

        /// <summary>
        /// Null or empty text falls back to Ready.
        /// </summary>
        private void SetStatusMessageInternal(string message)
        {
            StatusLabelMessage.Text = message;

            if (string.IsNullOrEmpty(StatusLabelMessage.Text))
            {
                StatusLabelMessage.Text = "Ready";
            }
        }

        /// <summary>
        /// DoEvents lets the label repaint while the caller keeps the UI thread busy. It also
        /// dispatches other queued messages, including user input, before returning.
        /// </summary>
        private void SetStatusMessageWithEventsInternal(string message)
        {
            SetStatusMessageInternal(message);

            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// A negative count leaves the bar hidden and unchanged. Zero shows an empty bar with
        /// Maximum 0.
        /// </summary>
        private void StartProgressInternal(int totalTasks)
        {
            // If a task count has been specified, then show the
            // progress bar and enumerate the status bar.

            if (totalTasks >= 0)
            {
                ProgressBarStatus.Step = 1;
                ProgressBarStatus.Minimum = 0;
                ProgressBarStatus.Maximum = totalTasks;
                ProgressBarStatus.Value = 0;
                ProgressBarStatus.Visible = true;
            }
        }

        /// <summary>
        /// Sets the bar one past the target and then back; for example, Maximum 5 and Value 3 gives
        /// 5 and then 4. At the last step (Value 4, Maximum 5) Maximum is raised to 6 so Value can
        /// reach 6 before both drop back to 5. Steps past Maximum change nothing.
        /// </summary>
        private void StepProgressInternal()
        {
            if (ProgressBarStatus.Value == 0)
            {
                // This works around the label not completely painting when
                // a modal form is being shown.

                StatusStripMain.Update();
            }

            int p = ProgressBarStatus.Value + 1;

            if (p < ProgressBarStatus.Maximum)
            {
                ProgressBarStatus.Value = p + 1;
                ProgressBarStatus.Value = p;
            }
            else if (p == ProgressBarStatus.Maximum)
            {
                ProgressBarStatus.Maximum = ProgressBarStatus.Maximum + 1;

                ProgressBarStatus.Value = ProgressBarStatus.Maximum;

                ProgressBarStatus.Maximum = p;
                ProgressBarStatus.Value = p;
            }
        }

        private void CompleteProgressInternal()
        {
            ProgressBarStatus.Value = 0;
            ProgressBarStatus.Visible = false;
        }

        #endregion

        #region Workflow Support

        /// <summary>
        /// Creates a library holding one Definitions project with a New Scenario, sets simple mode
        /// and that project as active, saves it and opens it. It opens in this window, or in a new
        /// process when a library is already open here.
        /// </summary>
        private void CreateEmptyLibrary()
        {
            string currentFolder = ((IWinFormApplication)this).GetCurrentLibraryFolder();

            SaveAsLibraryData saveData =
                ShowSaveAsDialog(Resources.eFpAm1qx4w(), currentFolder, Resources.fZkAlenX18());

            if (saveData == null)
            {
                return;
            }

            try
            {
                using (new HourGlass())
                {
                    ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.OY2wapOlXg(), saveData.FileName);

                    // Whatever exists at the chosen path, together with the related folders
                    // selected in the save dialog, is deleted first.
                    Library.Delete(saveData.FileName,
                        saveData.DeleteCustomData,
                        saveData.DeleteCustomExtData,
                        saveData.DeleteCustomTemp,
                        saveData.DeleteRelativeBackup,
                        saveData.DeleteCustomBackup,
                        saveData.DeleteRelativePublish,
                        saveData.DeleteCustomPublish);

                    Library library = m_Session.CreateLibrary(saveData.FileName);

                    Project project = library.CreateProject("Definitions", null, null, false);

                    library.Projects.Add(project);

                    Scenario scenario = library.CreateScenario("New Scenario", null, null, project);

                    // The scenario is added to both the library's and the project's scenario
                    // lists.
                    library.Scenarios.Add(scenario);
                    project.Scenarios.Add(scenario);

                    library.SetSimpleMode(true);
                    library.SetActiveProject(project);
                    library.Save();

                    ((IWinFormApplication)this).SetCurrentLibraryFolder(Path.GetDirectoryName(saveData.FileName));

                    OpenLibrary(saveData.FileName);
                }
            }
            catch (Exception e)
            {
                CoreFormsShared.UnhandledException(this, Resources.y2HwGlDUq5(), e);
            }
            finally
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Empty);
            }
        }

        /// <summary>
        /// Lists the remote package types, lets the user pick an online template, deletes anything
        /// at the target path, downloads the template there and opens it.
        /// </summary>
        private void CreateLibraryFromTemplate()
        {
            PackageTypeCollection packageTypes = GetRemotePackageTypes();

            // Null means the fetch failed and GetRemotePackageTypes has already shown its error.
            if (packageTypes == null)
            {
                return;
            }

            if (!HasOnlineLibraries(packageTypes))
            {
                CoreFormsShared.ErrorMessageBox(Resources.xFBAOndLVn());
                return;
            }

            using (NewLibraryForm newLibraryForm = new NewLibraryForm())
            {
                newLibraryForm.LoadPackageTypes(packageTypes);

                if (newLibraryForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    using (new HourGlass())
                    {
                        ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.OY2wapOlXg(), newLibraryForm.GetSavedLibrary().FileName);

                        Library.Delete(newLibraryForm.GetSavedLibrary().FileName,
                            newLibraryForm.GetSavedLibrary().DeleteCustomData,
                            newLibraryForm.GetSavedLibrary().DeleteCustomExtData,
                            newLibraryForm.GetSavedLibrary().DeleteCustomTemp,
                            newLibraryForm.GetSavedLibrary().DeleteRelativeBackup,
                            newLibraryForm.GetSavedLibrary().DeleteCustomBackup,
                            newLibraryForm.GetSavedLibrary().DeleteRelativePublish,
                            newLibraryForm.GetSavedLibrary().DeleteCustomPublish);

                        newLibraryForm.GetSelectedLibrary().DownloadLibrary(newLibraryForm.GetSavedLibrary().FileName);

                        ((IWinFormApplication)this).SetCurrentLibraryFolder(Path.GetDirectoryName(newLibraryForm.GetSavedLibrary().FileName));

                        // passAnalyticsSession is true here, so if this window already has a
                        // library and the template opens in a new process, that process receives
                        // the current analytics session id.
                        OpenLibrary(newLibraryForm.GetSavedLibrary().FileName, true);
                    }
                }
                catch (Exception e)
                {
                    CoreFormsShared.UnhandledException(this, Resources.y2HwGlDUq5(), e);
                }
                finally
                {
                    ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Empty);
                }
            }
        }

        /// <summary>
        /// Returns null after showing an error for a web failure or any other failure. The status
        /// text is cleared in every case.
        /// </summary>
        private PackageTypeCollection GetRemotePackageTypes()
        {
            try
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.JoWN3GsTL6());

                PackageManager packageManager = new PackageManager();

                return packageManager.GetRemotePackageTypes();
            }
            catch (WebException webException)
            {
                CoreFormsShared.HandleWebException(PelbeRex.Core.Properties.Resources.CORE_ERROR_WEB_EXCEPTION_ONLINE_PACKAGES, webException, this);
            }
            catch (Exception e)
            {
                CoreFormsShared.ExceptionMessageBox(PelbeRex.Core.Properties.Resources.CORE_ERROR_EXCEPTION_ONLINE_PACKAGES, e);
            }
            finally
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents(null);
            }

            return null;
        }

        /// <summary>
        /// Only the last package of each type is checked; a type whose last package has no online
        /// libraries counts as having none.
        /// </summary>
        private static bool HasOnlineLibraries(PackageTypeCollection packageTypes)
        {
            foreach (PackageType packageType in packageTypes)
            {
                if (packageType.Packages.Last().OnlineLibraries.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A right-aligned menu item with no text, hidden at first. InitializeProfileButton gives
        /// it an avatar and makes it visible after sign-in.
        /// </summary>
        private void CreateProfileButton()
        {
            Command _Command = new Command("ssim_profile_button", "&Profile", ToolStripItemAlignment.Right,
                OnExecuteViewProfile, null)
            {
                DisplayName = string.Empty,
                IsVisible = false,
            };

            m_MenuCommands.Add(_Command);
        }

        /// <summary>
        /// After the profile form returns OK, unsaved changes are saved, the user is signed out (a
        /// legacy license file is removed, otherwise the refresh token is revoked) and the
        /// application exits.
        /// </summary>
        private async void OnExecuteViewProfile(Command cmd)
        {
            AuthProfileForm profileForm = new AuthProfileForm();
            profileForm.Initialize(m_Library);

            if (profileForm.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // Save unsaved changes before signing out

            if (m_Library != null && m_Library.HasChanges())
            {
                SaveOrRevert(SaveAction.Save);
            }

            if (AuthState.UsingLegacyLicense)
            {
                // Sign-out from legacy license

                Licensing.RemoveLicenseFile();
            }
            else
            {
                // Sign-out from current Refresh Token

                if (!await AuthState.AttemptSignOutViaRefreshTokenRevocation(false))
                {
                    CoreFormsShared.ErrorMessageBox(PelbeRex.Core.Properties.Resources.CORE_AUTH_CANNOT_SIGNOUT);
                }
            }

            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Sign-in can be raised before the window handle exists, and then nothing is done here.
        /// Otherwise BeginInvoke moves the profile setup onto the UI thread.
        /// </summary>
        private void OnSignIn(object sender, EventArgs e)
        {
            if (m_Session.MainForm.IsHandleCreated)
            {
                m_Session.MainForm.BeginInvoke(new MethodInvoker(InitializeProfileButton));
            }
        }

        /// <summary>
        /// A null SignInSuccessful counts as false.
        /// </summary>
        private bool ShowLandingForm()
        {
            LandingForm landingForm = new LandingForm();

            landingForm.ShowDialog(this);

            return landingForm.SignInSuccessful.GetValueOrDefault();
        }

        /// <summary>
        /// The saved library folder changes only when the open succeeds.
        /// </summary>
        private void OpenLibraryWithDialog()
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = Resources.q5VNOcQwVg(),
                Filter = "PelbeRex Library (*.ssim; *.ssimbak)|*.ssim; *.ssimbak|All Files (*.*)|*.*",
                InitialDirectory = ((IWinFormApplication)this).GetCurrentLibraryFolder()
            };

            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (OpenLibrary(dialog.FileName))
            {
                string folder = Path.GetDirectoryName(dialog.FileName);

                ((IWinFormApplication)this).SetCurrentLibraryFolder(folder);
            }
        }

        /// <summary>
        /// Opens a library file, possibly delegating to another window or process. It returns true
        /// when the file is shown somewhere (here, in an existing window, or in a new process) and
        /// false on refusal, cancel or failure.
        /// </summary>
        private bool OpenLibrary(string fileName, bool passAnalyticsSession = false)
        {
            // Paths that start with two backslashes, which are network share paths, are refused.
            if (fileName.StartsWith(@"\\"))
            {
                CoreFormsShared.ErrorMessageBox(PelbeRex.Core.Properties.Resources.CORE_ERROR_UNC_PATH);
                return false;
            }

            // A .ssimbak backup is first extracted to a .ssim file chosen by the user. Null means
            // the user cancelled or extraction failed.
            string libraryFileName = ResolveLibraryFileName(fileName);

            if (libraryFileName == null)
            {
                return false;
            }

            // Opening the library already open here only focuses the explorer, and counts as
            // success.
            if (IsCurrentLibrary(libraryFileName))
            {
                CoreFormsShared.ApplicationMessageBox(Resources.cPTACq3o3k(), MessageBoxButtons.OK);

                FocusExplorer();

                return true;
            }

            // Another window with this file open is found by the path as given. The user may
            // switch to it, which also counts as success.
            IntPtr windowHandle = LibraryFileFactory.FindLibraryWindow(fileName);

            if (windowHandle != IntPtr.Zero)
            {
                if (CoreFormsShared.ApplicationMessageBox(Resources.DM2ALxT9l1(), MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }

                LibraryFileFactory.ActivateWindow(windowHandle);

                return true;
            }

            // This window already holds a library, so the file opens in a new process. With
            // passAnalyticsSession the extra argument is --analytics-session-uuid= followed by the
            // current session id.
            if (m_Library != null)
            {
                string AnalyticsSessionArgs = passAnalyticsSession ?
                    string.Format("{0}{1}", "--analytics-session-uuid=", AnalyticsManager.AnalyticsSessionUuid) : null;

                return CoreFormsShared.OpenLibraryNewInstance(libraryFileName, AnalyticsSessionArgs);
            }

            m_Library = PrepareAndOpenLibrary(libraryFileName);

            if (m_Library == null)
            {
                return false;
            }

            // The first three handlers are removed and added again by AttachLibraryEvents, which
            // leaves one subscription each. The two deleting handlers are attached only here.
            m_Library.ActiveProjectSet += OnActiveProjectSet;
            m_Library.ProjectCreated += OnProjectCreated;
            m_Library.MultiprocessingOptionsChanged += OnMultiprocessingOptionsChanged;
            m_Library.DeletingProject += OnDeletingProject;
            m_Library.DeletingScenario += OnDeletingScenario;

            AttachLibraryEvents();

            AttachResultsEvents();

            ShowSessionExplorer();
            RefreshToolbar();

            AddToRecentLibraries(libraryFileName);

            this.Text = LibraryFileFactory.GetWindowTitle(libraryFileName);

            // Status is reported after the current message has finished, once the explorer and the
            // window title are in place.
            this.BeginInvoke(new CoreFormsShared.DelegateNoArgs(ReportLibraryStatus));

            return true;
        }

        /// <summary>
        /// Checks and upgrades the file before opening it, and returns null after any refusal,
        /// cancel or failure.
        /// </summary>
        private Library PrepareAndOpenLibrary(string fileName)
        {
            // Read-only files are refused before anything is read from them.
            if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                CoreFormsShared.ErrorMessageBox(Resources.B29AAhNg1j());
                return null;
            }

            LibraryInfo info = Library.GetLibraryInfo(fileName);

            if (!info.IsValid)
            {
                CoreFormsShared.ErrorMessageBox(Resources.U4RAVRU0r3());
                return null;
            }

            // Version 1 libraries are refused. Version 2 libraries need a valid legacy schema
            // version of at least 100, so 99 is refused, while 100 goes on to UpdateFrom2x.
            if (info.MajorVersion == 1)
            {
                CoreFormsShared.ErrorMessageBox(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_TOO_OLD_FOR_V3PLUS);
                return null;
            }
            
            if (info.MajorVersion == 2)
            {
                if (!info.HasValidLegacySchemaVersion || info.LegacySchemaVersion < 100)
                {
                    CoreFormsShared.ErrorMessageBox(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_TOO_OLD_FOR_V3PLUS);
                    return null;
                }
            }

            if (info.MajorVersion < 3)
            {
                if (!UpdateFrom2x(fileName))
                {
                    return null;
                }
            }
            else
            {
                // A 3.x or later library whose major.minor is above the running version's is
                // refused. Upgrading is left to package updates.
                if (VersionUtils.CompareMajorMinorToSystemMajorMinor(
                    info.MajorVersion, info.MinorVersion) < 0)
                {
                    CoreFormsShared.ErrorMessageBox(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_VERSION_NOT_SUFFICIENT,
                        info.MajorVersion, info.MinorVersion);

                    return null;
                }
            }

            PackageReferenceCollection updates;

            // The data store is opened only to install missing packages and to list the needed
            // updates. It is disposed before UpdateLibrary opens a store of its own.
            using (DataStore store = Session.CreateDataStore(fileName))
            {
                InstallMissingPackages(store);

                updates = Library.GetPackageReferencesRequiringUpdates(store);
            }

            // When updates are needed, the preview dialog must be accepted and the updates applied
            // in a transaction. The opened library then configures its tables for those same
            // updates.
            if (updates.Count > 0)
            {
                UpdatePreviewForm previewForm = new UpdatePreviewForm();

                previewForm.Initialize(updates, fileName);

                if (previewForm.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
            }

            if (updates.Count > 0 && !UpdateLibrary(fileName, updates))
            {
                return null;
            }

            Library library = OpenLibraryFile(fileName);

            if (updates.Count > 0)
            {
                library.ConfigureTablesPostUpdate(updates);
            }

            return library;
        }

        /// <summary>
        /// A recent entry whose file has disappeared offers to remove it from the list instead of
        /// opening it.
        /// </summary>
        private void OnRecentLibraryClick(object sender, EventArgs e)
        {
            TaggedMenuItem menuItem = (TaggedMenuItem)sender;

            if (!File.Exists(menuItem.Identifier()))
            {
                if (CoreFormsShared.ApplicationMessageBox(String.Concat("The Library no longer exists:" +
                    Environment.NewLine + Environment.NewLine,
                    menuItem.Identifier()) + Environment.NewLine + Environment.NewLine +
                    "Remove it from the list of recent Libraries?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    RecentLibraries recent = new RecentLibraries();

                    recent.RemoveFile(menuItem.Identifier());
                    recent.SaveList();
                }
            }
            else
            {
                OpenLibrary(menuItem.Identifier());
            }
        }

        /// <summary>
        /// Converts a 2.x library's legacy tables into the package table after confirmation. A
        /// backup labelled V2-V3 is made before the transaction, and the transaction commits only
        /// if Complete is reached.
        /// </summary>
        private bool UpdateFrom2x(string fileName)
        {
            string version = VersionUtils.GetAbbreviatedSystemVersionString();

            if (CoreFormsShared.ApplicationMessageBox(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_MUST_BE_UPDATED_FROM_2X,
                MessageBoxButtons.YesNo, version) != DialogResult.Yes)
            {
                return false;
            }

            try
            {
                m_Session.CreateUpdateBackup(fileName, "V2-V3");

                using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
                {
                    using (DataStore store = Session.CreateDataStore(fileName))
                    {
                        Library.CreatePackageTableFrom2xLegacyTables(store);
                    }

                    scope.Complete();
                }

                return true;
            }
            catch (Exception ex)
            {
                CoreFormsShared.HandleExceptionWithLongPathCheck(ex, 
                    string.Format("Failed to update Library to version '{0}' of PelbeRex.", version), m_Session);
            }

            return false;
        }

        /// <summary>
        /// Tells the user once if any missing package is not installed yet, then installs the
        /// missing packages that need it. A reference recorded as 0.0.0 is updated to the version
        /// that is actually installed for it.
        /// </summary>
        private void InstallMissingPackages(DataStore store)
        {
            PackageManager packageManager = new PackageManager();

            PackageCollection missingPackages = GetMissingPackages(store);

            // Null means the online lookup failed and has already been reported.
            if (missingPackages == null || missingPackages.Count == 0)
            {
                return;
            }

            foreach (Package package in missingPackages)
            {
                if (!packageManager.IsPackageInstalled(package.Name, package.Version))
                {
                    CoreFormsShared.ApplicationMessageBox(
                        "This Library requires some Packages that are missing. PelbeRex will attempt to install them now.", MessageBoxButtons.OK);
                    break;
                }
            }

            PackageReferenceCollection references = Library.GetPackageReferences(store);

            using (new HourGlass())
            {
                foreach (Package package in missingPackages)
                {
                    if (packageManager.IsPackageInstalled(package.Name, package.Version) || InstallPackage(package))
                    {
                        if (references[package.Name].Version == "0.0.0")
                        {
                            Library.SetPackageVersion(package.Name, package.Version, store);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches each missing reference against the remote catalogue. Version 0.0.0 takes the
        /// last package of the type, other versions must match exactly, and names not found online
        /// are skipped. It returns an empty collection when nothing is missing and null after a
        /// reported error.
        /// </summary>
        internal PackageCollection GetMissingPackages(DataStore store)
        {
            PackageCollection packages = new PackageCollection();

            PackageReferenceCollection missingReferences = Library.GetMissingPackageReferences(store);

            if (missingReferences.Count == 0)
            {
                return packages;
            }

            try
            {
                using (new HourGlass())
                {
                    ((IWinFormApplication)this).SetStatusMessageWithEvents("Searching for missing Packages online. Please wait...");

                    PackageManager packageManager = new PackageManager();
                    PackageTypeCollection packageTypes = packageManager.GetRemotePackageTypes();

                    foreach (PackageReference reference in missingReferences)
                    {
                        if (packageTypes.Contains(reference.Name))
                        {
                            PackageType packageType = packageTypes[reference.Name];
                            Package package = null;

                            if (reference.Version == "0.0.0")
                            {
                                package = packageType.Packages[packageType.Packages.Count - 1];
                            }
                            else
                            {
                                package = packageType.Packages.GetPackage(reference.Name, reference.Version);
                            }

                            if (package != null)
                            {
                                packages.Add(package);
                            }
                        }
                    }

                    return packages;
                }
            }
            catch (WebException webException)
            {
                CoreFormsShared.HandleWebException(PelbeRex.Core.Properties.Resources.CORE_ERROR_WEB_EXCEPTION_ONLINE_PACKAGES, webException, this);
            }
            catch (Exception e)
            {
                CoreFormsShared.ExceptionMessageBox(PelbeRex.Core.Properties.Resources.CORE_ERROR_EXCEPTION_ONLINE_PACKAGES, e);
            }
            finally
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents(null);
            }

            return null;
        }

        /// <summary>
        /// Applies the given updates in one transaction and steps the progress bar once per update.
        /// It returns false after reporting an error, and progress and status are cleared in either
        /// case.
        /// </summary>
        internal bool UpdateLibrary(string fileName,
            PackageReferenceCollection updates)
        {
            try
            {
                ShowUpdateStatus(fileName, updates);

                ((IWinFormApplication)this).StartProgressIndicator(updates.Count);

                using (new HourGlass())
                {
                    using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
                    {
                        using (DataStore store = Session.CreateDataStore(fileName))
                        {
                            ApplyPackageUpdates(store, updates);
                        }

                        scope.Complete();
                    }

                    return true;
                }
            }
            catch (LibraryUpdateException ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
            }
            catch (Exception e)
            {
                // When the wrapped exception has a message, that message is shown as the detail.
                if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
                {
                    CoreFormsShared.UnhandledException(this, "Error updating Library.", e.InnerException.Message, e);
                }
                else
                {
                    CoreFormsShared.UnhandledException(this, "Error updating Library.", e);
                }
            }
            finally
            {
                ((IWinFormApplication)this).CompleteProgressIndicator();
                ((IWinFormApplication)this).SetStatusMessage(null);
            }

            return false;
        }

        /// <summary>
        /// DoEvents before and after each update keeps the status bar and the progress bar painted
        /// during the loop.
        /// </summary>
        private void ApplyPackageUpdates(DataStore store, PackageReferenceCollection updates)
        {
            System.Windows.Forms.Application.DoEvents();

            foreach (PackageReference reference in updates)
            {
                Library.InvokeUpdateProvider(reference, store);
                ((IWinFormApplication)this).StepProgressIndicator();
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private string ResolveLibraryFileName(string fileName)
        {
            // Only the .ssimbak extension triggers extraction; any other name is returned
            // unchanged.
            if (CoreShared.FileHasExtension(fileName, ".ssimbak"))
            {
                return ExtractBackupLibrary(fileName);
            }

            return fileName;
        }

        /// <summary>
        /// Derives the library name, asks for a target .ssim path, creates a temporary folder,
        /// extracts into it, deletes whatever is at the target and moves the extracted files there.
        /// The temporary folder is deleted in the outer finally block, even when a later step
        /// returns null.
        /// </summary>
        private string ExtractBackupLibrary(string backupFileName)
        {
            string baseName;

            try
            {
                baseName = CoreShared.GetBaseNameOfBackupLibrary(backupFileName, null);
            }
            catch (Exception ex)
            {
                CoreFormsShared.ErrorMessageBox(ex.Message);
                return null;
            }

            // The save dialog starts with the backup's base name and folder.
            SaveAsLibraryData saveData = ShowSaveAsDialog(Path.GetFileName(baseName),
                Path.GetDirectoryName(baseName), "Open Library");

            if (saveData == null)
            {
                return null;
            }

            string tempFolder;

            try
            {
                SuspendToolTips();
                ((IWinFormApplication)this).SetStatusMessageWithEvents("Preparing to extract from backup file. Please wait...", backupFileName);
                tempFolder = CoreShared.CreateLibraryExtractionTempFolder(baseName);
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
                return null;
            }
            finally
            {
                ResumeToolTips();
            }

            try
            {
                using (new HourGlass())
                {
                    string extractedFolder = null;

                    try
                    {
                        SuspendToolTips();

                        ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.yn6AB2VlAx(), backupFileName);

                        extractedFolder = CoreShared.TryExtractLibrary(backupFileName, tempFolder);
                    }
                    catch (Exception ex)
                    {
                        CoreFormsShared.UnhandledException(this, ex.Message, ex);
                    }
                    finally
                    {
                        ResumeToolTips();
                    }

                    // Extraction errors are shown by the catch above and leave extractedFolder
                    // null.
                    if (extractedFolder == null)
                    {
                        return null;
                    }

                    if (!DeleteLibrary(saveData.FileName,
                        saveData.DeleteCustomData,
                        saveData.DeleteCustomExtData,
                        saveData.DeleteCustomTemp,
                        saveData.DeleteRelativeBackup,
                        saveData.DeleteCustomBackup,
                        saveData.DeleteRelativePublish,
                        saveData.DeleteCustomPublish))
                    {
                        return null;
                    }

                    CoreShared.MoveExtractedContentsToTargetFolder(extractedFolder, saveData.FileName);
                }
            }
            finally
            {
                CoreShared.TryDeleteDirectory(tempFolder);
                
                ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Empty);
            }

            return saveData.FileName;
        }

        /// <summary>
        /// The open library's connection string is compared as a path with the file name, so it is
        /// taken to hold the library's file path.
        /// </summary>
        private bool IsCurrentLibrary(string fileName)
        {
            if (m_Library != null && CoreShared.PathsIdentical(m_Library.Connection.ConnectionString, fileName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens through the session with a null second argument; the status text is cleared even
        /// if opening throws.
        /// </summary>
        private Library OpenLibraryFile(string fileName)
        {
            using (new HourGlass())
            {
                try
                {
                    ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.qVHNrBrBxE(), fileName);

                    return m_Session.OpenLibrary(fileName, (string)null);
                }
                finally
                {
                    ((IWinFormApplication)this).SetStatusMessage(string.Empty);
                }
            }
        }

        /// <summary>
        /// Uses the singular form for one update, for example "Applying 1 update to library
        /// 'a.ssim'" against "Applying 3 updates to library 'a.ssim'".
        /// </summary>
        private void ShowUpdateStatus(string fileName, PackageReferenceCollection updates)
        {
            string libraryName = Path.GetFileName(fileName);

            int updateCount = updates.Count;

            string message;

            if (updateCount == 1)
            {
                message = string.Format("Applying 1 update to library '{0}'", libraryName);
            }
            else
            {
                message = string.Format("Applying {0} updates to library '{1}'", updateCount, libraryName);
            }

            ((IWinFormApplication)this).SetStatusMessageWithEvents(message);
        }

        /// <summary>
        /// Shows the package name and version while the web install runs, and returns the install
        /// result.
        /// </summary>
        private bool InstallPackage(Package package)
        {
            try
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents("Installing package: {0} [{1}]",
                    package.Name, package.Version);

                return CoreFormsShared.TryInstallPackageFromWeb(package, this);
            }
            finally
            {
                ((IWinFormApplication)this).SetStatusMessage(null);
            }
        }

        private void ReportLibraryStatus()
        {
            // GeneralFailure, PackageFailed and package warnings are checked in that order, and only the first
            // that applies is reported.
            if (m_Library.Status == LibraryStatus.GeneralFailure)
            {
                CoreFormsShared.ApplicationMessageBox("The Library could not be opened due to a general failure:" +
                    Environment.NewLine + Environment.NewLine + m_Library.StatusMessage + Environment.NewLine + 
                    Environment.NewLine + "You may be able to resolve the problem by installing the most recent " +
                    "PelbeRex package versions.", MessageBoxButtons.OK);

                return;
            }

            if (m_Library.Status == LibraryStatus.PackageFailed)
            {
                CoreFormsShared.ApplicationMessageBox("The Library was opened successfully, but some Packages " +
                    "failed to load." +
                    Environment.NewLine + Environment.NewLine + "Please review the " +
                    "Packages under the Library's Datasheets.", MessageBoxButtons.OK);

                return;
            }

            if (m_Library.HasImportantPackageWarnings())
            {
                CoreFormsShared.ApplicationMessageBox("The Library was opened successfully, but some Packages " +
                    "have warnings." +
                    Environment.NewLine + Environment.NewLine + "Please review the " +
                    "Packages under the Library's Datasheets.", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Publishes the active project's parent and result scenarios to a chosen folder.
        /// m_IsPublishing is set at entry and cleared on each exit. The method contains no await,
        /// so it runs on the UI thread until it returns.
        /// </summary>
        internal async void PublishAsync()
        {
            m_IsPublishing = true;

            ScenarioCollection parentScenarios = CoreShared.GetPublishParentScenarios(m_Library.ActiveProject);
            ScenarioResultCollection resultScenarios = CoreShared.GetPublishResultScenarios(m_Library.ActiveProject);

            // With neither kind of scenario to publish, an error is shown and nothing else
            // happens.
            if (parentScenarios.Count == 0 && resultScenarios.Count == 0)
            {
                CoreFormsShared.ErrorMessageBox(Resources.YAIArqh01X());
                m_IsPublishing = false;
                return;
            }

            PublishToFolderForm publishForm = new PublishToFolderForm();

            publishForm.LoadProjectFolder(m_Library.ActiveProject);

            if (publishForm.ShowDialog(this) != DialogResult.OK)
            {
                m_IsPublishing = false;
                return;
            }

            string FolderPath = publishForm.GetSelectedFolder();

            if (FolderPath == null)
            {
                m_IsPublishing = false;
                return;
            }

            // The five dialog choices are passed unchanged both to the publisher's constructor and
            // to PublishToFolder.
            bool includeInputs = publishForm.IsBackupIncluded();
            bool includeOutputs = publishForm.IsVisualizationsIncluded();
            bool includeTransferData = publishForm.IsDatafeedsIncluded();
            bool clipToBoundary = publishForm.GetCreateCOGs();
            double fuzzyBoundaryThickness = publishForm.GetPublishFormatVersion();

            // Don't even bother attempting to publish if unsaved changes are
            // present and the user does not want to continue

            if (!this.ConfirmUnsavedChanges(m_Library.ActiveProject.Library))
            {
                m_IsPublishing = false;
                return;
            }

            // The hourglass is created outside a using block and disposed in the finally block, so
            // it also covers the early return inside try.
            HourGlass h = new HourGlass();

            try
            {
                // If it exists on disk, delete it

                if (Directory.Exists(FolderPath))
                {
                    // Make sure it is a folder we may delete
                    // (created by a previous publish operation)
                    if (!CoreShared.CanPublishToFolder(FolderPath))
                    {
                        CoreFormsShared.ErrorMessageBox(Resources.WXBAyROkXZ());
                        return;
                    }	

                    // An existing folder is deleted only after it passes CanPublishToFolder.
                    CoreShared.DeleteDirectoryIfExists(FolderPath);
                }

                // Save active changes, if any

                if (m_Library.ActiveProject.Library.HasChanges())
                {
                    // Unsaved changes are saved before publishing; ConfirmUnsavedChanges has
                    // already asked about them.
                    m_Library.ActiveProject.Library.Save();
                }

                // Execute publish

                LibraryPublisher publisher = new LibraryPublisher(
                    m_Library.ActiveProject, includeInputs, includeOutputs,
                    includeTransferData, clipToBoundary, fuzzyBoundaryThickness);

                // Each publish step updates the status text when it starts, and advances the
                // progress bar and updates the status when it completes.
                publisher.StartPublishStep += OnStartPublishStep;
                publisher.CompletePublishStep += OnCompletePublishStep;

                // The progress bar gets one step per publish step, and OnCompletePublishStep
                // advances it.
                StartProgressInternal(publisher.TotalSteps);

                publisher.PublishToFolder(
                    FolderPath, parentScenarios, resultScenarios,
                    includeInputs, includeOutputs, includeTransferData,
                    clipToBoundary, fuzzyBoundaryThickness);

                CoreFormsShared.InformationMessageBox("Library successfully published to:\n\n{0}", FolderPath);
            }
            catch (PublishException ex)
            {
                CoreFormsShared.ErrorMessageBox(ex.Message);
            }
            catch (UnauthorizedAccessException)
            {
                CoreFormsShared.ErrorMessageBox("Unauthorized access exception while creating publish file:\n\n {0}", FolderPath);
            }
            catch (Exception e)
            {
                CoreFormsShared.HandleExceptionWithLongPathCheck(e, "Unable to publish library.", m_Session);
            }
            finally
            {
                m_IsPublishing = false;
                h.Dispose();

                CompleteProgressInternal();
                SetStatusMessageInternal(null);
            }
        }

        /// <summary>
        /// Returns true when there are no changes or the user agrees to continue anyway.
        /// </summary>
        private bool ConfirmUnsavedChanges(Library library)
        {
            if (!library.HasChanges())
            {
                return true;
            }

            if (CoreFormsShared.ApplicationMessageBox(Resources.aIrwRjJEJQ(),
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                return true;
            }

            return false;
        }

        private void OnStartPublishStep(object sender, PublishStepEventArgs e)
        {
            ((IWinFormApplication)this).SetStatusMessageWithEvents(e.StatusMessage);
        }

        private void OnCompletePublishStep(object sender, PublishStepEventArgs e)
        {
            ((IWinFormApplication)this).StepProgressIndicator();
            ((IWinFormApplication)this).SetStatusMessageWithEvents(e.StatusMessage);
        }

        /// <summary>
        /// Returns the save-as data only when the dialog closes with OK. The FileOk handler refuses
        /// the library open here, a file open in another window, an invalid name, or a path for
        /// which GetSaveAsLibraryData returns null, and each refusal keeps the dialog open.
        /// </summary>
        internal SaveAsLibraryData ShowSaveAsDialog(string fileName, string initialFolder, string title)
        {
            SaveAsLibraryData SaveLibData = null;

            SaveFileDialog sfd = new SaveFileDialog()
            {
                FileName = fileName,
                Filter = "PelbeRex Library (*.ssim)|*.ssim|All Files (*.*)|*.*",
                DefaultExt = "ssim",
                InitialDirectory = initialFolder,
                OverwritePrompt = false,
                Title = title
            };

            sfd.FileOk += new System.ComponentModel.CancelEventHandler((object sender, System.ComponentModel.CancelEventArgs u) => 
            {
                try
                {
                    if (IsCurrentLibrary(sfd.FileName))
                    {
                        CoreFormsShared.ErrorMessageBox(Resources.jkiAPslaoF());
                        u.Cancel = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the path comparison is reported with a hint about the
                    // 260-character path limit.
                    CoreFormsShared.ErrorMessageBox(ex.Message + " Please ensure that the file path contains less than 260 characters.");
                    u.Cancel = true;
                    return;
                }

                if (LibraryFileFactory.FindLibraryWindow(sfd.FileName) != IntPtr.Zero)
                {
                    CoreFormsShared.ErrorMessageBox(Resources.LSEAMTamyi());
                    u.Cancel = true;
                    return;
                }

                if (!LibraryFileFactory.ValidateLibraryFileName(sfd.FileName))
                {
                    u.Cancel = true;
                    return;
                }

                // Captured into the local variable, which the method returns once the dialog
                // closes with OK.
                SaveLibData = LibraryFileFactory.GetSaveAsLibraryData(sfd.FileName, this);

                if (SaveLibData == null)
                {
                    u.Cancel = true;
                }
            });

            if (sfd.ShowDialog(this) == DialogResult.OK)
            {
                return SaveLibData;
            }

            return null;
        }

        /// <summary>
        /// Saves the selected library under a name the user picks, starting from the next free file
        /// name in its folder, then updates the explorer's stored paths and the window title.
        /// </summary>
        private void SaveLibraryAs()
        {
            LibraryExplorer explorer = GetLibraryExplorer();

            Library library = explorer.GetSelectedLibrary();

            LibraryTreeNode libraryNode = explorer.GetLibraryNode(library);

            string connectionString = library.Connection.ConnectionString;
            string currentFileName = Path.GetFileName(connectionString);
            string folder = Path.GetDirectoryName(connectionString);

            string nextFileName =
                Path.GetFileName(
                CoreShared.GetNextFileName(currentFileName, folder));

            SaveAsLibraryData saveData =
                ShowSaveAsDialog(nextFileName, folder, "Save As");

            if (saveData == null)
            {
                return;
            }

            try
            {
                using (new HourGlass())
                {
                    // Whatever is at the target path is deleted before saving, following the flags
                    // chosen in the dialog.
                    if (!DeleteLibrary(saveData.FileName,
                        saveData.DeleteCustomData,
                        saveData.DeleteCustomExtData,
                        saveData.DeleteCustomTemp,
                        saveData.DeleteRelativeBackup,
                        saveData.DeleteCustomBackup,
                        saveData.DeleteRelativePublish,
                        saveData.DeleteCustomPublish))
                    {
                        return;
                    }

                    if (!SaveLibraryAsFile(saveData.FileName))
                    {
                        return;
                    }

                    RefreshExplorerAfterSaveAs(saveData.FileName, libraryNode.Text, explorer);
                    this.Text = LibraryFileFactory.GetWindowTitle(saveData.FileName);
                }
            }
            finally
            {
                ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Empty);
            }
        }

        /// <summary>
        /// Returns false after reporting a failed save; tooltips are resumed in either case.
        /// </summary>
        private bool SaveLibraryAsFile(string fileName)
        {
            try
            {
                SuspendToolTips();

                ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.eJ7NkLAnrM(), fileName);
                m_Library.SaveAs(fileName);
                return true;
            }
            catch (Exception ex)
            {
                CoreFormsShared.UnhandledException(this, Resources.Xl4wPsqpPw(), ex);
            }
            finally
            {
                ResumeToolTips();
            }

            return false;
        }

        /// <summary>
        /// Expanded-node paths, the selected path and the top path that start with the old node
        /// text are rewritten with the new name. New keys are collected first and added after the
        /// loop, because adding to a Dictionary while enumerating its keys throws.
        /// </summary>
        private void RefreshExplorerAfterSaveAs(string newFileName,
            string oldNodeText, LibraryExplorer explorer)
        {
            string newNodeText = Path.GetFileNameWithoutExtension(newFileName);

            try
            {
                explorer.BeginRefreshTree();
                explorer.RefreshTreeNodes();

                List<string> newPaths = new List<string>();

                Dictionary<string, bool> expandedNodes = explorer.LibraryExplorerTreeView.ExpandedNodes;

                foreach (string path in expandedNodes.Keys)
                {
                    if (path.StartsWith(oldNodeText))
                    {
                        // String.Replace changes every occurrence of the old text in the path, not
                        // only the leading one.
                        string newPath = path.Replace(oldNodeText, newNodeText);

                        if (!expandedNodes.ContainsKey(newPath))
                        {
                            newPaths.Add(newPath);
                        }
                    }
                }

                foreach (string newPath in newPaths)
                {
                    expandedNodes.Add(newPath, true);
                }

                if (explorer.SelectedNodePath.StartsWith(oldNodeText))
                {
                    explorer.SelectedNodePath =
                        explorer.SelectedNodePath.Replace(oldNodeText, newNodeText);
                }

                if (explorer.LibraryExplorerTreeView.TopNodePath.StartsWith(oldNodeText))
                {
                    explorer.LibraryExplorerTreeView.TopNodePath =
                        explorer.LibraryExplorerTreeView.TopNodePath.Replace(oldNodeText, newNodeText);
                }
            }
            finally
            {
                explorer.EndRefreshTree(true);
            }

            // The new file is also added to the recent list.
            RecentLibraries recent = new RecentLibraries();

            recent.AddFile(newFileName);
            recent.SaveList();
        }

        /// <summary>
        /// Runs one action under an hourglass and returns whether it succeeded; failures are
        /// reported inside RevertLibrary or SaveLibrary.
        /// </summary>
        private bool SaveOrRevert(SaveAction action)
        {
            using (new HourGlass())
            {
                if (action == SaveAction.Revert)
                {
                    if (!RevertLibrary())
                    {
                        return false;
                    }
                }
                else if (!SaveLibrary())
                {
                    return false;
                }

                return true;
            }
        }

        private bool RevertLibrary()
        {
            try
            {
                SuspendToolTips();

                ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.RghNXhCbao(), m_Library.Name);
                m_Library.Revert();
                return true;
            }
            catch (Exception e)
            {
                CoreFormsShared.UnhandledException(this, Resources.lbwAdf5C7g(), e);
            }
            finally
            {
                ResumeToolTips();
                ((IWinFormApplication)this).SetStatusMessage(string.Empty);
            }

            return false;
        }

        private bool SaveLibrary()
        {
            try
            {
                SuspendToolTips();

                ((IWinFormApplication)this).SetStatusMessageWithEvents(Resources.eJ7NkLAnrM(), m_Library.Name);
                m_Library.Save();
                return true;
            }
            catch (Exception e)
            {
                CoreFormsShared.UnhandledException(this, Resources.M6kAUhtHQ1(), e);
            }
            finally
            {
                ResumeToolTips();
                ((IWinFormApplication)this).SetStatusMessage(string.Empty);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Most Scenario items use the routed handlers. The three results items and Find are
        /// handled by this form.
        /// </summary>
        private void CreateScenarioMenu()
        {
            Command _Command = new Command("ssim_scenario_menu", "&Scenario", null, null);

            m_MenuCommands.Add(_Command);

            _Command.AddCommand("ssim_new_scenario", m_NewEllipsisMenuText,
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_edit_scenario", "Open", Resources.itYNotGUkQ(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();
            _Command.AddCommand("ssim_run", "Run", Resources.QC5NgsGnCY(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_run_log", "Run Log",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_snapshot", "Snapshot",
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_add_to_results", "Add to Results", Resources.sfYNaWhpC1(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddCommand("ssim_remove_from_results", "Remove from Results", Resources.a5nNM855TQ(),
                OnExecuteRoutedCommand, OnUpdateRoutedCommand);
            _Command.AddSeparator();

            _Command.AddCommand("ssim_select_all_results", "Select all Results",
                OnExecuteSelectAllResults, OnUpdateSelectAllResults);
            _Command.AddCommand("ssim_deselect_all_results", "Deselect all Results",
                OnExecuteDeselectAllResults, OnUpdateDeselectAllResults);
            _Command.AddCommand("ssim_remove_all_results", "Remove all Results",
                OnExecuteRemoveAllResults, OnUpdateRemoveAllResults);

            _Command.AddSeparator();

            _Command.AddCommand("ssim_find", "Find...",
                OnExecuteFind, OnUpdateFind, "Ctrl+F", Keys.F | Keys.Control);
        }

        /// <summary>
        /// Marks every result of each undeleted project active, then raises CollectionChanged once
        /// for each project that has results, which rebuilds the results drop-down.
        /// </summary>
        private void OnExecuteSelectAllResults(Command cmd)
        {
            foreach (Project project in m_Library.Projects)
            {
                if (project.IsDeleted == false)
                {
                    foreach (Scenario scenario in project.Results)
                    {
                        scenario.IsActive = true;
                    }

                    if (project.Results.Count > 0)
                    {
                        project.Results.RaiseCollectionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Enabled as soon as one undeleted, inactive result is found in an undeleted project.
        /// </summary>
        private void OnUpdateSelectAllResults(Command cmd)
        {
            cmd.IsEnabled = false;

            if (m_Library == null)
            {
                return;
            }

            if (m_Session.IsPipelineActive)
            {
                return;
            }

            foreach (Project project in m_Library.Projects)
            {
                if (project.IsDeleted == false)
                {
                    foreach (Scenario scenario in project.Results)
                    {
                        if (scenario.IsDeleted == false & scenario.IsActive == false)
                        {
                            cmd.IsEnabled = true;
                            return;
                        }
                    }
                }
            }
        }

        private void OnExecuteDeselectAllResults(Command cmd)
        {
            foreach (Project project in m_Library.Projects)
            {
                if (project.IsDeleted == false)
                {
                    foreach (Scenario scenario in project.Results)
                    {
                        scenario.IsActive = false;
                    }

                    if (project.Results.Count > 0)
                    {
                        project.Results.RaiseCollectionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Enabled as soon as one undeleted, active result is found in an undeleted project.
        /// </summary>
        private void OnUpdateDeselectAllResults(Command cmd)
        {
            cmd.IsEnabled = false;

            if (m_Library == null)
            {
                return;
            }

            if (m_Session.IsPipelineActive)
            {
                return;
            }

            foreach (Project project in m_Library.Projects)
            {
                if (project.IsDeleted == false)
                {
                    foreach (Scenario scenario in project.Results)
                    {
                        if (scenario.IsDeleted == false & scenario.IsActive == true)
                        {
                            cmd.IsEnabled = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the results list of each project in the library.
        /// </summary>
        private void OnExecuteRemoveAllResults(Command cmd)
        {
            foreach (Project project in m_Library.Projects)
            {
                project.Results.Clear();
            }
        }

        /// <summary>
        /// Enabled when an undeleted project has at least one result.
        /// </summary>
        private void OnUpdateRemoveAllResults(Command cmd)
        {
            cmd.IsEnabled = false;

            if (m_Library == null)
            {
                return;
            }

            if (m_Session.IsPipelineActive)
            {
                return;
            }

            foreach (Project project in m_Library.Projects)
            {
                if (project.IsDeleted == false)
                {
                    if (project.Results.Count > 0)
                    {
                        cmd.IsEnabled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The find form is shown modeless, with this form as its scenario host.
        /// </summary>
        private void OnExecuteFind(Command cmd)
        {
            FindScenarioForm findForm = new FindScenarioForm();
            findForm.SetScenarioHost(this);
            findForm.Show();
        }

        private void OnUpdateFind(Command cmd)
        {
            cmd.IsEnabled = (m_Library != null);
        }

        /// <summary>
        /// The order here fixes the toolbar layout. The job count control goes after Cancel All
        /// Runs, the results drop-down after Remove from Results, and AlignHelpButton takes the
        /// last item, so Online Documentation must stay last.
        /// </summary>
        private void CreateToolbarCommands()
        {
            Command openCommand = new Command("ssim_open_library", "Open",
                Resources.GTONy1V55K(), OnExecuteOpenLibrary, OnUpdateOpenLibrary);

            Command refreshCommand = new Command("ssim_refresh_library", "Refresh",
                Resources.NKqNSRXDwV(), OnExecuteRefreshLibrary, OnUpdateRefreshLibrary);

            Command saveCommand = new Command("ssim_save_all", "Save",
                Resources.LpwNRoQZh9(), OnExecuteSave, OnUpdateSave);

            Command cutCommand = new Command("ssim_cut", "Cut",
                Resources.fFJwMdQDrQ(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command copyCommand = new Command("ssim_copy", "Copy",
                Resources.NMswkm0jYP(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command pasteCommand = new Command("ssim_paste", "Paste",
                Resources.tOqN0QVZEg(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command deleteCommand = new Command("ssim_delete", "Delete",
                Resources.jRowLi6Sb9(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command runCommand = new Command("ssim_run", "Run Scenario",
                Resources.QC5NgsGnCY(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command cancelRunCommand = new Command("ssim_cancel_run", "Cancel All Runs",
                Resources.ubsNLZeHlT(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command importCommand = new Command("ssim_import", "Import",
                Resources.O0FAkOtBVe(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command exportCommand = new Command("ssim_export_all", "Export",
                Resources.IqfAS7oRV0(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command addToResultsCommand = new Command("ssim_add_to_results", "Add to Results",
                Resources.sfYNaWhpC1(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command removeFromResultsCommand = new Command("ssim_remove_from_results", "Remove from Results",
                Resources.a5nNM855TQ(), OnExecuteRoutedCommand, OnUpdateRoutedCommand);

            Command _Command = new Command("ssim_publish_library", "Publish",
                Resources.qsLNZdnLJA(), OnExecutePublish, OnUpdatePublish);

            Command _Command2 = new Command("ssim_help_view", "Online Documentation", Resources.RLSAR0f924(),
                OnExecuteHelpView, null);

            m_ToolbarCommands.Add(openCommand);
            m_ToolbarCommands.Add(refreshCommand);
            m_ToolbarCommands.Add(saveCommand);

            m_ToolbarCommands.Add(Command.CreateSeparatorCommand());
            m_ToolbarCommands.Add(cutCommand);
            m_ToolbarCommands.Add(copyCommand);
            m_ToolbarCommands.Add(pasteCommand);
            m_ToolbarCommands.Add(deleteCommand);

            m_ToolbarCommands.Add(Command.CreateSeparatorCommand());
            m_ToolbarCommands.Add(importCommand);
            m_ToolbarCommands.Add(exportCommand);

            m_ToolbarCommands.Add(Command.CreateSeparatorCommand());
            m_ToolbarCommands.Add(runCommand);
            m_ToolbarCommands.Add(cancelRunCommand);

            m_ToolbarCommands.Add(Command.CreateSeparatorCommand());
            m_ToolbarCommands.Add(addToResultsCommand);
            m_ToolbarCommands.Add(removeFromResultsCommand);

            m_ToolbarCommands.Add(_Command);

            m_ToolbarCommands.Add(_Command2);
        }

        private void InitializeToolbar()
        {
            // The strip must be filled before the inserts, because both inserts find positions by
            // command name. The help button is aligned after them.
            Command.FillToolStrip(ToolStripMain, m_ToolbarCommands);

            InitializeMultiprocessingControl();
            InitializeResultsDropDown();
            AlignHelpButton();

            ToolStripMain.Renderer = new ThemedToolStripRenderer();
            ToolStripMain.Padding = new Padding(6, 4, 6, 4);
            ToolStripMain.ImageScalingSize = new System.Drawing.Size(16, 16);
        }

        /// <summary>
        /// Layout is suspended while both toolbar controls rebuild, and resumed in the finally
        /// block.
        /// </summary>
        private void RefreshToolbar()
        {
            try
            {
                ToolStripMain.SuspendLayout();

                RefreshMultiprocessingControl();
                RefreshResultsDropDown();
            }
            finally
            {
                ToolStripMain.ResumeLayout();
            }
        }

        #region Multiprocessor Counter

        private void DisableMultiprocessingControls()
        {
            m_MultiProcessingControl.SetControlsEnabled(false);
        }

        /// <summary>
        /// After a run only the combo's enabled state is restored from the library; with no library
        /// open nothing changes.
        /// </summary>
        private void RestoreMultiprocessingControls()
        {
            Library library = GetLibrary();

            if (library != null)
            {
                bool isEnabled = library.IsMultiProcessingEnabled();

                m_MultiProcessingControl.SetComboEnabled(isEnabled);
            }
        }

        /// <summary>
        /// Builds the job count control disabled, with choices 1 to 32, and inserts it right after
        /// Cancel All Runs. Its label, validation, focus and change events are wired here.
        /// </summary>
        private void InitializeMultiprocessingControl()
        {
            m_MultiProcessingControl = new MultiProcessingControl(
                ThemeColors2.ToolStripBackground);
            // The control's current size becomes its minimum size.
            m_MultiProcessingControl.MinimumSize = new Size(m_MultiProcessingControl.Width,
                m_MultiProcessingControl.Height);

            m_MultiProcessingControl.MultiprocessingCombo().Text = null;
            m_MultiProcessingControl.SetControlsEnabled(false);

            for (int s = 1; s <= 32; s++)
            {
                m_MultiProcessingControl.MultiprocessingCombo().Items.Add(Convert.ToString(s, System.Globalization.CultureInfo.InvariantCulture));
            }
            m_MultiProcessingHost = new ToolStripControlHost(m_MultiProcessingControl);
            m_MultiProcessingHost.Margin = new Padding(1, 0, 1, 0);

            // If Cancel All Runs were not found, GetToolbarItemIndex returns Count - 1, so the
            // insert index equals Count and the control is appended.
            int insertIndex = GetToolbarItemIndex("ssim_cancel_run") + 1;

            ToolStripMain.Items.Insert(insertIndex, m_MultiProcessingHost);

            m_MultiProcessingControl.MultiprocessingLabel().MouseClick += OnMultiprocessingLabelClick;
            m_MultiProcessingControl.MultiprocessingCombo().Validating += OnMultiprocessingValidating;
            m_MultiProcessingControl.MultiprocessingCombo().LostFocus += OnMultiprocessingLostFocus;
            m_MultiProcessingControl.MultiprocessingCombo().TextChanged += OnMultiprocessingTextChanged;
            m_MultiProcessingControl.MultiprocessingCombo().SelectedIndexChanged += OnMultiprocessingSelectedIndexChanged;

            this.Resize += OnFormResize;
        }

        private void OnMultiprocessingLabelClick(object sender, EventArgs e)
        {
            // An open library is required, because the result of GetLibrary is used without a
            // check.
            Library library = GetLibrary();

            library.SetMultiProcessingEnabled(!library.IsMultiProcessingEnabled());
        }

        /// <summary>
        /// Both change handlers record a user edit only when the text is not being set by
        /// RefreshMultiprocessingControl.
        /// </summary>
        private void OnMultiprocessingSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_SettingMultiprocessingText)
            {
                m_MultiprocessingTextChanged = true;
            }
        }

        private void OnMultiprocessingTextChanged(object sender, EventArgs e)
        {
            if (!m_SettingMultiprocessingText)
            {
                m_MultiprocessingTextChanged = true;
            }
        }

        private void OnMultiprocessingValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // We ignore when this event fires and the control contents
            // have been changed because that indicates programmatical
            // (i.e. non-user) interactions with this event.

            if (m_SettingMultiprocessingText)
            {
                return;
            }

            // Similarly, do nothing if we didn't change anything

            if (!m_MultiprocessingTextChanged)
            {
                return;
            }

            // If we don't have an active library, then get out

            if (GetLibrary() == null)
            {
                return;
            }

            // Nulls are not allowed

            if (string.IsNullOrWhiteSpace(m_MultiProcessingControl.MultiprocessingCombo().Text.Trim()))
            {
                CoreFormsShared.ErrorMessageBox(
                    PelbeRex.Core.Properties.Resources.CORE_MP_JOBS_CANNOT_BE_NULL);

                e.Cancel = true;

                return;
            }

            // Check for non-integers

            int jobCount;

            // After the blank check: "abc" fails parsing, "0" is below 1 and "10000" is above
            // 9999. Each shows its error and sets Cancel, which keeps focus in the combo.
            if (!int.TryParse(m_MultiProcessingControl.MultiprocessingCombo().Text.Trim(), out jobCount))
            {
                CoreFormsShared.ErrorMessageBox(
                    PelbeRex.Core.Properties.Resources.CORE_MP_JOBS_MUST_BE_INTEGER);

                e.Cancel = true;

                return;
            }

            // Check for too few

            if (jobCount < 1)
            {
                CoreFormsShared.ErrorMessageBox(
                    PelbeRex.Core.Properties.Resources.CORE_MP_JOBS_TOO_FEW);

                e.Cancel = true;

                return;
            }

            // Check for too many

            if (jobCount > 9999)
            {
                CoreFormsShared.ErrorMessageBox(
                    PelbeRex.Core.Properties.Resources.CORE_MP_JOBS_TOO_MANY, 9999);

                e.Cancel = true;

                return;
            }
        }

        private void OnMultiprocessingLostFocus(object sender, EventArgs e)
        {
            // If we didn't change anything, don't do anything

            if (m_MultiprocessingTextChanged)
            {
                // Now that we are in the process of accepting the change,
                // reset our flag for change detection.

                m_MultiprocessingTextChanged = false;

                // A change is accepted only while multiprocessing is enabled; otherwise the edit
                // flag is cleared and the text is left as typed.
                Library library = GetLibrary();

                // We only do actions if we are in multiprocessing mode

                if (library != null && library.IsMultiProcessingEnabled())
                {
                    string jobText = m_MultiProcessingControl.MultiprocessingCombo().Text;

                    // Null text falls back to the library's maximum parallel job count.
                    if (jobText == null)
                    {
                        jobText = library.GetMaxParallelJobs().ToString();
                    }

                    int requestedJobs = Convert.ToInt32(jobText);

                    // The shared helper receives the requested count and returns the count to use,
                    // which replaces the combo text.
                    int allowedJobs = Shared.WarnUserAndUpdateJobAmountIfLicenseLimitExceeded(library, this, requestedJobs, false);

                    m_MultiProcessingControl.MultiprocessingCombo().Text = allowedJobs.ToString();
                }
            }
        }

        /// <summary>
        /// While the combo is disabled, its text selection is cleared on every resize.
        /// </summary>
        private void OnFormResize(object sender, EventArgs e)
        {
            // Make sure we aren't holding the text when inactive

            if (!m_MultiProcessingControl.MultiprocessingCombo().Enabled)
            {
                m_MultiProcessingControl.MultiprocessingCombo().SelectionLength = 0;
            }
        }

        /// <summary>
        /// Clears and disables the combo. With a library open, it then enables the combo according
        /// to the library's multiprocessing flag and shows the configured job count. The guard flag
        /// stays set until the finally block, so none of these writes counts as a user edit.
        /// </summary>
        private void RefreshMultiprocessingControl()
        {
            try
            {
                m_SettingMultiprocessingText = true;

                m_MultiProcessingControl.MultiprocessingCombo().Text = null;

                m_MultiProcessingControl.SetControlsEnabled(false);

                Library library = GetLibrary();

                if (library != null)
                {
                    bool isEnabled = library.IsMultiProcessingEnabled();

                    m_MultiProcessingControl.SetComboEnabled(isEnabled);

                    int jobCount = library.GetConfiguredParallelJobs();

                    m_MultiProcessingControl.MultiprocessingCombo().Text = Convert.ToString(jobCount);
                }
            }
            finally
            {
                m_SettingMultiprocessingText = false;
            }
        }
        #endregion

        #region Results Counter

        /// <summary>
        /// The drop-down starts disabled and sits right after Remove from Results.
        /// RefreshResultsDropDown enables it when any project has results.
        /// </summary>
        private void InitializeResultsDropDown()
        {
            m_ResultsDropDown = new ToolStripDropDownButton()
            {
                Image = Resources.ixrwBJsrWv(),
                TextImageRelation = TextImageRelation.ImageBeforeText,
                DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                ImageScaling = ToolStripItemImageScaling.None,
                Text = "Results",
                ToolTipText = "Select or Deselect Results",
                Enabled = false
            };

            ToolStripMain.Items.Insert(
                GetToolbarItemIndex("ssim_remove_from_results") + 1, m_ResultsDropDown);

            m_ResultsDropDown.DropDownOpening += OnResultsDropDownOpening;
        }

        /// <summary>
        /// Takes the last toolbar item to be the help button, the final command added by
        /// CreateToolbarCommands, and makes it image-only and right-aligned.
        /// </summary>
        private void AlignHelpButton()
        {
            ToolStripButton helpButton = (ToolStripButton)ToolStripMain.Items[ToolStripMain.Items.Count - 1];

            helpButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            helpButton.Alignment = ToolStripItemAlignment.Right;
        }

        /// <summary>
        /// Adds one item per result, then Select All, Deselect All and Remove All with enabled
        /// states from the active count. For example, 3 results with 1 active enables all three;
        /// with 3 active, Select All is disabled.
        /// </summary>
        private static void FillResultsItems(Project project, ToolStripItemCollection items)
        {
            int activeCount = 0;

            foreach (Scenario scenario in project.Results)
            {
                items.Add(new ScenarioMenuItem(scenario));

                if (scenario.IsActive)
                {
                    activeCount = activeCount + 1;
                }
            }

            items.Add(new ToolStripSeparator());

            SelectAllMenuItem selectAllItem =
                new SelectAllMenuItem(project)
                {
                    Enabled = (activeCount < project.Results.Count)
                };

            items.Add(selectAllItem);

            DeselectAllMenuItem deselectAllItem = 
                new DeselectAllMenuItem(project)
                {
                    Enabled = (activeCount > 0)
                };

            items.Add(deselectAllItem);

            items.Add(new ToolStripSeparator());

            RemoveAllMenuItem removeAllItem = 
                new RemoveAllMenuItem(project)
                {
                    Enabled = (project.Results.Count > 0)
                };

            items.Add(removeAllItem);
        }

        /// <summary>
        /// One project with results fills the drop-down directly, while several projects get one
        /// submenu each. The drop-down is enabled only when at least one project qualifies.
        /// </summary>
        private void RefreshResultsDropDown()
        {
            m_ResultsDropDown.Enabled = false;
            m_ResultsDropDown.DropDownItems.Clear();

            List<Project> projects = GetProjectsWithResults();

            bool showLibraryName = HasMultipleLibraries(projects);

            if (projects.Count == 1)
            {
                FillResultsItems(projects.First(),
                    m_ResultsDropDown.DropDownItems);
            }
            else if (projects.Count > 1)
            {
                foreach (Project project in projects)
                {
                    LibraryObjectMenuItem projectItem = new LibraryObjectMenuItem(project,
                        showLibraryName);

                    FillResultsItems(project, projectItem.DropDownItems);

                    m_ResultsDropDown.DropDownItems.Add(projectItem);
                }
            }

            m_ResultsDropDown.Enabled = projects.Count > 0;
        }

        /// <summary>
        /// Item text is refreshed just before the menu shows, down to one submenu level. Types are
        /// compared exactly, so subclasses of these item types are skipped.
        /// </summary>
        private void OnResultsDropDownOpening(object sender, EventArgs e)
        {
            foreach (ToolStripItem item in m_ResultsDropDown.DropDownItems)
            {
                if (item.GetType() == typeof(ScenarioMenuItem))
                {
                    ((ScenarioMenuItem)item).UpdateText();
                }
                else if (item.GetType() == typeof(LibraryObjectMenuItem))
                {
                    LibraryObjectMenuItem projectItem = (LibraryObjectMenuItem)item;
                    projectItem.UpdateText();

                    foreach (ToolStripItem childItem in projectItem.DropDownItems)
                    {
                        if (childItem.GetType() == typeof(ScenarioMenuItem))
                        {
                            ((ScenarioMenuItem)childItem).UpdateText();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when at least one result of the project is not deleted.
        /// </summary>
        private static bool HasUndeletedResults(Project project)
        {
            foreach (Scenario scenario in project.Results)
            {
                if (scenario.IsDeleted == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the undeleted, undisposed projects of the open library that have at least one
        /// undeleted result.
        /// </summary>
        private List<Project> GetProjectsWithResults()
        {
            List<Project> projects = new List<Project>();

            foreach (Project project in m_Library.Projects)
            {
                if (project.IsDeleted == false &&
                    project.IsDisposed == false &&
                    HasUndeletedResults(project))
                {
                    projects.Add(project);
                }
            }

            return projects;
        }

        /// <summary>
        /// True when the projects span more than one library; the project submenu items then show
        /// the library name.
        /// </summary>
        private static bool HasMultipleLibraries(List<Project> projects)
        {
            List<Library> libraries = new List<Library>();

            foreach (Project project in projects)
            {
                if (!libraries.Contains(project.Library))
                {
                    libraries.Add(project.Library);
                }
            }

            return libraries.Count > 1;
        }
        #endregion

        /// <summary>
        /// Finds a toolbar item through the Command stored in its Tag. When none matches, it
        /// returns the last index instead of -1.
        /// </summary>
        private int GetToolbarItemIndex(string commandName)
        {
            for (int s = 0; s < ToolStripMain.Items.Count; s++)
            {
                ToolStripItem t = ToolStripMain.Items[s];

                if (t.Tag != null)
                {
                    if (t.Tag.GetType() == typeof(Command))
                    {
                        if (((Command)t.Tag).Name == commandName)
                        {
                            return s;
                        }
                    }
                }
            }

            return ToolStripMain.Items.Count - 1;
        }

        #region View Hosting

        /// <summary>
        /// Panel2 is either empty or holds only the tab control, so null means no tabs are open.
        /// </summary>
        private ClosableTabControl GetTabControl()
        {
            if (SplitContainerMain.Panel2.Controls.Count == 0)
            {
                return null;
            }

            return (ClosableTabControl)SplitContainerMain.Panel2.Controls[0];
        }

        /// <summary>
        /// Requires a tab control to exist. When its last page is gone it is unhooked, disposed and
        /// removed, so GetTabControl returns null again and the Window commands that test for it
        /// disable.
        /// </summary>
        private void RemoveTabControlIfEmpty()
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl.TabPages.Count == 0)
            {
                tabControl.CloseRequested -= OnTabCloseRequested;
                tabControl.CloseAllRequested -= OnTabCloseAllRequested;
                tabControl.CloseAllButThisRequested -= OnTabCloseAllButThisRequested;
                tabControl.DetachRequested -= OnTabDetachRequested;

                tabControl.Dispose();
                SplitContainerMain.Panel2.Controls.Clear();

                this.Invalidate();
            }
        }

        /// <summary>
        /// Creates the tab control on first use and hooks its close and detach requests; later
        /// calls return the existing one.
        /// </summary>
        private ClosableTabControl GetOrCreateTabControl()
        {
            if (GetTabControl() == null)
            {
                ClosableTabControl tabControl =
                    new ClosableTabControl();

                SplitContainerMain.Panel2.Controls.Add(tabControl);

                tabControl.CloseRequested += OnTabCloseRequested;
                tabControl.CloseAllRequested += OnTabCloseAllRequested;
                tabControl.CloseAllButThisRequested += OnTabCloseAllButThisRequested;
                tabControl.DetachRequested += OnTabDetachRequested;
            }

            return GetTabControl();
        }

        /// <summary>
        /// Adds a page even if a view with the same tag is already open, so callers check GetView
        /// first, as ShowProjectExplorer and OnExecuteManagePackages do. The new page is then
        /// selected by its tag.
        /// </summary>
        private void HostViewInTab(PelbeRexView view,
            string title, object tag)
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(this.Handle);

                    ClosableTabControl tabControl = GetOrCreateTabControl();
                    string tabTitle = GetTabTitle(title);

                    tabControl.TabPages.Add(
                        new ViewTabPage(view, tabTitle, tag));

                    tabControl.SelectTabByTag(tag);
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        private PelbeRexView FindTabView(object tag)
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl != null)
            {
                return tabControl.FindViewByTag(tag);
            }

            return null;
        }

        private PelbeRexView FindDetachedView(object tag)
        {
            foreach (DetachForm detachForm in m_DetachedForms)
            {
                if (LibraryFileFactory.AreTagsEqual(detachForm.Tag, tag))
                {
                    return detachForm.View;
                }
            }

            return null;
        }

        /// <summary>
        /// Tabs are searched before detached windows.
        /// </summary>
        private PelbeRexView FindView(object tag)
        {
            PelbeRexView view = FindTabView(tag);

            if (view == null)
            {
                view = FindDetachedView(tag);
            }

            return view;
        }

        private void CloseTab(int index)
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(this.Handle);

                    CloseTabViewAt(index);
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Closes any tab and any detached form that carry this tag.
        /// </summary>
        private void CloseViewInternal(object tag)
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(this.Handle);

                    CloseTabView(tag);
                    CloseDetachedView(tag);
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Before a project is deleted, closes its explorer and the chart, map and image views
        /// whose tags are built from the project's core_Chart, core_Map and core_Image rows.
        /// </summary>
        private void CloseProjectViews(Project project)
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(Handle);

                    ProjectExplorerTag projectTag = new ProjectExplorerTag(project);

                    CloseTabView(projectTag);
                    CloseDetachedView(projectTag);

                    foreach (DataRowView row in project.GetDataSheet("core_Chart").GetData().DefaultView)
                    {
                        string chartTag = CoreFormsShared.CreateChartTag(
                            Convert.ToInt32(row.Row["ChartId"]), project.Library);

                        CloseTabView(chartTag);
                        CloseDetachedView(chartTag);
                    }

                    foreach (DataRowView row in project.GetDataSheet("core_Map").GetData().DefaultView)
                    {
                        // Maps and images both use file-visualization tags, each built from its
                        // own id column.
                        string mapTag = CoreFormsShared.CreateFileVizTag(
                            Convert.ToInt32(row.Row["MapId"]), project.Library);

                        CloseTabView(mapTag);
                        CloseDetachedView(mapTag);
                    }

                    foreach (DataRowView row in project.GetDataSheet("core_Image").GetData().DefaultView)
                    {
                        string imageTag = CoreFormsShared.CreateFileVizTag(
                            Convert.ToInt32(row.Row["ImageId"]), project.Library);

                        CloseTabView(imageTag);
                        CloseDetachedView(imageTag);
                    }
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        private void CloseScenarioViews(Scenario scenario)
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(Handle);

                    ScenarioExplorerTag scenarioTag = new ScenarioExplorerTag(scenario);

                    CloseTabView(scenarioTag);
                    CloseDetachedView(scenarioTag);
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        private void CloseOtherTabs(int index)
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(this.Handle);

                    GetTabControl().CloseAllButTab(index);
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Closes every tab and every detached form. Detached forms are closed from the end of the
        /// list because each close removes its entry through OnDetachedFormClosed.
        /// </summary>
        private void CloseAllViews()
        {
            using (new HourGlass())
            {
                try
                {
                    NativeMethods.LockWindowUpdate(this.Handle);

                    ClosableTabControl tabControl = GetTabControl();
                    if (tabControl != null)
                    {
                        tabControl.CloseAllTabs();
                        RemoveTabControlIfEmpty();
                    }

                    for (int s = m_DetachedForms.Count - 1; s >= 0; s--)
                    {
                        m_DetachedForms[s].Close();
                    }
                }
                finally
                {
                    NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        private void CloseTabView(object tag)
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl != null)
            {
                tabControl.CloseTabByTag(tag);
                RemoveTabControlIfEmpty();
            }
        }

        private void CloseTabViewAt(int index)
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl != null)
            {
                tabControl.CloseTabAt(index);
                RemoveTabControlIfEmpty();
            }
        }

        /// <summary>
        /// Closes only the first detached form whose tag matches.
        /// </summary>
        private void CloseDetachedView(object tag)
        {
            foreach (DetachForm detachForm in m_DetachedForms)
            {
                if (LibraryFileFactory.AreTagsEqual(detachForm.Tag, tag))
                {
                    detachForm.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Renames the matching tab and the first matching detached form.
        /// </summary>
        private void SetViewTitleInternal(object tag, string title)
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl != null)
            {
                tabControl.RenameTabByTag(tag, title);
            }

            foreach (DetachForm detachForm in m_DetachedForms)
            {
                if (LibraryFileFactory.AreTagsEqual(detachForm.Tag, tag))
                {
                    detachForm.Text = title;
                    return;
                }
            }
        }

        /// <summary>
        /// Selects the matching tab, then restores and activates the first matching detached form.
        /// </summary>
        private void ActivateViewInternal(object tag)
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl != null)
            {
                tabControl.SelectTabByTag(tag);
            }

            foreach (DetachForm detachForm in m_DetachedForms)
            {
                if (LibraryFileFactory.AreTagsEqual(detachForm.Tag, tag))
                {
                    detachForm.WindowState = FormWindowState.Normal;
                    detachForm.Activate();
                    return;
                }
            }
        }

        /// <summary>
        /// Moves a tab's view into a new detached form. The view is taken out of the tab page
        /// before the tab closes, so it is not removed along with the page. The form is then sized
        /// to the tab control's client area and shown.
        /// </summary>
        private void DetachTab(int index)
        {
            DetachForm detachForm =
                new DetachForm();
            ClosableTabControl tabControl = GetTabControl();

            ViewTabPage tabPage =
                (ViewTabPage)tabControl.TabPages[index];

            // The page's first control is cast to the view; a page holding something else would
            // throw here.
            PelbeRexView view = (PelbeRexView)tabPage.Controls[0];

            string title = tabPage.GetTitle();

            object tag = tabPage.Tag;

            tabPage.Controls.RemoveAt(0);

            CloseTab(index);

            detachForm.AttachView(view, title, tag);
            detachForm.StartPosition = FormStartPosition.CenterScreen;

            detachForm.Size = tabControl.ClientSize;
            detachForm.Show();

            // Tracking the form lets FindView, the close operations and the Window menu reach it.
            m_DetachedForms.Add(detachForm);
            detachForm.FormClosed +=
                new FormClosedEventHandler(OnDetachedFormClosed);
        }

        /// <summary>
        /// Scanning from the end, removes the first entry whose tag is the same object as the
        /// closed form's tag.
        /// </summary>
        private void OnDetachedFormClosed(object sender, FormClosedEventArgs e)
        {
            DetachForm detachForm =
                (DetachForm)sender;

            for (int p = m_DetachedForms.Count - 1; p >= 0; p--)
            {
                // The tag is matched by reference here. Elsewhere LibraryFileFactory.AreTagsEqual is
                // used.
                if (m_DetachedForms[p].Tag == detachForm.Tag)
                {
                    m_DetachedForms.RemoveAt(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Close requests are cancelled while the split container's children fail validation.
        /// </summary>
        private void OnTabCloseRequested(object sender, IndexedCancelEventArgs e)
        {
            if (!SplitContainerMain.Validate())
            {
                e.Cancel = true;
                return;
            }

            CloseTab(e.GetIndex());
        }

        private void OnTabCloseAllRequested(object sender, IndexedCancelEventArgs e)
        {
            if (!SplitContainerMain.Validate())
            {
                e.Cancel = true;
                return;
            }

            CloseAllViews();
        }

        private void OnTabCloseAllButThisRequested(object sender, IndexedCancelEventArgs e)
        {
            if (!SplitContainerMain.Validate())
            {
                e.Cancel = true;
                return;
            }

            CloseOtherTabs(e.GetIndex());
        }

        /// <summary>
        /// Detach requests are not validated first.
        /// </summary>
        private void OnTabDetachRequested(object sender, IndexedCancelEventArgs e)
        {
            DetachTab(e.GetIndex());
        }

        /// <summary>
        /// Strips a known prefix: "Library : " and "Project : " are 10 characters and "Scenario : "
        /// is 11, so "Scenario : Base" becomes "Base".
        /// </summary>
        private string GetTabTitle(string title)
        {
            if (title.StartsWith("Library : "))
            {
                return title.Substring(10);
            }
            else if (title.StartsWith("Project : "))
            {
                return title.Substring(10);
            }
            else if (title.StartsWith("Scenario : "))
            {
                return title.Substring(11);
            }
            else
            {
                return title;
            }
        }
        #endregion

        #region View Management Operations

        /// <summary>
        /// Fixed Window items; OnWindowMenuOpening appends a numbered list of the open views below
        /// them.
        /// </summary>
        private void CreateWindowMenu()
        {
            Command windowMenu = new Command("ssim_window_menu",
                "&Window");

            m_MenuCommands.Add(windowMenu);

            windowMenu.Commands.Add(new Command("ssim_close_window",
                "Close", OnExecuteCloseWindow, OnUpdateCloseWindow));
            windowMenu.Commands.Add(new Command("ssim_close_all_windows",
                "Close All", OnExecuteCloseAllWindows, OnUpdateCloseAllWindows));

            windowMenu.Commands.Add(Command.CreateSeparatorCommand());

            windowMenu.Commands.Add(new Command("ssim_detach_window",
                "Detach", OnExecuteDetachWindow, OnUpdateDetachWindow));

            windowMenu.Commands.Add(Command.CreateSeparatorCommand());

            windowMenu.Commands.Add(new Command("ssim_show_task_monitor",
                "Run Monitor", OnExecuteShowTaskMonitor, OnUpdateShowTaskMonitor));
        }

        private void HookWindowMenu()
        {
            Command.GetMenuItem(MenuStripMain, "ssim_window_menu").DropDownOpening += OnWindowMenuOpening;
        }

        /// <summary>
        /// Closes the selected tab; the update handler disables this item when there is no tab
        /// control.
        /// </summary>
        private void OnExecuteCloseWindow(Command cmd)
        {
            ClosableTabControl tabControl = GetTabControl();

            CloseTab(tabControl.SelectedIndex);
        }

        private void OnUpdateCloseWindow(Command cmd)
        {
            cmd.IsEnabled = (GetTabControl() != null);
        }

        private void OnExecuteCloseAllWindows(Command cmd)
        {
            CloseAllViews();
        }

        private void OnUpdateCloseAllWindows(Command cmd)
        {
            ClosableTabControl tabControl = GetTabControl();

            // Close All stays enabled while only detached forms are open, since CloseAllViews
            // closes those too.
            cmd.IsEnabled = (tabControl != null || m_DetachedForms.Count > 0);
        }

        private void OnExecuteDetachWindow(Command cmd)
        {
            ClosableTabControl tabControl = GetTabControl();

            DetachTab(tabControl.SelectedIndex);
        }

        /// <summary>
        /// Detach is enabled only while the tab control holds focus.
        /// </summary>
        private void OnUpdateDetachWindow(Command cmd)
        {
            ClosableTabControl tabControl = GetTabControl();

            if (tabControl == null)
            {
                cmd.IsEnabled = false;
                return;
            }

            cmd.IsEnabled = tabControl.ContainsFocus;
        }

        private void OnExecuteShowTaskMonitor(Command cmd)
        {
            CoreFormsShared.ShowTaskMonitor(m_Session);
        }

        private void OnUpdateShowTaskMonitor(Command cmd)
        {
            cmd.IsEnabled = (m_Library != null);
        }

        private void OnTabMenuItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;

            GetTabControl().SelectTabByTag(menuItem.Tag);
        }

        private void OnDetachedMenuItemClick(object sender, EventArgs e)
        {
            foreach (DetachForm detachForm in m_DetachedForms)
            {
                // Tags are compared by reference here, not through AreTagsEqual.
                if (((ToolStripMenuItem)sender).Tag == detachForm.Tag)
                {
                    detachForm.WindowState = FormWindowState.Normal;
                    detachForm.Activate();
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the window list each time the menu opens. Old entries are cleared, a separator
        /// is added when any view is open, and then tabs and detached forms are numbered in one
        /// sequence: two tabs and one detached form give 1., 2. and 3.
        /// </summary>
        private void OnWindowMenuOpening(object sender, EventArgs e)
        {
            ClosableTabControl tabControl = GetTabControl();

            ToolStripMenuItem windowMenuItem =
                Command.GetMenuItem(MenuStripMain, "ssim_window_menu");

            ClearWindowMenuItems(windowMenuItem);

            if (tabControl != null || m_DetachedForms.Count > 0)
            {
                windowMenuItem.DropDownItems.Add(new ToolStripSeparator());
            }

            int p = 1;

            if (GetTabControl() != null)
            {
                AddTabMenuItems(windowMenuItem, ref p);
            }

            AddDetachedMenuItems(windowMenuItem, ref p);
        }

        /// <summary>
        /// Removes items whose exact type is ActionMenuItem or ImageMenuItem, then any separators
        /// left at the end, so the separator added on each opening does not pile up.
        /// </summary>
        private void ClearWindowMenuItems(ToolStripMenuItem menuItem)
        {
            for (int s = menuItem.DropDownItems.Count - 1; s >= 0; s--)
            {
                ToolStripItem t = menuItem.DropDownItems[s];

                if (t.GetType() == typeof(ActionMenuItem) ||
                    t.GetType() == typeof(ImageMenuItem))
                {
                    menuItem.DropDownItems.RemoveAt(s);
                }
            }

            for (int s = menuItem.DropDownItems.Count - 1; s >= 0; s--)
            {
                if (menuItem.DropDownItems[s].GetType() != typeof(ToolStripSeparator))
                {
                    break;
                }

                menuItem.DropDownItems.RemoveAt(s);
            }
        }

        private void AddTabMenuItems(ToolStripMenuItem menuItem, ref int itemNumber)
        {
            foreach (ViewTabPage tabPage in GetTabControl().TabPages)
            {
                // Each label pads the number and its dot to six characters, for example "1."
                // followed by four spaces, before the title. The tab's tag is stored for
                // OnTabMenuItemClick.
                ActionMenuItem item =
                    new ActionMenuItem(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-6}{1}",
                    (itemNumber.ToString() + "."), tabPage.GetTitle())
                    , null, new EventHandler(OnTabMenuItemClick));

                item.Tag = tabPage.Tag;

                menuItem.DropDownItems.Add(item);

                itemNumber = itemNumber + 1;
            }
        }

        private void AddDetachedMenuItems(ToolStripMenuItem menuItem, ref int itemNumber)
        {
            foreach (DetachForm detachForm in m_DetachedForms)
            {
                ActionMenuItem item =
                    new ActionMenuItem(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-6}{1}",
                    (itemNumber.ToString() + "."), detachForm.Text),
                    null, new EventHandler(OnDetachedMenuItemClick));

                item.Tag = detachForm.Tag;

                menuItem.DropDownItems.Add(item);

                itemNumber = itemNumber + 1;
            }
        }
        #endregion

        #region Profile Button

        /// <summary>
        /// Shows the profile item with a round 16-pixel avatar: the fetched profile image when one
        /// is available, otherwise a circle drawn from the username initial.
        /// </summary>
        private void InitializeProfileButton()
        {
            if (m_ProfileButtonInitialized)
            {
                // Exit if we already did this, to prevent double loading.
                return;
            }

            ToolStripMenuItem Item = Command.GetMenuItem(MenuStripMain, "ssim_profile_button");

            Item.Text = string.Empty;
            Item.Visible = true;
            Item.Padding = new Padding(8, 0, 8, 0);

            // A remote image is fetched only for an authenticated user whose profile image URL
            // exists and does not contain the excluded host text.
            if (AuthState.IsAuthenticated() && AuthState.GetProfileImageUrl() != null &&
                !AuthState.GetProfileImageUrl().Contains("gravatar"))
            {
                try
                {
                    // The continuation runs on the UI synchronization context, so it may set
                    // Item.Image. A faulted or empty fetch falls back to the initial, and the
                    // catch handles an exception thrown before the task is returned.
                    AuthState.FetchProfileImage().ContinueWith(task =>
                    {
                        if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
                        {
                            Item.Image = ProfileAvatar.CreateCircle(task.Result, 16, 16);
                        }
                        else
                        {
                            Item.Image = ProfileAvatar.CreateCircle(AuthState.GetUsernameInitial(), 16, 16, null);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch
                {
                    Item.Image = ProfileAvatar.CreateCircle(AuthState.GetUsernameInitial(), 16, 16, null);
                }
            }
            else
            {
                Item.Image = ProfileAvatar.CreateCircle(AuthState.GetUsernameInitial(), 16, 16, null);
            }

            // The flag is set before the image arrives, so a second sign-in event does not start
            // another fetch.
            m_ProfileButtonInitialized = true;
        }

        #endregion

        #region IWinFormApplication Members

        /// <summary>
        /// Hosts the specified view.
        /// </summary>
        /// <param name="view"></param>
        void IWinFormApplication.HostView(PelbeRexView view, string title, object tag)
        {
            // Every HostView overload ignores size and position and hosts the view in a tab.
            this.HostViewInTab(view, title, tag);
        }

        /// <summary>
        /// Hosts the specified view.
        /// </summary>
        /// <param name="view"></param>
        void IWinFormApplication.HostView(PelbeRexView view, string title, int width, int height, object tag)
        {
            this.HostViewInTab(view, title, tag);
        }

        /// <summary>
        /// Hosts the specified view.
        /// </summary>
        void IWinFormApplication.HostView(PelbeRexView view, string title, Point startLocation, int width, int height, object tag)
        {
            this.HostViewInTab(view, title, tag);
        }

        /// <summary>
        /// Hosts the specified view.
        /// </summary>
        void IWinFormApplication.HostView(PelbeRexView view, string title, FormStartPosition startPosition, int width, int height, object tag)
        {
            this.HostViewInTab(view, title, tag);
        }

        /// <summary>
        /// Gets the specified view for the specified tag.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        PelbeRexView IWinFormApplication.GetView(object tag)
        {
            // Tabs are searched first, then detached forms; null when no view carries the tag.
            return FindView(tag);
        }

        /// <summary>
        /// Activates the specified view.
        /// </summary>
        /// <param name="tag"></param>
        void IWinFormApplication.ActivateView(object tag)
        {
            this.ActivateViewInternal(tag);
        }

        /// <summary>
        /// Closes the specified view.
        /// </summary>
        /// <param name="tag"></param>
        void IWinFormApplication.CloseView(object tag)
        {
            this.CloseViewInternal(tag);
        }

        /// <summary>
        /// Sets the view's title.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="title"></param>
        void IWinFormApplication.SetViewTitle(object tag, string title)
        {
            this.SetViewTitleInternal(tag, title);
        }

        /// <summary>
        /// Sets the specified text in the status bar.
        /// </summary>
        /// <param name="message"></param>
        void IWinFormApplication.SetStatusMessage(string message)
        {
            // A call from another thread is queued with BeginInvoke and returns before the label
            // changes.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StatusMessageHandler(this.SetStatusMessageInternal), message);
            }
            else
            {
                this.SetStatusMessageInternal(message);
            }
        }

        /// <summary>
        /// Sets the specified text in the status bar.
        /// </summary>
        /// <param name="message"></param>
        void IWinFormApplication.SetStatusMessage(string message, params object[] args)
        {
            ((IWinFormApplication)this).SetStatusMessage(string.Format(
                System.Globalization.CultureInfo.InvariantCulture, message, args));
        }

        /// <summary>
        /// Sets the specified text in the status bar and processes pending events.
        /// </summary>
        /// <param name="message"></param>
        void IWinFormApplication.SetStatusMessageWithEvents(string message)
        {
            // Off the UI thread, the update, including its DoEvents, is queued and runs on the UI
            // thread later.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StatusMessageHandler(this.SetStatusMessageWithEventsInternal), message);
            }
            else
            {
                this.SetStatusMessageWithEventsInternal(message);
            }
        }

        /// <summary>
        /// Sets the specified text in the status bar with the specified arguments.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void IWinFormApplication.SetStatusMessageWithEvents(string message, params object[] args)
        {
            ((IWinFormApplication)this).SetStatusMessageWithEvents(string.Format(System.Globalization.CultureInfo.InvariantCulture, message, args));
        }

        /// <summary>
        /// Starts the progress indicator for the specified number of tasks.
        /// </summary>
        /// <param name="totalTasks"></param>
        void IWinFormApplication.StartProgressIndicator(int totalTasks)
        {
            // The progress calls use the same marshalling, so steps from a worker thread are
            // applied in queue order on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new StartProgressHandler(StartProgressInternal), totalTasks);
            }
            else
            {
                StartProgressInternal(totalTasks);
            }
        }

        /// <summary>
        /// Steps the progress indicator.
        /// </summary>
        void IWinFormApplication.StepProgressIndicator()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StepProgressHandler(this.StepProgressInternal));
            }
            else
            {
                StepProgressInternal();
            }
        }

        /// <summary>
        /// Completes the progress indicator.
        /// </summary>
        void IWinFormApplication.CompleteProgressIndicator()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new CompleteProgressHandler(this.CompleteProgressInternal));
            }
            else
            {
                CompleteProgressInternal();
            }
        }

        /// <summary>
        /// Gets the current data provider from setting.
        /// </summary>
        /// <returns></returns>
        string IWinFormApplication.GetCurrentDataProvider()
        {
            // A saved preference of excel on a machine without Excel is rewritten in the saved
            // settings as core_csv.
            AddPackageSettings settings = new AddPackageSettings();

            if (settings.CurrentDataProvider == "excel" && !m_Session.ExcelInstalled)
            {
                // If the preferred provider is set to Excel, but Excel is not
                // installed, then roll down to core_csv.

                ((IWinFormApplication)this).SetCurrentDataProvider("core_csv");
            }

            return settings.CurrentDataProvider;
        }

        /// <summary>
        /// Sets the current data provider into settings.
        /// </summary>
        /// <param name="value"></param>
        void IWinFormApplication.SetCurrentDataProvider(string value)
        {
            AddPackageSettings settings = new AddPackageSettings();

            settings.CurrentDataProvider = value;
            settings.SaveSettings();
        }

        /// <summary>
        /// Gets the current Library folder from setting.
        /// </summary>
        /// <returns></returns>
        string IWinFormApplication.GetCurrentLibraryFolder()
        {
            // A blank or missing saved folder falls back to the Documents folder, which is also
            // saved through the session's application object.
            AddPackageSettings settings = new AddPackageSettings();

            if (string.IsNullOrWhiteSpace(settings.CurrentOpenLibraryFolder) ||
                !Directory.Exists(settings.CurrentOpenLibraryFolder))
            {
                string MyDocuments = CoreShared.GetDocumentsFolder(true);

                m_Session.Application.SetCurrentLibraryFolder(MyDocuments);
                
                return MyDocuments;
            }

            return settings.CurrentOpenLibraryFolder;
        }

        /// <summary>
        /// Sets the current Library folder from setting.
        /// </summary>
        /// <param name="value"></param>
        void IWinFormApplication.SetCurrentLibraryFolder(string value)
        {
            AddPackageSettings settings = new AddPackageSettings();

            settings.CurrentOpenLibraryFolder = value;
            settings.SaveSettings();
        }

        /// <summary>
        /// Gets the current Add Package folder from setting.
        /// </summary>
        /// <returns></returns>
        string IWinFormApplication.GetCurrentAddPackageFolder()
        {
            AddPackageSettings settings = new AddPackageSettings();

            if (string.IsNullOrWhiteSpace(settings.CurrentAddPackageFolder) ||
                !Directory.Exists(settings.CurrentAddPackageFolder))
            {
                // The add-package folder falls back to the Personal special folder instead.
                string MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                m_Session.Application.SetCurrentAddPackageFolder(MyDocuments);
                
                return MyDocuments;
            }

            return settings.CurrentAddPackageFolder;
        }

        /// <summary>
        /// Sets the current Add Package folder from setting.
        /// </summary>
        /// <param name="value"></param>
        void IWinFormApplication.SetCurrentAddPackageFolder(string value)
        {
            AddPackageSettings settings = new AddPackageSettings();

            settings.CurrentAddPackageFolder = value;
            settings.SaveSettings();
        }

        /// <summary>
        /// Gets the bounds of the workspace.
        /// </summary>
        /// <returns></returns>
        Rectangle IWinFormApplication.GetWorkspaceBounds()
        {
            // Bounds of the client area panel, relative to its parent panel.
            return this.PanelMainClientArea.Bounds;
        }

        /// <summary>
        /// Shows the project explorer for the specified project.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="dataSheetName"></param>
        void IWinFormApplication.ShowProjectExplorer(Project project, string dataSheetName)
        {
            // Reuses an open project explorer found by its tag; otherwise creates one that starts
            // at the data feed containing dataSheetName, if there is one.
            using (new HourGlass())
            {
                ProjectExplorerTag tag = new ProjectExplorerTag(project);
                IWinFormApplication app = this;

                if (app.GetView(tag) != null)
                {
                    app.ActivateView(tag);
                    return;
                }

                ProjectDataFeedExplorer explorer = new ProjectDataFeedExplorer();

                explorer.InitType(m_Session, project.Library, project, null);
                explorer.Initialize(GetDataFeedName(dataSheetName, project));

                int width = m_Session.Application.GetWorkspaceBounds().Width;
                int height = m_Session.Application.GetWorkspaceBounds().Height;

                // The size is two thirds of the workspace; for example, 1342 by 682 gives 894 by
                // 454 with integer division. HostView then ignores it.
                width = width * 2 / 3;
                height = height * 2 / 3;

                string title = "Project : " + project.Name;

                // Simple-mode libraries show the bare project name.
                if (project.Library.IsSimpleMode == true)
                {
                    title = project.Name;
                }

                app.HostView(explorer, title, width, height, tag);
            }
        }

        /// <summary>
        /// Begins a long-running operation.
        /// </summary>
        void IWinFormApplication.BeginHourGlass()
        {
            // Only one hourglass is held at a time: a new Begin disposes the previous one first.
            if (m_HourGlass != null)
            {
                m_HourGlass.Dispose();
            }

            m_HourGlass = new HourGlass();
        }

        /// <summary>
        /// Ends a long-running operation.
        /// </summary>
        void IWinFormApplication.EndHourGlass()
        {
            // An End without a matching Begin does nothing.
            if (m_HourGlass != null)
            {
                m_HourGlass.Dispose();
                m_HourGlass = null;
            }
        }

        #endregion

        #region ProgressIndicator Delegates

        /// <summary>
        /// Delegate types used with BeginInvoke to marshal these calls onto the UI thread.
        /// </summary>
        private delegate void StartProgressHandler(int totalTasks);

        private delegate void CompleteProgressHandler();

        private delegate void StepProgressHandler();

        private delegate void CommandInvokeHandler(Command cmd, bool routeToView);

        private delegate void StatusMessageHandler(string message);

        #endregion
    }

    #endregion

}
