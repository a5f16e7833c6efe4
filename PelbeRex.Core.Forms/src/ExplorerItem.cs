/*
 * Holds the description of one library template and downloads it into a chosen library file.
 * DownloadLibrary fetches the template to a uniquely named file in the temp folder. It then either
 * copies that file over the target as it is or, when it starts with the zip signature, extracts
 * it, renaming the library file and its companion files after the target. The temp file is removed
 * whether or not the download or extraction succeeds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace Studio.Ui.Controls
{
    /// <summary>
    /// A library template offered on the package server: its names, description, picture and
    /// where to download it.
    /// </summary>
    internal class ExplorerItem
    {
        public ExplorerItem(string name, string displayName, string description, string libraryLocation,
            string imageLocation, string packageName, string packageVersion, Form owner)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.LibraryLocation = libraryLocation;
            this.ImageLocation = imageLocation;
            this.PackageName = packageName;
            this.PackageVersion = packageVersion;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; private set; }

        public string LibraryLocation { get; private set; }

        public string ImageLocation { get; private set; }

        public string PackageName { get; private set; }

        public string PackageVersion { get; private set; }

        /// <summary>
        /// Downloads the template library and saves it as the given library file. A zipped
        /// template is unpacked: its library file becomes the given file and the files beside it
        /// are placed beside the given file.
        /// </summary>
        public void DownloadLibrary(string fileName)
        {
            // A new GUID name keeps separate downloads from colliding in the temp folder.
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(this.LibraryLocation, tempFile);
                }

                if (!IsZipFile(tempFile))
                {
                    // Not a zip, so the download is the library itself and replaces any existing
                    // file at the target.
                    File.Copy(tempFile, fileName, true);
                    return;
                }

                string folder = Path.GetDirectoryName(fileName);
                string libraryName = Path.GetFileName(fileName);

                using (ZipArchive zip = ZipFile.OpenRead(tempFile))
                {
                    // The first entry with a .ssim extension, in any letter case, is taken as the
                    // library; any other .ssim entry is extracted like an ordinary file.
                    ZipArchiveEntry libraryEntry = zip.Entries.FirstOrDefault(
                        e => string.Equals(Path.GetExtension(e.FullName), ".ssim", StringComparison.OrdinalIgnoreCase));

                    if (libraryEntry == null)
                    {
                        throw new InvalidOperationException("The template does not contain a library: " + this.DisplayName);
                    }

                    string oldName = Path.GetFileName(libraryEntry.FullName);

                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // Entries ending in a slash are directory entries; their folders are
                        // created when the files inside them are extracted.
                        if (entry.FullName.EndsWith("/", StringComparison.Ordinal))
                        {
                            continue;
                        }

                        // Files named after the template library (such as "x.ssim.input") follow
                        // the new library name.
                        string relative = entry.FullName.Substring(Path.GetDirectoryName(libraryEntry.FullName).Length).TrimStart('/', '\\');

                        // Paths are taken relative to the library entry's folder before renaming;
                        // for example, with entry "t/x.ssim" and target "lib.ssim",
                        // "t/x.ssim.input/a.csv" becomes "x.ssim.input/a.csv" and then
                        // "lib.ssim.input/a.csv".
                        if (relative.StartsWith(oldName, StringComparison.OrdinalIgnoreCase))
                        {
                            relative = libraryName + relative.Substring(oldName.Length);
                        }

                        string target = Path.Combine(folder, relative);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // Existing files at the target path are overwritten.
                        entry.ExtractToFile(target, true);
                    }
                }
            }
            finally
            {
                // Runs on failure too, so a partial download does not stay in the temp folder.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        private static bool IsZipFile(string fileName)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                // A file of four bytes or fewer counts as not zipped; otherwise the first two
                // bytes must be the "PK" that opens a zip entry header.
                return fs.Length > 4 && fs.ReadByte() == 'P' && fs.ReadByte() == 'K';
            }
        }
    }
}
