/*
 * Moves a single sheet to and from a ZIP archive. Export writes the sheet's CSV into a fresh temp
 * folder through the CSV provider and adds the files in the sheet's data folder. It then zips the
 * folder contents to the archive root. Import extracts the archive to a temp folder and passes the
 * CSV named after the sheet to the CSV provider. In both directions the temp folder is deleted in
 * a finally block, whether or not the work succeeds. Both Export overloads share one path, where a
 * null row set means the whole sheet.
 */
using PelbeRex.Process;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;

namespace PelbeRex.Core
{
    // Read and write ZIP with a CSV flat file

    internal class ZipDataProvider : DataProvider
    {
        // Export ZIP file with CSV flat file

        public override void Export(string fileName, DataSheet dataSheet)
        {
            ExportImpl(fileName, dataSheet, null);
        }

        // Export rows
        
        public override void Export(string fileName, DataSheet dataSheet, IEnumerable<DataRow> rows)
        {
            // Passing the rows through selects the CSV provider's row-set export instead of the
            // whole-sheet export.
            ExportImpl(fileName, dataSheet, rows);
        }

        // Import ZIP file with CSV flat file

        public override void Import(string fileName, DataSheet dataSheet, DataTransferMethod transferMethod)
        {
            string tempFolderName = dataSheet.Library.CreateTempFolder("ZipImport", true);

            try
            {
                // Dump the contents of the zip file to the temp folder

                using (ZipArchive archive = ZipFile.Open(fileName, ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(tempFolderName);
                }

                // Call into the CSV importer

                string file = Path.Combine(tempFolderName, dataSheet.Name + ".csv");

                // Import expects a CSV named after the sheet at the archive root, matching where
                // export places it. For example, a sheet named Runs needs Runs.csv.
                if (File.Exists(file) == false)
                {
                    CoreShared.ThrowDataException("Could not find import file: {0}", file);
                }

                // The CSV provider is obtained through the library by the key "core_csv" and cast,
                // so both directions share its parsing and formatting.
                CSVDataProvider csvProvider = (CSVDataProvider)dataSheet.Library.ReflectionCreateDataProvider("core_csv");
                csvProvider.Import(file, dataSheet, transferMethod);
            }
            finally
            {
                CoreShared.DeleteDirectoryIfExists(tempFolderName);
            }
        }

        // Export a zip file (common method)

        private void ExportImpl(string fileName, DataSheet dataSheet, IEnumerable<DataRow> rows)
        {
            // Get a temp folder to work with

            string tempFolderName = dataSheet.Library.CreateTempFolder("ZipExport", true);

            // Export sheets and ext files to the temp folder

            try
            {
                string tempCsvFileName = Path.Combine(tempFolderName, dataSheet.Name + ".csv");
                string dataFolder = dataSheet.Library.GetFolderName(dataSheet, false);
                CSVDataProvider csvProvider = (CSVDataProvider)dataSheet.Library.ReflectionCreateDataProvider("core_csv");

                if (rows == null)
                {
                    csvProvider.Export(tempCsvFileName, dataSheet);
                }
                else
                {
                    csvProvider.Export(tempCsvFileName, dataSheet, rows);
                }

                // Copy all the refd files to the temp directory
                
                if (Directory.Exists(dataFolder) == true)
                {
                    // Directory.GetFiles returns only the top level of the data folder, so files
                    // in subfolders are not added.
                    foreach (string externalFileName in Directory.GetFiles(dataFolder))
                    {
                        if (GetIsFileExported(externalFileName) == true)
                        {
                            string destFileName = Path.Combine(tempFolderName, Path.GetFileName(externalFileName));

                            // File.Copy without overwrite throws if the target exists. A file
                            // already in the temp folder under the same name, such as the exported
                            // CSV, is kept instead.
                            if (File.Exists(destFileName) == false)
                            {
                                File.Copy(externalFileName, destFileName);
                            }
                        }
                    }
                }
                
                // Create the zip archive

                DeleteFileRespectForceFlag(fileName);
                CompressionEncoder enc = new CompressionEncoder();
                // With the base directory excluded, entries sit at the archive root, which is
                // where Import looks for the sheet's CSV.
                ZipFile.CreateFromDirectory(tempFolderName, fileName, CompressionLevel.Optimal, false, enc);
            }
            finally
            {
                CoreShared.DeleteDirectoryIfExists(tempFolderName);
            }
        }

        private bool GetIsFileExported(string fileName)
        {
            // The extension test is case-sensitive, so only an exact ".ref" suffix is loaded as a
            // reference. Every other file is exported.
            if (Path.GetExtension(fileName) == ".ref")
            {
                ExternalRef externalRef = ExternalRef.Load(fileName);

                // URL, external-data and library references are left out of the archive. A .ref
                // file of any other type is still copied.
                if (externalRef.RefType == ExternalReferenceType.Url || 
                    externalRef.RefType == ExternalReferenceType.ExtData || 
                    externalRef.RefType == ExternalReferenceType.Library)
                {
                    // Reference is not a real file

                    return false;
                }
            }

            return true;
        }
    }
}
