/*
 * A tool strip separator whose every instance carries one fixed Name string.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class OptionalColumnSeparator : ToolStripSeparator
    {
        public OptionalColumnSeparator():base()
        {
            this.Name = "ssim_optional_column_separator";
        }
    }
}
