using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The default class of a transformer marked 'isExport': it exports its data sheet (the
    /// 'dataSheet' attribute) of every active result scenario to one report file, with the
    /// result scenario's id in the first column.
    /// </summary>
    public class ExportTransformer : Transformer
    {
        /// <summary>
        /// Gets the result scenarios selected for the results.
        /// </summary>
        public IEnumerable<Scenario> ExportGetActiveResultScenarios()
        {
            return this.Project.Results.Where(s => s.IsActive).ToList();
        }

        /// <summary>
        /// Exports the report to the file or folder.
        /// </summary>
        public virtual void Export(string location, ExportType exportType)
        {
            if (exportType == ExportType.ExcelFile && !this.Session.ExcelInstalled)
            {
                throw new InvalidOperationException("Excel is not installed on this machine. Please choose a CSV file.");
            }

            if (exportType != ExportType.CSVFile)
            {
                throw new NotSupportedException("This report can only be exported to a CSV file.");
            }

            string dataSheetName = this.GetRequiredProperty("dataSheet");
            DataProviderMetaData meta = this.Library.GetDataProviderMetaData("core_csv");
            StringBuilder report = new StringBuilder();
            bool headerWritten = false;

            foreach (Scenario scenario in this.ExportGetActiveResultScenarios())
            {
                DataSheet ds = scenario.GetDataSheet(dataSheetName);
                string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");

                try
                {
                    DataProvider provider = this.Library.CreateDataProvider(meta);
                    provider.Force = true;
                    provider.Export(tempFile, ds);

                    string[] lines = File.ReadAllLines(tempFile);

                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (i == 0)
                        {
                            if (!headerWritten)
                            {
                                report.AppendLine("ScenarioId," + lines[0]);
                                headerWritten = true;
                            }

                            continue;
                        }

                        report.AppendLine(scenario.Id.ToString(CultureInfo.InvariantCulture) + "," + lines[i]);
                    }
                }
                finally
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
            }

            File.WriteAllText(location, report.ToString());
        }

        /// <summary>
        /// Gets an attribute of the transformer's definition that must be given.
        /// </summary>
        protected string GetRequiredProperty(string name)
        {
            if (!this.MetaData.Properties.PropertyExists(name))
            {
                CoreShared.ThrowArgumentException("The export transformer '{0}' does not name a '{1}'.", this.Name, name);
            }

            return this.MetaData.Properties[name].Value;
        }
    }

    /// <summary>
    /// The default class of a transformer marked 'isFolderExport': it copies the files of its
    /// data sheet of every active result scenario into a folder for each scenario.
    /// </summary>
    public class FolderExportTransformer : ExportTransformer
    {
        public override void Export(string location, ExportType exportType)
        {
            string dataSheetName = this.GetRequiredProperty("dataSheet");

            foreach (Scenario scenario in this.ExportGetActiveResultScenarios())
            {
                DataSheet ds = scenario.GetDataSheet(dataSheetName);
                string source = this.Library.GetFolderName(LibraryFolderType.Data, ds, false);
                string target = Path.Combine(location, "Scenario-" + scenario.Id.ToString(CultureInfo.InvariantCulture));

                Directory.CreateDirectory(target);

                foreach (string fileName in this.GetFilesToExport(ds, source))
                {
                    File.Copy(fileName, Path.Combine(target, Path.GetFileName(fileName)), true);
                }
            }
        }

        /// <summary>
        /// Gets the files of the data sheet to copy: every file in its data folder.
        /// </summary>
        protected virtual IEnumerable<string> GetFilesToExport(DataSheet dataSheet, string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }
    }

    /// <summary>
    /// The default class of a transformer marked 'isRasterExport': like a folder export, but only
    /// the raster files named in its column (the 'column' attribute) are copied.
    /// </summary>
    public class RasterExportTransformer : FolderExportTransformer
    {
        protected override IEnumerable<string> GetFilesToExport(DataSheet dataSheet, string folder)
        {
            string columnName = this.GetRequiredProperty("column");
            List<string> files = new List<string>();

            foreach (System.Data.DataRow dr in dataSheet.GetData().Rows)
            {
                if (dr.RowState == System.Data.DataRowState.Deleted || dr[columnName] == DBNull.Value)
                {
                    continue;
                }

                string fileName = Path.Combine(folder, Convert.ToString(dr[columnName], CultureInfo.InvariantCulture));

                if (File.Exists(fileName))
                {
                    files.Add(fileName);
                }
            }

            return files;
        }
    }
}
