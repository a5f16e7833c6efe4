using System;
using System.IO;

namespace PelbeRex.Process
{
    /// <summary>
    /// Folders where PelbeRex keeps its own data on this machine.
    /// </summary>
    public static class LocalApplicationData
    {
        private const string FolderName = "PelbeRex";

        /// <summary>
        /// Returns the data folder, creating it if it does not exist. With persistedDataFolder the
        /// folder is in the current user's local application data (the sign-in and the device
        /// identity are kept there); otherwise it is the data folder that all users share.
        /// </summary>
        public static string GetFolderName(bool persistedDataFolder)
        {
            Environment.SpecialFolder root = persistedDataFolder ?
                Environment.SpecialFolder.LocalApplicationData :
                Environment.SpecialFolder.CommonApplicationData;

            string folder = Path.Combine(Environment.GetFolderPath(root, Environment.SpecialFolderOption.Create), FolderName);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }
    }
}
