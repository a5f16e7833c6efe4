/*
 * A text-only menu item that carries an identifier string, set once at construction and read back
 * through Identifier().
 */
using System;
using System.Windows.Forms;

namespace MenuItems
{
    internal class TaggedMenuItem : ToolStripMenuItem
    {
        private readonly string m_Identifier;

        public string Identifier()
        {
            return m_Identifier;
        }

        public TaggedMenuItem(string text, string identifier, EventHandler onClick)
            : base(text, null, onClick)
        {
            m_Identifier = identifier;
        }
    }
}
