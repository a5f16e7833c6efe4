/*
 * Wraps GDAL for rasters kept in library data folders. It resolves data file paths and external
 * references, names color map and legend files, and reads, writes, reprojects and recompresses
 * GeoTIFFs. It also merges single-band rasters into multiband GeoTIFFs in two phases. First,
 * GetMultiBandDataSheets finds the raster columns and ApplySpatialOptions builds each merged file
 * and its VRT through ConvertMultibandRasters, GetSpatialDataFilesToMultiband and
 * ConvertSourceFilesToMultiband. Then DoMultiBanding reads each VRT back and points datasheet rows
 * at the merged file and its band. The static constructor runs Init, and m_initialized is the only
 * mutable shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using OSGeo.GDAL;

namespace PelbeRex.Core
{
    public static class Spatial
    {
        /// <summary>
        /// Used as the no-data value when a band declares none, as the replacement for NaN cells in
        /// ReadSingleBandInt32, and as the -dstnodata value in both warp paths.
        /// </summary>
        public const int DefaultNoDataValue = -9999;
        /// <summary>
        /// Passed as the band argument when ExtractBand opens its source raster; the band actually
        /// read is chosen afterwards by LoadData.
        /// </summary>
        public const int UndefinedRasterBand = 0;
        /// <summary>
        /// GDAL driver short name used for every GeoTIFF created through Driver.Create and for the
        /// -of options of the translate and warp calls.
        /// </summary>
        internal const string GEOTIFF_DRIVER_NAME = "GTiff";
        /// <summary>
        /// Checked first and set last by Init, so GDAL setup is attempted again on each call until
        /// one call completes without throwing.
        /// </summary>
        private static bool m_initialized = false;

        /// <summary>
        /// The type initializer runs Init before any member of Spatial is first used, so callers do
        /// not set up GDAL themselves before reading or writing rasters.
        /// </summary>
        static Spatial()
        {
            Init();
        }

        /// <summary>
        /// Outside Mono, GDAL and OGR are configured through GdalConfiguration; under Mono only the
        /// drivers are registered. After the first complete run, later calls return at once.
        /// </summary>
        internal static void Init()
        {
            if (!m_initialized)
            {
                if (!CoreShared.IsRunningOnMono)
                {
                    // Instead of calling GdalConfiguration.ConfigureAll, ConfigureGdal & ConfigureOgr are
                    //  called individually. If the computer does not support ogr2ogr, an exception will
                    //  be thrown in GdalConfiguration.ConfigureOgr.
                    GdalConfiguration.ConfigureGdal();
                    GdalConfiguration.ConfigureOgr();
                }
                else
                {
                    Gdal.AllRegister();
                }

                // Reached only after configuration returns, so if ConfigureOgr throws, the flag
                // stays false and the next Init call repeats the whole setup.
                m_initialized = true;
            }
        }


        /// <summary>
        /// Both overloads ask the library for the datasheet's data folder and pass create through.
        /// The second overload also passes writeToJobFolder, which WriteRasterData uses to choose
        /// where new rasters go.
        /// </summary>
        public static string GetSpatialDataFolderName(DataSheet datasheet, bool create)
        {
            return datasheet.Library.GetFolderName(LibraryFolderType.Data, datasheet, create);
        }

        public static string GetSpatialDataFolderName(DataSheet datasheet, bool create, bool writeToJobFolder)
        {
            return datasheet.Library.GetFolderName(LibraryFolderType.Data, datasheet, create, writeToJobFolder);
        }

        /// <summary>
        /// The directory part of fileName is dropped and the bare name is placed in the datasheet's
        /// data folder. If an external reference file exists for that location, the path it names
        /// is returned instead. Otherwise the data folder path is returned, whether or not the file
        /// is there.
        /// </summary>
        public static string GetSpatialDataFileName(DataSheet datasheet, string fileName, bool createFolder)
        {
            string libraryDataFolder = datasheet.Library.GetFolderName(LibraryFolderType.Data);

            // Path.GetFileName keeps only the last segment, so C:\work\State.it1.ts1.tif resolves
            // to State.it1.ts1.tif inside the datasheet's data folder.
            string fileNameDataFolder = Path.Combine(datasheet.Library.GetFolderName(LibraryFolderType.Data, datasheet, createFolder), Path.GetFileName(fileName));
            string fileNameExternalReference = CoreShared.CreateExternalDataReferenceFileName(fileNameDataFolder);

            // If fileName is an external reference
            if (File.Exists(fileNameExternalReference))
            {
                ExternalRef externalRef = ExternalRef.Load(fileNameExternalReference);

                // A rooted reference path is returned as stored. A relative one is reloaded so
                // that it resolves against the library-level folder held in libraryDataFolder, not
                // the datasheet's folder.
                if (Path.IsPathRooted(externalRef.RefPath))
                {
                    return externalRef.RefPath;
                }
                else
                {
                    externalRef = ExternalRef.LoadRelative(fileNameExternalReference, libraryDataFolder);
                    return externalRef.RefPath;
                }
            }
            else
            {
                return fileNameDataFolder;                
            }
        }

        /// <summary>
        /// Gives the same result as GetSpatialDataFileName, external references included.
        /// </summary>
        public static string GetExternalDataFileName(DataSheet datasheet, string fileName, bool createFolder)
        {
            return GetSpatialDataFileName(datasheet, fileName, createFolder);
        }

        /// <summary>
        /// Unlike GetSpatialDataFileName, this consults no external reference. The data folder path
        /// is passed to CoreShared.CheckFileNameCollision, and its result is returned.
        /// </summary>
        public static string GetSpatialDataFileNameUnique(DataSheet datasheet, string fileName, bool createFolder)
        { 
            string retFileName = Path.Combine(datasheet.Library.GetFolderName(LibraryFolderType.Data, datasheet, createFolder), 
                Path.GetFileName(fileName));
            return CoreShared.CheckFileNameCollision(retFileName);
        }

        /// <summary>
        /// Builds colormap_&lt;variableName&gt;.txt in the project's data folder without creating
        /// the folder; for variable Age the name is colormap_Age.txt.
        /// </summary>
        public static string GetColorMapFileName(Project project, string variableName)
        {
            string colorMapFileName = "colormap_" + variableName + ".txt";
            return Path.Combine(project.Library.GetFolderName(LibraryFolderType.Data, project, false), colorMapFileName);
        }
        
        /// <summary>
        /// The format joins the prefix, 'map' and the id, so mapId 3 and variable Age give
        /// colormap_map3_Age.txt. This overload creates the data folder when needed.
        /// </summary>
        public static string GetColorMapFileName(int mapId, Project project, string variableName)
        {
            string colorMapFileName = String.Format(CultureInfo.InvariantCulture,
                "{0}map{1}_{2}.txt", "colormap_", mapId, variableName);
            return Path.Combine(project.Library.GetFolderName(LibraryFolderType.Data, project, true), colorMapFileName);
        }

        /// <summary>
        /// Uses the same pattern with an _AUTOGEN.bin suffix, so mapId 3 and Age give
        /// colormap_map3_Age_AUTOGEN.bin, kept apart from the text color map of the same map and
        /// variable.
        /// </summary>
        public static string GetAutoGenColorMapFileName(int mapId, Project project, string variableName)
        {
            string colorMapFileName = String.Format(CultureInfo.InvariantCulture,
                "{0}map{1}_{2}_AUTOGEN.bin", "colormap_", mapId, variableName);
            return Path.Combine(project.Library.GetFolderName(LibraryFolderType.Data, project, true), colorMapFileName);
        }

        /// <summary>
        /// Builds legendmap_&lt;variableName&gt;.txt in the project's data folder without creating
        /// the folder; variable Age gives legendmap_Age.txt.
        /// </summary>
        public static string GetLegendMapFileName(Project project, string variableName)
        {
            string legendFileName = "legendmap_" + variableName + ".txt";
            return Path.Combine(project.Library.GetFolderName(LibraryFolderType.Data, project, false), legendFileName);
        }

        /// <summary>
        /// Uses the defaults of InternalRemapRasterCells: cell values are read as map ids and
        /// become primary keys, and cells with no match become 0.
        /// </summary>
        public static int[] RemapRasterCells(int[] rasterCells, DataSheet datasheet, string mapIdColumnName)
        {
            return InternalRemapRasterCells(rasterCells, datasheet, mapIdColumnName);
        }

        public static int[] RemapRasterCells(int[] rasterCells, DataSheet datasheet, string mapIdColumnName, bool directionIdToPrimaryKey, int defaultNoDataValue)
        {
            return InternalRemapRasterCells(rasterCells, datasheet, mapIdColumnName, directionIdToPrimaryKey, defaultNoDataValue);
        }

        /// <summary>
        /// Needed because NaN never equals NaN under ==, so a NaN value matches only a NaN no-data
        /// value. For value 5 and no-data NaN, the second test returns false; for 5 and -9999, the
        /// plain comparison decides.
        /// </summary>
        public static bool CompareValueToNoDataValue(double value, double noDataValue)
        {
            if (double.IsNaN(value)) { return double.IsNaN(noDataValue); }
            else if (double.IsNaN(noDataValue)) { return double.IsNaN(value); }
            return (value == noDataValue);
        }
        
        /// <summary>
        /// Reads the library's stored integer without a data store. Any integer that is not a
        /// defined GeoTiffCompressionType member falls back to None.
        /// </summary>
        public static GeoTiffCompressionType GetGeoTiffCompressionType(Library library)
        {
            int value = GetGeoTiffCompressionTypeInt(library, null);
            if (Enum.IsDefined(typeof(GeoTiffCompressionType), value))
            {
                return (GeoTiffCompressionType)value;
            }
            else
            {
                return GeoTiffCompressionType.None;
            }
        }

        /// <summary>
        /// Only band 1 is consulted, so a multiband dataset is treated as sharing its first band's
        /// no-data value.
        /// </summary>
        internal static double GetNoDataValue(Dataset ds)
        {
            return GetNoDataValue(ds.GetRasterBand(1));
        }

        /// <summary>
        /// GDAL reports through hasValue whether a no-data value is set. When it is not set,
        /// DefaultNoDataValue is returned, so callers cannot tell an unset value from an explicit
        /// value equal to DefaultNoDataValue.
        /// </summary>
        internal static double GetNoDataValue(Band band)
        {
            double value;
            int hasValue;

            band.GetNoDataValue(out value, out hasValue);

            if (hasValue != 0)
            {
                return value;
            }

            return DefaultNoDataValue;
        }

        /// <summary>
        /// Wraps one scenario in a list and uses that scenario's own library, with the grouping
        /// chosen by the caller rather than by the library setting.
        /// </summary>
        internal static void ApplyMultiBanding(Scenario scenario, MultiBandGrouping grouping)
        {
            ApplyMultiBanding(new List<Scenario>() { scenario }, grouping, scenario.Library);
        }

        // Uses the internal MultibandGrouping option, while respecting individual raster column settings.
        internal static void ApplyMultiBanding(List<Scenario> scenarios)
        {
            // The library, and with it the grouping setting and the final Save, come from the
            // first scenario. First throws InvalidOperationException on an empty list.
            Library lib = scenarios.First().Library;
            MultiBandGrouping grouping = GetInternalMultiBandGrouping(lib);
            ApplyMultiBanding(scenarios, grouping, lib);
        }

        /// <summary>
        /// A None grouping returns before any check, file change or save. Otherwise every scenario
        /// is validated before any is touched. Then each scenario's rasters are merged on disk and
        /// its rows rewritten in a transaction, and the library is saved once at the end.
        /// </summary>
        private static void ApplyMultiBanding(List<Scenario> scenarios, MultiBandGrouping grouping, Library lib)
        {
            if (grouping == MultiBandGrouping.None) { return; }

            // Confirm that all scenarios are result scenarios.  We want to avoid applying multiband
            //   to input scenarios to eliminate the possibility of destroying a Library by
            //   applying multiband to a non-result scenario.
            foreach (Scenario s in scenarios)
            {
                // The whole list is checked first, so a single input scenario stops the call
                // before any file of any scenario is changed.
                if (!s.IsResult) { CoreShared.ThrowArgumentException("The scenario must be a result scenario: {0}", s.Id); }
            }            

            // Do the heavy work of multiband grouping of spatial data files, accessed by filenames
            //  in the scenario datasheets.
            foreach (Scenario s in scenarios)
            {
                List<DataSheet> dsList = Spatial.GetMultiBandDataSheets(s);
                // Scenarios with no multiband datasheets get no timing status and no change
                // record.
                if (dsList.Count != 0)
                {

                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // Merged files and VRTs are written here, before the transaction opens; this
                    // step creates its own data stores.
                    ApplySpatialOptions(dsList, grouping, lib);

                    // We do the multiband manipulation out of transactional safety
                    using (var scope = Session.CreateTransactionScope())
                    {
                        using (DataStore dstore = lib.CreateDataStore())
                        {
                            // Must follow ApplySpatialOptions. The row rewrite looks for each
                            // merged file and its VRT on disk, and skips any row whose merged file
                            // does not exist yet.
                            DoMultiBanding(dsList, grouping, dstore);
                        }

                        // Complete is reached only when DoMultiBanding returns without throwing.
                        scope.Complete();
                    }

                    sw.Stop();

                    // The hh\:mm\:ss format shows the hours, minutes and seconds of the elapsed
                    // span, for example 00:03:07 for three minutes and seven seconds.
                    string timeMsg = $"Total multi-banding time: {sw.Elapsed:hh\\:mm\\:ss}";

                    s.RecordStatus(StatusType.Status, timeMsg);
                    s.Changes.Add(new ChangeRecord(s, "Recorded multi-banding time."));
                }
            }

            // Saved once after all scenarios, so the status messages and change records of every
            // scenario are stored together.
            lib.Save();
        }


        // Removes transformation back into single bands.  If there are no multiband rasters,
        // the function exits quietly.
        internal static void RemoveMultiBanding(Scenario scenario, MultiBandGrouping grouping)
        {
            // Every multiband datasheet of the scenario goes through RemoveMultibandColumns with
            // the caller's grouping, all on one data store inside one transaction scope.
            List<DataSheet> dsList = GetMultiBandDataSheets(scenario);

            // We do the multiband manipulation out of transactional safety
            using (var scope = Session.CreateTransactionScope())
            {
                using (DataStore dstore = scenario.Library.CreateDataStore())
                {
                    foreach (DataSheet ds in dsList)
                    {
                        RemoveMultibandColumns(ds, grouping, dstore);
                    }
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// A fresh temp folder is made for the datasheet. Each multiband column's rasters are
        /// rebuilt into the data folder with ConvertMultibandRasters, once per filter row or once
        /// without a filter, and the rows are then rewritten. The finally block removes the temp
        /// folder even when a step throws.
        /// </summary>
        private static void RemoveMultibandColumns(DataSheet ds, MultiBandGrouping grouping, DataStore dstore)
        {            
            string tempPath = CreateMultiBandTempFolder(ds);

            try
            {
                foreach (DataSheetColumn c in ds.Columns)
                {
                    if (IsMultibandColumn(c))
                    {
                        string fileNameCol = c.Name;
                        string sourcePath = GetSpatialDataFolderName(ds, true);

                        // Raster filters are handled by iterating over the multiband filter datasheet 
                        // rows and multibanding those results independently.
                        string filterDataSheetName = CoreShared.GetBandFilterDatasheetName(ds, fileNameCol);
                        // With a filter datasheet, each of its primary keys is a separate filter
                        // value with its own set of merged files; key 7 gives names such as
                        // State_7.it2.tif.
                        if (!string.IsNullOrEmpty(filterDataSheetName))
                        {
                            DataSheet filterDataSheet = ds.Project.GetDataSheet(filterDataSheetName);

                            // Run over all of the filter values
                            foreach (DataRow r in filterDataSheet.GetData().Rows)
                            {
                                // The unboxing cast needs the key column to come back as Int64;
                                // any other boxed type throws InvalidCastException.
                                long? bandFilterValue = (long?)r[filterDataSheet.PrimaryKeyColumn.Name];
                                ConvertMultibandRasters(sourcePath, tempPath, grouping, ds, fileNameCol, dstore, bandFilterValue);
                            }

                            // Rewrite the datasheet
                            RemoveMultibandColumnFilterOutput(dstore, ds, c.Name, grouping);
                        }
                        else
                        {
                            ConvertMultibandRasters(sourcePath, tempPath, grouping, ds, fileNameCol, dstore, null);

                            // Rewrite the datasheet
                            RemoveMultibandColumnFilterOutput(dstore, ds, c.Name, grouping);
                        }
                    }
                }
            }
            finally
            {
                CoreShared.DeleteDirectoryIfExists(tempPath);
            }
        }

        // Point the datasheet records at the multiband files and delete the single-band files
        // that have been merged into them.
        private static void RemoveMultibandColumnFilterOutput(DataStore dstore, DataSheet output, string fileNameCol, MultiBandGrouping grouping)
        {
            // Selects each row's file, iteration, timestep, band and filter value, and derives the
            // name of the merged file the row belongs to. If that file exists, the row is pointed
            // at it and its band, and the single-band file and its VRT are deleted. Rows whose
            // merged file is absent are left as they are.
            string fileNameCode = GetMultibandFileNameCode(output, fileNameCol);
            string bandColumn = GetMultibandColumn(output, fileNameCol);
            string filterColumn = GetMultibandFilterColumn(output, fileNameCol);
            string sourceFolder = GetSpatialDataFolderName(output, true);
            string query;

            if (string.IsNullOrEmpty(filterColumn))
            {
                // The literal null keeps the result at five columns, so r[4] exists in both
                // queries and reads as DBNull, which gives a null filter value.
                query = string.Format(CultureInfo.InvariantCulture,
                        "select {0},iteration, timestep,{1},null from {2} where ScenarioId={3}",
                                fileNameCol, bandColumn, output.Name, output.Scenario.Id);
            }
            else
            {
                query = string.Format(CultureInfo.InvariantCulture,
                        "select {0},iteration, timestep,{1},{2} from {3} where ScenarioId={4}",
                                fileNameCol, bandColumn, filterColumn, output.Name, output.Scenario.Id);
            }

            DataTable dtf = dstore.CreateDataTableFromQuery(query, "Files");

            foreach (DataRow r in dtf.Rows)
            {
                string singleBandFileName = (string)r[0];
                // Iteration and timestep are read as nullable, but both are used with .Value
                // below, so a row lacking either makes that step throw InvalidOperationException.
                long? iteration = !Convert.IsDBNull(r[1]) ? (long?)r[1] : null;
                long? timestep = !Convert.IsDBNull(r[2]) ? (long?)r[2] : null;
                long? bandFilterValue = !Convert.IsDBNull(r[4]) ? (long?)r[4] : null;

                // Example: grouping Timestep, iteration 2, timestep 5, code State and no filter
                // give State.it2.tif; with filter value 7 the name is State_7.it2.tif.
                string multiBandFileName = CreatePelbeRexMultiBandFileName(grouping, iteration.Value, timestep.Value, fileNameCode, (int?)bandFilterValue);
                string multiBandFullName = Path.Combine(sourceFolder, multiBandFileName);

                if (File.Exists(multiBandFullName))
                {
                    int band;

                    // The VRT lookup runs first in every case, as the left operand of ||. With
                    // grouping None its result is not required, and the band column is written as
                    // null.
                    if (ParseVRTBands(multiBandFullName).TryGetValue(singleBandFileName, out band) || grouping == MultiBandGrouping.None)
                    {
                        // Example: if State.it2.vrt lists State.it2.ts5.tif as band 5, the row for
                        // iteration 2 and timestep 5 gets file State.it2.tif and band 5.
                        InsertDataSheetRecord(dstore, output, (int)iteration.Value, (int)timestep.Value, fileNameCol, bandColumn,
                            grouping == MultiBandGrouping.None ? null : (int?)band, filterColumn, (int?)bandFilterValue, multiBandFileName);

                        string actualFileName = Path.Combine(sourceFolder, singleBandFileName);

                        // The single-band file is removed only after its row has been rewritten.
                        // SetAttributes clears a read-only flag that would make File.Delete fail.
                        if (File.Exists(actualFileName))
                        {
                            File.SetAttributes(actualFileName, FileAttributes.Normal);
                            File.Delete(actualFileName);

                            // Delete the VRT, if there is one
                            string vrtFileName = Path.ChangeExtension(actualFileName, "vrt");
                            // Path.ChangeExtension turns State.it2.ts5.tif into State.it2.ts5.vrt.
                            if (File.Exists(vrtFileName))
                            {
                                File.SetAttributes(vrtFileName, FileAttributes.Normal);
                                File.Delete(vrtFileName);
                            }
                        }
                    }
                    else
                    {
                        // ParseVRTBands returns an empty map when no VRT sits beside the merged
                        // file, so a merged GeoTIFF without its VRT also ends up here.
                        CoreShared.ThrowDataException(string.Format(CultureInfo.InvariantCulture,
                            "Couldn't find the file {0} in the band dictionary from {1}. Note that raster file names must have the format: filenameCode.it1.ts1.tif",
                            singleBandFileName, Path.ChangeExtension(multiBandFileName, "vrt")));
                    }
                }
            }
        }

        // This is necessary when the file naming convention changes in a way that breaks backward compatibility.
        // Thus, we clear the multiband columns in the datasheet and rebuild the multiband datasheet.
        internal static void RebuildMultibandDatasheets(Library library)
        {
            // Every result scenario of the library is rebuilt with one data store inside one
            // transaction scope; non-result scenarios are skipped.
            using (var scope = Session.CreateTransactionScope())
            {
                using (DataStore dstore = library.CreateDataStore())
                {                    
                    foreach (Scenario s in library.Scenarios)
                    {
                        if (s.IsResult)
                        {
                            RebuildMultibandDatasheets(dstore, s);
                        }
                    }                        
                }

                scope.Complete();
            }
        }

        private static void RebuildMultibandDatasheets(DataStore dstore, Scenario s)
        {
            // These are shared by all files of all columns. TryParseMultiBandFilename overwrites
            // them by ref, and they are used only when it reports success.
            int iteration = 0;
            int timestep = 0;

            List<DataSheet> dsList = Spatial.GetMultiBandDataSheets(s);

            foreach (DataSheet ds in dsList)
            {
                foreach (DataSheetColumn c in ds.Columns)
                {
                    if (IsMultibandColumn(c))
                    {
                        string fileNameCol = c.Name;
                        string fileNameCode = GetMultibandFileNameCode(ds,fileNameCol);

                        string bandColumn = GetMultibandColumn(ds, fileNameCol);
                        string bandFilterColumn = GetMultibandFilterColumn(ds, fileNameCol);

                        // We want wildcard values if multiband filtering is on
                        if (!string.IsNullOrEmpty(bandFilterColumn))
                        {
                            // With a filter column, file names carry _<group id> after the code,
                            // so State becomes State_*. The file search expands the star, and the
                            // regex below turns it into digits.
                            fileNameCode += "_*";
                        }

                        string sourceFolder = GetSpatialDataFolderName(ds, true);

                        // The search pattern is the code plus *.tif, for example State*.tif or
                        // State_**.tif, so the names found are filtered again by the regex.
                        foreach (string file in Directory.GetFiles(sourceFolder, fileNameCode + "*.tif"))
                        {
                            string fileName = Path.GetFileName(file);

                            // For State_* the code part of the regex becomes State_[\d]*, which
                            // matches State_7 or State_12.
                            var fileNameCodeRex = fileNameCode.Replace("*", @"[\d]*");

                            // Group 1 is the code, group 2 an optional .it<n> and group 3 an
                            // optional .ts<n>. Groups.Count counts the pattern's groups whether or
                            // not they matched, so the Success of groups 2 and 3 is what tells the
                            // two file kinds apart.
                            string regex = string.Format(CultureInfo.InvariantCulture,
                            "^({0})(\\.it[\\d]*)?(\\.ts[\\d]*)?\\.tif", fileNameCodeRex);

                            Match m = Regex.Match(fileName, regex);

                            // Valid extension is with .tif
                            if (m.Success && m.Groups.Count == 4)
                            {
                                int? gid = null;
                                
                                // If the file name includes both iteration and timestep (.it[n].ts[n]), it
                                // is a single-band file; otherwise the bands are read from its .VRT
                                if (m.Groups[2].Success && m.Groups[3].Success)
                                {
                                    // Example: State.it1.ts2.tif matches both optional groups and
                                    // is a single-band file, so its row gets iteration 1, timestep
                                    // 2 and a null band. State.it1.tif lacks the .ts part and is
                                    // read through its VRT instead.
                                    bool processFile = TryParseMultiBandFilename(fileName, fileNameCode, ref iteration, ref timestep, ref gid);

                                    if (processFile)
                                    {
                                        InsertDataSheetRecord(dstore, ds, iteration, timestep, fileNameCol, bandColumn, null, bandFilterColumn, gid, fileName);
                                    }
                                }
                                else
                                {
                                    // The VRT keys are source names as stored, and
                                    // TryParseMultiBandFilename strips any directory before
                                    // matching. Each listed source yields its iteration, timestep
                                    // and group, and its row points at the merged file with that
                                    // band.
                                    Dictionary<string, int> vrtBands = ParseVRTBands(Path.Combine(sourceFolder, fileName));

                                    foreach (KeyValuePair<string, int> kvp in vrtBands)
                                    {
                                        string multibandFileName = kvp.Key;
                                        bool processFile = TryParseMultiBandFilename(multibandFileName, fileNameCode, ref iteration, ref timestep, ref gid);

                                        if (processFile)
                                        {
                                            InsertDataSheetRecord(dstore, ds, iteration, timestep, fileNameCol, bandColumn, kvp.Value, bandFilterColumn, gid, fileName);
                                        }
                                    }
                                }
                            }
                        }

                        // Runs after the rows have been inserted, so rows whose files are no
                        // longer in the data folder are deleted or cleared.
                        DeleteMissingMultibandFiles(dstore, ds, fileNameCol, bandFilterColumn);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites rows only, on the caller's data store and inside its transaction; no raster is
        /// created here. Each multiband column of each datasheet is handled in turn.
        /// </summary>
        private static void DoMultiBanding(List<DataSheet> dsList, MultiBandGrouping grouping, DataStore dstore)
        {
            // Iterate over each datasheet [of rasters] in the scenario
            foreach (DataSheet dsp in dsList)
            {
                // Within this datasheet, check each column.  Files defined by
                // the column may have been multibanded.
                foreach (DataSheetColumn c in dsp.Columns)
                {
                    if (IsMultibandColumn(c))
                    {
                        // Rewrite the datasheet
                        RemoveMultibandColumnFilterOutput(dstore, dsp, c.Name, grouping);
                    }
                }
            }
        }

        /// <summary>
        /// The MultibandNumThreads setting decides the path. A value above 1 merges datasheets in
        /// parallel with that many workers; 1, an absent setting, zero or a negative number takes
        /// the single-threaded path.
        /// </summary>
        private static void ApplySpatialOptions(List<DataSheet> dsList, MultiBandGrouping grouping, Library lib)
        {
            // Get the STaRS max speed (number of matrix chunks) value
            int maxThreads = GetSTaRSThreads(lib);

            // For the PelbeRexSTaRS plugin, use a multithreaded approach to speed things up
            if (maxThreads > 1)
            {
                ParallelDoMultiBanding(dsList, grouping, lib, maxThreads);
            }
            else
            {
                SingleThreadedDoMultiBanding(dsList, grouping, lib);
            }
        }

        /// <summary>
        /// Each datasheet is processed in a loop body that creates its own DataStore. Exceptions
        /// are queued rather than escaping the loop, so every datasheet is attempted. Afterwards
        /// only the message of the first queued exception is raised, as a MultiBandException.
        /// </summary>
        private static void ParallelDoMultiBanding(List<DataSheet> dsList, MultiBandGrouping grouping, Library lib, int maxThreads)
        {
            // Employ multithreading
            ParallelOptions po = new ParallelOptions { MaxDegreeOfParallelism = maxThreads };

            // We will rethrow multiband exceptions to the main thread
            var exceptions = new System.Collections.Concurrent.ConcurrentQueue<Exception>();

            // Iterate datasheets [with rasters]
            _ = Parallel.ForEach(dsList, po, ds =>
            {
                // The try wraps the whole body, so a failure in one datasheet leaves the other
                // datasheets running.
                try
                {
                    using (DataStore dstore = lib.CreateDataStore())
                    {
                        // Within this datasheet, check each column.  Files defined by
                        // the column may be multibanded.
                        foreach (DataSheetColumn c in ds.Columns)
                        {
                            if (IsMultibandColumn(c))
                            {
                                _ = ApplyAMultibandChangeToOneColumn(ds, dstore, c.Name, grouping);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
            });

            // The queue keeps enqueue order, so First is the earliest failure recorded.
            if (exceptions.Count > 0) { throw new MultiBandException(exceptions.First().Message); }
        }

        /// <summary>
        /// One DataStore serves all datasheets, which are processed one after another in list
        /// order.
        /// </summary>
        private static void SingleThreadedDoMultiBanding(List<DataSheet> dsList, MultiBandGrouping grouping, Library lib)
        {
            // Single-threaded multibanding

            // Iterate over each datasheet [of rasters] in the scenario
            using (DataStore dstore = lib.CreateDataStore())
            {
                foreach (DataSheet ds in dsList)
                {
                    // Within this datasheet, check each column.  Files defined by
                    // the column may be multibanded.
                    foreach (DataSheetColumn c in ds.Columns)
                    {
                        if (IsMultibandColumn(c))
                        {
                            _ = ApplyAMultibandChangeToOneColumn(ds, dstore, c.Name, grouping);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The filenameCode metadata is the base of every merged and single-band file name built in
        /// this class. IsMultibandColumn ensures that any column it accepts has one.
        /// </summary>
        internal static string GetMultibandFileNameCode(DataSheet ds, string fileNameColumn)
        {
            return ds.Columns[fileNameColumn].MetaData.Properties["filenameCode"].Value;
        }

        internal static string GetMultibandColumnDisplayName(DataSheet ds, string fileNameColumn)
        {
            return ds.Columns[fileNameColumn].DisplayName;
        }

        /// <summary>
        /// Only the file name part of the source is kept, so C:\data\State.tif with band 3 gives
        /// State-band3.tif.
        /// </summary>
        internal static string GetExtractBandFileName(string sourceFileName, int bandNumber)
        {
            return Path.GetFileNameWithoutExtension(sourceFileName) + 
                "-band" + bandNumber.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(sourceFileName);
        }

        // Return all of the datasheets that have multiband columns.
        // We determine that based on rasters and tags,
        // and whether the datafolder exists (it should if there are results)
        internal static List<DataSheet> GetMultiBandDataSheets(Scenario scenario)
        {
            // A datasheet qualifies when its data folder already exists (it is looked up without
            // being created) and it has Iteration and Timestep columns. Each multiband column is
            // then checked, and any broken rule raises a data exception naming the datasheet and
            // column.
            List<DataSheet> ret = new List<DataSheet>();

            foreach (DataFeed df in scenario.DataFeeds)
            {
                foreach (DataSheet dsp in df.DataSheets)
                {
                    if (Directory.Exists(scenario.Library.GetFolderName(LibraryFolderType.Data, dsp, false)) &&
                        dsp.Columns.Contains("Iteration") && dsp.Columns.Contains("Timestep"))
                    {
                        foreach (DataSheetColumn c in dsp.Columns)
                        {
                            if (IsMultibandColumn(c))
                            {
                                // File names are stored in this column, so it must be a string
                                // column.
                                if (c.DataType != typeof(string))
                                {
                                    CoreShared.ThrowDataException("The multiband column must have a data type of 'String': {0}.{1}",
                                        dsp.Name, c.Name);
                                }

                                string bandColumn = c.MetaData.Properties["bandColumn"].Value;

                                if (!dsp.Columns.Contains(bandColumn))
                                {
                                    CoreShared.ThrowDataException("The column specified by the 'bandColumn' attribute does not exist: {0}.{1}",
                                            dsp.Name, bandColumn);
                                }

                                DataSheetColumn b = dsp.Columns[bandColumn];

                                if (b.Name == c.Name)
                                { 
                                    CoreShared.ThrowDataException("The column specified by the 'bandColumn' cannot be the same as the raster file column: {0}.{1}",
                                            dsp.Name, bandColumn);
                                }

                                // The band column holds null for single-band rows
                                // (InsertDataSheetRecord writes Null) and the 1-based band number
                                // for merged files, so it must be a nullable integer.
                                if ((b.DataType != typeof(int)) || (b.AllowDBNull == false))
                                {
                                    CoreShared.ThrowDataException("The column specified by the 'bandColumn' must have a datatype of Integer and must allow null values: {0}.{1}",
                                            dsp.Name, bandColumn);
                                }

                                // The filter column is optional. When present, its values are keys
                                // of the filter datasheet, whose primary keys the merge code
                                // iterates, which is why the column must have the Datasheet
                                // validation type.
                                if (c.MetaData.Properties.Contains("bandFilterColumn"))
                                {
                                    string bandFilterColumn = c.MetaData.Properties["bandFilterColumn"].Value;

                                    if (!dsp.Columns.Contains(bandFilterColumn))
                                    {
                                        CoreShared.ThrowDataException("The column specified by the 'bandFilterColumn' attribute does not exist: {0}.{1}",
                                            dsp.Name, bandFilterColumn);
                                    }

                                    if (dsp.Columns[bandFilterColumn].ValidationType != ColumnValidationType.IsDataSheet)
                                    {
                                        CoreShared.ThrowDataException("The column specified by the 'bandFilterColumn' must have a validationType of 'Datasheet': {0}.{1}",
                                            dsp.Name, bandFilterColumn);
                                    }
                                }

                                // A datasheet is added once, however many multiband columns it
                                // has.
                                if (!ret.Contains(dsp)) { ret.Add(dsp); }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the grouping setting used for merging stored results; the external variant below
        /// reads a separate setting.
        /// </summary>
        internal static MultiBandGrouping GetInternalMultiBandGrouping(Library library)
        {
            return CoreShared.GetMultibandGrouping(library, "MultibandGroupingInternal");
        }

        internal static MultiBandGrouping GetExternalMultiBandGrouping(Library library)
        {
            return CoreShared.GetMultibandGrouping(library, "MultibandGroupingExternal");
        }

        // Create a subfolder in a library temporary folder for the datasheet to hold the spatial data resulting
        //  from the multiband conversion.  Return the full name of the multiband folder.
        internal static string CreateMultiBandTempFolder(DataSheet ds)
        {
            // The folder sits under the library's temporary folder for this datasheet and is named
            // SSimMultiBand.
            string folder = Path.Combine(ds.Library.GetFolderName(LibraryFolderType.Temporary, ds, true), "SSimMultiBand");
            // Deleted and recreated so that no file from an earlier run remains, because
            // ConvertSourceFilesToMultiband merges every .tif it finds here.
            CoreShared.DeleteDirectoryIfExists(folder);
            CoreShared.CreateDirectoryIfRequired(folder, true);
            return folder;
        }

        // Multiband some rasters and put the output in the destination folder.
        // Returns the number of source rasters that were processed.
        internal static int ConvertMultibandRasters(string destinationPath, string tempPath, 
            MultiBandGrouping grouping, DataSheet ds, string fileColName, DataStore store,
            long? bandFilterId, bool exportFileNameFormat = false)
        {
            // Selects the datasheet's rows for this filter value and copies or extracts them into
            // tempPath. It then merges them per grouping and moves the result into
            // destinationPath. The return value counts selected rows, so 0 means nothing matched
            // or each merge produced no file.
            int ret = 0;
            string destFileName;

            string fileNameCode = GetMultibandFileNameCode(ds, fileColName);
            string fileNameCodeDisplayName = GetMultibandColumnDisplayName(ds, fileColName);

            // When the file name code differs from the column name, the code also serves as the
            // export display name. For example, column StateFile with code State exports as State,
            // while a code equal to the column name uses the column's display name.
            if (fileNameCode != fileColName)
            {
                fileNameCodeDisplayName = fileNameCode;
            }

            string filterDataColumn = CoreShared.GetBandFilterColumn(ds, fileColName);
            string filterDataSheetName = CoreShared.GetBandFilterDatasheetName(ds, fileColName);

            DataSheet filterDataSheet = null;
            if (!string.IsNullOrEmpty(filterDataSheetName))
            {
                filterDataSheet = ds.Project.GetDataSheet(filterDataSheetName);
            }

            string filterBy = "";
            // Appended to the distinct queries below, for example ' and <filter column>=7'.
            // Without a filter value or a filter column, no clause is added.
            if (bandFilterId != null && !string.IsNullOrEmpty(filterDataColumn))
            {
                filterBy = " and " + filterDataColumn + "=" + bandFilterId;
            }

            // No multiband, copy files from temp into destination.
            if (grouping == MultiBandGrouping.None)
            {
                // For None, every selected file is copied or band-extracted into temp under its
                // single-band name and moved on without merging. exportFileNameFormat is passed so
                // that these names can already be export names.
                int ct = GetSpatialDataFilesToMultiband(tempPath, ds, store, fileColName, null, null, bandFilterId, exportFileNameFormat);

                if (ct > 0)
                {
                    MoveTempFilesToDestination(tempPath, destinationPath);
                    ret += ct;
                }

                return ret;
            }

            // Requesting multiband by iteration
            //
            // We start by getting a collection of the timestep files indexed
            // by iteration.
            if (grouping == MultiBandGrouping.Timestep)
            {
                // Timestep grouping merges the timesteps of one iteration into one file.
                // Iterations 1 and 2 with timesteps 1 to 3 give State.it1.tif and State.it2.tif,
                // with three bands each.
                string query = string.Format(CultureInfo.InvariantCulture,
                    "select distinct iteration from [{0}] where ScenarioId={1}",
                            ds.Name, ds.Scenario.Id);

                query += filterBy;

                DataTable dt = store.CreateDataTableFromQuery(query, "MBFiles");

                foreach (DataRow r in dt.Rows)
                {
                    // The unboxing cast needs the store to return the iteration as Int64.
                    long iteration = (long)r[0];

                    // Merge all of the timestep files for this iteration into one file
                    int ct = GetSpatialDataFilesToMultiband(tempPath, ds, store, fileColName, (int?)iteration, null, bandFilterId);
                    // Each successful round leaves temp empty, because the merge deletes its
                    // inputs and the move takes its outputs.
                    if (ct > 0)
                    {
                        if (exportFileNameFormat)
                        {
                            destFileName = CreateExportFileName(grouping, ds.Scenario.Id, iteration, 0, fileNameCodeDisplayName, (int?)bandFilterId, filterDataSheet);
                        }
                        else
                        {
                            destFileName = CreatePelbeRexMultiBandFileName(grouping, iteration, 0, fileNameCode, (int?)bandFilterId);
                        }

                        // The merge deletes every temp file except the new GeoTIFF and its VRT. It
                        // returns false when no GeoTIFF was written, and then nothing is moved and
                        // the rows are not counted.
                        if (ConvertSourceFilesToMultiband(tempPath, destFileName, "*", true, ds.Library))
                        {
                            // Copy the multiband file from temp to the destination folder for delivery
                            MoveTempFilesToDestination(tempPath, destinationPath);
                            ret += ct;
                        }
                    }
                }
            }
            // Requesting multiband by timestep
            else if (grouping == MultiBandGrouping.Iteration)
            {
                // Iteration grouping is the reverse: all iterations of one timestep become the
                // bands of one file, for example State.ts3.tif.
                string query = string.Format(CultureInfo.InvariantCulture,
                    "select distinct timestep from [{0}] where ScenarioId={1}",
                            ds.Name, ds.Scenario.Id);

                query += filterBy;

                DataTable dt = store.CreateDataTableFromQuery(query, "MBFiles");

                foreach (DataRow r in dt.Rows)
                {
                    long timestep = (long)r[0];

                    // Merge all of the iteration files for this timestep into one file
                    int ct = GetSpatialDataFilesToMultiband(tempPath, ds, store, fileColName, null, (int?)timestep, bandFilterId);
                    if (ct > 0)
                    {
                        if (exportFileNameFormat)
                        {
                            destFileName = CreateExportFileName(grouping, ds.Scenario.Id, 0, timestep, fileNameCodeDisplayName, (int?)bandFilterId, filterDataSheet);
                        }
                        else
                        {
                            destFileName = CreatePelbeRexMultiBandFileName(grouping, 0, timestep, fileNameCode, (int?)bandFilterId);
                        }

                        if (ConvertSourceFilesToMultiband(tempPath, destFileName, "*", true, ds.Library))
                        {
                            // Copy the multiband file from the Temp to the destination folder for delivery
                            MoveTempFilesToDestination(tempPath, destinationPath);
                            ret += ct;
                        }
                    }
                }
            }
            // Requesting multiband by iteration and timestep, i.e., all files to a single band
            else if (grouping == MultiBandGrouping.All)
            {
                // All grouping puts every selected row into one file, for example State.tif, or
                // State_7.tif for filter value 7.
                int ct = GetSpatialDataFilesToMultiband(tempPath, ds, store, fileColName, null, null, bandFilterId);
                if (ct > 0)
                {
                    if (exportFileNameFormat)
                    {
                        destFileName = CreateExportFileName(grouping, ds.Scenario.Id, 0, 0, fileNameCodeDisplayName, (int?)bandFilterId, filterDataSheet);
                    }
                    else
                    {
                        destFileName = CreatePelbeRexMultiBandFileName(grouping, 0, 0, fileNameCode, (int?)bandFilterId);
                    }

                    if (ConvertSourceFilesToMultiband(tempPath, destFileName, "*", true, ds.Library))
                    {
                        // Copy the multiband file from the tmp folder to the destination folder for delivery
                        MoveTempFilesToDestination(tempPath, destinationPath);

                        ret += ct;
                    }
                }
            }

            return ret;
        }      

        private static bool ApplyAMultibandChangeToOneColumn(DataSheet ds, DataStore store, string fileColName, MultiBandGrouping grouping)
        {
            // The column's current grouping comes from CoreShared.GetMultibandGrouping. Undefined
            // skips the column and returns false, None goes on to merge, and any other value
            // raises a MultiBandException.
            MultiBandGrouping mbg = CoreShared.GetMultibandGrouping(ds, fileColName, store);

            // Skip columns that have an undefined multiband grouping.  Assume these rasters have
            // already been converted to multiband format
            if (mbg == MultiBandGrouping.Undefined) { return false; }

            // ... if the multiband option is not None, then this column was not single-banded
            else if (mbg != MultiBandGrouping.None) 
            { throw new MultiBandException(string.Format(CultureInfo.InvariantCulture, "This function assumes that the source raster files are single-banded")); }
                
            bool retVal = false;
            // The temp folder is recreated here, used by every ConvertMultibandRasters call below
            // and deleted in the finally block. Output goes to the datasheet's data folder,
            // created if needed.
            string tempPath = CreateMultiBandTempFolder(ds);

            try
            {
                string sourcePath = GetSpatialDataFolderName(ds, true);

                string filterDataSheetName = CoreShared.GetBandFilterDatasheetName(ds, fileColName);
                if (!string.IsNullOrEmpty(filterDataSheetName))
                {
                    DataSheet filterDataSheet = ds.Project.GetDataSheet(filterDataSheetName);

                    foreach (DataRow r in filterDataSheet.GetData().Rows)
                    {
                        long? bandFilterValue = (long?)r[filterDataSheet.PrimaryKeyColumn.Name];

                        int ct = ConvertMultibandRasters(sourcePath, tempPath, grouping, ds, fileColName, store, bandFilterValue);

                        // The result is true if any filter value, or the unfiltered run, converted
                        // at least one row.
                        if (ct > 0)
                        {
                            retVal = true;
                        }
                    }
                }
                else
                {
                    int ct = ConvertMultibandRasters(sourcePath, tempPath, grouping, ds, fileColName, store, null);

                    if (ct > 0)
                    {
                        retVal = true;
                    }
                }
            }
            finally
            {
                CoreShared.DeleteDirectoryIfExists(tempPath);
            }

            return retVal;
        }

        // Copy from the temp folder to the library folder
        private static void MoveTempFilesToDestination(string tempPath, string destinationPath)
        {
            // Each file is copied with overwrite and then deleted, so a file of the same name in
            // the destination is replaced. The read-only flag is cleared first so the delete can
            // succeed.
            string[] files = Directory.GetFiles(tempPath);
            foreach (string fileName in files)
            {
                string destFileName = Path.Combine(destinationPath, Path.GetFileName(fileName));
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Copy(fileName, destFileName, true);
                File.Delete(fileName);
            }
        }

        private static string GetMultibandColumn(DataSheet ds, string fileColName)
        {
            return ds.Columns[fileColName].MetaData.Properties["bandColumn"].Value;
        }

        /// <summary>
        /// Returns null when the property is absent or names a column the datasheet lacks; callers
        /// treat null as no filter.
        /// </summary>
        private static string GetMultibandFilterColumn(DataSheet ds, string fileColName)
        {
            DataSheetColumn dsc = ds.Columns[fileColName];
            if (dsc.MetaData.Properties.Contains("bandFilterColumn"))
            {
                string filterColName = dsc.MetaData.Properties["bandFilterColumn"].Value;
                if(ds.Columns.Contains(filterColName))
                {
                    return filterColName;
                }       
            }
            return null;
        }

        private static bool TryParseMultiBandFilename(string fileName, string fileNameCode, ref int iteration, ref int timestep, ref int? gid)
        {
            // A * in the code marks a group id and becomes a capturing digit group. Code State_*
            // with State_7.it2.ts5.tif gives gid 7, iteration 2 and timestep 5; code State with
            // State.it2.ts5.tif gives a null gid.
            bool test = fileNameCode.Contains("*");
            var fileNameCodeRex = fileNameCode.Replace("*", "([\\d]*)");

            fileName = Path.GetFileName(fileName);

            // With a wildcard the pattern has three capture groups, so Groups.Count is 4; without
            // one it has two, so Count is 3. The count checks below therefore hold whenever a code
            // without its own parentheses matches.
            string regex = string.Format(CultureInfo.InvariantCulture,
                    "^{0}.it([\\d]*).ts([\\d]*)\\.tif", fileNameCodeRex);

            Match m = Regex.Match(fileName, regex);

            // Valid extension is with .tif
            if (m.Success)
            {
                if (test)
                {
                    if (m.Groups.Count != 4)
                    {
                        return false;
                    }
                    else
                    {
                        // A digit group may match no digits, as in State.it.ts5.tif, and
                        // Convert.ToInt32 then throws FormatException on the empty text.
                        gid = Convert.ToInt32(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        iteration = Convert.ToInt32(m.Groups[2].Value, CultureInfo.InvariantCulture);
                        timestep = Convert.ToInt32(m.Groups[3].Value, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    if (m.Groups.Count != 3)
                    {
                        return false;
                    }
                    else
                    {
                        gid = null;
                        iteration = Convert.ToInt32(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        timestep = Convert.ToInt32(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            else
            {
                // On every false return, the ref arguments keep the values they had, which is why
                // callers check the result before using them.
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Uses the default extracted name, &lt;source name&gt;-band&lt;n&gt;&lt;extension&gt;.
        /// </summary>
        public static string ExtractBand(Library library, string destinationFolder, string sourceFileName, int bandNumber)
        {
            return ExtractBand(library, destinationFolder, sourceFileName, bandNumber, null);
        }

        // Write a single band of a raster file into its own file in the destination folder.
        // An existing extracted file is reused.
        public static string ExtractBand(Library library, string destinationFolder, string sourceFileName, int bandNumber, string extractFileName)
        {
            // Creates the destination folder when it is absent. A name given in extractFileName
            // may be a full path: Path.Combine returns a rooted second argument unchanged, which
            // is how GetSpatialDataFilesToMultiband passes its temp file names.
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            string extractPath;

            if (extractFileName != null)
            {
                extractPath = extractFileName;
            }
            else
            {
                extractPath = GetExtractBandFileName(sourceFileName, bandNumber);
            }

            extractPath = Path.Combine(destinationFolder, extractPath);

            // An extracted file already at the target path is returned without reading the source.
            if (File.Exists(extractPath))
            {
                return extractPath;
            }

            // The type of the source's first band chooses the path: integer rasters copy IntCells,
            // and every other supported type copies DblCells.
            RasterDataType dataType = OSGeoDataTypeToSSim(GetRasterDataType(sourceFileName));
            PelbeRexRaster source = new PelbeRexRaster(sourceFileName, dataType, false, UndefinedRasterBand);
            PelbeRexRaster extract = new PelbeRexRaster(extractPath, source);
            GeoTiffCompressionType compressionType = GetGeoTiffCompressionType(library);

            // bandNumber is 1-based, like the VRT band numbers stored in datasheet rows.
            source.LoadData(bandNumber);

            if (dataType == RasterDataType.DTInteger)
            {
                extract.IntCells = source.IntCells;
                extract.Save(compressionType);
            }
            else
            {
                extract.DblCells = source.DblCells;
                extract.Save(compressionType);
            }

            return extractPath;
        }

        // Create a multiband file from all of the raster files in a folder
        private static bool ConvertSourceFilesToMultiband(string path, string fileName, string fileMask, bool cleanupSourceFiles, Library library)
        {
            // Need a file name without the path or file extension.
            // We add the extension and path later.
            string baseFileName = Path.GetFileNameWithoutExtension(fileName);
            // Example: fileName State.it2.tif gives State.it2.tif and State.it2.vrt inside path.
            string destinationFileName = Path.Combine(path, baseFileName + ".tif");

            // The VRT file is kept beside the GeoTIFF
            string vrtFile = Path.Combine(path, baseFileName + ".vrt");

            // Every .tif in the folder becomes a band, in the order GetFiles returns them. That
            // order is not specified, so band numbers are read back from the VRT rather than
            // inferred from file names.
            string[] fileNames = Directory.GetFiles(path, "*.tif");

            GeoTiffCompressionType cType = GetGeoTiffCompressionType(library);

            // An empty folder is reported through CoreShared.ThrowArgumentException before any
            // conversion starts.
            if (fileNames.Length == 0)
            {
                CoreShared.ThrowArgumentException("No files to multi-band in: {0}", path);
            }

            // When the setting is on, or when the spatial option datasheet or its row is absent,
            // the external utility does the merge; otherwise the merge runs in-process.
            if (GetMultibandUseGdalTranslate(library))
            {
                RunMultibandUtility(path, cType, vrtFile, destinationFileName);
            }
            else
            {
                ConvertSinglesToMultibandNative(fileNames, cType, vrtFile, destinationFileName);
            }

            // Conversion failed
            if (!File.Exists(destinationFileName))
            {
                // Success is judged only by whether the merged GeoTIFF now exists.
                return false;
            }

            if (cleanupSourceFiles)
            {
                // Clean up the leftover single-band files.
                // Don't erase the multiband file or the VRT file.
                string[] files = Directory.GetFiles(path, fileMask);
                // The mask * covers every file left in the folder, including non-.tif files. Paths
                // from GetFiles share the folder prefix, so the string comparison recognises the
                // two outputs.
                foreach (string fn in files)
                {
                    // Note that we are not testing the extension
                    if (fn != destinationFileName && fn != vrtFile)
                    {
                        File.SetAttributes(fn, FileAttributes.Normal);
                        File.Delete(fn);
                    }
                }
            }

            return true;
        }

        // Invoke a utility program to convert the raster files in a folder
        // into multiband format and write a .TIF file.
        private static void RunMultibandUtility(string folder, GeoTiffCompressionType compType, string vrtFile, string mbFile)
        {
            // Assume the utility is in the same folder as the entry assembly.
            string utilityLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "PelbeRex.Multiband.exe");
            // The working folder is handled by the underlying process - we don't have to reset it
            string parms = string.Format(CultureInfo.InvariantCulture,
                "--folder=\"{0}\" --comptype={1} --vrtfile=\"{2}\" --mbfile=\"{3}\"", folder,
                CompressionTypeToName(compType), vrtFile, mbFile);

            // The utility is expected next to the entry assembly. It receives the folder,
            // compression name, VRT path and output path as --folder, --comptype, --vrtfile and
            // --mbfile, for example --comptype=LZW.
            System.Diagnostics.Process p = new System.Diagnostics.Process();

            ProcessStartInfo psi = new ProcessStartInfo(utilityLocation, parms);
            string error = null;

            psi.UseShellExecute = false;
            // Only stderr is redirected. UseShellExecute must be false for redirection, and the
            // captured text is added to the failure message.
            psi.RedirectStandardError = true;  // the process just dumps gdal errors
            psi.CreateNoWindow = true;
            p.StartInfo = psi;

            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                error = "Error launching PelbeRex.Multiband.exe." + Environment.NewLine + Environment.NewLine;
                error += "Arguments were: " + parms + Environment.NewLine + Environment.NewLine;
                error += "Additional information: " + e.Message;
            }

            // We have already constructed the error message
            if (error != null)
            {
                // A launch failure becomes a MultiBandException that carries the arguments and the
                // original message.
                throw new MultiBandException(error);
            }

            // stderr is read to the end before WaitForExit, so a full pipe buffer cannot leave the
            // child blocked while this process waits for it.
            string process = p.StandardError.ReadToEnd();

            p.WaitForExit();

            // A nonzero exit code raises a MultiBandException with the arguments, the code and any
            // stderr text. Exit code 0 is taken as success, and the caller then checks for the
            // output file.
            if (p.ExitCode != 0)
            {
                string error2 = "PelbeRex.Multiband.exe failed." + Environment.NewLine + Environment.NewLine;
                error2 += "Arguments were: " + parms + Environment.NewLine + Environment.NewLine;
                error2 += "Exit code was: " + Convert.ToString(p.ExitCode, CultureInfo.InvariantCulture) + Environment.NewLine;

                if (!string.IsNullOrEmpty(process))
                {
                    error2 += Environment.NewLine;
                    error2 += ("More information:" + Environment.NewLine + process);
                }

                throw new MultiBandException(error2);
            }
        }

        // Native multiband.  Read all of the files and
        // write them as a single multiband file ("cross files").
        // All files are expected to be in the same tiling/raster projection.
        internal static void ConvertSinglesToMultiband_GDTWrapper(string[] fileNames,
            GeoTiffCompressionType compressionType, string vrtFileName, string mbFileName)
        {
            // -separate makes each input file its own VRT band, and the VRT is then translated to
            // a GeoTIFF with the chosen compression on all CPUs. Translation runs only if the VRT
            // dataset was created, and both datasets are disposed in the finally block.
            string compTypeString = CompressionTypeToString(compressionType);

            var vrtOptions = new GDALBuildVRTOptions(new string[] { "-separate" });
            var trOptions = new GDALTranslateOptions(new string[] { "-of", GEOTIFF_DRIVER_NAME, "-co",
                compTypeString, "-co", "NUM_THREADS=ALL_CPUS" });

            OSGeo.GDAL.Dataset vrt = null;
            OSGeo.GDAL.Dataset tr = null;

            try
            {
                vrt = Gdal.wrapper_GDALBuildVRT_names(vrtFileName, fileNames, vrtOptions, null, null);
                if (vrt != null)
                {
                    tr = Gdal.wrapper_GDALTranslate(mbFileName, vrt, trOptions, null, null);
                }
            }
            finally
            {
                if (vrt != null) { vrt.Dispose(); }
                if (tr != null) { tr.Dispose(); }
            }
        }

        // Native multiband.  Read all of the files and
        // write them as a single multiband file ("cross files").
        // All files are expected to be in the same tiling/raster format.
        private static void ConvertSinglesToMultibandNative(string[] fileNames, GeoTiffCompressionType compressionType, string vrtFileName, string mbFileName)
        {
            // Create a template from the attributes of the first raster.
            PelbeRexRaster template = CreateTemplateRaster(fileNames[0]);
            // The first file supplies size, data type, geotransform, projection and no-data value
            // for the whole output. Every input is opened read-only, and index i feeds band i+1.
            OSGeo.GDAL.Dataset[] aDatasets = OpenDatasets(fileNames);
            string[] compressOptions = GetStandardCompressionOptions(compressionType);

            try
            {
                // The VRT is written only for its band list, which ParseVRTBands later reads to
                // match files to bands. The GeoTIFF itself is written from the opened datasets.
                BuildVrt(vrtFileName, fileNames);

                // DTInteger writes Int32 and DTFloat writes Float32; DTDouble falls through to
                // Float64.
                if (template.DataType == RasterDataType.DTInteger)
                {
                    WriteMultibandInt32(mbFileName, aDatasets, template, compressOptions);
                }
                else if (template.DataType == RasterDataType.DTFloat)
                {
                    WriteMultibandFloat32(mbFileName, aDatasets, template, compressOptions);
                }
                else
                {
                    WriteMultibandFloat64(mbFileName, aDatasets, template, compressOptions);
                }
            }
            finally
            {
                DisposeDatasets(aDatasets);
            }
        }

        /// <summary>
        /// Write a VRT file that stacks the given files as separate bands.
        /// </summary>
        /// <param name="vrtFileName"></param>
        /// <param name="tiffFileNames"></param>
        private static void BuildVrt(string vrtFileName, string[] tiffFileNames)
        {
            var vrtOptions = new GDALBuildVRTOptions(new string[] { "-separate" });

            // The dataset returned by BuildVRT is disposed at once by the empty using block, which
            // closes the VRT file on disk before anything reads it.
            using (Gdal.wrapper_GDALBuildVRT_names(vrtFileName, tiffFileNames, vrtOptions, null, null)) { }
        }

        /// <summary>
        /// Write out a multiband raster using integer types.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="aDatasets"></param>
        /// <param name="template"></param>
        /// <param name="compressOptions"></param>
        private static void WriteMultibandInt32(string fileName, OSGeo.GDAL.Dataset[] aDatasets, PelbeRexRaster template, string[] compressOptions)
        {
            // Output size and band count come from the template and the dataset array. One buffer
            // of width times height values is reused for every band.
            int width = template.Width;
            int height = template.Height;
            int bandCt = aDatasets.Length;

            int[] data = new int[width * height];

            using (Driver d = Gdal.GetDriverByName(GEOTIFF_DRIVER_NAME))
            {
                using (Dataset ds = d.Create(fileName, width, height, bandCt, DataType.GDT_Int32, compressOptions))
                {
                    ds.SetGeoTransform(template.GeoTransform);
                    ds.SetProjection(template.Projection);

                    for (int i = 1; i <= bandCt; i++)
                    {
                        Dataset tiffDs = aDatasets[i - 1];
                        Band mBand = ds.GetRasterBand(i);
                        Band tiffBand = tiffDs.GetRasterBand(1);
                        // Each source's first band is read into the buffer and written to band i
                        // of the output. When the sources match the template's size, as expected,
                        // this is a straight copy, and zero spacing lets GDAL use a packed
                        // row-major layout.
                        tiffBand.ReadRaster(0, 0, tiffBand.XSize, tiffBand.YSize, data, width, height, 0, 0);
                        mBand.WriteRaster(0, 0, tiffBand.XSize, tiffBand.YSize, data, width, height, 0, 0);
                        // The template's no-data value is set on every band, rather than each
                        // source's own value.
                        mBand.SetNoDataValue(template.NoDataValue);
                    }
                    // FlushCache writes pending blocks before the dataset is disposed.
                    ds.FlushCache();
                }
            }
        }

        /// <summary>
        /// Write out a multiband raster using single-precision floating-point types.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="aDatasets"></param>
        /// <param name="template"></param>
        /// <param name="compressOptions"></param>
        private static void WriteMultibandFloat32(string fileName, OSGeo.GDAL.Dataset[] aDatasets, PelbeRexRaster template, string[] compressOptions)
        {
            // Same steps as WriteMultibandInt32, with a float buffer and a Float32 output.
            int width = template.Width;
            int height = template.Height;
            int bandCt = aDatasets.Length;

            float[] data = new float[width * height];

            using (Driver d = Gdal.GetDriverByName(GEOTIFF_DRIVER_NAME))
            {
                using (Dataset ds = d.Create(fileName, width, height, bandCt, DataType.GDT_Float32, compressOptions))
                {
                    // Transfer geographic data
                    ds.SetGeoTransform(template.GeoTransform);
                    ds.SetProjection(template.Projection);

                    // Bands are 1 based
                    for (int i = 1; i <= bandCt; i++)
                    {
                        Dataset tiffDs = aDatasets[i - 1];
                        Band mbBand = ds.GetRasterBand(i);
                        Band tiffBand = tiffDs.GetRasterBand(1);
                        tiffBand.ReadRaster(0, 0, tiffBand.XSize, tiffBand.YSize, data, width, height, 0, 0);
                        mbBand.WriteRaster(0, 0, tiffBand.XSize, tiffBand.YSize, data, width, height, 0, 0);
                        mbBand.SetNoDataValue(template.NoDataValue);
                    }
                    ds.FlushCache();
                }
            }
        }

        /// <summary>
        /// Write out a multiband raster using double-precision floating-point types.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="aDatasets"></param>
        /// <param name="template"></param>
        /// <param name="compressOptions"></param>
        private static void WriteMultibandFloat64(string fileName, OSGeo.GDAL.Dataset[] aDatasets, PelbeRexRaster template, string[] compressOptions)
        {
            // Same steps again, with a double buffer and a Float64 output.
            int width = template.Width;
            int height = template.Height;
            int bandCt = aDatasets.Length;

            double[] data = new double[width * height];

            using (Driver d = Gdal.GetDriverByName(GEOTIFF_DRIVER_NAME))
            {
                using (Dataset ds = d.Create(fileName, width, height, bandCt, DataType.GDT_Float64, compressOptions))
                {
                    // Transfer geographic data
                    ds.SetGeoTransform(template.GeoTransform);
                    ds.SetProjection(template.Projection);

                    // Bands are 1 based
                    for (int i = 1; i <= bandCt; i++)
                    {
                        Dataset tiffDs = aDatasets[i - 1];
                        Band mbBand = ds.GetRasterBand(i);
                        Band tiffBand = tiffDs.GetRasterBand(1);
                        tiffBand.ReadRaster(0, 0, tiffBand.XSize, tiffBand.YSize, data, width, height, 0, 0);
                        mbBand.WriteRaster(0, 0, tiffBand.XSize, tiffBand.YSize, data, width, height, 0, 0);
                        mbBand.SetNoDataValue(template.NoDataValue);
                    }
                    ds.FlushCache();
                }
            }
        }

        // Move a cross-product into a Datasheet.  The iteration, timestep (and band filter value) create a key to
        // test existence.  If the datasheet already has a record in place, it will be modified.  If not,
        // a new record will be added to the datasheet with the specified iteration and timestep.
        private static void InsertDataSheetRecord(DataStore store, DataSheet ds, int intIt, int intTs, string col,
            string colBand, int? band, string bandFilterColumn, int? bandFilterValue, string fileName)
        {
            string query;
            string bandFilterClause = "";
            // Single quotes in the file name are doubled for the SQL literal, so a'b.tif becomes
            // a''b.tif.
            string sqlFileName = fileName?.Replace("'", "''");

            // A filter applies only when a filter column is named, exists in the datasheet and a
            // value is given. Otherwise the record is keyed by scenario, iteration and timestep
            // alone.
            if (!string.IsNullOrEmpty(bandFilterColumn) && ds.Columns.Contains(bandFilterColumn) && bandFilterValue != null)
            {
                bandFilterClause = string.Format(CultureInfo.InvariantCulture, " and {0}={1}", bandFilterColumn, bandFilterValue);
            }

            // Look for a unique iteration,timestep record
            query = string.Format(CultureInfo.InvariantCulture, "select count(*) from {0} where scenarioId={1} and Iteration={2} and timestep ={3}",
                        ds.Name, ds.Scenario.Id, intIt, intTs);
            query += bandFilterClause;

            // The count is unboxed as Int64, the type the store returns.
            long cnt = (long)store.ExecuteScalar(query);

            if (cnt == 0)
            {
                // Did not match an existing record
                if (string.IsNullOrEmpty(bandFilterClause))
                {
                    // Does not contain a filter parameter
                    query = string.Format(CultureInfo.InvariantCulture,
                   "insert into {0} (scenarioId,Iteration, timestep,{1},{2}) values ({3},{4},{5},'{6}',{7})",
                            ds.Name, col, colBand, ds.Scenario.Id, intIt, intTs, sqlFileName, cj(band));
                }
                else
                {
                    // Contains a filter parameter
                    query = string.Format(CultureInfo.InvariantCulture,
                        "insert into {0} (scenarioId,Iteration, timestep,{9},{5},{6}) values ({1},{2},{3},'{4}',{7},{8})",
                            ds.Name, ds.Scenario.Id, intIt, intTs, sqlFileName, colBand, bandFilterColumn, cj(band), bandFilterValue, col);
                }
            }
            else
            {
                // A match is updated in place: the file name and band are set on every row for
                // that scenario, iteration and timestep, or, with a filter, only on rows that also
                // hold that filter value.
                if (string.IsNullOrEmpty(bandFilterClause))
                {
                    // Does not contain a filter parameter
                    query = string.Format(CultureInfo.InvariantCulture, "update {0} set {4}='{5}', {6}={7} where scenarioId = {1} and Iteration = {2} and timestep ={3}",
                            ds.Name, ds.Scenario.Id, intIt, intTs, col, sqlFileName, colBand, cj(band));
                }
                else
                {
                    // Contains a filter parameter
                    query = string.Format(CultureInfo.InvariantCulture,
                        "update {0} set {4}='{5}', {6}={7},{8}={9} where scenarioId = {1} and Iteration = {2} and timestep ={3}",
                        ds.Name, ds.Scenario.Id, intIt, intTs, col, sqlFileName, colBand, cj(band), bandFilterColumn, bandFilterValue);
                    // The filter clause narrows the update, and setting the filter column to the
                    // same value leaves it unchanged.
                    query += bandFilterClause;
                }
            }

            store.ExecuteNonQuery(query);
        }

        /// <summary>
        /// Adds a row to the datasheet's in-memory data table and returns it; no SQL runs here. The
        /// band and filter columns are set only for non-null values, and the filter column name is
        /// taken from the column metadata.
        /// </summary>
        private static DataRow CreateDataSheetRecord(DataSheet ds, string col, int intIt, int intTs, int? bandFilterValue, string fileName, int? band)
        {
            DataSheetColumn c = ds.Columns[col];
            string band_col = c.MetaData.Properties["bandColumn"].Value;
            string bandFilterColumn = null;

            if (c.MetaData.Properties.Contains("bandFilterColumn"))
            {
                bandFilterColumn = c.MetaData.Properties["bandFilterColumn"].Value;
            }

            DataTable dt = ds.GetData();
            DataRow dr = dt.NewRow();
            dr["iteration"] = intIt;
            dr["timestep"] = intTs;
            dr[col] = fileName;

            if (band != null)
            {
                dr[band_col] = band;
            }

            if (bandFilterValue != null)
            {
                dr[bandFilterColumn] = bandFilterValue;
            }

            dt.Rows.Add(dr);

            return dr;
        }

        // Some datasheet entries might be orphaned due to job failure.  Look at the existence of
        // each referenced file in the source folder, and delete (or clear) all records whose
        // file does not exist.
        private static void DeleteMissingMultibandFiles(DataStore store, DataSheet ds, string col, string bandFilterColumn)
        {
            // There is nothing to clean when the datasheet has no table yet.
            if (!store.TableExists(ds.Name)) { return; }
            // A non-nullable file column means orphaned rows must be deleted; a nullable one only
            // has the file name cleared.
            bool deleteRow = !ds.Columns[col].AllowDBNull;

            int additionalCols = ds.Columns.Count;

            // Bail out *only* if we are deleting rows, and the additionalCols count does *not*
            // equal the number of underlying columns.
            if (deleteRow)
            {
                // Deletion goes ahead only when the datasheet has exactly 4 columns, or 5 with a
                // filter column; any other count returns without changes. Clearing has no such
                // limit.
                if (additionalCols != (!string.IsNullOrEmpty(bandFilterColumn) ? 5 : 4))
                {
                    return;
                }
            }

            // Sql to select all current filenames in the selected datasheet column
            string query = string.Format(CultureInfo.InvariantCulture,
                "select distinct {0} from {1} where {2}={3}",
                    col, ds.Name, "ScenarioId", ds.Scenario.Id);

            DataTable dt = store.CreateDataTableFromQuery(query, "DistinctODS");

            foreach (DataRow r in dt.Rows)
            {
                string currentVal = (string)r[0];

                // Blank names are skipped; every other name is checked against the datasheet's
                // data folder.
                if (currentVal.Trim().Length > 0)
                {
                    string folder = GetSpatialDataFolderName(ds, true);

                    // This operation must be performed only *after* all single-band rasters have been
                    // retitled in a multiband format.
                    if (!File.Exists(Path.Combine(folder, currentVal)))
                    {
                        // Dump all invalid entries out of the datasheet
                        if (deleteRow)
                        {
                            // Every row of the scenario with that file name is deleted or cleared,
                            // with quotes doubled in the literal.
                            query = string.Format(CultureInfo.InvariantCulture,
                                "delete from {0} where {1}='{2}' and {3}={4}",
                                    ds.Name, col, currentVal.Replace("'", "''"), "ScenarioId", ds.Scenario.Id);
                        }
                        else
                        {
                            query = string.Format(CultureInfo.InvariantCulture,
                                "update {0} set {1}=null  where {1}='{2}' and {3}={4}",
                                    ds.Name, col, currentVal.Replace("'", "''"), "ScenarioId", ds.Scenario.Id);
                        }

                        store.ExecuteNonQuery(query);
                    }
                }
            }
        }

        // Copy (or extract) the datasheet's single-band files matching the selection into the temp folder,
        // named for multibanding.  Returns the number of datasheet records selected.
        private static int GetSpatialDataFilesToMultiband(string tempPath, DataSheet ds, DataStore store, string fileColName,
            int? iteration, int? timestep, long? bandFilterId, bool exportFileNameFormat = false)
        {
            // Selects file, band, iteration and timestep for the scenario, narrowed by iteration,
            // timestep and filter value when given. Each row's file goes into the temp folder
            // under its single-band name. A file with a band number is a merged file, so only that
            // band is extracted.
            string bandColumn = GetMultibandColumn(ds, fileColName);
            string fileNameCode = GetMultibandFileNameCode(ds, fileColName);
            string fileNameCodeDisplayName = GetMultibandColumnDisplayName(ds, fileColName);
            string filterColumn = GetMultibandFilterColumn(ds, fileColName);
            string filterDataSheetName = CoreShared.GetBandFilterDatasheetName(ds, fileColName);

            if (fileNameCode != fileColName)
            {
                fileNameCodeDisplayName = fileNameCode;
            }

            DataSheet filterDataSheet = null;
            if (!string.IsNullOrEmpty(filterDataSheetName))
            {
                filterDataSheet = ds.Project.GetDataSheet(filterDataSheetName);
            }

            string query = string.Format(CultureInfo.InvariantCulture,
                "select {0},{1},iteration, timestep from {2} where {3}={4}",
                    fileColName, bandColumn, ds.Name, "ScenarioId", ds.Scenario.Id);

            if (iteration.HasValue)
            {
                query += " and iteration=" + iteration.ToString();
            }

            if (timestep.HasValue)
            {
                query += " and timestep=" + timestep.ToString();
            }

            if (bandFilterId.HasValue && !string.IsNullOrEmpty(filterColumn))
            {
                query += " and " + filterColumn + "=" + bandFilterId.ToString();
            }

            DataTable dt = store.CreateDataTableFromQuery(query, "MBFiles");
            // This counts selected rows; each row is copied or extracted, or the method throws.
            int ct = dt.Rows.Count;

            foreach (DataRow r in dt.Rows)
            {
                string fileName = (string)r[0];
                long? band = !Convert.IsDBNull(r[1]) ? (long?)r[1] : null;
                long? rowIteration = !Convert.IsDBNull(r[2]) ? (long?)r[2] : null;
                long? rowTimestep = !Convert.IsDBNull(r[3]) ? (long?)r[3] : null;

                // Source paths are built from the data folder without creating it.
                string sourceFileName = Path.Combine(GetSpatialDataFolderName(ds, false), fileName);
                string destFileName;

                // Example: code State, filter 7, iteration 2 and timestep 5 give
                // State_7.it2.ts5.tif. In export format, for scenario 5 with group 7 named Forest,
                // the name is scn5.State_Forest.it2.ts5.tif.
                if (exportFileNameFormat)
                {
                    destFileName = CreateExportFileName(MultiBandGrouping.None, ds.Scenario.Id, rowIteration.Value, rowTimestep.Value,
                        fileNameCodeDisplayName, (int?)bandFilterId, filterDataSheet);
                }
                else
                {
                    destFileName = CreatePelbeRexMultiBandFileName(MultiBandGrouping.None, rowIteration.Value, rowTimestep.Value,
                        fileNameCode, (int?)bandFilterId);
                }

                destFileName = Path.Combine(tempPath, destFileName);

                // An existing temp file is made writable so the copy can overwrite it.
                if (File.Exists(destFileName))
                {
                    File.SetAttributes(destFileName, FileAttributes.Normal);
                }

                // A null band means the stored file is already single-band, so it is copied.
                // Otherwise that band of the merged file is written under the temp name, which is
                // how rows pointing at a merged file become single-band files again.
                if (!band.HasValue)
                {
                    File.Copy(sourceFileName, destFileName, true);
                }
                else
                {
                    ExtractBand(ds.Library, tempPath, sourceFileName, (int)band.Value, destFileName);
                }
            }

            return ct;
        }

        /// <summary>
        /// Names exported files as "scn&lt;id&gt;." followed by the display name, with "_&lt;group
        /// name&gt;" when there is a group, then the same suffixes as
        /// CreatePelbeRexMultiBandFileName. For example, scenario 5, "State", group "Forest" and
        /// grouping Timestep with iteration 2 give "scn5.State_Forest.it2.tif".
        /// </summary>
        internal static string CreateExportFileName(MultiBandGrouping mbGrouping, int scenarioId, long iteration, long timestep,
            string fileTypeDisplayName, int? groupId, DataSheet dsGroup)
        {
            string file = "scn" + scenarioId.ToString() + ".";

            if (!groupId.HasValue)
            {
                file += fileTypeDisplayName;
            }
            else
            {
                // The group name starts as the id text and is replaced by the NAME of the row
                // whose primary key equals the id. When no row has key 7, the result is, for
                // example, scn5.State_7.it2.tif.
                string groupName = groupId.ToString();

                foreach (DataRow r in dsGroup.GetData().Rows)
                {
                    int id = Convert.ToInt32(r[dsGroup.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);

                    if (id == groupId)
                    {
                        groupName = (string)r["NAME"];
                        break;
                    }
                }

                // Only the combined name with a group passes through ToValidFileName; without a
                // group, the display name is used as is.
                file += ToValidFileName(fileTypeDisplayName + "_" + groupName);
            }

            if (mbGrouping == MultiBandGrouping.All)
            {
                file += ".tif";
            }
            else if (mbGrouping == MultiBandGrouping.Timestep)
            {
                file += string.Format(CultureInfo.InvariantCulture, ".it{0}.tif", iteration);
            }
            else if (mbGrouping == MultiBandGrouping.Iteration)
            {
                file += string.Format(CultureInfo.InvariantCulture, ".ts{0}.tif", timestep);
            }
            else if (mbGrouping == MultiBandGrouping.None)
            {
                file += string.Format(CultureInfo.InvariantCulture, ".it{0}.ts{1}.tif", iteration, timestep);
            }
            else
            {
                // Groupings other than the four handled give an empty string.
                file = "";
            }

            return file;
        }

        /// <summary>
        /// Splits on every character GetInvalidFileNameChars reports, drops empty pieces, joins
        /// them with _ and trims trailing white space; a/b gives a_b, and a//b gives a_b too.
        /// </summary>
        private static string ToValidFileName(string name)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return string.Join("_", name.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries)).TrimEnd();
        }

        private static PelbeRexRaster CreateTemplateRaster(string fileName)
        {
            // The template reads band 1 of the file, with its type taken from that same band.
            RasterDataType template_type = OSGeoDataTypeToSSim(GetRasterDataType(fileName));

            return new PelbeRexRaster(fileName, template_type, false, 1);
        }

        private static bool GetMultibandUseGdalTranslate(Library library)
        {
            // Defaults to true, which selects the external utility, when the spatial option
            // datasheet or its row is absent; otherwise the MultibandUseGdalTranslate field
            // decides.
            DataSheet ds = library.DataFeeds.GetDataSheet("core_SpatialOption");

            // Note that the datasheet may not be set
            if (ds == null) { return true; }

            DataRow dr = ds.GetDataRow();
            if (dr == null) { return true; }

            return CoreShared.GetDataBool(dr, "MultibandUseGdalTranslate");
        }

        // Get the PelbeRex thread limit if it is defined, otherwise return 1
        // This is used by the STaRS plugin to maximize disk read speed
        private static int GetSTaRSThreads(Library lib)
        {
            DataSheet dataSheet = lib.DataFeeds.GetDataSheet("core_SpatialOption");

            if (dataSheet == null) { return 1; }

            DataRow dataRow = dataSheet.GetDataRow();
            if (dataRow == null) return 1;
 
            const string dataColumn = "MultibandNumThreads";

            // A null field gives 1. Otherwise the stored number is used, so 4 lets up to four
            // datasheets merge at once.
            if (dataRow[dataColumn] == DBNull.Value) { return 1; }

            return Convert.ToInt32(dataRow[dataColumn], CultureInfo.InvariantCulture);        
        }

        // Create a map of source file names to their bands, read from the VRT file
        // beside the given file.  The map is empty if there is no VRT file.
        private static Dictionary<string, int> ParseVRTBands(string fileName)
        {
            // Keys are SourceFilename texts and values are band attributes.
            // RemoveMultibandColumnFilterOutput looks up bare single-band names, so it finds a
            // band only when the VRT stores names in that form.
            Dictionary<string, int> ret = new Dictionary<string, int>();
            string vrtFileName = Path.ChangeExtension(fileName, "vrt");

            // Multiband failed.
            if (!File.Exists(vrtFileName)) { return ret; }

            XDocument doc = XDocument.Load(vrtFileName);
            // Expects a VRTDataset root whose VRTRasterBand elements each hold
            // ComplexSource/SourceFilename and a band attribute. Dictionary.Add throws
            // ArgumentException if two bands name the same source.
            foreach (XElement bandElem in doc.Element("VRTDataset").Elements("VRTRasterBand"))
            {
                XElement fileElem = bandElem.Element("ComplexSource").Element("SourceFilename");
                ret.Add(fileElem.Value, Convert.ToInt32(bandElem.Attribute("band").Value, CultureInfo.InvariantCulture));
            }

            return ret;
        }

        private static bool IsMultibandColumn(DataSheetColumn dsc)
        {
            // A column with no metadata properties is not a raster column.
            if (dsc.MetaData.Properties == null) { return false; }

            // Hasn't been discovered as multiband yet
            if (!dsc.MetaData.Properties.Contains("isRaster")) { return false; }
            // Both isRaster and bandColumn must be present. A column that has them but no
            // filenameCode raises a data exception instead of being ignored.
            if (!dsc.MetaData.Properties.Contains("bandColumn")) { return false; }

            // Multiband specification _requires_ the file name code
            if (!dsc.MetaData.Properties.Contains("filenameCode"))
            {
                CoreShared.ThrowDataException("A multiband column must specify a 'filenameCode': {0}.{1}",
                    dsc.DataSheet.Name, dsc.Name);
            }

            return true;
        }

        // Returns int[] of values from raster or -9999 for no data value(s).
        /// <summary>
        /// Read in a raster file and return the raster data as integers.
        /// Floating point NaNs are replaced by the default no data value.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bandIndex"></param>
        /// <returns></returns>
        internal static int[] ReadSingleBandInt32(string fileName, int bandIndex)
        {
            // The file is opened read-only, and the dataset and band are disposed when the method
            // returns.
            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = ds.GetRasterBand(bandIndex))
                {
                    int width = band.XSize;
                    int height = band.YSize;
                    int[] dataRet = new int[width * height];

                    // A NaN no-data value marks a floating-point band. A band with no declared
                    // no-data value reports DefaultNoDataValue, not NaN, so it takes the integer
                    // path, where GDAL converts the values.
                    if (double.IsNaN(GetNoDataValue(band)))
                    {
                        // Floating point native, requiring use of no data value convention for ints
                        float[] dataIn = new float[width * height];
                        band.ReadRaster(0, 0, width, height, dataIn, width, height, 0, 0);

                        for (int i = 0; i < dataIn.Length; i++)
                        {
                            if (float.IsNaN(dataIn[i]))
                            {
                                dataRet[i] = Spatial.DefaultNoDataValue;
                            }
                            else
                            {
                                // Math.Round uses banker's rounding: 2.5 gives 2, 3.5 gives 4 and
                                // -1.5 gives -2.
                                dataRet[i] = (int)Math.Round(dataIn[i]);
                            }
                        }            
                    }
                    else
                    {
                        // Integer native - read the data
                        band.ReadRaster(0, 0, width, height, dataRet, width, height, 0, 0);
                    }
                    
                    return dataRet;
                }
            }
        }

        /// <summary>
        /// Read in a floating point raster file and return the raster data in native format.
        /// Caller is responsible for knowing it as double type, and using the no data value
        /// from the database to substitute for NaNs.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bandIndex"></param>
        /// <returns></returns>
        internal static double[] ReadSingleBandFloat64(string fileName, int bandIndex)
        {
            // No substitution is made: NaN cells stay NaN in the returned row-major array of XSize
            // times YSize values.
            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = ds.GetRasterBand(bandIndex))
                {
                    int width = band.XSize;
                    int height = band.YSize;
                    double[] dataRet = new double[width * height];

                    // Get the raster double data
                    band.ReadRaster(0, 0, band.XSize, band.YSize, dataRet, width, height, 0, 0);
                    return dataRet;
                }
            }
        }

        /// <summary>
        /// Read in a floating point raster file and return the raster data in native format.
        /// Caller is responsible for knowing it as float type, and using the no data value
        /// from the database to substitute for NaNs.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bandIndex"></param>
        /// <returns></returns>
        internal static float[] ReadSingleBandFloat32(string fileName, int bandIndex)
        {
            // Float32 counterpart of ReadSingleBandFloat64, with the same layout and no
            // substitution.
            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = ds.GetRasterBand(bandIndex))
                {
                    int width = band.XSize;
                    int height = band.YSize;
                    float[] dataRet = new float[width * height];

                    // Get the raster data
                    band.ReadRaster(0, 0, band.XSize, band.YSize, dataRet, width, height, 0, 0);
                    return dataRet;
                }
            }
        }

        /// <summary>
        /// Write a raster data file to the scenario's library data folder.
        /// </summary>
        /// <param name="raster"></param>
        /// <param name="datasheet"></param>
        /// <param name="iteration"></param>
        /// <param name="timestep"></param>
        /// <param name="groupId"></param>
        /// <param name="fileTypeCode"></param>
        /// <param name="fileNameColumn"></param>
        public static DataRow WriteRasterData(PelbeRexRaster raster,
            DataSheet datasheet, int iteration, int timestep, int? groupId,
            string fileTypeCode, string fileNameColumn)
        {
            // Writes to the library data folder rather than the job folder.
            return WriteRasterData(raster, datasheet, iteration, timestep, groupId, fileTypeCode, fileNameColumn, false);
        }

        /// <summary>
        /// Write a raster data file to the appropriate library folder.  Will overwrite
        /// existing files in the library folder or job folder.  Returns a DataRow object
        /// appended to the datasheet's data.
        /// </summary>
        /// <param name="raster"></param>
        /// <returns></returns>
        public static DataRow WriteRasterData(PelbeRexRaster raster,
            DataSheet datasheet, int iteration, int timestep, int? groupId,
            string fileTypeCode, string fileNameColumn, bool writeToJobFolder = false)
        {
            // The file is named in single-band form, for example State.it1.ts3.tif, or
            // State_7.it1.ts3.tif for group 7. It goes to the data folder, or to the job folder
            // with writeToJobFolder, in the raster's type with the library compression. The
            // returned row holds the bare name.
            string[] options = GetStandardCompressionOptions(GetGeoTiffCompressionType(datasheet.Library));
            string file = CreatePelbeRexMultiBandFileName(MultiBandGrouping.None, iteration, timestep, fileTypeCode, groupId);
            string fileName = Path.Combine(GetSpatialDataFolderName(datasheet, true, writeToJobFolder), file);

            // DTInteger and DTDouble map to Int32 and Float64; every other type is written as
            // Float32 from FloatCells.
            if (raster.DataType == RasterDataType.DTInteger)
            {
                WriteSingleBandInt32(fileName, raster.IntCells, raster.Width, raster.Height, raster.GeoTransform,
                    raster.Projection, raster.NoDataValue, options);
            }
            else if (raster.DataType == RasterDataType.DTDouble)
            {
                WriteSingleBandFloat64(fileName, raster.DblCells, raster.Width, raster.Height, raster.GeoTransform,
                    raster.Projection, raster.NoDataValue, options);
            }
            else
            {
                WriteSingleBandFloat32(fileName, raster.FloatCells, raster.Width, raster.Height, raster.GeoTransform,
                    raster.Projection, raster.NoDataValue, options);
            }

            // The band is passed as null, so the row's band column stays unset for a single-band
            // file.
            return CreateDataSheetRecord(datasheet, fileNameColumn, iteration, timestep, groupId, file, null);
        }

        // Write to one of the GDAL-supported file types (probably a geotiff)
        /// <summary>
        /// Write out a single-banded 32-bit integer raster file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="geoTransform"></param>
        /// <param name="projection"></param>
        /// <param name="noDataValue"></param>
        /// <param name="options"></param>
        internal static void WriteSingleBandInt32(string fileName, int[] data, int width, int height, double[] geoTransform,
            string projection, double noDataValue, string[] options)
        {
            // Create makes a one-band Int32 GeoTIFF of width by height; the array is expected to
            // hold width*height values in row-major order.
            using (Driver d = Gdal.GetDriverByName(GEOTIFF_DRIVER_NAME))
            {
                using (Dataset ds = d.Create(fileName, width, height, 1, DataType.GDT_Int32, options))
                {
                    // Transfer geographic data
                    ds.SetGeoTransform(geoTransform);
                    ds.SetProjection(projection);

                    using (Band band = ds.GetRasterBand(1))
                    {
                        band.WriteRaster(0, 0, band.XSize, band.YSize, data, width, height, 0, 0);

                        // The no-data value is stored on the band as a double and read back by
                        // GetNoDataValue.
                        band.SetNoDataValue(noDataValue);
                    }

                    ds.FlushCache();
                }
            }
        }

        /// <summary>
        /// Write out a single-banded double-precision floating point raster file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="geoTransform"></param>
        /// <param name="projection"></param>
        /// <param name="noDataValue"></param>
        /// <param name="options"></param>
        internal static void WriteSingleBandFloat64(string fileName, double[] data, int width, int height, double[] geoTransform,
            string projection, double noDataValue, string[] options)
        {
            // Same steps as WriteSingleBandInt32, with a Float64 band.
            using (Driver d = Gdal.GetDriverByName(GEOTIFF_DRIVER_NAME))
            {
                using (Dataset ds = d.Create(fileName, width, height, 1, DataType.GDT_Float64, options))
                {
                    // Transfer geographic data
                    ds.SetGeoTransform(geoTransform);
                    ds.SetProjection(projection);

                    using (Band band = ds.GetRasterBand(1))
                    {
                        band.WriteRaster(0, 0, band.XSize, band.YSize, data, width, height, 0, 0);
                        band.SetNoDataValue(noDataValue);
                    }
                    ds.FlushCache();
                }
            }
        }

        /// <summary>
        /// Write out a single-banded single-precision floating point raster file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="geoTransform"></param>
        /// <param name="projection"></param>
        /// <param name="noDataValue"></param>
        /// <param name="options"></param>
        internal static void WriteSingleBandFloat32(string fileName, float[] data, int width, int height, double[] geoTransform,
            string projection, double noDataValue, string[] options)
        {
            // Same steps again, with a Float32 band.
            using (Driver d = Gdal.GetDriverByName(GEOTIFF_DRIVER_NAME))
            {
                using (Dataset ds = d.Create(fileName, width, height, 1, DataType.GDT_Float32, options))
                {
                    // Transfer geographic data
                    ds.SetGeoTransform(geoTransform);
                    ds.SetProjection(projection);

                    using (Band band = ds.GetRasterBand(1))
                    {
                        band.WriteRaster(0, 0, band.XSize, band.YSize, data, width, height, 0, 0);
                        band.SetNoDataValue(noDataValue);
                    }
                    ds.FlushCache();
                }
            }
        }

        // Defined here because the GDAL implementation is specific to .tif format
        public static double[] CreateGeoTransform(double xll, double yll, int height, double cellSize)
        {
            // GDAL geotransform order is origin x, pixel width, row rotation, origin y, column
            // rotation, pixel height. The origin is the top-left corner, so y is raised from the
            // lower-left by height cells and the pixel height is negative: xll 100, yll 200,
            // height 10 and cellSize 30 give {100, 30, 0, 500, 0, -30}.
            return new double[6] {
                (double)xll,
                (double)cellSize,
                0,
                (double)(yll + height * cellSize),
                0,
                (double)-cellSize
            };
        }

        // Map raster cell values through a datasheet column of integers, finding the corresponding
        // value for each cell
        private static int[] InternalRemapRasterCells(int[] rasterCells, DataSheet ds, string mapIdColumnName, bool directionIdToPrimaryKey = true, int defaultNoDataValue = 0)
        {
            // The map runs from map id to primary key, or the reverse when directionIdToPrimaryKey
            // is false. A null map id raises a data exception, and a duplicate key makes
            // Dictionary.Add throw ArgumentException.
            Dictionary<int, int> map = new Dictionary<int, int>();

            foreach (DataRow r in ds.GetData().Rows)
            {
                if (r[mapIdColumnName] == DBNull.Value)
                {
                    CoreShared.ThrowDataException(string.Format(CultureInfo.InvariantCulture,
                        "The ID value for '{0}' cannot be Null. Set ID values in the Project.", ds.DisplayName));
                }

                if (directionIdToPrimaryKey)
                {
                    map.Add(Convert.ToInt32(r[mapIdColumnName], CultureInfo.InvariantCulture),
                        Convert.ToInt32(r[ds.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture));
                }
                else
                {
                    map.Add(Convert.ToInt32(r[ds.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture),
                        Convert.ToInt32(r[mapIdColumnName], CultureInfo.InvariantCulture));
                }
            }

            int[] ret = new int[rasterCells.Count()];
            for (int i = 0; i < (rasterCells.Count()); i++)
            {
                int value = Convert.ToInt32(rasterCells[i]);

                int newValue;
                // Example: rows (key 1, id 10) and (key 2, id 20), cells [10, 20, 99] and the
                // default direction give [1, 2, 0] with defaultNoDataValue 0.
                if (map.ContainsKey(value)) 
                {
                    newValue = map[value]; 
                }
                else
                {
                    newValue = defaultNoDataValue;
                }

                ret[i] = newValue;
            }

            return ret;
        }

        /// <summary>
        /// Internal naming is the code, an optional _&lt;group&gt;, then a suffix set by the
        /// grouping. Code State with group 7 gives State_7.tif for All, State_7.it2.tif for
        /// Timestep, State_7.ts5.tif for Iteration and State_7.it2.ts5.tif for None; any other
        /// grouping gives an empty string.
        /// </summary>
        private static string CreatePelbeRexMultiBandFileName(MultiBandGrouping mbGroup, long iteration, long timestep, string baseDsColumn, int? group)
        {
            string file = baseDsColumn;

            if (group != null)
            {
                file += String.Format(CultureInfo.InvariantCulture, "_{0}", group);
            }

            if (mbGroup == MultiBandGrouping.All)
            {
                file += ".tif";
            }
            else if (mbGroup == MultiBandGrouping.Timestep)
            {
                file += String.Format(CultureInfo.InvariantCulture, ".it{0}.tif", iteration);
            }
            else if (mbGroup == MultiBandGrouping.Iteration)
            {
                file += String.Format(CultureInfo.InvariantCulture, ".ts{0}.tif", timestep);
            }
            else if (mbGroup == MultiBandGrouping.None)
            {
                file += String.Format(CultureInfo.InvariantCulture, ".it{0}.ts{1}.tif", iteration, timestep);
            }
            else
            {
                file = "";
            }

            return file;
        }

        /// <summary>
        /// Formats a nullable int for SQL text: 5 gives 5, and null gives the keyword Null.
        /// </summary>
        internal static string cj(int? value)
        {
            if (value.HasValue)
            {
                return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }

            return "Null";
        }

        private static int GetGeoTiffCompressionTypeInt(Library library, DataStore store)
        {
            // Returns 1 when the spatial option datasheet, its row or the field is absent. The
            // store is passed to GetDataRow, and it is null when called from
            // GetGeoTiffCompressionType.
            DataSheet ds = library.DataFeeds.GetDataSheet("core_SpatialOption");
            if (ds == null) { return 1; }   // standard compression of none

            DataRow dr = ds.GetDataRow(store);
            if (dr != null && dr["GeoTiffCompressionType"] != DBNull.Value)
            {
                return Convert.ToInt32(dr["GeoTiffCompressionType"], CultureInfo.InvariantCulture);
            }

            return 1;  // standard compression of none
        }

        // Open all of the files with Gdal
        private static OSGeo.GDAL.Dataset[] OpenDatasets(string[] fileNames)
        {
            // The array runs parallel to fileNames, and its order sets the band order of the
            // native merge.
            int bandCt = fileNames.Length;
            OSGeo.GDAL.Dataset[] aDatasets = new OSGeo.GDAL.Dataset[bandCt];

            for (int i = 0; i < bandCt; i++)
            {
                aDatasets[i] = Gdal.Open(fileNames[i], Access.GA_ReadOnly);
            }

            return aDatasets;
        }

        private static void DisposeDatasets(OSGeo.GDAL.Dataset[] datasets)
        {
            // Null entries are skipped, so an array with unopened slots can still be disposed.
            int ct = datasets.Length;
            for (int i = 0; i < ct; i++)
            {
                if (datasets[i] != null)
                {
                    datasets[i].Dispose();
                }
            }
        }

        private static string CompressionTypeToName(GeoTiffCompressionType compType)
        {
            // These names feed the utility's --comptype argument and are the strings
            // CompressionTypeFromString accepts; any other value is reported through
            // CoreShared.ThrowArgumentException.
            if (GeoTiffCompressionType.None == compType)
            {
                return "NONE";
            }
            else if (GeoTiffCompressionType.LZW == compType)
            {
                return "LZW";
            }
            else if (GeoTiffCompressionType.DEFLATE == compType)
            {
                return "DEFLATE";
            }

            CoreShared.ThrowArgumentException("The GeoTiff compression type was not valid: '{0}'", compType);

            return null;
        }

        private static string CompressionTypeToString(GeoTiffCompressionType compType)
        {
            // Builds a creation option for the translate path. Unlike CompressionTypeToName, any
            // value other than DEFLATE and LZW gives COMPRESS=NONE without complaint.
            if (compType == GeoTiffCompressionType.DEFLATE)
            {
                return "COMPRESS=DEFLATE";
            }
            else if (compType == GeoTiffCompressionType.LZW)
            {
                return "COMPRESS=LZW";
            }

            return "COMPRESS=NONE";
        }

        /// <summary>
        /// This returns the compression argument together with the NUM_THREADS setting 
        /// which *should* be interpreted by the driver as a request to use
        /// multiple threads for compression (e.g., file write).
        /// </summary>
        /// <returns></returns>
        internal static string[] GetStandardCompressionOptions(GeoTiffCompressionType compressionType)
        {
            // Any type other than DEFLATE and LZW gives COMPRESS=NONE.
            if (compressionType == GeoTiffCompressionType.DEFLATE)
            {
                return new string[] { "COMPRESS=DEFLATE", "NUM_THREADS=ALL_CPUS" };
            }
            else if (compressionType == GeoTiffCompressionType.LZW)
            {
                return new string[] { "COMPRESS=LZW", "NUM_THREADS=ALL_CPUS" };
            }
            else
            {
                return new string[] { "COMPRESS=NONE", "NUM_THREADS=ALL_CPUS" };
            }
        }

        /// <summary>
        /// Extract the data type of a raster, based on its first band.  This assumes other bands are the same type, which
        /// is typically true except when a multiband requests rasters with mixed types.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static DataType GetRasterDataType(string fileName)
        {
            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = ds.GetRasterBand(1))
                {
                    return band.DataType;
                }
            }
        }

        /// <summary>
        /// Return the PelbeRex enumerated DataType enum value 
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        /// <exception cref="DataException"></exception>
        internal static RasterDataType OSGeoDataTypeToSSim(DataType dataType)
        {
            // Complex types map to the same kind as their real counterparts. Other GDAL types,
            // such as Byte or Int16, raise a DataException that names the type.
            if (dataType == DataType.GDT_Int32 || dataType == DataType.GDT_CInt32)
                return RasterDataType.DTInteger;
            else if (dataType == DataType.GDT_Float64 || dataType == DataType.GDT_CFloat64)
                return RasterDataType.DTDouble;
            else if (dataType == DataType.GDT_Float32 || dataType == DataType.GDT_CFloat32)
                return RasterDataType.DTFloat;
            else
            {
                string strType = OSGeo.GDAL.Gdal.GetDataTypeName(dataType);
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "The data type is not supported: {0}", strType));
            }
        }

        internal static bool GetRasterMinMax(string fileName, out double minValue, out double maxValue)
        {
            // Only band 1 is scanned, and approx_ok 0 asks GDAL for an exact scan. The method
            // returns true whenever it returns.
            minValue = 0;
            maxValue = 0;

            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = ds.GetRasterBand(1))
                {
                    double[] vals = new double[2];
                    band.ComputeRasterMinMax(vals,0);
                    minValue = vals[0];
                    maxValue = vals[1];
                }
            }
            
            return true;
        }

        internal static GeoTiffCompressionType CompressionTypeFromString(string value)
        {
            // Accepts exact, case-sensitive matches of the strings CompressionTypeToName produces;
            // anything else is reported through CoreShared.ThrowArgumentException.
            if (value == "NONE")
            {
                return GeoTiffCompressionType.None;
            }
            else if (value == "LZW")
            {
                return GeoTiffCompressionType.LZW;
            }
            else if (value == "DEFLATE")
            {
                return GeoTiffCompressionType.DEFLATE;
            }
            else
            {
                CoreShared.ThrowArgumentException("The GeoTiff compression type string was not valid: '{0}'", value);
                return GeoTiffCompressionType.None;
            }
        }

        public static void ReprojectInPlace(string fileName, string targetProjection)
        {
            // Set the nodata value to the default no data value
            string[] warpOptions = new string[]
            {
                "-t_srs", targetProjection, "-dstnodata", DefaultNoDataValue.ToString(),
                "-of", GEOTIFF_DRIVER_NAME, "-co", "NUM_THREADS=ALL_CPUS"
            };

            // Both paths are fixed names, and any leftovers are deleted before the warp so that
            // the File.Move calls, which fail on an existing target, find free targets.
            string tempFullPath = Path.Combine(System.IO.Path.GetTempPath(), "PELBEREX_TEMP_GEOTIFF.tif");
            string renameFullPath = fileName + ".SSIMRENAME.tif";

            if (File.Exists(tempFullPath))
            {
                File.Delete(tempFullPath);
            }
            if (File.Exists(renameFullPath))
            {
                File.Delete(renameFullPath);
            }

            // In case the file has been copied without setting read/write
            File.SetAttributes(fileName, FileAttributes.Normal);

            // origFileRenamed is true while the original sits at the rename path. warpRequired
            // becomes true once the warped file holds the original name, which lets the finally
            // block delete the renamed copy.
            bool origFileRenamed = false, warpRequired = false;
            try
            {
                // Warp into a temp file, which will be closed
                Warp(fileName, tempFullPath, warpOptions, null);

                // Don't clobber already existing files
                File.Move(fileName, renameFullPath);
                origFileRenamed = true;

                // Don't clobber already existing files
                File.Move(tempFullPath, fileName);
                warpRequired = true;

                File.Delete(renameFullPath);
                origFileRenamed = false;
            }
            catch (Exception e)
            {
                // Restore the original file in the: IOException a file exists at the moved to location; 
                // or Gdal.Warp exception
                if (origFileRenamed)
                {
                    // The original is moved back only if nothing occupies its name and the renamed
                    // copy still exists.
                    if (!File.Exists(fileName) && File.Exists(renameFullPath))
                    {
                        File.Move(renameFullPath, fileName);
                        origFileRenamed = false;
                    }
                }

                // The //?/ prefix is removed from the file name shown in the message.
                string file = fileName.Replace("//?/", "");
                string sourceProjection = GetProjection(fileName);
                if (sourceProjection == null) {
                    sourceProjection = "No projection found.";
                }

                CoreShared.ThrowDataException("This Library cannot be published because some of the rasters have invalid projection strings. For example:"
                    + Environment.NewLine + Environment.NewLine + "File is: " + file + Environment.NewLine + Environment.NewLine + "Error is: " + e.Message +
                    Environment.NewLine + Environment.NewLine + "Source Projection:" + sourceProjection);
            }
            finally
            {
                // The temp file is removed in every case; the renamed copy is removed only once
                // the swap got as far as moving the warped file in.
                if (File.Exists(tempFullPath))
                {
                    File.Delete(tempFullPath);
                }

                // If we thought there was a problem with the file operations
                if (warpRequired)
                {
                    if (File.Exists(renameFullPath))
                    {
                        File.Delete(renameFullPath);
                    }
                }
            }
        }

        // Reproject the input source file and write the output destination file.
        // Both files are to existing names, and both are assumed to be rooted.
        // NO CHECKING FOR INVALID SOURCE PROJECTION
        internal static void ReprojectAndCompressToDestination(string sourceFileName, string destFileName, string targetProjection, bool generateCOGs)
        {
            // The source type sets the predictor: PREDICTOR=3, floating-point prediction, for
            // Float32 or Float64 sources, and PREDICTOR=2, horizontal differencing, for the rest.
            DataType dt = GetRasterDataType(sourceFileName);
            bool isFloat64 = dt == DataType.GDT_Float64 || dt == DataType.GDT_CFloat64;
            bool isPreciseFloat = isFloat64 || dt == DataType.GDT_Float32 || dt == DataType.GDT_CFloat32;

            List<string> warpOptions;
            // generateCOGs writes a Cloud Optimized GeoTIFF on the GoogleMapsCompatible tiling
            // scheme with 512-pixel blocks. Its overviews are averaged for floats and
            // nearest-neighbour otherwise. Without it, a plain deflate-compressed GeoTIFF is
            // written. Both force BigTIFF and use nearest-neighbour warping.
            if (generateCOGs)
            {
                warpOptions = new List<string>()
                {
                    "-t_srs",
                    targetProjection,
                    "-r",
                    "near",
                    "-dstnodata",
                    DefaultNoDataValue.ToString(),
                    "-of",
                    "COG",
                    "-co",
                    "COMPRESS=DEFLATE",
                    "-co",
                    isPreciseFloat ? "PREDICTOR=3" : "PREDICTOR=2",
                    "-co",
                    // COG-specific.
                    isPreciseFloat ? "OVERVIEW_RESAMPLING=AVERAGE" : "OVERVIEW_RESAMPLING=NEAREST",
                    // COG-specific
                    "-co",
                    "WARP_RESAMPLING=NEAREST",
                    // COG-specific
                    "-co",
                    "BLOCKSIZE=512",
                    // COG-specific
                    "-co",
                    "TILING_SCHEME=GoogleMapsCompatible",
                    // COG-specific
                    "-co",
                    "ZOOM_LEVEL_STRATEGY=UPPER",
                    // COG-specific
                    "-co",
                    "BIGTIFF=YES",
                    "-co",
                    "NUM_THREADS=ALL_CPUS",
                };
            }
            else
            {
                warpOptions = new List<string>()
                {
                    "-t_srs",
                    targetProjection,
                    "-r",
                    // This resampling method is suitable for ordinal and categorical data according to GDAL help.
                    "near",
                    "-dstnodata",
                    DefaultNoDataValue.ToString(),
                    "-of",
                    GEOTIFF_DRIVER_NAME,
                    "-co",
                    "COMPRESS=DEFLATE",
                    "-co",
                    isPreciseFloat ? "PREDICTOR=3" : "PREDICTOR=2",
                    "-co",
                    "BIGTIFF=YES",
                    "-co",
                    "NUM_THREADS=ALL_CPUS",
                };
            }

            // Double-precision rasters are written as single-precision floats.
            if (isFloat64)
            {
                warpOptions.Add("-ot");
                warpOptions.Add("Float32");
            }

            try
            {
                // Any failure becomes a data exception carrying the file, the GDAL message and the
                // source projection.
                Warp(sourceFileName, destFileName, warpOptions.ToArray(), null);
            }
            catch (Exception e)
            {
                string file = sourceFileName.Replace("//?/", "");
                // Note if GetProjection fails, this call does not throw an exception, but merely returns null
                string sourceProjection = GetProjection(sourceFileName);
                if (sourceProjection == null)
                {
                    sourceProjection = "No projection found.";
                }

                CoreShared.ThrowDataException("This Library cannot be published because a raster could not be converted for publishing." 
                    + Environment.NewLine + Environment.NewLine + "File is: " + file + Environment.NewLine + Environment.NewLine + "Error is: " 
                    + e.Message + Environment.NewLine + Environment.NewLine + "Source Projection: " + sourceProjection + Environment.NewLine
                    + Environment.NewLine + "This can happen if the raster has an invalid projection string or is too large to convert.");
            }
        }

        private static void Warp(
            string inputFileName,
            string outputFileName,
            string[] warpOptions,
            Gdal.GDALProgressFuncDelegate progressFuncDelegate)
        {
            // The input is opened read-only and passed as a one-element array. The output dataset
            // is disposed by the empty using block, so the file is closed before Warp returns.
            using (Dataset inputDs = Gdal.Open(inputFileName, Access.GA_ReadOnly))
            {
                Dataset[] tmpInputDatasets = new Dataset[] { inputDs };

                GDALWarpAppOptions warpOptionsObject = new GDALWarpAppOptions(warpOptions);

                using (Dataset outputDs = Gdal.Warp(outputFileName, tmpInputDatasets, warpOptionsObject, progressFuncDelegate, null))
                { }
            }
        }

        internal static string GetProjection(string fileName)
        {
            // This method gets called "optimistically," so failures return null.
            try
            {
                // Returns the projection reference text; any exception, such as from an unreadable
                // file, yields null.
                using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
                {
                    return ds.GetProjectionRef();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Recompress a raster file in place with the given compression type.
        internal static void CompressRaster(string fileName, GeoTiffCompressionType compressionType)
        {
            string compTypeString = CompressionTypeToString(compressionType);

            GDALTranslateOptions trOptions = new GDALTranslateOptions(new string[] { 
                "-of", GEOTIFF_DRIVER_NAME, 
                "-co", compTypeString, 
                "-co", "NUM_THREADS=ALL_CPUS" });

            string tempFullPath = Path.Combine(System.IO.Path.GetTempPath(), "PELBEREX_TEMP_GEOTIFF.tif");
            string renameFullPath = fileName + ".SSIMRENAME.tif";

            // Make sure we don't have a rename file in an undesirable state
            if (File.Exists(tempFullPath))
            {
                File.Delete(tempFullPath);
            }

            if (File.Exists(renameFullPath))
            {
                File.Delete(renameFullPath);
            }

            File.SetAttributes(fileName, FileAttributes.Normal);

            try
            {
                Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly);
                Dataset tempDs = Gdal.wrapper_GDALTranslate(tempFullPath, ds, trOptions, null, null);

                // Both datasets are disposed before the moves, so neither file is held open while
                // it is renamed.
                ds.Dispose();
                tempDs.Dispose();

                // Don't clobber already existing files
                File.Move(fileName, renameFullPath);
                File.Move(tempFullPath, fileName);
                File.Delete(renameFullPath);
            }
            finally
            {
                if (File.Exists(tempFullPath))
                {
                    File.Delete(tempFullPath);
                }

                // Should already be renamed
                if (File.Exists(renameFullPath))
                {
                    File.Delete(renameFullPath);
                }
            }
        }
    }
}
