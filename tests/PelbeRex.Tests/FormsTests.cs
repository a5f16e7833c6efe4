/*
 * Exercises the forms library through plain objects: a small menu tree from CreateMenu, a tree
 * view of nested explorer nodes, and layout and font values passed to the shared helpers. Each
 * test owns the list its commands log into, so comparing that list shows which execute handlers
 * ran. Tool strips are filled from command collections and then clicked or updated, which checks
 * the link from each item back to its command.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using Xunit;

namespace PelbeRex.Tests
{
    // The rules the forms library's views rest on, reached without showing a window: the command
    // framework the menus and views share, the explorer tree helpers, and the shared helpers.
    // (Needs a ProjectReference to PelbeRex.Core.Forms; run inside xvfb-run as the other tests.)
    public class FormsTests
    {
        /// <summary>
        /// Builds one top-level File command with no handlers, holding Open (logs "open", enabled
        /// by its update handler, shortcut Ctrl+O), a separator and Save (disabled by its update
        /// handler); both sit only under File, so finding them needs a search of sub-commands.
        /// </summary>
        private static CommandCollection CreateMenu(List<string> log)
        {
            CommandCollection commands = new CommandCollection();
            Command file = new Command("ssim_file_menu", "&File", null, null);
            commands.Add(file);
            file.AddCommand("ssim_open_library", "Open...", c => log.Add("open"), c => c.IsEnabled = true, "Ctrl+O", Keys.O | Keys.Control);
            file.AddSeparator();
            file.AddCommand("ssim_save_all", "Save", c => log.Add("save"), c => c.IsEnabled = false);
            return commands;
        }

        [Fact]
        public void FindCommandByNameAndShortcutSearchesSubCommands()
        {
            CommandCollection commands = CreateMenu(new List<string>());

            Assert.Equal("ssim_save_all", Command.FindCommand("ssim_save_all", commands).Name);
            // Ctrl+O matches the Keys value CreateMenu gave Open; no command was given Ctrl+S, so
            // the search returns null.
            Assert.Equal("ssim_open_library", Command.FindCommand(Keys.O | Keys.Control, commands).Name);
            Assert.Null(Command.FindCommand(Keys.S | Keys.Control, commands));
        }

        [Fact]
        public void ExecutingHandlerCanCancelTheCommand()
        {
            List<string> log = new List<string>();
            Command open = Command.FindCommand("ssim_open_library", CreateMenu(log));

            open.OnExecute();
            // The cancelling handler is attached only after the first call, so that call logs
            // "open" and the second stops before the execute handler; attaching it first would
            // leave the log empty.
            open.Executing += (s, e) => e.Cancel = true;
            open.OnExecute();

            Assert.Equal(new[] { "open" }, log);
        }

        [Fact]
        public void ACommandWithoutUpdateHandlerStaysEnabled()
        {
            Command c = new Command("ssim_help_view", "Help", null, null);
            c.IsEnabled = false;
            // With no update handler, OnUpdate turns IsEnabled back to true after it was set to
            // false.
            c.OnUpdate();
            Assert.True(c.IsEnabled);
        }

        [Fact]
        public void MenuItemsFollowTheirCommands()
        {
            List<string> log = new List<string>();
            CommandCollection commands = CreateMenu(log);
            MenuStrip menu = new MenuStrip();

            Command.FillToolStrip(menu, commands);
            // Clicking the item built for Open runs Open's execute handler, the only way "open"
            // reaches the log here.
            Command.GetMenuItem(menu, "ssim_open_library").PerformClick();

            Assert.Equal(new[] { "open" }, log);
            Assert.Equal("Ctrl+O", Command.GetMenuItem(menu, "ssim_open_library").ShortcutKeyDisplayString);

            ToolStrip toolbar = new ToolStrip();
            CommandCollection buttons = new CommandCollection();
            buttons.Add(Command.FindCommand("ssim_save_all", commands));
            // The toolbar gets the same Save object that sits under File, so UpdateToolStrip runs
            // Save's update handler and the first button ends up disabled.
            Command.FillToolStrip(toolbar, buttons);
            Command.UpdateToolStrip(toolbar);
            Assert.False(toolbar.Items[0].Enabled);
        }

        [Fact]
        public void TreeHelpersFindNodesByTypeAndParent()
        {
            BaseTreeView tree = new BaseTreeView();
            LibraryTreeNode library = new LibraryTreeNode("Lib", LibraryTreeNodeType.Library, null);
            LibraryTreeNode project = new LibraryTreeNode("Project", LibraryTreeNodeType.Project, null);
            LibraryTreeNode scenario = new LibraryTreeNode("Scenario", LibraryTreeNodeType.Scenario, null);
            project.Nodes.Add(scenario);
            library.Nodes.Add(project);
            tree.Nodes.Add(library);

            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            // Library, project and scenario sit at three depths, so a count of 3 shows the fill
            // reaches every level, not only the roots.
            tree.FillNodesOfType(typeof(LibraryTreeNode), nodes);

            Assert.Equal(3, nodes.Count);
            // From the scenario the project is one level up and the library two, so the search
            // climbs parents until the type matches.
            Assert.Same(project, LibraryExplorer.GetNodeOrParentNode(scenario, LibraryTreeNodeType.Project));
            Assert.Same(library, LibraryExplorer.GetNodeOrParentNode(scenario, LibraryTreeNodeType.Library));
        }

        [Fact]
        public void LayoutItemPathsAndVisibility()
        {
            Layout layout = new Layout("test", null);
            LayoutItem group = new LayoutItem("Group", "Group", true);
            LayoutItem item = new LayoutItem("core_Item", "Item", false);
            group.Items.Add(item);
            layout.Items.Add(group);

            // The path joins with '/' the first string given to each LayoutItem, not the display
            // text.
            Assert.Equal("Group/core_Item", CoreFormsShared.GetPathToLayoutItem(layout, item));
            Assert.True(CoreFormsShared.ShouldShowDataFeedLayoutItem(item, null, null));
        }

        [Fact]
        public void FontsSurviveTheirTextForm()
        {
            Font f = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
            Font fallback = SystemFonts.DefaultFont;
            // The font goes to text and back; a null text yields the fallback instead.
            Font back = CoreFormsShared.FontFromString(CoreFormsShared.StringFromFont(f), fallback);

            Assert.True(back.Bold);
            Assert.Equal(9F, back.Size, 2);
            Assert.Equal(fallback, CoreFormsShared.FontFromString(null, fallback));
        }
    }
}
