using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using PelbeRex.Apex.Forms;
using PelbeRex.Core.Forms.Properties;
using Interop = Microsoft.Office.Interop.Excel;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Shared routines of the forms library: message boxes, clipboard, file dialogs for import and
    /// export, web pages, fonts and window redraw.
    /// </summary>
    internal static class CoreFormsShared
    {
        private const string APPLICATION_TITLE = "PelbeRex";

        /// <summary>
        /// A delegate without arguments, for BeginInvoke.
        /// </summary>
        public delegate void DelegateNoArgs();

        #region Message boxes

        public static DialogResult ApplicationMessageBox(string message, MessageBoxButtons buttons, params object[] args)
        {
            return MessageBox.Show(FormatMessage(message, args), APPLICATION_TITLE, buttons, IconFromButtons(buttons));
        }

        public static DialogResult ApplicationMessageBox(string caption, string message, MessageBoxButtons buttons)
        {
            return MessageBox.Show(message, caption, buttons, IconFromButtons(buttons));
        }

        public static void ErrorMessageBox(string message, params object[] args)
        {
            MessageBox.Show(FormatMessage(message, args), APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void InformationMessageBox(string message, params object[] args)
        {
            MessageBox.Show(FormatMessage(message, args), APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ExceptionMessageBox(Exception ex)
        {
            ErrorMessageBox(GetExceptionMessage(ex));
        }

        public static void ExceptionMessageBox(string message, Exception ex, params object[] args)
        {
            ErrorMessageBox(FormatMessage(message, args) + Environment.NewLine + Environment.NewLine + GetExceptionMessage(ex));
        }

        /// <summary>
        /// Reports an exception that the caller could not handle.
        /// </summary>
        public static void UnhandledException(IWin32Window owner, string message, Exception ex)
        {
            UnhandledException(owner, message, GetExceptionMessage(ex), ex);
        }

        /// <summary>
        /// Reports an exception that the caller could not handle, with the details to show.
        /// </summary>
        public static void UnhandledException(IWin32Window owner, string message, string details, Exception ex)
        {
            Trace.WriteLine(ex.ToString());

            MessageBox.Show(owner, message + Environment.NewLine + Environment.NewLine + details,
                APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void HandleDataTranslateException(DataTranslateException ex)
        {
            ErrorMessageBox(ex.Message);
        }

        /// <summary>
        /// Reports an exception; a path that is too long gets a note that long paths are not enabled.
        /// </summary>
        public static void HandleExceptionWithLongPathCheck(Exception ex, string message, WinFormSession session)
        {
            if (ex is PathTooLongException && session.LongPathsEnabled != LongPathsEnabledStatus.Yes)
            {
                ErrorMessageBox(message + Environment.NewLine + Environment.NewLine + ex.Message +
                    " Please ensure that the file path contains less than 260 characters.");
            }
            else
            {
                ExceptionMessageBox(message, ex);
            }
        }

        /// <summary>
        /// Reports a failed web request with its status.
        /// </summary>
        public static void HandleWebException(string message, WebException ex, IWin32Window owner)
        {
            MessageBox.Show(owner, message + Environment.NewLine + Environment.NewLine + ex.Message + " (" + ex.Status.ToString() + ")",
                APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static string FormatMessage(string message, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }

            return string.Format(CultureInfo.CurrentCulture, message, args);
        }

        private static string GetExceptionMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder(ex.Message);
            Exception inner = ex.InnerException;

            while (inner != null)
            {
                sb.Append(Environment.NewLine);
                sb.Append(inner.Message);
                inner = inner.InnerException;
            }

            return sb.ToString();
        }

        private static MessageBoxIcon IconFromButtons(MessageBoxButtons buttons)
        {
            return (buttons == MessageBoxButtons.OK) ? MessageBoxIcon.Information : MessageBoxIcon.Question;
        }

        #endregion

        #region Clipboard

        /// <summary>
        /// Puts the rows on the clipboard as comma-separated text with a header row of column names.
        /// </summary>
        public static void CopyToClipboard(List<DataRow> rows, DataSheet dataSheet)
        {
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");

            try
            {
                DataProvider provider = CreateCsvProvider(dataSheet);
                provider.Force = true;
                provider.Export(tempFile, dataSheet, rows);
                Clipboard.SetText(File.ReadAllText(tempFile));
            }
            finally
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// True when the clipboard holds text that may be pasted.
        /// </summary>
        public static bool CanPasteFromClipboard(DataSheet dataSheet)
        {
            return Clipboard.ContainsText();
        }

        /// <summary>
        /// Replaces the data sheet's data with the clipboard's text (comma- or tab-separated, with
        /// a header row of column names).
        /// </summary>
        public static void PasteFromClipboard(DataSheet dataSheet)
        {
            if (!Clipboard.ContainsText())
            {
                ThrowClipboardError();
            }

            string text = Clipboard.GetText();
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");

            try
            {
                File.WriteAllText(tempFile, TabsToCsv(text));
                CreateCsvProvider(dataSheet).Import(tempFile, dataSheet, DataTransferMethod.Overwrite);
            }
            finally
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        private static void ThrowClipboardError()
        {
            throw new DataException(Resources.CORE_FORMS_CLIPBOARD_ERROR);
        }

        private static DataProvider CreateCsvProvider(DataSheet dataSheet)
        {
            DataProviderMetaData meta = dataSheet.Library.GetDataProviderMetaData("core_csv");

            if (meta == null)
            {
                CoreShared.ThrowArgumentException(Resources.CORE_FORMS_NO_DATA_PROVIDER_EXISTS);
            }

            return dataSheet.Library.CreateDataProvider(meta);
        }

        private static string TabsToCsv(string text)
        {
            if (text.IndexOf('\t') < 0)
            {
                return text;
            }

            StringBuilder sb = new StringBuilder();

            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length == 0)
                {
                    continue;
                }

                string[] fields = line.Split('\t');

                for (int i = 0; i < fields.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }

                    sb.Append('"').Append(fields[i].Replace("\"", "\"\"")).Append('"');
                }

                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }

        #endregion

        #region Import, export and external data

        /// <summary>
        /// Asks for the file to import into the data sheet and the data provider that reads it.
        /// </summary>
        public static bool GetImportFileInfo(Control owner, DataSheet dataSheet, ref string fileName, ref DataProviderMetaData dataProviderMetaData)
        {
            List<DataProviderMetaData> providers = GetDataSheetProviders(dataSheet);

            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = Resources.CORE_FORMS_DIALOG_TITLE_IMPORT;
                dlg.Filter = CreateProviderFilter(providers);
                dlg.FilterIndex = GetCurrentProviderIndex(owner, providers) + 1;
                dlg.CheckFileExists = true;

                if (dlg.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }

                fileName = dlg.FileName;
                dataProviderMetaData = providers[dlg.FilterIndex - 1];
            }

            SetCurrentProvider(owner, dataProviderMetaData);
            return true;
        }

        /// <summary>
        /// Asks for the file to export the data sheet to and the data provider that writes it.
        /// </summary>
        public static bool GetExportFileInfo(Control owner, DataSheet dataSheet, ref string fileName, ref DataProviderMetaData dataProviderMetaData)
        {
            List<DataProviderMetaData> providers = GetDataSheetProviders(dataSheet);

            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = Resources.CORE_FORMS_DIALOG_TITLE_EXPORT;
                dlg.Filter = CreateProviderFilter(providers);
                dlg.FilterIndex = GetCurrentProviderIndex(owner, providers) + 1;
                dlg.FileName = dataSheet.DisplayName;
                dlg.OverwritePrompt = true;

                if (dlg.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }

                fileName = dlg.FileName;
                dataProviderMetaData = providers[dlg.FilterIndex - 1];
            }

            SetCurrentProvider(owner, dataProviderMetaData);
            return true;
        }

        /// <summary>
        /// Copies the files that the data sheet's reference files point to into the data sheet's
        /// own data folder, and removes the reference files.
        /// </summary>
        public static void LocalizeData(DataSheet dataSheet)
        {
            string folder = dataSheet.Library.GetFolderName(LibraryFolderType.Data, dataSheet, false);
            string dataFolder = dataSheet.Library.GetFolderName(LibraryFolderType.Data);

            if (!Directory.Exists(folder))
            {
                return;
            }

            using (new HourGlass())
            {
                foreach (string refFile in Directory.GetFiles(folder, "*.ref"))
                {
                    ExternalRef er = ExternalRef.Load(refFile);

                    if (er.RefType != ExternalReferenceType.File)
                    {
                        continue;
                    }

                    string source = Path.IsPathRooted(er.RefPath) ? er.RefPath : Path.Combine(dataFolder, er.RefPath);

                    File.Copy(source, Path.Combine(folder, Path.GetFileName(source)), true);
                    File.Delete(refFile);
                }
            }
        }

        /// <summary>
        /// Moves the data sheet's files to a folder the user chooses and leaves reference files
        /// to them in the data sheet's data folder.
        /// </summary>
        public static void ExternalizeData(DataSheet dataSheet)
        {
            string folder = dataSheet.Library.GetFolderName(LibraryFolderType.Data, dataSheet, false);

            if (!Directory.Exists(folder))
            {
                return;
            }

            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                using (new HourGlass())
                {
                    foreach (string fileName in Directory.GetFiles(folder))
                    {
                        if (Path.GetExtension(fileName) == ".ref")
                        {
                            continue;
                        }

                        string target = Path.Combine(dlg.SelectedPath, Path.GetFileName(fileName));

                        File.Copy(fileName, target, true);
                        ExternalRef.Create(CoreShared.CreateExternalDataReferenceFileName(fileName), ExternalReferenceType.File, target, null);
                        File.Delete(fileName);
                    }
                }
            }
        }

        private static List<DataProviderMetaData> GetDataSheetProviders(DataSheet dataSheet)
        {
            List<DataProviderMetaData> providers = new List<DataProviderMetaData>();

            foreach (DataProviderMetaData meta in dataSheet.Library.GetDataProviderMetaData())
            {
                if ((meta.TransferType & DataTransferType.DataSheet) != 0 && meta.Filter != null)
                {
                    if (meta.Name == "core_excel" && !dataSheet.Session.ExcelInstalled)
                    {
                        continue;
                    }

                    providers.Add(meta);
                }
            }

            if (providers.Count == 0)
            {
                CoreShared.ThrowArgumentException(Resources.CORE_FORMS_NO_DATA_PROVIDER_EXISTS);
            }

            return providers;
        }

        private static string CreateProviderFilter(List<DataProviderMetaData> providers)
        {
            List<string> filters = new List<string>();

            foreach (DataProviderMetaData meta in providers)
            {
                filters.Add(meta.Filter);
            }

            return string.Join("|", filters);
        }

        private static int GetCurrentProviderIndex(Control owner, List<DataProviderMetaData> providers)
        {
            IWinFormApplication app = (owner.FindForm() as IWinFormApplication) ?? ((Application.OpenForms.Count > 0) ? Application.OpenForms[0] as IWinFormApplication : null);

            if (app != null)
            {
                string current = app.GetCurrentDataProvider();

                for (int i = 0; i < providers.Count; i++)
                {
                    if (providers[i].Name == current)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        private static void SetCurrentProvider(Control owner, DataProviderMetaData meta)
        {
            IWinFormApplication app = (owner.FindForm() as IWinFormApplication) ?? ((Application.OpenForms.Count > 0) ? Application.OpenForms[0] as IWinFormApplication : null);

            if (app != null)
            {
                app.SetCurrentDataProvider(meta.Name);
            }
        }

        #endregion

        #region Layouts

        /// <summary>
        /// Gets the path of a layout item: the names of its groups and its own, joined by '/'.
        /// </summary>
        public static string GetPathToLayoutItem(Layout layout, LayoutItem item)
        {
            List<string> path = new List<string>();

            if (FindLayoutPath(layout.Items, item, path))
            {
                return string.Join("/", path);
            }

            return null;
        }

        /// <summary>
        /// A data feed item is shown unless it is shown only when its package is in the pipeline
        /// and no data feed of that name belongs to the pipeline's packages.
        /// </summary>
        public static bool ShouldShowDataFeedLayoutItem(LayoutItem item, Scenario scenario, DataFeedMetaDataCollection pipelineDataFeeds)
        {
            if (!item.VisibleIfBuiltForPackageInPipeline)
            {
                return true;
            }

            if (scenario == null || pipelineDataFeeds == null)
            {
                return false;
            }

            return pipelineDataFeeds.Contains(item.Name);
        }

        private static bool FindLayoutPath(LayoutItemCollection items, LayoutItem target, List<string> path)
        {
            foreach (LayoutItem li in items)
            {
                path.Add(li.Name);

                if (object.ReferenceEquals(li, target) || (li.IsGroup && FindLayoutPath(li.Items, target, path)))
                {
                    return true;
                }

                path.RemoveAt(path.Count - 1);
            }

            return false;
        }

        #endregion

        #region Views and windows

        /// <summary>
        /// Gets the tag under which the application hosts a chart's view.
        /// </summary>
        public static string CreateChartTag(int chartId, Library library)
        {
            return string.Format(CultureInfo.InvariantCulture, "chart:{0}:{1}", library.Connection.ConnectionString, chartId);
        }

        /// <summary>
        /// Gets the tag under which the application hosts a map or image view.
        /// </summary>
        public static string CreateFileVizTag(int fileVizId, Library library)
        {
            return string.Format(CultureInfo.InvariantCulture, "fileviz:{0}:{1}", library.Connection.ConnectionString, fileVizId);
        }

        /// <summary>
        /// Shows the run monitor, creating it the first time.
        /// </summary>
        public static void ShowTaskMonitor(WinFormSession session)
        {
            const string tag = "ssim_run_monitor";

            if (session.Application.GetView(tag) != null)
            {
                session.Application.ActivateView(tag);
                return;
            }

            RunMonitor monitor = new RunMonitor();
            monitor.InitializeRunMonitor(session);
            session.Application.HostView(monitor, Resources.CORE_FORMS_RUN_MONITOR_TITLE, tag);
        }

        public static void SetSplitterDistance(SplitContainer container, int distance)
        {
            // The distance is a percentage of the container's size (callers pass 20 or 25); it
            // must lie between the two panels' minimum sizes of the current size.
            int size = (container.Orientation == Orientation.Vertical) ? container.Width : container.Height;
            int max = size - container.Panel2MinSize - container.SplitterWidth;

            distance = size * distance / 100;

            if (distance >= container.Panel1MinSize && distance <= max)
            {
                container.SplitterDistance = distance;
            }
        }

        public static void DisableWindowRedraw(IntPtr handle)
        {
            SetRedraw(handle, false);
        }

        public static void EnableWindowRedraw(IntPtr handle)
        {
            SetRedraw(handle, true);

            Control c = Control.FromHandle(handle);

            if (c != null)
            {
                c.Refresh();
            }
        }

        private static void SetRedraw(IntPtr handle, bool redraw)
        {
            // Mono's Windows Forms has no user32; there the window is left drawing.
            if (Type.GetType("Mono.Runtime") != null)
            {
                return;
            }

            NativeMethods.SendMessage(handle, NativeMethods.WM_SETREDRAW, redraw ? (IntPtr)1 : IntPtr.Zero, IntPtr.Zero);
        }

        public static DataGridViewContentAlignment AlignmentFromAlignment(ColumnAlignment alignment)
        {
            switch (alignment)
            {
                case ColumnAlignment.Right:
                    return DataGridViewContentAlignment.MiddleRight;
                case ColumnAlignment.Center:
                    return DataGridViewContentAlignment.MiddleCenter;
                default:
                    return DataGridViewContentAlignment.MiddleLeft;
            }
        }

        #endregion

        #region Web, processes and files

        /// <summary>
        /// Opens the web page in the system's browser.
        /// </summary>
        public static void LoadWebPage(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ExceptionMessageBox(Resources.CORE_FORMS_CANNOT_LOAD_WEBPAGE, ex, url);
            }
        }

        /// <summary>
        /// Shows the file in the system's file browser.
        /// </summary>
        public static void StartExplorerSelectFile(string fileName)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
            }
            else
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(Path.GetDirectoryName(fileName)) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Opens the library in a new instance of this program.
        /// </summary>
        public static bool OpenLibraryNewInstance(string fileName, string additionalArgs)
        {
            string args = "\"" + fileName + "\"";

            if (additionalArgs != null)
            {
                args += " " + additionalArgs;
            }

            string exe = System.Reflection.Assembly.GetEntryAssembly().Location;

            if (Type.GetType("Mono.Runtime") != null)
            {
                System.Diagnostics.Process.Start("mono", "\"" + exe + "\" " + args);
            }
            else
            {
                System.Diagnostics.Process.Start(exe, args);
            }

            return true;
        }

        /// <summary>
        /// Loads a bitmap without keeping its file open.
        /// </summary>
        public static Bitmap LoadBitmapNoLock(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                using (Image img = Image.FromStream(fs))
                {
                    return new Bitmap(img);
                }
            }
        }

        #endregion

        #region Packages

        /// <summary>
        /// Lets the user choose one of the packages on the package server; null when none is chosen.
        /// </summary>
        public static Package GetAddPackage(WinFormSession session, Form owner)
        {
            PackageManager manager = new PackageManager();
            PackageTypeCollection types;

            using (new HourGlass())
            {
                types = manager.GetRemotePackageTypes();
            }

            using (Form dlg = new Form())
            using (ListView list = new ListView())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                dlg.Text = "Add Package";
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.Size = new Size(480, 400);
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;

                list.View = View.Details;
                list.FullRowSelect = true;
                list.MultiSelect = false;
                list.Columns.Add("Name", 250);
                list.Columns.Add("Version", 150);
                list.Dock = DockStyle.Top;
                list.Height = 320;

                foreach (PackageType t in types)
                {
                    foreach (Package p in t.Packages)
                    {
                        ListViewItem item = new ListViewItem(new string[] { p.Name, p.Version });
                        item.Tag = p;
                        list.Items.Add(item);
                    }
                }

                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Location = new Point(300, 330);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.Location = new Point(385, 330);
                list.DoubleClick += (sender, e) => { dlg.DialogResult = DialogResult.OK; };

                dlg.Controls.Add(list);
                dlg.Controls.Add(ok);
                dlg.Controls.Add(cancel);
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;

                if (dlg.ShowDialog(owner) != DialogResult.OK || list.SelectedItems.Count == 0)
                {
                    return null;
                }

                return (Package)list.SelectedItems[0].Tag;
            }
        }

        /// <summary>
        /// Downloads and installs the package from the package server; false when that fails.
        /// </summary>
        public static bool TryInstallPackageFromWeb(Package package, IWin32Window owner)
        {
            try
            {
                using (new HourGlass())
                {
                    new PackageManager().InstallFromWeb(package, false);
                }

                return true;
            }
            catch (WebException ex)
            {
                HandleWebException(PelbeRex.Core.Properties.Resources.CORE_ERROR_WEB_EXCEPTION_ONLINE_PACKAGES, ex, owner);
            }
            catch (Exception ex)
            {
                UnhandledException(owner, string.Format(CultureInfo.CurrentCulture, "Unable to install package: {0} [{1}]", package.Name, package.Version), ex);
            }

            return false;
        }

        /// <summary>
        /// Makes sure conda is installed in the folder: an installation already there is used,
        /// otherwise the chosen distribution (miniforge or miniconda) is installed into it. The
        /// status label and buttons show the work in progress. False when conda is not available.
        /// </summary>
        public static bool TryUpdateCondaSupport(string condaPath, string condaType, Label status, Button yes, Button no, Form owner)
        {
            string folder = string.IsNullOrEmpty(condaPath) ? null : condaPath;

            yes.Enabled = false;
            no.Enabled = false;

            try
            {
                if (CoreShared.IsCondaInstalled(folder))
                {
                    return true;
                }

                status.Text = "Installing conda. This may take several minutes...";
                status.Refresh();

                using (new HourGlass())
                {
                    CoreShared.EnsureCondaInstalled(folder, condaType);
                }

                return CoreShared.IsCondaInstalled(folder);
            }
            catch (Exception ex)
            {
                UnhandledException(owner, "Unable to install conda.", ex);
                return false;
            }
            finally
            {
                status.Text = string.Empty;
                yes.Enabled = true;
                no.Enabled = true;
            }
        }

        #endregion

        #region Maps and images

        /// <summary>
        /// Deletes the cached images of the data sheet's rasters (of one map, or of all maps when
        /// the id is null) for every scenario and result of the project, so that they are drawn again.
        /// </summary>
        public static void DeleteRasterBitmaps(Project project, int? fileVizId, string dataSheetName)
        {
            foreach (Scenario scenario in project.Scenarios)
            {
                DeleteRasterBitmaps(scenario, fileVizId, dataSheetName);

                foreach (Scenario result in scenario.Results)
                {
                    DeleteRasterBitmaps(result, fileVizId, dataSheetName);
                }
            }
        }

        private static void DeleteRasterBitmaps(Scenario scenario, int? fileVizId, string dataSheetName)
        {
            DataSheet ds = scenario.GetDataSheet(dataSheetName);

            if (ds == null)
            {
                return;
            }

            string folder = CoreShared.GetFileVizCacheFolder(ds, fileVizId, false);

            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// True for the project's own data sheets, whose changes (such as legends and lookups)
        /// change what a map or image window shows.
        /// </summary>
        public static bool ShouldSubscribeToSheet(DataSheet dataSheet)
        {
            return dataSheet.DataScope == DataScope.Project;
        }

        public static void TimestepErrorMessageAsInteger_Multi(int minTimestep, int maxTimestep)
        {
            ErrorMessageBox("The timesteps must be whole numbers from {0} to {1}, separated by commas, or ranges such as {0}-{1}.",
                minTimestep, maxTimestep);
        }

        /// <summary>
        /// Downloads the data of the variables' data sheets that are kept at a web address (a URL
        /// reference) and not yet in the library, for the given scenarios or, when null, the
        /// project's active results. A zipped download is unpacked into the data sheet's folder.
        /// </summary>
        public static void DownloadExternalReferenceData(List<DescriptorBase> descriptors, IEnumerable<Scenario> scenarios, Project project, VisualizationType visualizationType)
        {
            if (scenarios == null)
            {
                List<Scenario> active = new List<Scenario>();

                foreach (Scenario s in project.Results)
                {
                    if (s.IsActive)
                    {
                        active.Add(s);
                    }
                }

                scenarios = active;
            }

            HashSet<string> sheetNames = new HashSet<string>();

            foreach (DescriptorBase d in descriptors)
            {
                sheetNames.Add(d.DatasheetName);
            }

            foreach (Scenario scenario in scenarios)
            {
                foreach (string sheetName in sheetNames)
                {
                    DataSheet ds = scenario.GetDataSheet(sheetName);

                    if (ds == null)
                    {
                        continue;
                    }

                    string refFile = CoreShared.CreateExternalDataReferenceFileName(ds, false);

                    if (!File.Exists(refFile))
                    {
                        continue;
                    }

                    ExternalRef er = ExternalRef.Load(refFile);

                    if (er.RefType != ExternalReferenceType.Url)
                    {
                        continue;
                    }

                    string folder = scenario.Library.GetFolderName(LibraryFolderType.Data, ds, true);

                    if (Directory.GetFiles(folder).Length > 1)
                    {
                        continue;
                    }

                    using (new HourGlass())
                    {
                        string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

                        try
                        {
                            using (WebClient client = new WebClient())
                            {
                                client.DownloadFile(er.RefPath, tempFile);
                            }

                            bool isZip;

                            using (FileStream fs = File.OpenRead(tempFile))
                            {
                                isZip = fs.Length > 4 && fs.ReadByte() == 'P' && fs.ReadByte() == 'K';
                            }

                            if (isZip)
                            {
                                System.IO.Compression.ZipFile.ExtractToDirectory(tempFile, folder);
                            }
                            else
                            {
                                File.Copy(tempFile, Path.Combine(folder, Path.GetFileName(new Uri(er.RefPath).LocalPath)), true);
                            }
                        }
                        finally
                        {
                            if (File.Exists(tempFile))
                            {
                                File.Delete(tempFile);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Fonts and charts

        /// <summary>
        /// Reads a font written by StringFromFont; the default when the text is empty or not valid.
        /// </summary>
        public static Font FontFromString(string value, Font defaultFont)
        {
            // The default comes back as a copy: callers replace (and dispose) the font they passed.
            defaultFont = (defaultFont == null) ? null : (Font)defaultFont.Clone();

            if (string.IsNullOrEmpty(value))
            {
                return defaultFont;
            }

            try
            {
                Font f = (Font)new FontConverter().ConvertFromInvariantString(value);
                return f ?? defaultFont;
            }
            catch (Exception)
            {
                return defaultFont;
            }
        }

        /// <summary>
        /// Writes a font as text.
        /// </summary>
        public static string StringFromFont(Font font)
        {
            return new FontConverter().ConvertToInvariantString(font);
        }

        /// <summary>
        /// True when any series of the chart area has a point that is not empty.
        /// </summary>
        public static bool AreaHasAtLeastOneNonEmptyPoint(ChartArea area, SeriesCollection series)
        {
            foreach (Series s in series)
            {
                if (s.ChartArea != area.Name)
                {
                    continue;
                }

                foreach (DataPoint p in s.Points)
                {
                    if (!p.IsEmpty)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the tables in a new Excel workbook, one worksheet each, from the given cell: a
        /// header row of the column captions with filter arrows, the rows in the table's sort
        /// order, date columns in the given format, and the header and frozen columns kept in
        /// view.
        /// </summary>
        public static void ExportTablesToExcel(List<ChartExportTable> tables, int startRow, int startColumn, ChartValueType xAxisValueType, bool isXVersusY, string dateFormat)
        {
            Interop.Application app = new Interop.Application();
            Interop.Workbook workbook = app.Workbooks.Add(Type.Missing);
            Interop._Worksheet first = (Interop._Worksheet)workbook.Worksheets[1];
            Interop.Worksheet last = null;

            foreach (ChartExportTable table in tables)
            {
                Interop.Worksheet sheet = (Interop.Worksheet)workbook.Worksheets.Add(Type.Missing, (object)last ?? first, Type.Missing, Type.Missing);
                Interop._Worksheet ws = sheet;
                ws.Name = table.TableName;
                last = sheet;

                DataView view = new DataView(table, null, ChartExportCreateSortSpec(table), DataViewRowState.CurrentRows);
                int columns = table.Columns.Count;
                object[,] values = new object[view.Count + 1, columns];

                for (int j = 0; j < columns; j++)
                {
                    values[0, j] = table.Columns[j].Caption;
                }

                for (int i = 0; i < view.Count; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        values[i + 1, j] = view[i][j];
                    }
                }

                Interop.Range all = ws[ws.Cells[startRow, startColumn], ws.Cells[startRow + view.Count, startColumn + columns - 1]];
                all.set_Value(Type.Missing, values);

                if (table.AlignLeft)
                {
                    all.HorizontalAlignment = Interop.XlHAlign.xlHAlignLeft;
                }

                for (int j = 0; j < columns; j++)
                {
                    Interop.Range column = ws[ws.Cells[startRow, startColumn + j], Type.Missing].EntireColumn;

                    // The X values are dates only on a date axis.
                    if (table.Columns[j].DataType == typeof(DateTime) && xAxisValueType == ChartValueType.DateTime)
                    {
                        column.NumberFormat = dateFormat;
                    }

                    column.AutoFit();
                }

                Interop.Range header = ws[ws.Cells[startRow, startColumn], ws.Cells[startRow, startColumn + columns - 1]];
                header.Interior.Color = ColorTranslator.ToOle(Color.LightGray);
                header.Borders.Color = ColorTranslator.ToOle(Color.DarkGray);
                header.HorizontalAlignment = Interop.XlHAlign.xlHAlignCenter;
                header.AutoFilter(1, Type.Missing, Interop.XlAutoFilterOperator.xlAnd, Type.Missing, true);

                // Rows above and columns left of this cell stay in view.
                ws.Select(Type.Missing);
                ((Interop.Range)ws.Cells[startRow + 1, startColumn + table.NumFrozenColumns]).Select();
                app.ActiveWindow.FreezePanes = true;
            }

            first.Delete();

            app.Visible = true;
            app.UserControl = true;
            app.WindowState = Interop.XlWindowState.xlMaximized;
        }

        /// <summary>
        /// Sorts an export table by its frozen (leading) columns.
        /// </summary>
        public static string ChartExportCreateSortSpec(ChartExportTable table)
        {
            List<string> cols = new List<string>();

            for (int i = 0; i < table.NumFrozenColumns && i < table.Columns.Count; i++)
            {
                cols.Add("[" + table.Columns[i].ColumnName + "]");
            }

            return (cols.Count == 0) ? null : string.Join(",", cols);
        }

        /// <summary>
        /// Creates a table of the scenarios' ids and names.
        /// </summary>
        public static ChartExportTable CreateScenarioNamesTable(ScenarioResultCollection scenarios)
        {
            ChartExportTable table = new ChartExportTable("Scenarios");

            table.Columns.Add(new ChartExportColumn("Scenario ID", typeof(int)));
            table.Columns.Add(new ChartExportColumn("Name", typeof(string)));

            foreach (Scenario s in scenarios)
            {
                table.Rows.Add(s.Id, s.Name);
            }

            return table;
        }

        #endregion
    }
}
