/*
 * Describes one file visualization panel for a scenario, built from a descriptor and a record. The
 * constructor first copies the descriptor fields. SetFiles then resolves the source file under the
 * library's data folder. SetUrl then derives the publish path and the relative Url from the file
 * name that SetFiles stored, so SetFiles must run first. If the source file cannot be resolved, a
 * publish exception is raised through CoreShared.
 */
using System;
using System.IO;

namespace PelbeRex.Core
{
    internal class JsonFileVizPanel
    {
        public int FileVizLayout { get; set; }
        public string FileVizLayoutTitle { get; set; }
        public int ScenarioId { get; set; }
        public int? Iteration { get; set; }
        public int? Timestep { get; set; }
        public string Variable { get; set; }
        public string VariableDisplayName { get; set; }
        public string DataSheet { get; set; }
        public string Column { get; set; }
        public string ItemSource { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Url { get; set; }
        public string CustomIdLookupDatasheetName {  get; set; }
        internal string SourceFileName { get; set; }
        internal string PublishFileName { get; set; }

        /// <summary>
        /// Set in the constructor before SetUrl runs, which uses it to choose a Map or an Image
        /// folder name.
        /// </summary>
        private readonly bool isRaster;

        public JsonFileVizPanel(int fileVizLayout, string fileVizLayoutTitle, int scenarioId, int? iteration, int? timestep, FileVizDescriptor vizDesc, FileVizRecord vizRec, Library library, string tempFolderName, string customIdLookupDatasheetName)
        {
            this.FileVizLayout = fileVizLayout;
            this.FileVizLayoutTitle = fileVizLayoutTitle;
            this.ScenarioId = scenarioId;
            this.Iteration = iteration;
            this.Timestep = timestep;
            this.Variable = vizDesc.VariableName;
            this.VariableDisplayName = RemoveUnknownCharactersFromDisplayName(vizDesc.DisplayName);
            this.DataSheet = vizDesc.DatasheetName;
            this.Column = vizDesc.ColumnName;
            this.ItemSource = vizDesc.ItemSource;
            this.Url = "PlaceHolder";
            this.FileType = CoreShared.ExternalFileTypeToString(vizRec.FileType);
            this.isRaster = vizRec.FileType == ExternalFileType.Raster;
            this.SetFiles(vizRec, library);
            this.SetUrl(tempFolderName);
            this.CustomIdLookupDatasheetName = customIdLookupDatasheetName;
        }

        private void SetFiles(FileVizRecord vizRec, Library library)
        {
            this.FileName = Path.GetFileName(vizRec.FileName);
            // For scenario 5, sheet S and file a.tif, this gives Scenario-5/S/a.tif, joined with
            // the platform separator.
            string relativeFileName = Path.Combine("Scenario-" + Convert.ToString(this.ScenarioId), this.DataSheet, this.FileName);
            this.SourceFileName = CoreShared.GetFileCheckExternalDataReference(Path.Combine(library.GetFolderName(LibraryFolderType.Data), relativeFileName), library);

            // A null result from the lookup is reported through CoreShared.ThrowPublishException
            // together with the relative path.
            if (this.SourceFileName == null)
            {
                CoreShared.ThrowPublishException("The source file was not found: {0}", relativeFileName);
            }
        }

        private void SetUrl(string tempFolderName)
        {
            // Layout 2 gives Map2Raster for a raster and Image2File otherwise; the scenario folder
            // below is Scenario5, without the hyphen used in SetFiles.
            string url = this.isRaster ? string.Format("Map{0}Raster", this.FileVizLayout) : string.Format("Image{0}File", this.FileVizLayout);
            string vizFolderName = Path.Combine(tempFolderName, url);
            string scenarioFolderName = string.Format("Scenario{0}", this.ScenarioId);
            // PublishFileName lies under the temp folder, while Url is the same path taken
            // relative to that folder.
            this.PublishFileName = Path.Combine(vizFolderName, scenarioFolderName, this.FileName);
            this.Url = Path.Combine(url, scenarioFolderName, this.FileName); 
        }

        /// <summary>
        /// Cuts the name at the first literal backslash-n pair, then at the first '(' and then at
        /// '['; trailing whitespace is trimmed, so 'Cover (%)' becomes 'Cover'. A null name throws.
        /// </summary>
        private static string RemoveUnknownCharactersFromDisplayName(string displayName)
        {
            int i = displayName.IndexOf("\\n");
            if (i >= 0)
            {
                displayName = displayName.Substring(0, i);
            }

            i = displayName.IndexOf("(");
            if (i >= 0)
            {
                displayName = displayName.Substring(0, i);
            }

            i = displayName.IndexOf("[");
            if (i >= 0)
            {
                displayName = displayName.Substring(0, i);
            }

            displayName = displayName.TrimEnd();
            return displayName;
        }
    }
}
