using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using NativeInterop;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Process;
using PelbeRex.Studio.Properties;

namespace LibraryFiles
{
    /// <summary>
    /// Library file helpers of the main window: the start-up file, the window title that names the
    /// open library, the search for another window holding a library, and the checks made before a
    /// library file is created or saved over.
    /// </summary>
    internal static class LibraryFileFactory
    {
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Returns the library file named on the command line, or null when none was given. Options
        /// (such as the analytics session id passed to a new instance) start with "--".
        /// </summary>
        internal static string GetStartupFileName()
        {
            string[] args = Environment.GetCommandLineArgs();

            for (int i = 1; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--", StringComparison.Ordinal))
                {
                    return Path.GetFullPath(args[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// True when two view tags stand for the same library object.
        /// </summary>
        internal static bool AreTagsEqual(object tag1, object tag2)
        {
            return object.Equals(tag1, tag2);
        }

        /// <summary>
        /// The main window title while a library is open; it names the library file, so that
        /// other instances can find the window that holds it.
        /// </summary>
        internal static string GetWindowTitle(string fileName)
        {
            return Path.GetFullPath(fileName);
        }

        /// <summary>
        /// Returns the main window of another Studio instance that has the library open, or
        /// IntPtr.Zero.
        /// </summary>
        internal static IntPtr FindLibraryWindow(string fileName)
        {
            string title = GetWindowTitle(fileName);
            Process current = Process.GetCurrentProcess();

            foreach (Process p in Process.GetProcessesByName(current.ProcessName))
            {
                using (p)
                {
                    if (p.Id == current.Id || p.MainWindowHandle == IntPtr.Zero)
                    {
                        continue;
                    }

                    if (string.Equals(p.MainWindowTitle, title, StringComparison.OrdinalIgnoreCase))
                    {
                        return p.MainWindowHandle;
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Brings another instance's main window to the front.
        /// </summary>
        internal static void ActivateWindow(IntPtr windowHandle)
        {
            NativeMethods2.ShowWindow(windowHandle, SW_RESTORE);
            NativeMethods2.SetForegroundWindow(windowHandle);
        }

        /// <summary>
        /// False, after telling the user, when a library cannot be written to this file name.
        /// </summary>
        internal static bool ValidateLibraryFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(fileName)))
            {
                CoreFormsShared.ErrorMessageBox(Resources.FilenameRequired);
                return false;
            }

            if (File.Exists(fileName) &&
                (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                CoreFormsShared.ErrorMessageBox(Resources.ErrorReadOnlyNewLib);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The save data for a library file name. When a library already stands there the user
        /// confirms its deletion and picks which of its folders go with it; null if declined.
        /// </summary>
        internal static SaveAsLibraryData GetSaveAsLibraryData(string fileName, IWin32Window owner)
        {
            SaveAsLibraryData data = new SaveAsLibraryData(fileName);

            if (!File.Exists(fileName))
            {
                return data;
            }

            using (DeleteLibraryForm form = new DeleteLibraryForm())
            {
                form.Initialize(fileName);

                if (form.ShowDialog(owner) != DialogResult.OK)
                {
                    return null;
                }

                data.DeleteCustomData = form.DeleteCustomDataFolder;
                data.DeleteCustomTemp = form.DeleteCustomTempFolder;
                data.DeleteRelativeBackup = form.DeleteRelativeBackupFolder;
                data.DeleteCustomBackup = form.DeleteCustomBackupFolder;
                data.DeleteRelativePublish = form.DeleteRelativePublishFolder;
                data.DeleteCustomPublish = form.DeleteCustomPublishFolder;
            }

            return data;
        }

        /// <summary>
        /// The save data for a new library file, after the same checks as the Save As dialog;
        /// null when no library may be created there.
        /// </summary>
        internal static SaveAsLibraryData CreateNewLibrary(string fileName, IWin32Window owner)
        {
            if (FindLibraryWindow(fileName) != IntPtr.Zero)
            {
                CoreFormsShared.ErrorMessageBox(Resources.LibraryAlreadyOpenAnotherInstanceSaveAs);
                return null;
            }

            if (!ValidateLibraryFileName(fileName))
            {
                return null;
            }

            return GetSaveAsLibraryData(fileName, owner);
        }
    }
}
