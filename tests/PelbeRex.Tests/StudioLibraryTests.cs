/*
 * Drives the Studio's main window through its library jobs. Each test's body runs on a new STA
 * thread that owns a MainForm and pumps messages until the body returns. Modal dialogs that the
 * jobs open are found by a 100 ms WinForms timer on that same thread. The timer applies the queued
 * answer functions in order and closes any dialog once the queue is empty. MainForm's handlers and
 * private fields are reached by name through reflection, and explorer nodes are found by their
 * FullPath. Each body asserts that the queue is empty at its end, so every answer a test queues
 * must actually be used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Proc = System.Diagnostics.Process;
using MainWindowApp;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using Xunit;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

namespace PelbeRex.Tests
{
    // The Studio's library, explorer and window jobs, behind the sign-in check: MainForm is created
    // (its handle too) but never shown, so OnShown and its check do not run; the jobs are driven
    // through MainForm's own handlers on an STA thread with a message loop, and through the library
    // explorer's commands (the ones the Edit and Scenario menus route to the focused explorer).
    // Modal dialogs are answered from a timer on that thread, as a user would: file name typed and
    // Save/Open pressed, names typed and OK pressed, Yes/No pressed.
    [Collection("AuthState")]
    public class StudioLibraryTests
    {
        // Kept per UI thread: a test that times out cannot take the answers of the next one.
        [ThreadStatic] private static Queue<Func<Form, bool>> Answers;
        /// <summary>
        /// A log of each dialog the timer met: its type name, its title and the values of its
        /// private string fields. OnUi points it at a list the calling thread also holds, so a
        /// timeout message can still print it.
        /// </summary>
        [ThreadStatic] private static List<string> Seen;

        // Core reads core.package.xml beside the entry assembly: as in RunTests, the console
        // program is made the entry assembly of the test domain.
        public StudioLibraryTests()
        {
            MakeConsoleEntryAssembly();
        }

        // shown: the window is shown and painted as a user sees it (ShowBehindSignIn).
        private static void OnUi(Action<MainForm> body, bool shown = false)
        {
            // Written on the UI thread and rethrown on the test thread after Join, so an assertion
            // inside the body fails the test with its own stack.
            Exception error = null;
            // Created outside the thread so that, if Join times out, the test thread can still
            // list the dialogs seen so far.
            List<string> seen = new List<string>();
            Thread t = new Thread(() =>
            {
                // A fresh queue for each UI thread; answers left by an earlier test cannot reach
                // this one.
                Answers = new Queue<Func<Form, bool>>();
                Seen = seen;
                MainForm form = null;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                try
                {
                    form = new MainForm();
                    // Reading Handle creates the window handle without showing the form, which
                    // BeginInvoke needs in order to post the body.
                    IntPtr h = form.Handle;
                    MainForm f = form;
                    if (shown) { ShowBehindSignIn(form); }
                    timer.Tick += (s, e) => AnswerDialogs(f);
                    timer.Start();
                    bool done = false;
                    // The body is posted rather than called, so it runs from the DoEvents loop
                    // below. While it waits in a modal dialog, that dialog's own loop keeps the
                    // timer ticking.
                    form.BeginInvoke((MethodInvoker)(() =>
                    {
                        // The empty-queue assertion fails any test whose queued answer never met
                        // its dialog. Every failure message carries the dialogs seen.
                        try { body(f); Assert.Empty(Answers); } catch (Exception e) { error = new Exception(e.Message + " (dialogs: " + string.Join(" | ", Seen) + ")", e); } finally { done = true; }
                    }));
                    // done is set only by the posted body, so this loop is what keeps the thread
                    // pumping until the body finishes.
                    while (!done) { Application.DoEvents(); Thread.Sleep(10); }
                }
                catch (Exception e) { error = error ?? e; }
                finally
                {
                    timer.Dispose();
                    // The form may already be disposed, for example after Close Library shuts the
                    // window.
                    if (form != null && !form.IsDisposed) { form.Dispose(); }
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Distinct is used because an answer that keeps returning false logs the same dialog
            // on every tick.
            Assert.True(t.Join(TimeSpan.FromMinutes(2)), "The Studio did not finish in time; dialogs: " + string.Join(" | ", seen.ToArray().Distinct()));
            // Rethrown through ExceptionDispatchInfo so the original stack trace is kept.
            if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
        }

        private static void AnswerDialogs(MainForm main)
        {
            // Reversed so that the most recently opened form is looked at first; the return below
            // handles at most one dialog per tick.
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
            {
                // Only visible modal forms other than the main window count; non-modal windows
                // such as the find form are left to the test.
                if (f == main || !f.Visible || f.IsDisposed || !f.Modal) { continue; }
                // Private string fields are joined into the log line, which is how the text of a
                // message box shows up in Seen.
                string message = string.Join(" ", f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f)));
                Seen.Add(f.GetType().Name + ": " + f.Text + " " + message);
                try
                {
                    // An answer is dequeued only when it returns true. A false result, such as a
                    // different dialog type or a button not yet present, leaves the answer for a
                    // later tick.
                    if (Answers.Count > 0) { if (Answers.Peek()(f)) { Answers.Dequeue(); } }
                    else { f.Close(); }
                }
                catch (Exception e)
                {
                    // A failing answer is logged and its dialog closed, so the job waiting on it
                    // can go on instead of hanging until the timeout.
                    Seen.Add("answer failed: " + e.Message);
                    f.Close();
                }
                // One dialog per tick: a dialog opened by this answer is handled on a later tick.
                return;
            }
        }

        /// <summary>
        /// Depth first: each control is yielded before the controls nested inside it, so First
        /// returns the outermost match in tree order.
        /// </summary>
        private static IEnumerable<T> Find<T>(Control c) where T : Control
        {
            foreach (Control x in c.Controls)
            {
                if (x is T) { yield return (T)x; }
                foreach (T y in Find<T>(x)) { yield return y; }
            }
        }

        private static bool Press(Form f, string text)
        {
            // The ampersand is stripped because it marks a mnemonic, so a button labelled "&Save"
            // matches "Save".
            Button b = Find<Button>(f).FirstOrDefault(x => x.Text.Replace("&", "") == text);
            if (b == null) { return false; }
            // Clicked after this timer tick, so that a dialog the click opens is answered too.
            f.BeginInvoke((MethodInvoker)b.PerformClick);
            // True means only that the click was posted. Callers that need its effect must pump
            // messages, as FindScenario does.
            return true;
        }

        // A file dialog: the file name typed, then Save or Open pressed.
        private static Func<Form, bool> FileName(string fileName, string button)
        {
            return f =>
            {
                // The exact ComboBox type with DropDown style identifies the file name box and
                // leaves out derived combo boxes. Returning false lets a later tick retry while
                // the dialog is still being built.
                ComboBox name = Find<ComboBox>(f).FirstOrDefault(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle == ComboBoxStyle.DropDown);
                if (name == null) { return false; }
                name.Text = fileName;
                return Press(f, button);
            };
        }

        private static Func<Form, bool> Answer(string text) => f => Press(f, text);

        private static Func<Form, bool> ItemName(string name) => f =>
        {
            // Any other dialog returns false, so the name stays queued until the ItemNameForm
            // appears.
            if (!(f is ItemNameForm)) { return false; }
            Find<TextBox>(f).First().Text = name;
            return Press(f, "OK");
        };

        private static object Call(object o, string name, params object[] args)
        {
            // The first method with this name and this parameter count is chosen, and any method
            // matching both is treated the same.
            MethodInfo m = o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>
        /// MainForm's command handlers take a single Command parameter; null is passed because they
        /// are called directly here.
        /// </summary>
        private static void Handler(MainForm f, string name) { Call(f, name, (Command)null); }

        private static WinFormSession Session(MainForm f) => Field<WinFormSession>(f, "m_Session");

        private static string NewLibraryFile(MainForm f, string folder, string name = "lib.ssim")
        {
            string file = Path.Combine(folder, name);
            // Queued before the handler runs, because the handler blocks inside the modal save
            // dialog until the timer answers it.
            Answers.Enqueue(FileName(file, "Save"));
            Handler(f, "OnExecuteNewLibrary");
            // For these SQLite libraries the connection string is the file path, so this confirms
            // the library was created where the dialog was told.
            Assert.Equal(file, f.GetLibrary().Connection.ConnectionString);
            return file;
        }

        private static LibraryExplorerTreeView Tree(MainForm f) => f.GetLibraryExplorer().LibraryExplorerTreeView;

        private static LibraryTreeNode Select(MainForm f, string path, bool add = false)
        {
            LibraryTreeNode node = FindNode(Tree(f).Nodes, path);
            // On failure the message lists every path in the tree, which shows what the explorer
            // actually holds.
            Assert.True(node != null, "No node " + path + " in " + string.Join(", ", AllPaths(Tree(f).Nodes)));
            // add extends the current selection as a Ctrl+click does; otherwise the selection is
            // replaced.
            if (add) { Tree(f).AddToSelection(node); } else { Tree(f).SelectedNode = node; }
            return node;
        }

        private static LibraryTreeNode FindNode(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode n in nodes)
            {
                // FullPath joins node texts with the tree's path separator, which is why callers
                // write paths such as "lib\\Definitions".
                if (n.FullPath == path) { return (LibraryTreeNode)n; }
                LibraryTreeNode found = FindNode(n.Nodes, path);
                if (found != null) { return found; }
            }
            return null;
        }

        private static List<string> AllPaths(TreeNodeCollection nodes)
        {
            List<string> paths = new List<string>();
            foreach (TreeNode n in nodes) { paths.Add(n.FullPath); paths.AddRange(AllPaths(n.Nodes)); }
            return paths;
        }

        // An explorer command, as the menus route it to the focused explorer: updated, then run.
        private static void Explorer(MainForm f, string name)
        {
            Command c = Command.FindCommand(name, f.GetLibraryExplorer().Commands);
            // IsEnabled is forced off first, so the assertion shows that OnUpdate itself enabled
            // the command rather than some leftover state.
            c.IsEnabled = false;
            c.OnUpdate();
            Assert.True(c.IsEnabled, name + " is not enabled");
            c.OnExecute();
        }

        // A fresh copy of the library file, read as another program would read it.
        private static Library Reopen(MainForm f, string file)
        {
            // A second Library on the same file with the form's session, so the assertions see
            // what was written to disk. Callers dispose it.
            return Library.Open(new DataStoreConnection("SQLite", file), Session(f));
        }

        [Fact]
        public void NewEmptyLibrary()
        {
            OnUi(f =>
            {
                string file = NewLibraryFile(f, TestPaths.NewTempFolder());
                Assert.True(File.Exists(file));
                Assert.Contains("lib", f.Text);
                // A new library's tree holds exactly three nodes: its root, the project
                // Definitions and that project's single scenario.
                Assert.Equal(new[] { "lib", "lib\\Definitions", "lib\\Definitions\\" + f.GetLibrary().Scenarios.First().DisplayName }, AllPaths(Tree(f).Nodes));
            });
        }

        [Fact]
        public void NewLibraryFromOnlineTemplate()
        {
            // The test first builds a template library in one window, then serves it from a local
            // index process to a second window.
            string work = TestPaths.NewTempFolder();
            string served = Path.Combine(work, "served");
            Directory.CreateDirectory(served);
            OnUi(f =>
            {
                // The template: a library with a project "Forest", served as testpkg's template "Basic".
                string template = NewLibraryFile(f, work, "template.ssim");
                f.GetLibrary().Projects.Add(f.GetLibrary().CreateProject("Forest", null, null, false));
                f.GetLibrary().Save();
                // The file name testpkg.Basic.ssim places the template beside the package in the
                // served folder.
                File.Copy(template, Path.Combine(served, "testpkg.Basic.ssim"));
            });
            PackageFile(work, Path.Combine(served, "testpkg-1.0.0.ssimpkg"));
            // Random.Next excludes its upper bound, so the port falls in the range 20000 to 29999.
            int port = new Random().Next(20000, 30000);
            using (Proc server = Proc.Start(Mono("PackageIndexServer.exe", port + " \"" + served + "\"", work)))
            {
                try
                {
                    // The first line of output is waited for before use, as a sign that the server
                    // is ready.
                    server.StandardOutput.ReadLine();
                    // The index address is set only around the second window, and the finally
                    // block clears it again.
                    Environment.SetEnvironmentVariable("PELBEREX_PACKAGE_INDEX_URL", "http://127.0.0.1:" + port + "/index.xml");
                    OnUi(f =>
                    {
                        Answers.Enqueue(form =>
                        {
                            // Any dialog other than NewLibraryForm returns false, so this answer
                            // waits for that form.
                            if (form.GetType().Name != "NewLibraryForm") { return false; }
                            Field<TextBox>(form, "folderTextBox").Text = work;
                            // The form proposes a file name built from the template name, Basic.
                            Assert.Equal("Basic.ssim", Field<TextBox>(form, "fileNameTextBox").Text);
                            return Press(form, "OK");
                        });
                        Handler(f, "OnExecuteNewLibraryFromTemplate");
                        Assert.Equal(Path.Combine(work, "Basic.ssim"), f.GetLibrary().Connection.ConnectionString);
                        // The project Forest from the template appears under the new library's
                        // root.
                        Assert.Contains(f.GetLibrary().Name + "\\Forest", AllPaths(Tree(f).Nodes));
                    });
                }
                finally
                {
                    // Cleared so that later tests in the same process do not use this index; the
                    // server is then stopped and waited for.
                    Environment.SetEnvironmentVariable("PELBEREX_PACKAGE_INDEX_URL", null);
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }

        private static ProcessStartInfo Mono(string exe, string arguments, string folder)
        {
            // The tool runs under mono with its path quoted. Standard output is redirected so
            // callers can read it.
            return new ProcessStartInfo("mono", "\"" + Path.Combine(TestPaths.BinFolder, exe) + "\" " + arguments)
            { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = folder };
        }

        private static void PackageFile(string work, string packageFile)
        {
            string copy = CopyTestPackage(work, "testpkg");
            using (Proc p = Proc.Start(Mono("PelbeRex.PackageManager.exe", "--create=\"" + copy + "\" --file=\"" + packageFile + "\"", work)))
            { p.StandardOutput.ReadToEnd(); p.WaitForExit(); }
            Assert.True(File.Exists(packageFile));
        }

        [Fact]
        public void OpenAndOpenRecent()
        {
            string folder = TestPaths.NewTempFolder();
            string file = null;
            // Each OnUi call is a separate window: one creates the file, one opens it through the
            // Open dialog and one opens it from the recent list.
            OnUi(f => file = NewLibraryFile(f, folder, "opened.ssim"));
            OnUi(f =>
            {
                Answers.Enqueue(FileName(file, "Open"));
                Handler(f, "OnExecuteOpenLibrary");
                Assert.Equal(file, f.GetLibrary().Connection.ConnectionString);
                Assert.Contains("opened\\Definitions", AllPaths(Tree(f).Nodes));
            });
            OnUi(f =>
            {
                // The File menu's Open Recent lists the library; its item opens it.
                MenuStrip menu = Field<MenuStrip>(f, "MenuStripMain");
                // The File menu's opening handler is called by hand, because it fills the Open
                // Recent submenu; each item's text is the file path.
                Call(f, "OnFileMenuOpening", Command.GetMenuItem(menu, "ssim_file_menu"), EventArgs.Empty);
                ToolStripMenuItem recent = Command.GetMenuItem(menu, "ssim_recent_libraries");
                ToolStripItem item = recent.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == file);
                item.PerformClick();
                Assert.Equal(file, f.GetLibrary().Connection.ConnectionString);
            });
        }

        [Fact]
        public void SaveSaveAsRefreshCompact()
        {
            OnUi(f =>
            {
                string folder = TestPaths.NewTempFolder();
                string file = NewLibraryFile(f, folder);
                f.GetLibrary().Projects.Add(f.GetLibrary().CreateProject("Saved", null, null, false));
                // Adding a project marks the library changed; Save must clear that flag.
                Assert.True(f.GetLibrary().HasChanges());
                Handler(f, "OnExecuteSave");
                Assert.False(f.GetLibrary().HasChanges());
                // A separate reopen of the file confirms that the project reached disk.
                using (Library copy = Reopen(f, file)) { Assert.NotNull(copy.Projects.GetProject("Saved", false)); }

                // Refresh: a change made to the file by another program shows in the explorer.
                using (Library copy = Reopen(f, file))
                {
                    copy.Projects.Add(copy.CreateProject("Outside", null, null, false));
                    copy.Save();
                }
                // Refresh rereads the file, so the project another program added appears in the
                // tree.
                Handler(f, "OnExecuteRefreshLibrary");
                Assert.Contains("lib\\Outside", AllPaths(Tree(f).Nodes));

                Select(f, "lib");
                Handler(f, "OnExecuteCompact");
                // Compact leaves the library on the same file.
                Assert.Equal(file, f.GetLibrary().Connection.ConnectionString);

                string other = Path.Combine(folder, "other.ssim");
                Select(f, "lib");
                Answers.Enqueue(FileName(other, "Save"));
                Handler(f, "OnExecuteSaveAs");
                // Save As switches the library to the new file. The window title and the root node
                // follow the new name, and the saved content travels with it.
                Assert.Equal(other, f.GetLibrary().Connection.ConnectionString);
                Assert.Contains("other", f.Text);
                Assert.Contains("other\\Outside", AllPaths(Tree(f).Nodes));
                using (Library copy = Reopen(f, other)) { Assert.NotNull(copy.Projects.GetProject("Saved", false)); }
            });
        }

        [Fact]
        public void CloseLibraryAsksToSaveAndClosesTheWindow()
        {
            string file = null;
            OnUi(f =>
            {
                file = NewLibraryFile(f, TestPaths.NewTempFolder());
                f.GetLibrary().Projects.Add(f.GetLibrary().CreateProject("Unsaved", null, null, false));
                // Not saved when closing; the window asks again as it closes, and is told no again.
                Answers.Enqueue(Answer("No"));
                Answers.Enqueue(Answer("No"));
                Handler(f, "OnExecuteCloseLibrary");
                // Closing the library also closes the main window, which OnUi's cleanup then
                // leaves alone.
                Assert.True(f.IsDisposed);
            });
            // A new window checks that the project added before closing was never written.
            OnUi(f => { using (Library copy = Reopen(f, file)) { Assert.Null(copy.Projects.GetProject("Unsaved", false)); } });
        }

        [Fact]
        public void NewFolderProjectAndScenario()
        {
            OnUi(f =>
            {
                string file = NewLibraryFile(f, TestPaths.NewTempFolder());
                // The selected node becomes the parent of whatever the next explorer command
                // creates, so each Select picks the place for the next item.
                Select(f, "lib");
                Answers.Enqueue(ItemName("Studies"));
                Explorer(f, "ssim_new_folder");
                Select(f, "lib\\Studies");
                Answers.Enqueue(ItemName("Wetlands"));
                Explorer(f, "ssim_new_project");
                Select(f, "lib\\Studies\\Wetlands");
                Answers.Enqueue(ItemName("Runs"));
                Explorer(f, "ssim_new_folder");
                Select(f, "lib\\Studies\\Wetlands\\Runs");
                Answers.Enqueue(ItemName("Dry year"));
                Explorer(f, "ssim_new_scenario");
                // The new scenario is left selected, and its display name ends the path checked
                // here.
                Scenario s = (Scenario)((LibraryTreeNode)Tree(f).SelectedNode).NodeObject;
                Assert.Equal("lib\\Studies\\Wetlands\\Runs\\" + s.DisplayName, Tree(f).SelectedNode.FullPath);
                Handler(f, "OnExecuteSave");
                // Saved and then refreshed, so the nested folder, project, folder and scenario are
                // read back from disk.
                Handler(f, "OnExecuteRefreshLibrary");
                Assert.Contains("lib\\Studies\\Wetlands\\Runs\\" + s.DisplayName, AllPaths(Tree(f).Nodes));
            });
        }

        [Fact]
        public void CopyPasteAndDelete()
        {
            OnUi(f =>
            {
                NewLibraryFile(f, TestPaths.NewTempFolder());
                Scenario first = f.GetLibrary().Scenarios.First();
                Select(f, "lib\\Definitions\\" + first.DisplayName);
                Explorer(f, "ssim_copy");
                Select(f, "lib\\Definitions");
                Explorer(f, "ssim_paste");
                // A pasted scenario is named after its source with " - Copy" appended, and it is
                // left selected.
                Scenario copy = f.GetLibrary().Scenarios.First(s => s.Name == "New Scenario - Copy");
                Assert.Equal("lib\\Definitions\\" + copy.DisplayName, Tree(f).SelectedNode.FullPath);

                // Two scenarios at once (Ctrl+click), then the project with its scenarios.
                Select(f, "lib\\Definitions\\" + first.DisplayName);
                Select(f, "lib\\Definitions\\" + copy.DisplayName, true);
                Explorer(f, "ssim_copy");
                Explorer(f, "ssim_paste");
                // Four scenarios remain: the two that were there and the two pasted copies.
                Assert.Equal(4, f.GetLibrary().Projects.GetProject("Definitions", false).Scenarios.Count(s => !s.IsDeleted));
                Select(f, "lib\\Definitions");
                Explorer(f, "ssim_copy");
                Select(f, "lib");
                Explorer(f, "ssim_paste");
                Assert.Equal("lib\\Definitions - Copy", Tree(f).SelectedNode.FullPath);
                // The pasted project brings along all four of its scenarios.
                Assert.Equal(4, Tree(f).SelectedNode.Nodes.Count);

                // Delete the copied project and one scenario together.
                Select(f, "lib\\Definitions - Copy");
                Select(f, "lib\\Definitions\\" + copy.DisplayName, true);
                // Yes confirms the deletion prompt.
                Answers.Enqueue(Answer("Yes"));
                Explorer(f, "ssim_delete");
                Assert.True(copy.IsDeleted);
                Handler(f, "OnExecuteSave");
                Handler(f, "OnExecuteRefreshLibrary");
                Assert.DoesNotContain("lib\\Definitions - Copy", AllPaths(Tree(f).Nodes));
                // Three scenarios are left under Definitions: four minus the one copy deleted
                // along with the project copy.
                Assert.Equal(3, AllPaths(Tree(f).Nodes).Count(p => p.StartsWith("lib\\Definitions\\")));
            });
        }

        [Fact]
        public void PropertiesAndReadOnly()
        {
            OnUi(f =>
            {
                NewLibraryFile(f, TestPaths.NewTempFolder());
                Scenario s = f.GetLibrary().Scenarios.First();
                Select(f, "lib\\Definitions\\" + s.DisplayName);
                Explorer(f, "ssim_edit_scenario");
                // Pumped once so the scenario's tab is laid out before it is searched.
                Application.DoEvents();
                TabControl tabs = (TabControl)Call(f, "GetTabControl");
                Assert.True(tabs.Visible);
                Assert.Equal(1, tabs.TabCount);
                ScenarioPropertiesControl props = Field<ScenarioPropertiesControl>(Find<GeneralControl>(tabs.TabPages[0]).Single(), "m_scenarioPropertiesControl");
                // The properties page shows the scenario's Id in one of its text boxes.
                Assert.Contains(s.Id.ToString(), Find<TextBox>(props).Select(t => t.Text));

                Explorer(f, "ssim_setreadonly");
                Assert.True(s.IsReadOnly);
                // Setting the scenario read only also marks its tree node text.
                Assert.EndsWith("[Read Only]", Tree(f).SelectedNode.Text);
            }, true);
        }

        [Fact]
        public void FindScenario()
        {
            OnUi(f =>
            {
                NewLibraryFile(f, TestPaths.NewTempFolder());
                Scenario s = f.GetLibrary().Scenarios.First();
                Select(f, "lib");
                Handler(f, "OnExecuteFind");
                // The find form is not modal, so the timer skips it and the test looks it up by
                // type name.
                Form find = Application.OpenForms.Cast<Form>().First(x => x.GetType().Name == "FindScenarioForm");
                Find<TextBox>(find).First().Text = s.Id.ToString();
                // Press only posts the click, so DoEvents runs it before the selection is checked.
                Press(find, "Find");
                Application.DoEvents();
                Assert.Equal(s, ((LibraryTreeNode)Tree(f).SelectedNode).NodeObject);
                find.Close();
            });
        }

        [Fact]
        public void TabsCloseCloseAllAndDetach()
        {
            OnUi(f =>
            {
                NewLibraryFile(f, TestPaths.NewTempFolder());
                Select(f, "lib\\Definitions");
                Handler(f, "OnExecuteEditProject");
                Handler(f, "OnExecuteEditLibrary");
                TabControl tabs = (TabControl)Call(f, "GetTabControl");
                // Editing the project and then the library opens two tabs; Close Window removes
                // only one of them.
                Assert.Equal(2, tabs.TabCount);
                Handler(f, "OnExecuteCloseWindow");
                Assert.Equal(1, tabs.TabCount);
                Handler(f, "OnExecuteEditProject");

                // Window > Detach, with the focus in the tabs.
                Application.DoEvents();
                // Focus is put inside the tab's content, because the Detach command is enabled
                // only with the focus in the tabs.
                tabs.SelectedTab.Controls[0].Focus();
                Application.DoEvents();
                Command detach = Command.FindCommand("ssim_detach_window", Field<CommandCollection>(f, "m_MenuCommands"));
                detach.OnUpdate();
                Assert.True(detach.IsEnabled);
                detach.OnExecute();
                Assert.Single(Field<System.Collections.ICollection>(f, "m_DetachedForms").Cast<Form>());
                Handler(f, "OnExecuteCloseAllWindows");
                // Close All Windows closes both tabs and detached windows, after which
                // GetTabControl returns null; the main window stays open.
                Assert.Null(Call(f, "GetTabControl"));
                Assert.Empty(Field<System.Collections.ICollection>(f, "m_DetachedForms"));
                Assert.False(f.IsDisposed);
            }, true);
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            OnUi(f =>
            {
                string text = null;
                Answers.Enqueue(form =>
                {
                    // Collects the text of every control in the About dialog, then closes it and
                    // returns true so the answer is used up.
                    text = string.Join(" ", Find<Control>(form).Select(c => c.Text));
                    form.Close();
                    return true;
                });
                Handler(f, "OnExecuteAbout");
                Assert.Contains("3.0.0", text);
            });
        }

        [Fact]
        public void ProfileSignOutIsRefused()
        {
            OnUi(f =>
            {
                string name = null;
                Answers.Enqueue(form =>
                {
                    name = string.Join(" ", Find<Label>(form).Select(c => c.Text));
                    // Three answers are queued in order: the profile dialog's Sign Out, Yes to the
                    // confirmation, then OK to the report.
                    return Press(form, "Sign Out");
                });
                Answers.Enqueue(Answer("Yes"));
                Answers.Enqueue(Answer("OK"));
                Handler(f, "OnExecuteViewProfile");
                // Pumps for up to 100 × 50 ms = 5 s so all three dialogs can appear, and stops
                // early if the form is gone.
                for (int i = 0; i < 100 && !f.IsDisposed; i++) { Application.DoEvents(); Thread.Sleep(50); }
                // No one is signed in; the sign-out is confirmed and then reported as failed.
                Assert.Contains("Anonymous", name);
                Assert.Contains(Seen, s => s.StartsWith("MessageBoxForm: Confirm Sign Out"));
                Assert.Contains(Seen, s => s.StartsWith("MessageBoxForm: PelbeRex"));
            });
        }
    }
}
