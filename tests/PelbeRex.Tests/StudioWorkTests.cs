/*
 * Runs the Studio against a library that the console tools build with the test package installed.
 * The tests cover data sheets, runs, result views, packages, settings and publishing. Each Studio
 * call first builds the library in a temp folder through mono child processes. It then shows a
 * MainForm on a new STA thread, opens the library by reflection and runs the body directly on that
 * thread. A 100 ms timer picks the topmost modal dialog, marks it answered and posts the next
 * queued answer back through the message loop. Bodies pump with Pump and Drain so dialogs and
 * background work can finish. The queue, the log and the answered set are static and cleared
 * before each thread starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using MainWindowApp;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Process.Auth;
using Xunit;

namespace PelbeRex.Tests
{
    // The Studio's jobs on a library with the test package, behind the sign-in check (MainForm made
    // and shown without raising Shown, so OnShown's check never runs), through MainForm's handlers
    // and the views' own commands on an STA thread. A view is shown as a user does it: its tab
    // detached into a window. Modal dialogs are answered from a timer, each from the message loop.
    [Collection("AuthState")]
    public class StudioWorkTests
    {
        /// <summary>
        /// Shared by all tests in the class and cleared by Studio before each UI thread starts.
        /// </summary>
        private static readonly Queue<Func<Form, bool>> Answers = new Queue<Func<Form, bool>>();
        private static readonly List<string> Seen = new List<string>();
        /// <summary>
        /// Dialogs already handed an answer. Because the answer runs later from the message loop,
        /// the ticks in between must not answer the same dialog again.
        /// </summary>
        private static readonly HashSet<Form> Answered = new HashSet<Form>();

        public StudioWorkTests()
        {
            TestPrograms.MakeConsoleEntryAssembly();
        }

        private static string Tool(string exe, string args, string work)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestPaths.BinFolder, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = work };
            // Installed packages and system data go under the work folder, so each test has its
            // own.
            psi.EnvironmentVariables["PELBEREX_SYSTEM_DATA"] = Path.Combine(work, "sysdata");
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                string o = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A non-zero exit fails the test and shows the tool's arguments and output.
                Assert.True(p.ExitCode == 0, args + ": " + o);
                return o;
            }
        }

        private static string PackageFile(string work, string version)
        {
            string src = TestPaths.BinFolder;
            // Walks up from the bin folder until it reaches the one holding tests/data/testpkg.
            while (!Directory.Exists(Path.Combine(src, "tests", "data", "testpkg"))) { src = Path.GetDirectoryName(src); }
            string copy = Path.Combine(work, "testpkg-" + version);
            Directory.CreateDirectory(copy);
            foreach (string f in Directory.GetFiles(Path.Combine(src, "tests", "data", "testpkg")))
            {
                // Each file's version="1.0.0" text is replaced, so passing "1.0.1" builds the same
                // package under a new version.
                File.WriteAllText(Path.Combine(copy, Path.GetFileName(f)), File.ReadAllText(f).Replace("version=\"1.0.0\"", "version=\"" + version + "\""));
            }
            string file = copy + ".ssimpkg";
            Tool("PelbeRex.PackageManager.exe", string.Format("--sysdata=\"{0}\" --create=\"{1}\" --file=\"{2}\"", Path.Combine(work, "sysdata"), copy, file), work);
            return file;
        }

        // The test package installed, a library with it, project P and scenario S (Id 1) whose
        // Numbers sheet holds 1 and 2.5 and whose pipeline runs the package's stage.
        private static string NewLibrary(string work)
        {
            // Installs version 1.0.0 of the package into this work folder's sysdata.
            Tool("PelbeRex.PackageManager.exe", string.Format("--sysdata=\"{0}\" --finstall=\"{1}\"", Path.Combine(work, "sysdata"), PackageFile(work, "1.0.0")), work);
            string lib = Path.Combine(work, "test.ssim");
            // Two rows, 1 and 2.5, with Doubled left empty for the package's stage to fill.
            File.WriteAllText(Path.Combine(work, "n.csv"), "Value,Doubled\n1,\n2.5,\n");
            File.WriteAllText(Path.Combine(work, "p.csv"), "StageNameId,RunOrder\nDouble the values,1\n");
            // The steps run in order, each with the quoted library path in place of {0}. The
            // imports use --sid=1, so they rely on S being the first scenario made in the new
            // library.
            foreach (string args in new[] { "--create --library --name={0}", "--add --package --lib={0} --pkg=testpkg", "--create --project --lib={0} --name=P",
                "--create --scenario --lib={0} --tpid=1 --name=S", "--import --lib={0} --sheet=testpkg_Numbers --file=n.csv --sid=1",
                "--import --lib={0} --sheet=core_Pipeline --file=p.csv --sid=1" })
            {
                Tool("PelbeRex.Console.exe", string.Format(args, "\"" + lib + "\""), work);
            }
            return lib;
        }

        // Opens the library in a new MainForm (behind the check) and runs the body with it.
        private static void Studio(string work, Action<MainForm, LibraryExplorer> body)
        {
            string lib = NewLibrary(work);
            // Set for this process as well, so the Studio uses the same sysdata as the tools.
            Environment.SetEnvironmentVariable("PELBEREX_SYSTEM_DATA", Path.Combine(work, "sysdata"));
            Exception error = null;
            Thread t = new Thread(() =>
            {
                MainForm form = null;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                try
                {
                    form = new MainForm();
                    // Reading Handle creates the window handle, which the timer's BeginInvoke
                    // needs.
                    IntPtr h = form.Handle;
                    MainForm f = form;
                    TestPrograms.ShowBehindSignIn(form);
                    timer.Tick += (s, e) => AnswerDialogs(f);
                    timer.Start();
                    // OpenLibrary is called by reflection with false as its second argument; the
                    // library must open.
                    Assert.True((bool)Call(form, "OpenLibrary", lib, false));
                    // The body runs directly on this thread rather than being posted. Its own Pump
                    // calls drive the message loop.
                    body(form, form.GetLibraryExplorer());
                }
                catch (Exception e) { error = new Exception(e.Message + " (dialogs: " + string.Join(" | ", Seen) + ")", e); }
                finally
                {
                    timer.Dispose();
                    // Every open form is disposed, including detached windows, so none outlive the
                    // thread.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { f.Dispose(); }
                    if (form != null && !form.IsDisposed) { form.Dispose(); }
                }
            });
            // Cleared before the thread starts, because the fields are static and the previous
            // test may have left entries.
            Answers.Clear(); Seen.Clear(); Answered.Clear();
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(TimeSpan.FromMinutes(3)), "The Studio did not finish in time; dialogs: " + string.Join(" | ", Seen));
            if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
        }

        // The topmost dialog gets the next answer, from the message loop (not inside the tick).
        private static void AnswerDialogs(MainForm main)
        {
            // The last matching form in OpenForms is the newest, which is the topmost dialog.
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x != main && x.Visible && x.Modal && !x.IsDisposed);
            if (f == null || Answered.Contains(f)) { return; }
            Answered.Add(f);
            // The msgbox_text field, where present, adds the message box's text to the log.
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            Seen.Add(f.GetType().Name + ": " + f.Text + " " + (text == null ? "" : text.GetValue(f)));
            // With no answer queued, the dialog is closed and counted as handled.
            Func<Form, bool> answer = Answers.Count > 0 ? Answers.Dequeue() : (x => { x.Close(); return true; });
            // The answer is posted so it runs from the message loop and not inside the timer tick.
            // An answer returning false is reported as an unexpected dialog.
            main.BeginInvoke((MethodInvoker)(() => Assert.True(answer(f), "Unexpected dialog: " + Seen.Last())));
        }

        /// <summary>
        /// T is unconstrained, so the cast goes through object; this lets callers search by any
        /// control type.
        /// </summary>
        private static IEnumerable<T> Find<T>(Control c)
        {
            foreach (Control x in c.Controls)
            {
                if (x is T) { yield return (T)(object)x; }
                foreach (T y in Find<T>(x)) { yield return y; }
            }
        }

        private static bool Press(Form f, string text)
        {
            Button b = Find<Button>(f).FirstOrDefault(x => x.Text.Replace("&", "") == text);
            if (b == null) { return false; }
            // Clicks at once, since answers here already run from the message loop.
            b.PerformClick();
            return true;
        }

        // A file dialog: the name typed, then Save or Open pressed.
        private static Func<Form, bool> FileName(string fileName, string button) => f =>
        {
            // First throws if the dialog has no file name box yet, rather than returning false.
            Find<ComboBox>(f).First(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
            return Press(f, button);
        };

        private static Func<Form, bool> Answer(string text) => f => Press(f, text);

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length).Invoke(o, args);
        }

        private static object Field(object o, string name)
        {
            Type t = o.GetType();
            // Climbs base types until one declares the field, so private fields inherited from a
            // base class are found too.
            while (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null) { t = t.BaseType; }
            return t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GetValue(o);
        }

        private static void Pump(int ms = 300)
        {
            // Uses wall-clock time, processing messages every 10 ms until it runs out.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        // Pumps until the dialogs queued so far are answered.
        private static void Drain()
        {
            // Waits up to 300 × 50 ms = 15 s for the queue to empty, then fails and lists the
            // dialogs seen.
            for (int i = 0; i < 300 && Answers.Count > 0; i++) { Pump(50); }
            Assert.True(Answers.Count == 0, "Dialogs not seen; seen: " + string.Join(" | ", Seen));
        }

        /// <summary>
        /// Pumps 300 ms after each handler so its tabs, windows and dialogs can settle.
        /// </summary>
        private static void Handler(MainForm f, string name) { Call(f, name, (Command)null); Pump(); }

        // The selected tab in its own window, sized as a user would.
        private static Form Detach(MainForm form)
        {
            Handler(form, "OnExecuteDetachWindow");
            // The last DetachForm is the window just created.
            Form d = Application.OpenForms.Cast<Form>().Last(x => x.GetType().Name == "DetachForm");
            d.SetBounds(0, 0, 1000, 650);
            Pump();
            return d;
        }

        // A view's command as the Edit menu runs it: updated, then executed when enabled.
        private static void Exec(PelbeRexView view, string name)
        {
            Command c = Command.FindCommand(name, view.Commands);
            // Forced off first so the assertion proves that OnUpdate enabled the command.
            c.IsEnabled = false;
            c.OnUpdate();
            Assert.True(c.IsEnabled, name + " is disabled");
            c.OnExecute();
            Pump();
        }

        // A new row of the sheet with the given column values; the sheet is marked changed.
        private static DataRow Row(DataSheet sheet, params object[] values)
        {
            DataRow r = sheet.GetData().NewRow();
            // Values alternate between column name and value, so ("Value", 3) sets r["Value"] = 3.
            // The row is not added; callers add it.
            for (int k = 0; k < values.Length; k += 2) { r[(string)values[k]] = values[k + 1]; }
            // A change record marks the sheet as changed, which is what lets Save write it.
            sheet.Changes.Add(new ChangeRecord(sheet, "Test data"));
            return r;
        }

        private static IEnumerable<double> Grid(MultiRowDataFeedView view)
        {
            // Skips the grid's new-row placeholder, whose bound item is not a DataRowView, and
            // sorts the values.
            return view.GridControl.Rows.Cast<DataGridViewRow>().Where(r => r.DataBoundItem is DataRowView).Select(r => Convert.ToDouble(r.Cells["Value"].Value)).OrderBy(v => v).ToList();
        }

        // The cell that shows oldText made current, edited in its editing control, and left by
        // moving to another row or kept in edit.
        private static void Edit(MultiRowDataFeedView view, string column, string oldText, string text, bool moveToAnotherRow)
        {
            DataGridView grid = view.GridControl;
            // The row is found by its formatted text, for example "1.0000" for the value 1. Single
            // requires that text to be unique in the column.
            int row = grid.Rows.Cast<DataGridViewRow>().Single(r => Equals(r.Cells[column].FormattedValue, oldText)).Index;
            grid.Focus();
            grid.CurrentCell = grid.Rows[row].Cells[column];
            // BeginEdit(true) opens the editing control with its text selected, so the new text
            // replaces it.
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = text;
            // Moving to row 1, or to row 0 when editing row 0, commits the edit. Otherwise the
            // cell stays in edit.
            if (moveToAnotherRow) { grid.CurrentCell = grid.Rows[row == 0 ? 1 : 0].Cells[column]; }
            Pump();
        }

        private static IEnumerable<double> Values(Scenario scenario, string column)
        {
            // Deleted rows are left out and the values sorted, so comparisons do not depend on row
            // order.
            return scenario.GetDataSheet("testpkg_Numbers").GetData().Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted).Select(r => Convert.ToDouble(r[column])).OrderBy(v => v).ToList();
        }

        [Fact]
        public void DataSheetsShowEditImportAndExportThroughTheEditMenu()
        {
            string work = TestPaths.NewTempFolder();
            Studio(work, (form, explorer) =>
            {
                Library lib = explorer.GetSelectedLibrary();
                Handler(form, "OnExecuteEditLibrary");
                // A library's view is keyed by "library:" followed by its file path.
                Assert.NotNull(((IWinFormApplication)form).GetView("library:" + lib.Connection.ConnectionString));

                Handler(form, "OnExecuteEditProject");
                Form project = Detach(form);
                Assert.True(Find<DataFeedExplorer>(project).First().ActivateDataFeed("testpkg_Stratum"));
                Pump();
                MultiRowDataFeedView strata = Find<MultiRowDataFeedView>(project).Single(v => v.Visible);
                Assert.Equal("testpkg_Stratum", strata.DataFeed.Name);
                File.WriteAllText(Path.Combine(work, "strata.csv"), "Name\nNorth\nSouth\nEast\n");
                Answers.Enqueue(FileName(Path.Combine(work, "strata.csv"), "Open"));
                // Imports North, South and East into the project's strata.
                Exec(strata, "ssim_import");
                Drain();
                Edit(strata, "Name", "North", "West", true);
                Handler(form, "OnExecuteSave");
                // The export reads the saved file with the console tool; the relative test.ssim
                // resolves in the work folder.
                Assert.Equal("Name\nEast\nSouth\nWest", Tool("PelbeRex.Console.exe", "--export --lib=test.ssim --sheet=testpkg_Stratum --pid=1", work).Replace("\r", "").Trim());

                explorer.SelectScenario(1);
                explorer.EditScenario(lib.Scenarios[1]);
                Form window = Detach(form);
                Assert.True(Find<DataFeedExplorer>(window).First().ActivateDataFeed("testpkg_Numbers"));
                Pump();
                MultiRowDataFeedView view = Find<MultiRowDataFeedView>(window).Single(v => v.Visible);
                // The scenario's grid shows the two imported values, 1 and 2.5.
                Assert.Equal(new[] { 1.0, 2.5 }, Grid(view));

                string export = Path.Combine(work, "export.csv");
                Answers.Enqueue(FileName(export, "Save"));
                Exec(view, "ssim_export_all");
                Drain();
                Assert.Equal("Value,Doubled\n1,\n2.5,", File.ReadAllText(export).Replace("\r", "").Trim());

                // Edits of existing rows as a user makes them: one that moves the row in the sort,
                // committed by moving to another row, and one still in the cell when Save is pressed.
                Edit(view, "Value", "1.0000", "7.5", true);
                Assert.True(lib.HasChanges());
                // This edit is left open in the cell, so Save itself must commit it. The export
                // then shows 3.25 and 7.5.
                Edit(view, "Value", "2.5000", "3.25", false);
                Handler(form, "OnExecuteSave");
                Assert.False(lib.HasChanges());
                Assert.Equal("Value,Doubled\n3.25,\n7.5,", Tool("PelbeRex.Console.exe", "--export --lib=test.ssim --sheet=testpkg_Numbers --sid=1", work).Replace("\r", "").Trim());

                string import = Path.Combine(work, "import.csv");
                File.WriteAllText(import, "Value,Doubled\n7,\n8,\n9,\n");
                Answers.Enqueue(FileName(import, "Open"));
                // Overwrite replaces the existing rows, so both the sheet and the grid end up
                // holding exactly 7, 8 and 9.
                Answers.Enqueue(Answer("Overwrite"));
                Exec(view, "ssim_import");
                Drain();
                Assert.Equal(new[] { 7.0, 8, 9 }, Values(lib.Scenarios[1], "Value"));
                Assert.Equal(new[] { 7.0, 8, 9 }, Grid(view));

            });
        }

        [Fact]
        public void RunShowsTheMonitorTheLogAndTheResult()
        {
            Studio(TestPaths.NewTempFolder(), (form, explorer) =>
            {
                Library lib = explorer.GetSelectedLibrary();
                WinFormSession session = (WinFormSession)Field(form, "m_Session");
                Assert.True(explorer.SelectScenario(1));
                Exec(explorer, "ssim_run");
                Handler(form, "OnExecuteShowTaskMonitor");
                Assert.IsType<RunMonitor>(((IWinFormApplication)form).GetView("ssim_run_monitor"));
                // Waits up to 600 × 100 ms = 60 s for the pipeline to stop.
                for (int i = 0; i < 600 && session.IsPipelineActive; i++) { Pump(100); }
                Pump();

                Scenario result = lib.Scenarios.Cast<Scenario>().Single(s => s.IsResult);
                Assert.Equal(RunStatus.Success, result.RunStatus);
                Assert.True(result.IsActive);
                // The stage doubles each value: 1 becomes 2 and 2.5 becomes 5.
                Assert.Equal(new[] { 2.0, 5.0 }, Values(result, "Doubled"));
                Assert.True(explorer.SelectScenario(result.Id));
                Assert.Equal(LibraryTreeNodeType.Result, explorer.SelectedNode.NodeType);

                string log = null;
                // The log dialog's first text box holds the run log; the dialog is then closed.
                Answers.Enqueue(f => { log = Find<TextBox>(f).First().Text; f.Close(); return true; });
                Exec(explorer, "ssim_run_log");
                Drain();
                Assert.Contains("Doubling 2 values", log);

                // A second, longer run (many values), cancelled from the toolbar command while it runs.
                DataSheet numbers = lib.Scenarios[1].GetDataSheet("testpkg_Numbers");
                // Adds 20000 rows, with values 0 to 19999, so the next run lasts long enough to be
                // cancelled.
                for (int k = 0; k < 20000; k++) { numbers.GetData().Rows.Add(Row(numbers, "Value", k)); }
                Handler(form, "OnExecuteSave");
                Assert.True(explorer.SelectScenario(1));
                Command run = Command.FindCommand("ssim_run", explorer.Commands);
                // Executed directly, without Exec's pump, so the cancel can be issued while the
                // run is still active.
                run.OnExecute();
                // Spins for about 2 s at most until the pipeline reports that it is active.
                for (int i = 0; i < 2000 && !session.IsPipelineActive; i++) { Thread.Sleep(1); }
                // Yes confirms the cancellation prompt.
                Answers.Enqueue(Answer("Yes"));
                Exec(explorer, "ssim_cancel_run");
                Drain();
                for (int i = 0; i < 600 && session.IsPipelineActive; i++) { Pump(100); }
                Pump();
                Scenario cancelled = lib.Scenarios.Cast<Scenario>().Single(s => s.IsResult && s.Id != result.Id);
                // The cancelled run leaves a second result scenario with a failed status and a
                // cancellation line in its log.
                Assert.Equal(RunStatus.Failure, cancelled.RunStatus);
                Assert.Contains("The run was canceled", cancelled.RunLog);
            });
        }

        [Fact]
        public void ResultsAreChartedMappedAndImaged()
        {
            Studio(TestPaths.NewTempFolder(), (form, explorer) =>
            {
                Library lib = explorer.GetSelectedLibrary();
                Project project = lib.Projects[1];
                DataSheet strata = project.GetDataSheet("testpkg_Stratum");
                // A stratum North with a new sequence id, which the output rows below refer to.
                DataRow north = Row(strata, "StratumId", lib.GetNextSequenceId(), "Name", "North");
                strata.GetData().Rows.Add(north);

                Scenario result = lib.CreateResultScenario(lib.Scenarios[1]);
                DataSheet amounts = result.GetDataSheet("testpkg_OutputAmount");
                // One row per timestep 1 to 3, with amounts 10 × ts: 10, 20 and 30.
                for (int ts = 1; ts <= 3; ts++) { amounts.GetData().Rows.Add(Row(amounts, "Iteration", 1, "Timestep", ts, "StratumId", north["StratumId"], "Amount", 10.0 * ts)); }

                DataSheet rasters = result.GetDataSheet("testpkg_OutputRaster");
                VizLibrary.WriteRaster(Path.Combine(Spatial.GetSpatialDataFolderName(rasters, true), "r.tif"), 1);
                rasters.GetData().Rows.Add(Row(rasters, "Iteration", 1, "Timestep", 1, "FileName", "r.tif", "Band", 1));

                DataSheet images = result.GetDataSheet("testpkg_OutputImage");
                File.WriteAllBytes(Path.Combine(Spatial.GetSpatialDataFolderName(images, true), "p.png"), Convert.FromBase64String(VizLibrary.PngBase64));
                images.GetData().Rows.Add(Row(images, "Iteration", 1, "Timestep", 1, "FileName", "p.png"));
                lib.Save();

                // The result added to the results through the explorer's command.
                explorer.RefreshTreeNodes();
                Assert.True(explorer.SelectScenario(result.Id));
                Exec(explorer, "ssim_add_to_results");

                ResultExplorer results = Find<ResultExplorer>(form).Single();
                // The result explorer shows one tab for each kind of output view.
                Assert.Equal(new[] { "Charts", "Maps", "Images" }, Find<TabPage>(results).Select(p => p.Text));

                // A new chart opens its window; checking its variable selects it for the chart.
                Answers.Enqueue(Answer("OK"));
                ((ToolStripButton)Field(Find<ChartTransformerView>(results).Single(), "ToolStripButtonNewChart")).PerformClick();
                Drain();
                Control chartHost = Find<Control>(Detach(form)).First(c => c.GetType().Name == "ChartControlHost");
                // The chart's only variable, a node at the second level of its tree.
                TreeNode amount = Find<TreeView>(chartHost).First().Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single();
                Assert.Equal("Test Package Amount", amount.Text);
                amount.Checked = true;
                Pump();
                Func<object, string, IEnumerable<object>> items = (o, name) => ((System.Collections.IEnumerable)o.GetType().GetProperty(name).GetValue(o)).Cast<object>();
                Control chart = Find<Control>(chartHost).Single(c => c.GetType().Name == "PelbeRexChart");
                // Reads Series, Points and YValues by reflection; the chart must hold 10, 20 and
                // 30.
                Assert.Equal(new[] { 10.0, 20, 30 }, items(chart, "Series").SelectMany(x => items(x, "Points")).Select(x => items(x, "YValues").Cast<double>().First()).OrderBy(v => v));

                // Its data in a table (View Data), which the Excel stand-in takes when Excel is there.
                Find<ToolStrip>(chartHost).First().Items.Cast<ToolStripItem>().First(x => x.Text == "View Data").PerformClick();
                Pump();
                Control data = Find<Control>(form).Last(c => c.GetType().Name == "ViewDataControl");
                Assert.True(((Control)Call(form, "GetTabControl")).Visible);
                // The data table has one row for each of the three timesteps.
                Assert.Equal(3, Find<DataGridView>(data).Single().Rows.Count);

                foreach (string kind in new[] { "Map", "Image" })
                {
                    Control view = Find<Control>(results).First(c => c.GetType().Name == kind + "TransformerView");
                    Answers.Enqueue(Answer("OK"));
                    ((ToolStripButton)Field(view, "ToolStripButtonNew")).PerformClick();
                    Drain();
                    Form window = Detach(form);
                    Control host = Find<Control>(window).First(c => c.GetType().Name == "FileVizControlHost");
                    // Checks the first variable under the first group, then Apply renders it.
                    Find<TreeView>(host).First().Nodes[0].Nodes[0].Checked = true;
                    ((ToolStripButton)Field(host, "ButtonApply")).PerformClick();
                    // A longer pump gives the map or image time to render.
                    Pump(1000);
                    // The view's label names the result scenario by its Id.
                    Assert.Contains(Find<Label>(host), l => l.GetType().Name == "FileVizScenarioLabel" && l.Text.Contains(result.Id.ToString()));
                    Assert.Contains(Find<Control>(host), c => c.GetType().Name == (kind == "Map" ? "RasterView" : "ImageView"));
                }
            });
        }

        [Fact]
        public void PackagesCondaJobCountAndPublish()
        {
            string work = TestPaths.NewTempFolder();
            Studio(work, (form, explorer) =>
            {
                Library lib = explorer.GetSelectedLibrary();
                // Used to check what is installed after each job.
                PelbeRex.Core.PackageManager packages = new PelbeRex.Core.PackageManager();

                // Local packages: a second version installed from its file, then removed.
                string file = PackageFile(work, "1.0.1");
                Handler(form, "OnExecuteManagePackages");
                Control view = Find<Control>(Detach(form)).First(c => c.GetType().Name == "LocalPackagesView");
                Answers.Enqueue(FileName(file, "Open"));
                Find<ToolStrip>(view).SelectMany(s => s.Items.Cast<ToolStripItem>()).First(x => x.Text.StartsWith("Install from File")).PerformClick();
                Drain();
                Assert.True(packages.IsPackageInstalled("testpkg", "1.0.1"));
                DataGridView grid = Find<DataGridView>(view).First();
                // Selects only the rows that show version 1.0.1, so Delete removes that version
                // alone.
                foreach (DataGridViewRow row in grid.Rows) { row.Selected = row.Cells.Cast<DataGridViewCell>().Any(c => "1.0.1".Equals(c.Value)); }
                Answers.Enqueue(Answer("Yes"));
                Find<Button>(view).First(b => b.Text.StartsWith("Delete")).PerformClick();
                Drain();
                Assert.False(packages.IsPackageInstalled("testpkg", "1.0.1"));
                // Removing 1.0.1 leaves the 1.0.0 version that the library uses.
                Assert.True(packages.IsPackageInstalled("testpkg", "1.0.0"));

                // Conda: the stand-in's folder is kept; a folder without conda offers the install,
                // and declining it keeps the folder before.
                string conda = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(file)), "conda");
                foreach (string sub in new[] { "condabin", "bin" }) { Directory.CreateDirectory(Path.Combine(conda, sub)); File.WriteAllText(Path.Combine(conda, sub, "conda"), "#!/bin/sh\n"); }
                Func<string, Func<Form, bool>> condaFolder = folder => f => { ((TextBox)Field(f, "TextBoxCondaPath")).Text = folder; return Press(f, "OK"); };
                Answers.Enqueue(condaFolder(conda));
                Handler(form, "OnExecuteSettings");
                Drain();
                Assert.Equal(conda, CoreShared.GetCondaPath());
                Answers.Enqueue(condaFolder(Path.Combine(work, "none")));
                // No declines the install that is offered for a folder without conda.
                Answers.Enqueue(f => f is CondaInstallSettingsForm && Press(f, "No"));
                Handler(form, "OnExecuteSettings");
                Drain();
                // After declining, the conda path is still the folder set before.
                Assert.Equal(conda, CoreShared.GetCondaPath());

                // Job count: above the licence's cap (sign-in refused) the cap is shown and kept.
                object mp = Field(form, "m_MultiProcessingControl");
                ComboBox jobs = (ComboBox)Call(mp, "MultiprocessingCombo");
                // Clicking the label turns multiprocessing on for the library.
                Call(form, "OnMultiprocessingLabelClick", null, EventArgs.Empty);
                Assert.True(lib.IsMultiProcessingEnabled());
                jobs.Text = "9000";
                Call(form, "OnMultiprocessingValidating", jobs, new System.ComponentModel.CancelEventArgs());
                Answers.Enqueue(f => f is MaxJobsExceededForm && Press(f, "OK"));
                // Losing focus with 9000 jobs opens the jobs-exceeded dialog, which OK closes.
                Call(form, "OnMultiprocessingLostFocus", jobs, EventArgs.Empty);
                Drain();
                int cap = AuthState.GetLicenseMaxAuthorizedParallelJobs();
                // The licence's cap replaces 9000, both in the box and in the library's settings.
                Assert.Equal(cap.ToString(), jobs.Text);
                Assert.Equal(cap, lib.GetConfiguredParallelJobs());

                // Publish the result scenario to a folder.
                Scenario result = lib.CreateResultScenario(lib.Scenarios[1]);
                explorer.RefreshTreeNodes();
                Assert.True(explorer.SelectScenario(result.Id));
                Exec(explorer, "ssim_add_to_results");
                lib.Save();
                string folder = Path.Combine(work, "published");
                // The first dialog takes the target folder.
                Answers.Enqueue(f => { ((TextBox)Field(f, "TextBoxFolderName")).Text = folder; return Press(f, "OK"); });
                // The dialog that follows may offer OK or Yes; whichever it has is pressed.
                Answers.Enqueue(f => Press(f, "OK") || Press(f, "Yes"));
                Call(form, "PublishAsync");
                // Pumps for 2 s so the asynchronous publish can finish and report.
                Pump(2000);
                Assert.True(File.Exists(Path.Combine(folder, "library.json")), string.Join(" | ", Seen));
                // The success report is found in the dialog log rather than in any return value.
                Assert.Contains(Seen, s => s.Contains("successfully published"));
            });
        }
    }
}
