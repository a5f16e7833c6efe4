/*
 * Publishes a project into a folder that can be viewed outside the application, then writes
 * library.json to describe it. PublishToFolder builds one content dictionary in sections:
 * scenarios, an optional library backup, charts, maps and images, and data sheets. Each section
 * adds its own top-level keys, and library.json is serialized from that dictionary last. Each unit
 * of work is bracketed by a start event and a complete event. The constructor counts those units
 * from the same publish rows, so TotalSteps matches the events when both calls get the same
 * include flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace PelbeRex.Core
{
    /// <summary>
    /// Publishes a project to a folder for viewing outside PelbeRex: a backup copy of the library,
    /// the charts, maps and images marked for publish, and the data sheets selected for publish.
    /// The folder gets library.json, which describes everything published and names the files
    /// written beside it.
    /// </summary>
    internal class LibraryPublisher
    {
        /// <summary>
        /// Written at the root of the publish folder as the final step, after every file it names
        /// already exists.
        /// </summary>
        private const string LIBRARY_JSON_FILE_NAME = "library.json";
        /// <summary>
        /// Data sheet JSON files go under this subfolder, with scenario-scoped sheets in a
        /// Scenario-id folder beneath it.
        /// </summary>
        private const string DATASHEETS_FOLDER_NAME = "DataSheets";

        private readonly Project m_Project;
        private readonly Library m_Library;
        /// <summary>
        /// Fixed at construction, while GetPublishRows is queried again during the publish, so the
        /// count matches only while the rows marked for publish are unchanged in between.
        /// </summary>
        private readonly int m_TotalSteps;

        /// <summary>
        /// Occurs when a publish step starts.
        /// </summary>
        public event EventHandler<PublishStepEventArgs> StartPublishStep;

        /// <summary>
        /// Occurs when a publish step is complete.
        /// </summary>
        public event EventHandler<PublishStepEventArgs> CompletePublishStep;

        /// <summary>
        /// Same as the full constructor with createCOGs false and format version 1.0.
        /// </summary>
        public LibraryPublisher(Project project, bool includeBackup, bool includeVisualizations, bool includeDataSheets)
            : this(project, includeBackup, includeVisualizations, includeDataSheets, false, 1.0)
        {
        }

        /// <summary>
        /// The options given here count the steps (TotalSteps); the ones given to PublishToFolder
        /// decide what is published.
        /// </summary>
        public LibraryPublisher(Project project, bool includeBackup, bool includeVisualizations, bool includeDataSheets, bool createCOGs, double formatVersion)
        {
            m_Project = project;
            // The library supplies the backup folders, the data store and the data sheet meta data
            // used later.
            m_Library = project.Library;

            // One step for library.json, one for the backup, one per chart, map and image, and one
            // for the data sheets.
            int steps = 1;

            // Worked count: with a backup, two charts, one map, no images and data sheets, the
            // total is 1 + 1 + 2 + 1 + 0 + 1 = 6.
            if (includeBackup)
            {
                steps++;
            }

            if (includeVisualizations)
            {
                // Counts the same rows that PublishCharts and PublishFileVisualizations iterate,
                // one step per row.
                steps += GetPublishRows("core_Chart").Count;
                steps += GetPublishRows("core_Map").Count;
                steps += GetPublishRows("core_Image").Count;
            }

            if (includeDataSheets)
            {
                steps++;
            }

            m_TotalSteps = steps;
        }

        /// <summary>
        /// The number of steps that PublishToFolder reports through the step events.
        /// </summary>
        public int TotalSteps
        {
            get { return m_TotalSteps; }
        }

        public void PublishToFolder(string folderName, ScenarioCollection parentScenarios, ScenarioResultCollection resultScenarios,
            bool includeBackup, bool includeVisualizations, bool includeDataSheets)
        {
            // Publishes with createCOGs false and format version 1.0.
            PublishToFolder(folderName, parentScenarios, resultScenarios, includeBackup, includeVisualizations, includeDataSheets, false, 1.0);
        }

        /// <summary>
        /// Publishes to the folder, which is created if needed.
        /// </summary>
        /// <param name="folderName">The publish folder.</param>
        /// <param name="parentScenarios">The scenarios whose results are published.</param>
        /// <param name="resultScenarios">The result scenarios to publish.</param>
        /// <param name="includeBackup">Whether a backup copy of the library is published.</param>
        /// <param name="includeVisualizations">Whether the charts, maps and images marked for publish are published.</param>
        /// <param name="includeDataSheets">Whether the data sheets selected for publish are published.</param>
        /// <param name="createCOGs">Whether map rasters are written as cloud optimized GeoTIFFs.</param>
        /// <param name="formatVersion">The publish format version written to library.json.</param>
        public void PublishToFolder(string folderName, ScenarioCollection parentScenarios, ScenarioResultCollection resultScenarios,
            bool includeBackup, bool includeVisualizations, bool includeDataSheets, bool createCOGs, double formatVersion)
        {
            // Directory.CreateDirectory does nothing when the folder exists and creates any
            // missing parent folders.
            Directory.CreateDirectory(folderName);

            // Keys become the top-level properties of library.json, and each key is added at most
            // once because Dictionary.Add throws on a duplicate.
            Dictionary<string, object> content = new Dictionary<string, object>();
            List<JsonScenario> scenarios = new List<JsonScenario>();

            // Parent scenarios come first, then result scenarios, in a single Scenarios list.
            foreach (Scenario s in parentScenarios)
            {
                scenarios.Add(new JsonScenario(s));
            }

            foreach (Scenario s in resultScenarios)
            {
                scenarios.Add(new JsonScenario(s));
            }

            content.Add("FormatVersion", formatVersion);
            content.Add("Library", new JsonLibrary(m_Library, m_Project, m_Library.Guid));
            content.Add("Scenarios", scenarios);

            if (includeBackup)
            {
                OnStartStep("Creating library backup...");

                // The backup is written into the publish folder itself.
                string backupFileName = Library.CreateBackupWork(
                    true,
                    m_Library.GetFolderName(LibraryFolderType.Data),
                    m_Library.GetFolderName(LibraryFolderType.ExtData),
                    folderName,
                    m_Library.Connection.ConnectionString,
                    null);

                // Only the file name is stored, so library.json refers to the backup relative to
                // its own folder.
                content.Add("Backup", Path.GetFileName(backupFileName));
                OnCompleteStep("Library backup created.");
            }

            if (includeVisualizations)
            {
                // One data store serves every map and image panel and is disposed when the
                // visualization pass ends.
                using (DataStore store = m_Library.CreateDataStore())
                {
                    content.Add("Charts", PublishCharts(resultScenarios));
                    // Adds the Maps, Images, FileVizPanels and MapLegends keys to content directly
                    // instead of returning a value.
                    PublishFileVisualizations(folderName, resultScenarios, createCOGs, content, store);
                }
            }

            if (includeDataSheets)
            {
                // The data sheets count as a single step, however many sheets are written.
                OnStartStep("Publishing data sheets...");
                content.Add("DataSheets", PublishDataSheets(folderName, parentScenarios, resultScenarios));
                OnCompleteStep("Data sheets published.");
            }

            OnStartStep("Writing library description...");
            // File.WriteAllText replaces any library.json left from an earlier publish to the same
            // folder.
            File.WriteAllText(Path.Combine(folderName, LIBRARY_JSON_FILE_NAME), Json.Serialize(content));
            OnCompleteStep("Library description written.");
        }

        /// <summary>
        /// Each chart gives its layout, its panels for each result scenario and, when the project
        /// has a publish filter, the filter values.
        /// </summary>
        private List<Dictionary<string, object>> PublishCharts(ScenarioResultCollection resultScenarios)
        {
            List<Dictionary<string, object>> charts = new List<Dictionary<string, object>>();
            // A null source means the project has no publish filter, so no chart gets a Filter
            // entry.
            string filterSource = CoreShared.GetPublishFilterSource(m_Project);

            foreach (DataRow row in GetPublishRows("core_Chart"))
            {
                string title = CoreShared.GetDataStr(row["Name"]);
                OnStartStep(string.Format(CultureInfo.InvariantCulture, "Publishing chart: {0}", title));

                JsonChart chart = new JsonChart(row, resultScenarios, m_Library, m_Project);
                // Keyed by result scenario id, so two scenarios with the same id would make Add
                // throw.
                Dictionary<int, List<JsonChartPanel>> panels = new Dictionary<int, List<JsonChartPanel>>();

                foreach (Scenario s in resultScenarios)
                {
                    panels.Add(s.Id, chart.GetPanelList(s.Id));
                }

                Dictionary<string, object> c = new Dictionary<string, object>();
                c.Add("Chart", chart);
                c.Add("Panels", panels);

                // A filter is written only when the project has a filter source and this chart has
                // an applicable descriptor.
                if (filterSource != null && chart.FirstApplicableFilterDescriptor != null)
                {
                    c.Add("Filter", new JsonChartFilter(m_Project, chart.FirstApplicableFilterDescriptor, filterSource));
                }

                charts.Add(c);
                OnCompleteStep(string.Format(CultureInfo.InvariantCulture, "Chart published: {0}", title));
            }

            return charts;
        }

        /// <summary>
        /// Maps and images: their files are copied under the publish folder (map rasters are
        /// reprojected to web mercator) and described by their panels; maps also get the legends
        /// of their color maps.
        /// </summary>
        private void PublishFileVisualizations(string folderName, ScenarioResultCollection resultScenarios, bool createCOGs, Dictionary<string, object> content, DataStore store)
        {
            List<JsonMap> maps = new List<JsonMap>();
            List<JsonImage> images = new List<JsonImage>();
            List<JsonFileVizPanel> panels = new List<JsonFileVizPanel>();
            List<JsonMapLegend> legends = new List<JsonMapLegend>();

            foreach (DataRow row in GetPublishRows("core_Map"))
            {
                // The id column name comes from the MapColumn enum, while images read their
                // ImageId column by literal name.
                int mapId = Convert.ToInt32(row[MapColumn.MapId.ToString()], CultureInfo.InvariantCulture);
                string title = CoreShared.GetDataStr(row["Name"]);

                OnStartStep(string.Format(CultureInfo.InvariantCulture, "Publishing map: {0}", title));
                maps.Add(new JsonMap(mapId, title));

                // All maps and images append to one shared panel list, and the descriptors
                // returned here drive the legend lookup below.
                FileVizDescriptorCollection descriptors = PublishFileVizPanels(mapId, title, true, folderName, resultScenarios, createCOGs, panels, store);

                foreach (FileVizDescriptor d in descriptors)
                {
                    // The map's own color map file is tried first.
                    string legendFile = Spatial.GetColorMapFileName(mapId, m_Project, d.VariableName);

                    if (!File.Exists(legendFile))
                    {
                        // Falls back to the project-level color map for the variable.
                        legendFile = Spatial.GetColorMapFileName(m_Project, d.VariableName);
                    }

                    // When neither file exists, the variable simply gets no legend.
                    if (File.Exists(legendFile))
                    {
                        legends.Add(new JsonMapLegend(legendFile));
                    }
                }

                OnCompleteStep(string.Format(CultureInfo.InvariantCulture, "Map published: {0}", title));
            }

            foreach (DataRow row in GetPublishRows("core_Image"))
            {
                int imageId = Convert.ToInt32(row["ImageId"], CultureInfo.InvariantCulture);
                string title = CoreShared.GetDataStr(row["Name"]);

                OnStartStep(string.Format(CultureInfo.InvariantCulture, "Publishing image: {0}", title));
                images.Add(new JsonImage(imageId, title));
                // The returned descriptors are ignored because images have no legends.
                PublishFileVizPanels(imageId, title, false, folderName, resultScenarios, createCOGs, panels, store);
                OnCompleteStep(string.Format(CultureInfo.InvariantCulture, "Image published: {0}", title));
            }

            // These four keys are added even when empty, whenever visualizations are included.
            content.Add("Maps", maps);
            content.Add("Images", images);
            content.Add("FileVizPanels", panels);
            content.Add("MapLegends", legends);
        }

        /// <summary>
        /// One panel for each result scenario, selected variable and selected timestep that has a
        /// file, at the map's or image's iteration (its saved one when in range, else the first).
        /// </summary>
        private FileVizDescriptorCollection PublishFileVizPanels(int fileVizId, string title, bool isMap, string folderName,
            ScenarioResultCollection resultScenarios, bool createCOGs, List<JsonFileVizPanel> panels, DataStore store)
        {
            VizManager vizManager = new VizManager();
            // Maps and images use different variable layouts, which feed the iteration and
            // timestep range queries.
            Layout layout = isMap ?
                CoreShared.GetMapVariableLayoutCheckExists(m_Project, store) :
                CoreShared.GetImageVariableLayoutCheckExists(m_Project, store);

            // Each descriptor's index within this collection is part of the record key used below.
            FileVizDescriptorCollection descriptors = vizManager.GetFileVizDescriptors(fileVizId, isMap, m_Project, store);
            VizSettingsHelper helper = new VizSettingsHelper(isMap ? "core_Map" : "core_Image", fileVizId, m_Project);

            // Starts at the minimum iteration. Example: with a range of 1 to 10, a saved 5 is
            // used, while a saved 12 or no saved value leaves 1.
            int? iteration = CoreShared.GetMinIteration(resultScenarios, layout, descriptors, null, null, store);
            int? maxIteration = CoreShared.GetMaxIteration(resultScenarios, layout, descriptors, null, null, store);
            int? userIteration = helper.GetIteration();

            if (iteration.HasValue && maxIteration.HasValue && userIteration.HasValue &&
                userIteration.Value >= iteration.Value && userIteration.Value <= maxIteration.Value)
            {
                iteration = userIteration;
            }

            // Stays null when the results have no timestep range, in which case
            // CreateTimestepList_FileViz gets no selection.
            List<int> selectedTimesteps = null;
            int? minTimestep = CoreShared.GetMinTimestepAsInteger(resultScenarios, layout, descriptors, null, store);
            int? maxTimestep = CoreShared.GetMaxTimestepAsInteger(resultScenarios, layout, descriptors, null, store);

            if (minTimestep.HasValue && maxTimestep.HasValue)
            {
                selectedTimesteps = new List<int>();
                // Parses the saved timestep text, bounded by the maximum timestep, into
                // selectedTimesteps.
                CoreShared.GetTimestepsListAsInteger_ColChart(helper.GetTimesteps(), maxTimestep.Value, selectedTimesteps);
            }

            List<int?> timesteps = CoreShared.CreateTimestepList_FileViz(selectedTimesteps, descriptors, m_Project);
            // The records are keyed by CreateFileVizKey built from scenario id, descriptor index
            // and timestep, the same key shape used in the lookup below.
            Dictionary<string, FileVizRecord> records = CoreShared.GetFileVizRecords(fileVizId, iteration, timesteps, descriptors, resultScenarios, m_Library, store);

            foreach (Scenario s in resultScenarios)
            {
                for (int i = 0; i < descriptors.Count; i++)
                {
                    foreach (int? timestep in timesteps)
                    {
                        // The dictionary indexer throws KeyNotFoundException when
                        // GetFileVizRecords produced no record for this combination.
                        FileVizRecord record = records[CoreShared.CreateFileVizKey(s.Id, i, timestep)];

                        // Combinations without a file are skipped, so they get no panel and no
                        // copied file.
                        if (record.SearchResult != DataSearchResult.OK)
                        {
                            continue;
                        }

                        JsonFileVizPanel panel = new JsonFileVizPanel(fileVizId, title, s.Id, iteration, timestep,
                            descriptors[i], record, m_Library, folderName, descriptors[i].CustomIdLookupDatasheetName);

                        // Each panel may point into its own subfolder, which must exist before
                        // writing.
                        Directory.CreateDirectory(Path.GetDirectoryName(panel.PublishFileName));

                        if (record.FileType == ExternalFileType.Raster)
                        {
                            // Rasters are reprojected to web mercator, and are written as cloud
                            // optimized GeoTIFFs when createCOGs is set.
                            Spatial.ReprojectAndCompressToDestination(panel.SourceFileName, panel.PublishFileName, CoreConstants.SPATIAL_WEB_MERCATOR, createCOGs);
                        }
                        else
                        {
                            // Overwrite is true, so publishing again to the same folder replaces
                            // older files.
                            File.Copy(panel.SourceFileName, panel.PublishFileName, true);
                        }

                        panels.Add(panel);
                    }
                }
            }

            return descriptors;
        }

        /// <summary>
        /// The data sheets selected for publish, in their publish order. Library and project data
        /// go once; scenario data once for each parent and result scenario. Each is written to
        /// DataSheets/[Scenario-id/]name.json and listed in library.json.
        /// </summary>
        private List<JsonDataSheetAbbreviated> PublishDataSheets(string folderName, ScenarioCollection parentScenarios, ScenarioResultCollection resultScenarios)
        {
            List<JsonDataSheetAbbreviated> published = new List<JsonDataSheetAbbreviated>();
            DataTable publishTable = m_Library.GetDataSheet(CoreConstants.PUBLISH_DATASHEET_DATASHEET_NAME).GetData();
            // Only current rows are included, sorted by the Order column.
            DataView view = new DataView(publishTable, null, "[Order]", DataViewRowState.CurrentRows);

            foreach (DataRowView drv in view)
            {
                string name = Convert.ToString(drv.Row[CoreConstants.PUBLISH_DATASHEET_NAME_COLUMN_NAME], CultureInfo.InvariantCulture);
                // A null Order is kept as a null SortOrderId rather than being given a number.
                int? order = (drv.Row[CoreConstants.PUBLISH_DATASHEET_ORDER_COLUMN_NAME] == DBNull.Value) ?
                    (int?)null : Convert.ToInt32(drv.Row[CoreConstants.PUBLISH_DATASHEET_ORDER_COLUMN_NAME], CultureInfo.InvariantCulture);

                DataSheetMetaData meta = m_Library.GetDataSheetMetaData(name);

                // Names with no data sheet meta data in the library are skipped without an error.
                if (meta == null)
                {
                    continue;
                }

                // Scenario-scoped sheets are written once for each parent scenario and once for
                // each result scenario, each into its own Scenario-id folder.
                if (meta.DataScope == DataScope.Scenario)
                {
                    foreach (Scenario s in parentScenarios)
                    {
                        published.Add(PublishDataSheet(folderName, s.GetDataSheet(name), order));
                    }

                    foreach (Scenario s in resultScenarios)
                    {
                        published.Add(PublishDataSheet(folderName, s.GetDataSheet(name), order));
                    }
                }
                else if (meta.DataScope == DataScope.Project)
                {
                    published.Add(PublishDataSheet(folderName, m_Project.GetDataSheet(name), order));
                }
                else
                {
                    // Any scope other than scenario or project is read from the library.
                    published.Add(PublishDataSheet(folderName, m_Library.GetDataSheet(name), order));
                }
            }

            return published;
        }

        private static JsonDataSheetAbbreviated PublishDataSheet(string folderName, DataSheet dataSheet, int? order)
        {
            // A scenario id decides the subfolder, and both ids go into the sheet's JSON.
            int? scenarioId = (dataSheet.Scenario == null) ? (int?)null : dataSheet.Scenario.Id;
            int? projectId = (dataSheet.Project == null) ? (int?)null : dataSheet.Project.Id;

            DataTable table = dataSheet.GetData();
            // Rows are written in the sheet's own sort order, and deleted rows are excluded
            // through CurrentRows.
            DataView view = new DataView(table, null, dataSheet.CreateSortSpec(), DataViewRowState.CurrentRows);
            JsonDataSheet jsonDataSheet = CoreShared.CreateJsonDataSheetFromDataSheet(dataSheet, view.ToTable(), projectId, scenarioId);

            string sheetFolder = Path.Combine(folderName, DATASHEETS_FOLDER_NAME);

            if (scenarioId.HasValue)
            {
                // Example: scenario 12 gives DataSheets/Scenario-12/name.json.
                sheetFolder = Path.Combine(sheetFolder, string.Format(CultureInfo.InvariantCulture, "Scenario-{0}", scenarioId.Value));
            }

            Directory.CreateDirectory(sheetFolder);

            // StreamWriter replaces any existing file, and the using block closes it before the
            // entry is returned.
            using (StreamWriter writer = new StreamWriter(Path.Combine(sheetFolder, dataSheet.Name + ".json")))
            {
                CoreShared.WriteIndividualDataSheetJson(jsonDataSheet, writer, false);
            }

            // This short entry is what library.json lists; the full rows live in the separate
            // file.
            return new JsonDataSheetAbbreviated()
            {
                Name = dataSheet.Name,
                DisplayName = dataSheet.DisplayName,
                PackageName = dataSheet.DataFeed.MetaData.Package.Name,
                ScenarioId = scenarioId,
                SortOrderId = order,
                GroupedUnder = dataSheet.DataFeed.DisplayName
            };
        }

        /// <summary>
        /// The project's rows of a chart, map or image table that are marked for publish.
        /// </summary>
        private List<DataRow> GetPublishRows(string dataSheetName)
        {
            List<DataRow> rows = new List<DataRow>();

            foreach (DataRow row in m_Project.GetDataSheet(dataSheetName).GetData().Rows)
            {
                // RowState is checked first because reading a column of a deleted row throws, and
                // && skips that read.
                if (row.RowState != DataRowState.Deleted && CoreShared.GetDataBool(row[CoreConstants.IS_PUBLISH_COLUMN_NAME]))
                {
                    rows.Add(row);
                }
            }

            return rows;
        }

        private void OnStartStep(string statusMessage)
        {
            // The null-conditional call lets publishing run with no subscribers.
            StartPublishStep?.Invoke(this, new PublishStepEventArgs(statusMessage));
        }

        private void OnCompleteStep(string statusMessage)
        {
            CompletePublishStep?.Invoke(this, new PublishStepEventArgs(statusMessage));
        }
    }
}
