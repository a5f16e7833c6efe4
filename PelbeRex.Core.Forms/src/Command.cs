using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A command of a menu, tool bar or view: a name, a display text, an optional image and
    /// shortcut, and the handlers that execute it and update its state. A command may hold
    /// sub-commands (a menu) or be a separator.
    /// </summary>
    public class Command
    {
        private const string SEPARATOR_NAME = "ssim_separator";

        private readonly CommandCollection m_Commands = new CommandCollection();
        private CommandExecuteHandler m_ExecuteHandler;
        private CommandUpdateHandler m_UpdateHandler;

        /// <summary>
        /// Raised before the command executes; the execution is skipped when a handler cancels it.
        /// </summary>
        public event EventHandler<CommandEventArgs> Executing;

        public Command(string name, string displayName)
            : this(name, displayName, (Image)null, null, null)
        {
        }

        public Command(string name, string displayName, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler)
            : this(name, displayName, (Image)null, executeHandler, updateHandler)
        {
        }

        public Command(string name, string displayName, Image image, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Image = image;
            this.Alignment = ToolStripItemAlignment.Left;
            this.IsEnabled = true;
            this.IsVisible = true;
            m_ExecuteHandler = executeHandler;
            m_UpdateHandler = updateHandler;
        }

        public Command(string name, string displayName, ToolStripItemAlignment alignment, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler)
            : this(name, displayName, (Image)null, executeHandler, updateHandler)
        {
            this.Alignment = alignment;
        }

        public Command(string name, string displayName, Image image, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler, string shortcutText, Keys shortcutKeys)
            : this(name, displayName, image, executeHandler, updateHandler)
        {
            this.ShortcutText = shortcutText;
            this.ShortcutKeys = shortcutKeys;
        }

        /// <summary>
        /// Gets the name that identifies the command (for example "ssim_copy").
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the text shown for the command.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the image shown for the command.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// Gets the text of the shortcut shown beside a menu item.
        /// </summary>
        public string ShortcutText { get; private set; }

        /// <summary>
        /// Gets the keys of the command's shortcut.
        /// </summary>
        public Keys ShortcutKeys { get; private set; }

        /// <summary>
        /// Gets the alignment of the command's item on its strip.
        /// </summary>
        public ToolStripItemAlignment Alignment { get; private set; }

        public bool IsEnabled { get; set; }

        public bool IsChecked { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>
        /// True while the command runs as routed to a view.
        /// </summary>
        public bool IsRouted { get; set; }

        /// <summary>
        /// Gets whether the command is a separator.
        /// </summary>
        public bool IsSeparator
        {
            get { return this.Name == SEPARATOR_NAME; }
        }

        /// <summary>
        /// Gets the sub-commands.
        /// </summary>
        public CommandCollection Commands
        {
            get { return m_Commands; }
        }

        /// <summary>
        /// Executes the command unless an Executing handler cancels it.
        /// </summary>
        public void OnExecute()
        {
            CommandEventArgs e = new CommandEventArgs(this);
            this.Executing?.Invoke(this, e);

            if (!e.Cancel && m_ExecuteHandler != null)
            {
                m_ExecuteHandler(this);
            }
        }

        /// <summary>
        /// Lets the update handler set the command's state. A command without one stays enabled.
        /// </summary>
        public void OnUpdate()
        {
            if (m_UpdateHandler != null)
            {
                m_UpdateHandler(this);
            }
            else
            {
                this.IsEnabled = true;
            }
        }

        public Command AddCommand(string name, string displayName, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler)
        {
            return this.AddCommand(new Command(name, displayName, executeHandler, updateHandler));
        }

        public Command AddCommand(string name, string displayName, Image image, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler)
        {
            return this.AddCommand(new Command(name, displayName, image, executeHandler, updateHandler));
        }

        public Command AddCommand(string name, string displayName, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler, string shortcutText, Keys shortcutKeys)
        {
            return this.AddCommand(new Command(name, displayName, null, executeHandler, updateHandler, shortcutText, shortcutKeys));
        }

        public Command AddCommand(string name, string displayName, Image image, CommandExecuteHandler executeHandler, CommandUpdateHandler updateHandler, string shortcutText, Keys shortcutKeys)
        {
            return this.AddCommand(new Command(name, displayName, image, executeHandler, updateHandler, shortcutText, shortcutKeys));
        }

        public void AddSeparator()
        {
            m_Commands.Add(CreateSeparatorCommand());
        }

        private Command AddCommand(Command c)
        {
            m_Commands.Add(c);
            return c;
        }

        /// <summary>
        /// Creates a separator command.
        /// </summary>
        public static Command CreateSeparatorCommand()
        {
            return new Command(SEPARATOR_NAME, null);
        }

        /// <summary>
        /// Finds a command by name among the commands and their sub-commands.
        /// </summary>
        public static Command FindCommand(string name, CommandCollection commands)
        {
            foreach (Command c in commands)
            {
                if (c.Name == name && !c.IsSeparator)
                {
                    return c;
                }

                Command sub = FindCommand(name, c.Commands);

                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a command by its shortcut keys among the commands and their sub-commands.
        /// </summary>
        public static Command FindCommand(Keys keys, CommandCollection commands)
        {
            foreach (Command c in commands)
            {
                if (c.ShortcutKeys != Keys.None && c.ShortcutKeys == keys)
                {
                    return c;
                }

                Command sub = FindCommand(keys, c.Commands);

                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds an item to the strip for each command: menu items on menus, buttons on tool bars.
        /// </summary>
        public static void FillToolStrip(ToolStrip strip, CommandCollection commands)
        {
            bool isMenu = (strip is MenuStrip || strip is ToolStripDropDownMenu);

            foreach (Command c in commands)
            {
                strip.Items.Add(CreateItem(c, isMenu));
            }
        }

        /// <summary>
        /// Updates the state of the strip's command items from their commands.
        /// </summary>
        public static void UpdateToolStrip(ToolStrip strip)
        {
            UpdateItems(strip.Items);
        }

        /// <summary>
        /// Gets the menu item of the named command on the strip.
        /// </summary>
        public static ToolStripMenuItem GetMenuItem(ToolStrip strip, string name)
        {
            return GetMenuItem(strip.Items, name);
        }

        /// <summary>
        /// Gets the menu item of the named command in the items or their drop-downs.
        /// </summary>
        public static ToolStripMenuItem GetMenuItem(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem mi = item as ToolStripMenuItem;

                if (mi == null)
                {
                    continue;
                }

                if (mi.Name == name)
                {
                    return mi;
                }

                ToolStripMenuItem sub = GetMenuItem(mi.DropDownItems, name);

                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        private static ToolStripItem CreateItem(Command c, bool isMenu)
        {
            if (c.IsSeparator)
            {
                return new ToolStripSeparator();
            }

            ToolStripItem item;

            if (isMenu || c.Commands.Count > 0)
            {
                ToolStripMenuItem mi = isMenu ? new ToolStripMenuItem() : null;
                ToolStripItem dropItem = mi ?? (ToolStripItem)new ToolStripDropDownButton();
                ToolStripDropDownItem dd = (ToolStripDropDownItem)dropItem;

                if (mi != null && c.ShortcutText != null)
                {
                    mi.ShortcutKeyDisplayString = c.ShortcutText;
                }

                foreach (Command sub in c.Commands)
                {
                    dd.DropDownItems.Add(CreateItem(sub, true));
                }

                if (c.Commands.Count > 0)
                {
                    dd.DropDownOpening += (sender, e) => UpdateItems(dd.DropDownItems);
                }

                item = dropItem;
            }
            else
            {
                ToolStripButton b = new ToolStripButton();
                b.DisplayStyle = (c.Image == null) ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
                b.ToolTipText = c.DisplayName;
                item = b;
            }

            item.Name = c.Name;
            item.Text = c.DisplayName;
            item.Image = c.Image;
            item.Alignment = c.Alignment;
            item.Visible = c.IsVisible;
            item.Tag = c;

            if (c.Commands.Count == 0)
            {
                item.Click += (sender, e) => c.OnExecute();
            }

            return item;
        }

        private static void UpdateItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                Command c = item.Tag as Command;

                if (c == null || c.Commands.Count > 0)
                {
                    continue;
                }

                c.IsEnabled = false;
                c.IsChecked = false;
                c.IsVisible = true;
                c.OnUpdate();

                item.Enabled = c.IsEnabled;
                item.Visible = c.IsVisible;

                ToolStripMenuItem mi = item as ToolStripMenuItem;

                if (mi != null)
                {
                    mi.Checked = c.IsChecked;
                }

                ToolStripButton b = item as ToolStripButton;

                if (b != null)
                {
                    b.Checked = c.IsChecked;
                }
            }
        }
    }

    /// <summary>
    /// Data for the Command.Executing event.
    /// </summary>
    public class CommandEventArgs : CancelEventArgs
    {
        public CommandEventArgs(Command command)
        {
            this.Command = command;
        }

        /// <summary>
        /// Gets the command that is executing.
        /// </summary>
        public Command Command { get; private set; }
    }
}
