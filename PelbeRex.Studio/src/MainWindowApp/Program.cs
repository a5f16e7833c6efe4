using System;
using System.Windows.Forms;

namespace MainWindowApp
{
    /// <summary>
    /// The PelbeRex Studio entry point.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Starts the main window. The library file to open, if any, is read from the command line
        /// by the main window when it is shown.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
