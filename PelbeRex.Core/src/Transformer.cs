/*
 * Runs one pipeline step by launching an external program, or through an override, and splits that
 * step into parallel child-library jobs whose results it merges back. Split builds Partial.ssim
 * from the result scenario's input sheets, copies it to Job-N files and lists them in Jobs.xml.
 * Merge reads that list and copies each child's output rows and files into the result scenario.
 * When the scenario names a masking raster, each distinct mask id becomes one job, and child jobs
 * blank the cells of other ids in their inputs. Merge then rebuilds whole rasters and sums or
 * deduplicates rows. InitType must run before other members.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Transactions;
using OSGeo.GDAL;
using PelbeRex.Process;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a task that performs a computation
    /// </summary>
    public class Transformer : IDisposable
    {
        #region Fields

        /// <summary>
        /// Set by the pipeline. Together with the result scenario's multiprocessing folder it names
        /// the job folder, so an Id of 3 gives a folder ending in t3.
        /// </summary>
        private int m_Id;
        private string m_Name;
        private string m_DisplayName;
        private Library m_Library;
        private Project m_Project;
        private Scenario m_Scenario;
        private Scenario m_ResultScenario;
        private Session m_Session;
        private TransformerMetaData m_MetaData;
        /// <summary>
        /// May be null, in which case status, progress and masking calls do nothing. Setting Status
        /// still needs it, because that setter also writes Stage.Status.
        /// </summary>
        private PipelineStage m_Stage;
        /// <summary>
        /// Tasks reached through the Tasks property. Cancel kills each task's process tree and
        /// Dispose releases each task's process.
        /// </summary>
        private readonly List<ParallelTask> m_Tasks = new List<ParallelTask>();
        private readonly DataSheetMonitorCollection m_DataSheetMonitors = new DataSheetMonitorCollection();
        /// <summary>
        /// Cached after the first read of JobFolderName, and setting it overrides the derived path.
        /// PartialLibraryName, once built, keeps whatever folder was current at that moment.
        /// </summary>
        private string m_JobFolderName;
        private string m_PartialLibraryName;
        /// <summary>
        /// Id of the scenario created inside Partial.ssim; it stays null until
        /// CreatePartialLibraryInternal runs.
        /// </summary>
        private int? m_PartialScenarioId = null;
        /// <summary>
        /// Loaded lazily by LoadMaskingRaster and kept for the life of the instance. The masking
        /// and merge code indexes its IntCells by cell position, so it must have the same width and
        /// height as every raster it is compared with.
        /// </summary>
        private PelbeRexRaster m_MaskingRaster;
        /// <summary>
        /// Distinct mask ids in ascending order, with int.MinValue, int.MaxValue and the raster's
        /// no-data value removed. Its length is the job count, and its order pairs the ids with
        /// Job-1, Job-2 and so on.
        /// </summary>
        private int[] m_UniqueMaskingIds;
        /// <summary>
        /// The last process started by RunExternalProcess, kept so that Cancel can kill its process
        /// tree and Dispose can release it.
        /// </summary>
        private System.Diagnostics.Process m_ExternalProcess = null;
        private TaskStatus m_Status;
        /// <summary>
        /// Standard-error lines gathered from external runs. The code here only appends to it and
        /// never clears it, so it spans every run made by this instance.
        /// </summary>
        private string m_JobStandardOutput;
        private bool m_Disposed = false;

        #endregion

        #region Regex

        /// <summary>
        /// Matches a child library file name such as Job-4.ssim and captures 4. Other names,
        /// Partial.ssim among them, do not match, so SSIM_JOB_ID is only set inside job libraries.
        /// </summary>
        private static readonly Regex JobPartialRegex = new Regex(@"^Job-(\d+)\.ssim$", RegexOptions.Compiled);

        #endregion

        #region Methods (internal)

        /// <summary>
        /// Triggers the lazy load, so the first call may read the mask file and throw if the file
        /// holds no usable ids.
        /// </summary>
        internal bool HasMaskingRaster()
        {
            LoadMaskingRaster();
            return this.m_MaskingRaster != null;
        }

        private void LoadMaskingRaster()
        {
            // Loading happens only once. A null file name leaves both fields null, so each later
            // call reads the datasheet again.
            if (this.m_MaskingRaster != null) return;

            string maskingRasterFileName = GetMaskingRasterFileName();

            if (maskingRasterFileName == null) return;

            this.m_MaskingRaster = new PelbeRexRaster(maskingRasterFileName, RasterDataType.DTInteger);
            // The ids are computed from the raster assigned on the line above, so the field must
            // be set before this call.
            this.m_UniqueMaskingIds = GetSortedUniqueRasterValues();

            // A mask holding only no-data or the integer extremes yields no job ids, and therefore
            // no jobs, so it is rejected here.
            if (this.m_UniqueMaskingIds.Length == 0)
            {
                CoreShared.ThrowDataException("No unique integers found in masking raster: {0}", this.m_MaskingRaster.FileName);
            }
        }

        /// <summary>
        /// The mask is only applied inside child jobs, which are marked by the
        /// PelbeRex_SpatialMPChildJob setting. The parent never masks, because each child masks
        /// its own copy of the input.
        /// </summary>
        private PelbeRexRaster ApplyMaskIfRequired(PelbeRexRaster inputRaster)
        {
            // If we're not processing a child job, we don't need to apply the mask because the child libraries will do it
            string isChildJob = this.Library.GetSettingValue("PelbeRex_SpatialMPChildJob");
            // Any value other than exactly Yes leaves the input unchanged, so masking happens only
            // in libraries that SetupPartialLibrary marked.
            if (isChildJob != "Yes") return inputRaster;

            // With no stage assigned the input is returned untouched, and the mask is not loaded.
            if (this.Stage == null) return inputRaster;

            // If we don't have a masking raster, we don't need to apply one
            LoadMaskingRaster();
            if (this.m_MaskingRaster == null) return inputRaster;

            // If the masking raster doesn't match the input raster extents, then error
            // We don't use the spatiallly compatible function because the mp masking raster must match the input rasters
            if (this.m_MaskingRaster.Width != inputRaster.Width || this.m_MaskingRaster.Height != inputRaster.Height)
            {
                CoreShared.ThrowDataException("The masking raster dimensions are not valid: {0}", this.m_MaskingRaster.FileName);
            }

            // The id comes from the rastermaskid~N marker file that ProcessMaskingRaster wrote for
            // this job. A child library that was not created that way throws here.
            int currentMaskId = GetStoredMaskingRasterId();

            // Set all cells not belonging to the current task to the nodata value
            int length = this.m_MaskingRaster.IntCells.Length;
            // Cells are matched by index, which the width and height check above keeps aligned.
            // For a mask [2,5,2], a job id of 2 and input [7,8,9], the result is [7,no-data,9].
            // The raster is changed in place and also returned.
            for (int i = 0; i < length; i++)
            {
                if (this.m_MaskingRaster.IntCells[i] != currentMaskId)
                {
                    if (inputRaster.DataType == RasterDataType.DTInteger)
                    {
                        inputRaster.IntCells[i] = Spatial.DefaultNoDataValue;
                    }
                    else
                    {
                        inputRaster.DblCells[i] = Spatial.DefaultNoDataValue;
                    }
                }
            }

            return inputRaster;
        }

        private int[] GetSortedUniqueRasterValues()
        {
            List<int> ids = new List<int>();

            // Example, assuming the no-data value is neither 2 nor 5: cells [5,2,5,int.MinValue,2]
            // give the distinct values [5,2,MinValue]. MinValue is dropped with a single warning,
            // and after sorting the result is [2,5].
            int[] vals = this.m_MaskingRaster.IntCells.Distinct().ToArray();
            bool skippedMinMax = false;

            foreach (int id in vals)
            {
                if (id == int.MinValue || id == int.MaxValue)
                {
                    skippedMinMax = true;
                    continue;
                }
                if (id != this.m_MaskingRaster.NoDataValueInt) ids.Add(id);
            }

            if (skippedMinMax)
            {
                RecordStatus(StatusType.Warning, "The minimum/maximum integer value was ignored as a masking ID.");
            }

            int[] sorted = ids.ToArray();

            Array.Sort(sorted);

            return sorted;
        }

        private void ProcessMaskingRaster()
        {
            // Builds one split library per mask id. Position i in the returned list is paired with
            // the i-th sorted id, so Job-1 gets the smallest id.
            List<string> splitDirectories = CreateSplitFiles(this.m_UniqueMaskingIds.Length);

            for (int i = 0; i < this.m_UniqueMaskingIds.Length; i++)
            {
                // Scenario 1 is fixed both here and in GetStoredMaskingRasterId, giving a folder
                // such as Job-2.ssim.data/Scenario-1/core_SpatialMultiprocessing.
                string folder = GetJobDataFolderName(splitDirectories[i], 1, true);
                folder = Path.Combine(folder, "core_SpatialMultiprocessing");

                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                // The file itself doesn't matter, only the file name
                string filename = string.Format(CultureInfo.InvariantCulture, "{0}~{1}", "rastermaskid", this.m_UniqueMaskingIds[i]);
                // An id of 7 produces an empty file named rastermaskid~7. GetStoredMaskingRasterId
                // later splits that name on the tilde to read 7 back.
                filename = Path.Combine(folder, filename);
                File.Create(filename).Dispose();
            }
        }

        private string GetMaskingRasterFileName()
        {
            // A missing sheet, row or MaskFileName value returns null, which every caller treats
            // as no masking. Otherwise the stored name is turned into a full path by the spatial
            // helper.
            DataSheet spatialMPSheet = ResultScenario.GetDataSheet("core_SpatialMultiprocessing");

            if (spatialMPSheet == null) return null;

            DataRow r = spatialMPSheet.GetDataRow();

            if (r == null || r["MaskFileName"] == DBNull.Value) return null;

            string rasterName = Convert.ToString(r["MaskFileName"], CultureInfo.InvariantCulture);

            return Spatial.GetSpatialDataFileName(spatialMPSheet, rasterName, false);
        }

        private void CreateSameNameRaster(Dictionary<string, List<SameNameRaster>> sameNameRasters)
        {
            // The merge loops read the parent's mask cells to decide which job owns each cell, so
            // the mask must be loaded before any worker starts.
            this.LoadMaskingRaster();

            List<Thread> threads = new List<Thread>();
            ConcurrentQueue<SameNameRasterJob> Jobs = new ConcurrentQueue<SameNameRasterJob>();
            ConcurrentQueue<Exception> Exceptions = new ConcurrentQueue<Exception>();

            // Each worker takes jobs from one shared queue until the queue is empty or that worker
            // hits an exception. The configured maximum sets how many workers are created.
            int maximumThreads = this.Library.GetConfiguredMaxSpatialMultiprocessingThreads();
            string[] CompressionOptions = Spatial.GetStandardCompressionOptions(Spatial.GetGeoTiffCompressionType(this.Library));
            
            // Fill the queue with jobs
            foreach (string rasterName in sameNameRasters.Keys)
            {
                List<SameNameRaster> raster = sameNameRasters[rasterName];
                
                // A file name produced by only one job needs no merge. It stays in its job folder
                // for MergeExternalFiles to move as it is.
                if (raster.Count > 1)
                {
                    Jobs.Enqueue(new SameNameRasterJob(raster, ResultScenario));
                }
            }
            // No files to merge! We're done.
            if (Jobs.Count == 0) return;
            
            for (int i = 0; i < maximumThreads; i++)
            {
                //create the thread off of an anonymous method
                Thread t = new Thread(() =>
                {
                    SameNameRasterJob job = null;
                    // Each worker owns its two buffer managers and reuses them for every job it
                    // dequeues, so no buffer is shared between threads.
                    SharedRasterBufferManager sharedInputBufferManager = new SharedRasterBufferManager();
                    SharedRasterBufferManager sharedOutputBufferManager = new SharedRasterBufferManager();
                    // Careful to not deadlock here by catching and logging all exceptions before they reach Thread.Start
                    bool hitFatalException = false;
                    // After a failure the worker stops taking jobs, while the other workers keep
                    // draining the queue. Exceptions are caught inside the thread body so that
                    // none escapes the thread.
                    while (!hitFatalException && Jobs.TryDequeue(out job))
                    {
                        try
                        {
                            MergeSameNameJob(job, CompressionOptions, sharedInputBufferManager, sharedOutputBufferManager);
                        }
                        catch (Exception ex)
                        {
                            Exceptions.Enqueue(ex);
                            hitFatalException = true;
                        }
                    }
                });

                threads.Add(t);
            }

            foreach (Thread t in threads)
            {
                t.Start();
            }

            // Join waits for every worker, so all merges have finished or failed before the errors
            // are checked.
            foreach (Thread t in threads)
            {
                t.Join();
            }

            // Only the message of the first queued exception is reported, even when several
            // workers failed.
            if (Exceptions.Count > 0)
            {
                CoreShared.ThrowTransformerFailedException("Merge failed: {0}", Exceptions.First().Message);
            }
        }

        private void MergeSameNameJob(SameNameRasterJob job, string[] outputCompressionOptions, SharedRasterBufferManager sharedInputBufferManager, SharedRasterBufferManager sharedOutputBufferManager)
        {
            // Make an empty copy of our input raster we can copy raster values in place to
            PelbeRexRaster template = new PelbeRexRaster(job.SameNameRasters[0].FileName, job.DataType, false, 1);
            // The template is taken from the first raster in the group, and both buffers are sized
            // from its width and height. Every other raster in the group is read into that same
            // size.
            sharedInputBufferManager.Init(template.Width, template.Height);
            sharedOutputBufferManager.Init(template.Width, template.Height);

            // Integer and double rasters each get their own path. Any other data type falls
            // through to the 32-bit float path.
            if (template.DataType == RasterDataType.DTInteger)
            {
                MergeIntJob(job, template, outputCompressionOptions, sharedInputBufferManager, sharedOutputBufferManager);
            }
            else if (template.DataType == RasterDataType.DTDouble)
            {
                MergeDoubleJob(job, template, outputCompressionOptions, sharedInputBufferManager, sharedOutputBufferManager);
            }
            else
            {
                MergeSingleJob(job, template, outputCompressionOptions, sharedInputBufferManager, sharedOutputBufferManager);
            }
        }

        /// <summary>
        /// Bundles the read buffer with the template, so the read helper can fill the buffer at the
        /// template's width and height.
        /// </summary>
        struct IntMergeParam
        {
            public int[] InBuf;
            public PelbeRexRaster template;
        };

        /// <summary>
        /// Each job's raster contributes only the cells where the mask equals that job's id. Cells
        /// that match no job's id are set to -9999. The merged
        /// file is written with no-data set to -9999.
        /// </summary>
        private void MergeIntJob(SameNameRasterJob job, PelbeRexRaster template, string[] outputCompressionOptions, SharedRasterBufferManager sharedInputBufferManager, SharedRasterBufferManager sharedOutputBufferManager)
        {
            IntMergeParam p;
            
            p.template = template;
            // The input buffer is refilled for every raster in the group, while the output buffer
            // keeps the cells copied so far.
            p.InBuf = sharedInputBufferManager.GetSharedIntBuffer();

            int[] OutBuf = sharedOutputBufferManager.GetSharedIntBuffer();
            // Filling with no-data first means that a cell whose mask id matches none of the
            // group's rasters stays no-data in the output.
            for (int i = 0; i < OutBuf.Length; i++) OutBuf[i] = Spatial.DefaultNoDataValue;

            using (Driver outputRasterDriver = Gdal.GetDriverByName("GTiff"))
            {
                // Creates a one-band Int32 GeoTIFF at the job's target path with the given
                // compression options, and copies the template's geotransform and projection onto
                // it.
                using (Dataset outRaster = outputRasterDriver.Create(job.TargetFileName, p.template.Width, p.template.Height, 1, DataType.GDT_Int32, outputCompressionOptions))
                {
                    // Set spatial projection to GDAL
                    outRaster.SetGeoTransform(p.template.GeoTransform);
                    outRaster.SetProjection(p.template.Projection);

                    using (Band outBand = outRaster.GetRasterBand(1))
                    {
                        // Handle merging one raster at a time.
                        foreach (var raster in job.SameNameRasters)
                        {
                            ReadIntRasterFileIntoBuffer(raster.FileName, ref p);

                            // Example: mask [2,5,5], a raster from job id 2 holding [10,11,12] and
                            // one from job id 5 holding [20,21,22] give the output [10,21,22].
                            // Each raster contributes only its own cells, so group order matters
                            // only when two rasters share an id.
                            for (int i = 0; i < p.InBuf.Length; i++)
                            {
                                // Make sure we only use the unique data from this particular masking raster Id
                                if (this.m_MaskingRaster.IntCells[i] != raster.MaskingRasterId)
                                {
                                    continue;
                                }
                                OutBuf[i] = p.InBuf[i];
                            }
                        }
                        // No need for lock the outRaster object here because we're using a dedicated dataset
                        outBand.WriteRaster(0, 0, outBand.XSize, outBand.YSize, OutBuf, p.template.Width, p.template.Height, 0, 0);
                        // The no-data value is set on the band so that readers of the file treat
                        // the cells that were never filled as missing.
                        outBand.SetNoDataValue(Spatial.DefaultNoDataValue);
                    }
                    outRaster.FlushCache();
                }
            }
        }

        /// <summary>
        /// Same role as IntMergeParam, for 64-bit float buffers.
        /// </summary>
        struct DoubleMergeParam
        {
            public double[] InBuf;
            public PelbeRexRaster template;
        };

        private void MergeDoubleJob(SameNameRasterJob job, PelbeRexRaster template, string[] outputCompressionOptions, SharedRasterBufferManager sharedInputBufferManager, SharedRasterBufferManager sharedOutputBufferManager)
        {
            DoubleMergeParam p;

            p.template = template;
            p.InBuf = sharedInputBufferManager.GetSharedDoubleBuffer();

            double[] OutBuf = sharedOutputBufferManager.GetSharedDoubleBuffer();
            // Same steps as MergeIntJob, with a double buffer and a Float64 output band. The
            // default no-data value is widened to double for the fill.
            for (int i = 0; i < OutBuf.Length; i++) OutBuf[i] = Spatial.DefaultNoDataValue;

            using (Driver outputRasterDriver = Gdal.GetDriverByName("GTiff"))
            {
                using (Dataset outRaster = outputRasterDriver.Create(job.TargetFileName, p.template.Width, p.template.Height, 1, DataType.GDT_Float64, outputCompressionOptions))
                {
                    // Set spatial projection to GDAL
                    outRaster.SetGeoTransform(p.template.GeoTransform);
                    outRaster.SetProjection(p.template.Projection);

                    using (Band outBand = outRaster.GetRasterBand(1))
                    {
                        // Handle merging one raster at a time.
                        foreach (var raster in job.SameNameRasters)
                        {
                            ReadDoubleRasterFileIntoBuffer(raster.FileName, ref p);

                            for (int i = 0; i < p.InBuf.Length; i++)
                            {
                                // Make sure we only use the unique data from this particular masking raster Id
                                if (this.m_MaskingRaster.IntCells[i] != raster.MaskingRasterId)
                                {
                                    continue;
                                }
                                
                                OutBuf[i] = p.InBuf[i];
                            }
                        }
                        // No need for lock the outRaster object here because we're using a dedicated dataset
                        outBand.WriteRaster(0, 0, outBand.XSize, outBand.YSize, OutBuf, p.template.Width, p.template.Height, 0, 0);
                        outBand.SetNoDataValue(Spatial.DefaultNoDataValue);
                    }
                    outRaster.FlushCache();
                }
            }
        }

        /// <summary>
        /// Same role as IntMergeParam, for 32-bit float buffers.
        /// </summary>
        struct SingleMergeParam
        {
            public float[] InBuf;
            public PelbeRexRaster template;
        };

        private void MergeSingleJob(SameNameRasterJob job, PelbeRexRaster template, string[] outputCompressionOptions, SharedRasterBufferManager sharedInputBufferManager, SharedRasterBufferManager sharedOutputBufferManager)
        {
            SingleMergeParam p;

            p.template = template;
            p.InBuf = sharedInputBufferManager.GetSharedFloatBuffer();

            float[] OutBuf = sharedOutputBufferManager.GetSharedFloatBuffer();
            // Used for every raster type that is neither integer nor double, so all such values
            // are written as Float32 cells.
            for (int i = 0; i < OutBuf.Length; i++) OutBuf[i] = Spatial.DefaultNoDataValue;

            using (Driver outputRasterDriver = Gdal.GetDriverByName("GTiff"))
            {
                using (Dataset outRaster = outputRasterDriver.Create(job.TargetFileName, p.template.Width, p.template.Height, 1, DataType.GDT_Float32, outputCompressionOptions))
                {
                    // Set spatial projection to GDAL
                    outRaster.SetGeoTransform(p.template.GeoTransform);
                    outRaster.SetProjection(p.template.Projection);

                    using (Band outBand = outRaster.GetRasterBand(1))
                    {
                        // Handle merging one raster at a time.
                        foreach (var raster in job.SameNameRasters)
                        {
                            ReadSingleRasterFileIntoBuffer(raster.FileName, ref p);

                            for (int i = 0; i < p.InBuf.Length; i++)
                            {
                                // Make sure we only use the unique data from this particular masking raster Id
                                if (this.m_MaskingRaster.IntCells[i] != raster.MaskingRasterId)
                                {
                                    continue;
                                }
                                OutBuf[i] = p.InBuf[i];
                            }
                        }
                        // No need for lock the outRaster object here because we're using a dedicated dataset
                        outBand.WriteRaster(0, 0, outBand.XSize, outBand.YSize, OutBuf, p.template.Width, p.template.Height, 0, 0);
                        outBand.SetNoDataValue(Spatial.DefaultNoDataValue);
                    }
                    outRaster.FlushCache();
                }
            }
        }

        /// <summary>
        /// Reads band 1 over its full extent into the buffer at the template's width and height.
        /// GDAL resamples when the file's size differs, so each input is forced onto the template's
        /// grid and the cell indexes line up with the mask.
        /// </summary>
        private static void ReadIntRasterFileIntoBuffer(string fileName, ref IntMergeParam p)
        {
            using (Dataset dataset = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = dataset.GetRasterBand(1))
                {
                    // Read the full image into the pre-allocated buffer
                    band.ReadRaster(0, 0, band.XSize, band.YSize, p.InBuf, p.template.Width, p.template.Height, 0, 0);
                }
            }
        }

        /// <summary>
        /// Double counterpart of ReadIntRasterFileIntoBuffer; it fills the shared double buffer at
        /// the template's size.
        /// </summary>
        private static void ReadDoubleRasterFileIntoBuffer(string fileName, ref DoubleMergeParam p)
        {
            using (Dataset dataset = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = dataset.GetRasterBand(1))
                {
                    // Read the full image into the pre-allocated buffer
                    band.ReadRaster(0, 0, band.XSize, band.YSize, p.InBuf, p.template.Width, p.template.Height, 0, 0);
                }
            }
        }

        /// <summary>
        /// Float counterpart of ReadIntRasterFileIntoBuffer; it fills the shared float buffer at
        /// the template's size.
        /// </summary>
        private static void ReadSingleRasterFileIntoBuffer(string fileName, ref SingleMergeParam p)
        {
            using (Dataset dataset = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                using (Band band = dataset.GetRasterBand(1))
                {
                    // Read the full image into the pre-allocated buffer
                    band.ReadRaster(0, 0, band.XSize, band.YSize, p.InBuf, p.template.Width, p.template.Height, 0, 0);
                }
            }
        }

        /// <summary>
        /// Collapses the rows that each job wrote for the result scenario. With a sum column, rows
        /// equal in all other non-key columns become one row holding the total. Without one, exact
        /// duplicates are dropped.
        /// </summary>
        private void SumColumns(DataStore store, DataSheet dataSheet)
        {
            string sumColumnName = GetSumColumnName(dataSheet);
            string selectColumns = CreateSelectColumnList(dataSheet, sumColumnName);

            if (sumColumnName == null)
            {
                InsertDistinctValuesWithoutSums(store, dataSheet.Name, selectColumns);
            }
            else
            {
                InsertSumValues(store, dataSheet.Name, selectColumns, sumColumnName);
            }
        }

        /// <summary>
        /// Removes each job's copy for every name that CreateSameNameRaster merged. Names produced
        /// by a single job are skipped, so those files stay in place for MergeExternalFiles.
        /// </summary>
        internal void DeleteSameNameRastersFromSource(Dictionary<string, List<SameNameRaster>> sameNameRasters)
        {
            foreach (string rasterName in sameNameRasters.Keys)
            {
                List<SameNameRaster> rasters = sameNameRasters[rasterName];
                // We only deleted rasters that we have actually merged
                if (rasters.Count > 1)
                {
                    foreach(SameNameRaster raster in rasters)
                    {
                        // Clear a read-only attribute so that the file can be deleted
                        File.SetAttributes(raster.FileName, FileAttributes.Normal);
                        File.Delete(raster.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Starts with ScenarioId, then adds every non-key column except the sum column, in column
        /// order. Columns A, B and a sum column Amount give ScenarioId,A,B once the trailing comma
        /// is trimmed.
        /// </summary>
        private static string CreateSelectColumnList(DataSheet dataSheet, string sumColumnName)
        {
            StringBuilder sc = new StringBuilder();
            sc.AppendFormat(CultureInfo.InvariantCulture, "{0},", "ScenarioId");
            foreach (DataSheetColumn col in dataSheet.Columns)
            {
                if (col.Name != sumColumnName && !col.IsPrimaryKey)
                {
                    sc.AppendFormat(CultureInfo.InvariantCulture, "{0},", col.Name);
                }
            }
            return sc.ToString().TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Rewrites only the result scenario's rows, using a temporary table named TEMP_TABLE that
        /// must not already exist. The statements run in this order so that the distinct copy is
        /// taken before the rows are deleted.
        /// </summary>
        private void InsertDistinctValuesWithoutSums(DataStore store, string tableName, string selectColumns)
        {
            string sql = string.Format(CultureInfo.InvariantCulture, "CREATE TABLE TEMP_TABLE AS SELECT DISTINCT {0} FROM [{1}] WHERE ScenarioId={2}", selectColumns, tableName, this.ResultScenario.Id);
            store.ExecuteNonQuery(sql);

            sql = string.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}] WHERE ScenarioId={1}", tableName, this.ResultScenario.Id);
            store.ExecuteNonQuery(sql);

            sql = string.Format(CultureInfo.InvariantCulture, "INSERT INTO [{0}]({1}) SELECT {2} FROM TEMP_TABLE", tableName, selectColumns, selectColumns);
            store.ExecuteNonQuery(sql);

            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
        }

        private void InsertSumValues(DataStore store, string tableName, string selectColumns, string sumColumnName)
        {
            // Example with the select list ScenarioId,Iteration and sum column Amount: rows
            // (9,1,3) and (9,1,4) from two jobs become one row (9,1,7). The grouped copy is taken
            // before the delete, and key columns are left for the database to fill on insert.
            string sql = string.Format(CultureInfo.InvariantCulture, "CREATE TABLE TEMP_TABLE AS SELECT {0}, SUM({1}) AS {2} FROM [{3}] WHERE ScenarioId={4} GROUP BY {5}", selectColumns, sumColumnName, sumColumnName, tableName, this.ResultScenario.Id, selectColumns);
            store.ExecuteNonQuery(sql);

            sql = string.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}] WHERE ScenarioId={1}", tableName, this.ResultScenario.Id);
            store.ExecuteNonQuery(sql);

            sql = string.Format(CultureInfo.InvariantCulture, "INSERT INTO {0}({1},{2}) SELECT {3},{4} FROM TEMP_TABLE", tableName, selectColumns, sumColumnName, selectColumns, sumColumnName);
            store.ExecuteNonQuery(sql);

            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
        }

        /// <summary>
        /// Groups the .tif outputs of all child jobs by file name, because each job writes its own
        /// part of an output raster under the same name. Each entry records the file path, the
        /// datasheet name and that job's mask id.
        /// </summary>
        private Dictionary<string, List<SameNameRaster>> CreateGlobalSameNameRastersList(List<Library> libraries)
        {
            Dictionary<string, List<SameNameRaster>> rasterList =new Dictionary<string, List<SameNameRaster>>();

            for (int i = 0; i < libraries.Count; i++)
            {
                try
                {
                    Library childLibrary = libraries[i];

                    using (DataStore store = childLibrary.CreateDataStore())
                    {
                        int scenarioId = GetMergeScenarioId(store);
                        DataSheetCollection dataSheets = GetDataSheetsForMerge();
                        // The folder is <child library>.data/Scenario-<id>, where the id is the
                        // child's latest successful scenario.
                        string jobDataFolder = GetJobDataFolderName(store.DataStoreConnection.ConnectionString, scenarioId, false);
                        
                        // This gets the job's masking raster. Every job has one so we can retrieve it from any library
                        int maskingRaster = GetStoredMaskingRasterId(childLibrary.Connection.ConnectionString);

                        foreach (DataSheet dataSheet in dataSheets)
                        {
                            // Only datasheets flagged for spatial multiprocessing in the
                            // transformer metadata are scanned.
                            if (ShouldSumColumns(dataSheet))
                            {
                                string dataSheetResultFolder = Path.Combine(jobDataFolder, dataSheet.Name);

                                if (Directory.Exists(dataSheetResultFolder))
                                {
                                    string[] childJobResults = Directory.GetFiles(dataSheetResultFolder);

                                    foreach (string rasterName in childJobResults)
                                    {
                                        string fileName = Path.GetFileName(rasterName);

                                        // The name is lowered before the test, so files ending in
                                        // .TIF are included too.
                                        if (!fileName.ToLower().EndsWith(".tif")) continue;

                                        if (!rasterList.ContainsKey(fileName))
                                            rasterList.Add(fileName, new List<SameNameRaster>());

                                        SameNameRaster sameNameRaster = new SameNameRaster(rasterName, dataSheet.Name, maskingRaster);
                                        rasterList[fileName].Add(sameNameRaster);
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {

                    // A failing child is logged with its position in the connected list plus one,
                    // then skipped, so the remaining children are still grouped. The text carries
                    // a [Warning] marker but is recorded as a plain status entry.
                    string message = String.Format("{0}Failed to get same name rasters from Job-{1}: {2}", "[Warning]",i+1, e.Message);
                    ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                    ResultScenario.RecordStatus(StatusType.Status, message);
                }
            }
            return rasterList;
        }

        /// <summary>
        /// True only when the metadata has an entry for this datasheet name with its spatial
        /// multiprocessing flag set. A datasheet with no entry gives false.
        /// </summary>
        private bool ShouldSumColumns(DataSheet dataSheet)
        {
            foreach (PipelineDataSheetMetaData md in MetaData.PipelineDataSheetMetaData)
            {
                if (dataSheet.Name == md.DataSheetName && md.SpatialMultiProcessing)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null means there is no sum column. A name that is not a column of the sheet throws, so a
        /// bad attribute is caught before any SQL is built.
        /// </summary>
        private string GetSumColumnName(DataSheet dataSheet)
        {
            string property = GetSumColumnNamesProperty(dataSheet.MetaData.Properties);
                
            if (property != null && !dataSheet.Columns.Contains(property))
            {
                CoreShared.ThrowDataException("The '{0}' attribute specifies a column that does not belong to the datasheet.", "sumColumnNames");
            }
            return property;
        }

        /// <summary>
        /// An absent attribute gives null. A blank value, or several names separated by |, throws,
        /// so at most one column name is ever returned.
        /// </summary>
        private static string GetSumColumnNamesProperty(MetaDataPropertyCollection properties)
        {
            if (!properties.Contains("sumColumnNames")) return null;

            string property = properties["sumColumnNames"].Value;

            if (string.IsNullOrWhiteSpace(property))
            {
                CoreShared.ThrowDataException("The '{0}' attribute is not valid.", "sumColumnNames");
            }

            if (property.Contains("|"))
            {
                CoreShared.ThrowDataException("Multiple columns are not supported for the '{0}' attribute at this time.", "sumColumnNames");
            }

            return property;
        }

        /// <summary>
        /// Reads the id for the library this transformer runs in, so it only succeeds inside a
        /// child job library.
        /// </summary>
        private int GetStoredMaskingRasterId()
        {
            return GetStoredMaskingRasterId(this.Library.Connection.ConnectionString);
        }

        /// <summary>
        /// Looks in &lt;library&gt;.data/Scenario-1/core_SpatialMultiprocessing for exactly one
        /// rastermaskid file. A name of rastermaskid~7 splits into two parts and returns 7. No
        /// file, several files, a name without exactly one tilde, or a non-integer suffix all
        /// throw.
        /// </summary>
        private static int GetStoredMaskingRasterId(string libPath)
        {
            string configDir = GetJobDataFolderName(libPath, 1, false);
            
            configDir = Path.Combine(configDir, "core_SpatialMultiprocessing");

            string[] fileWithScenarioId = Directory.GetFiles(configDir, "rastermaskid*.*");

            if (fileWithScenarioId.Length == 0) CoreShared.ThrowDataException("The raster mask Id file as not found in: {0}", configDir);
            if (fileWithScenarioId.Length > 1) CoreShared.ThrowDataException("Multiple raster mask Id files found in: {0}", configDir);

            string sid = Path.GetFileName(fileWithScenarioId[0]);
            string[] splitId = sid.Split('~');

            if (splitId.Length != 2) CoreShared.ThrowDataException("The raster mask Id file is not valid: {0}", sid);

            int id;
            if (!Int32.TryParse(splitId[1], out id)) CoreShared.ThrowDataException("The raster mask Id file is not valid: {0}", sid);

            return id;
        }

        #endregion

        #region Properties (Internal)

        internal PipelineStage Stage
        {
            get { return m_Stage; }
            set { m_Stage = value; }
        }

        internal List<ParallelTask> Tasks
        {
            get { return m_Tasks; }
        }

        internal System.Diagnostics.Process ExternalProcess
        {
            get { return m_ExternalProcess; }
            set { m_ExternalProcess = value; }
        }

        internal TaskStatus Status
        {
            get { return m_Status; }
            // Setting the status also pushes it to the stage, so Stage must be assigned first.
            set { m_Status = value; Stage.Status = value; }
        }

        internal int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        internal TransformerMetaData MetaData
        {
            get { return m_MetaData; }
        }

        internal DataSheetMonitorCollection DataSheetMonitors
        {
            get { return m_DataSheetMonitors; }
        }

        #endregion

        #region Properties (Public)

        /// <summary>
        /// Gets whether this instance has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return m_Disposed; }
        }

        /// <summary>
        /// Gets the name
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            private set { m_Name = value; }
        }

        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        /// <summary>
        /// Gets the session
        /// </summary>
        public Session Session
        {
            get { return m_Session; }
        }

        /// <summary>
        /// Gets the library
        /// </summary>
        public Library Library
        {
            get { return m_Library; }
        }

        /// <summary>
        /// Gets the project
        /// </summary>
        public Project Project
        {
            get { return m_Project; }
        }

        /// <summary>
        /// Gets the scenario
        /// </summary>
        public Scenario Scenario
        {
            get { return m_Scenario; }
        }

        /// <summary>
        /// Gets the result scenario
        /// </summary>
        public Scenario ResultScenario
        {
            get { return m_ResultScenario; }
            private set { m_ResultScenario = value; }
        }

        /// <summary>
        /// Gets the location of the package that owns this transformer
        /// </summary>
        public string PackageLocation
        {
            get { return m_MetaData.Package.Location; }
        }

        /// <summary>
        /// Gets or sets the folder for the parallel jobs
        /// </summary>
        public string JobFolderName
        {
            get
            {
                // Built on first read as the result scenario's multiprocessing folder plus t<Id>,
                // for example .../t3 for an Id of 3, and cached from then on.
                if (m_JobFolderName == null)
                {
                    string mpDirectory = this.Library.GetMPDirectoryName(ResultScenario);
                    m_JobFolderName = Path.Combine(mpDirectory, string.Format("t{0}", Id));
                }

                return m_JobFolderName;
            }
            set { m_JobFolderName = value; }
        }

        /// <summary>
        /// Gets the file name of the partial library
        /// </summary>
        public string PartialLibraryName
        {
            get
            {
                if (m_PartialLibraryName == null)
                {
                    // Derived from JobFolderName at first use and cached, so it keeps pointing
                    // into the job folder that was current at that moment.
                    m_PartialLibraryName = Path.Combine(JobFolderName, "Partial.ssim");
                }

                return m_PartialLibraryName;
            }
        }

        /// <summary>
        /// Gets or sets the Id of the scenario in the partial library
        /// </summary>
        public int? PartialScenarioId
        {
            get { return m_PartialScenarioId; }
            set { m_PartialScenarioId = value; }
        }

        #endregion

        #region Methods (Internal) - split/merge related

        /// <summary>
        /// Collects the result scenario's Output and Both pipeline sheets. A sheet named in the
        /// metadata but missing from the scenario throws.
        /// </summary>
        internal DataSheetCollection GetDataSheetsForMerge()
        {
            DataSheetCollection dataSheets = new DataSheetCollection();

            foreach (PipelineDataSheetMetaData op in MetaData.PipelineDataSheetMetaData)
            {
                if (op.DataSheetType == PipelineDataSheetType.Output || op.DataSheetType == PipelineDataSheetType.Both)
                {
                    DataSheet sheet = ResultScenario.GetDataSheet(op.DataSheetName);
                    if (sheet == null) CoreShared.ThrowPackageException("Cannot merge scenario: the  pipeline datasheet for transformer '{0}' was not found: {1}", Name, op.DataSheetName);
                    dataSheets.Add(sheet);
                }
            }

            return dataSheets;
        }

        internal void MergeRunLogs()
        {
            // Copies each child's run log into the result scenario within one transaction, and
            // raises the run status from what the logs contain. ConnectToChildLibraries throws
            // when no child loads.
            List<Library> libraries = ConnectToChildLibraries();

            using (PelbeRexTransactionScope trans = Session.CreateTransactionScope())
            {
                using (DataStore store = ResultScenario.Library.CreateDataStore())
                {
                    for (int i = 0; i < libraries.Count; i++)
                    {
                        Library childLibrary = libraries[i];

                        try
                        {
                            using (DataStore childStore = childLibrary.CreateDataStore())
                            {
                                int? scenarioId = GetRunLogScenarioId(childStore);

                                if (!scenarioId.HasValue) continue;

                                Scenario childScenario = GetMergeScenario(childLibrary, scenarioId.Value);

                                // Only the last child gets a closing newline, and only when there
                                // is more than one child. With three children it is added after
                                // the third log.
                                bool newlineAfter = libraries.Count > 1 && i == libraries.Count - 1;

                                MergeRunLog(childStore, store, childScenario.Id, ResultScenario, newlineAfter);

                                if (ResultScenario.RunLog != null)
                                {
                                    // Warning is checked first, so it is never replaced by
                                    // Information. This method only ever sets Warning or
                                    // Information, never a lower status.
                                    if (ResultScenario.RunLog.Contains("[Warning]"))
                                    {
                                        ResultScenario.RunStatus = RunStatus.Warning;
                                    }
                                    else if (ResultScenario.RunLog.Contains("[Information]"))
                                    {
                                        ResultScenario.RunStatus = RunStatus.Information;
                                    }
                                }
                                else
                                {
                                    // The log is checked after each child. If nothing has been
                                    // recorded yet, this placeholder is written and the status
                                    // becomes Warning.
                                    ResultScenario.RunLog = "No run log data found.";
                                    ResultScenario.RunStatus = RunStatus.Warning;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing child is logged as a warning and the loop moves on, so one
                            // bad library does not stop the other logs from being merged.
                            RecordMergeFailedToChildLibraryStatement(childLibrary, e);
                        }
                    }
                }
                trans.Complete();
            }
        }

        internal List<Library> MergeTabularData()
        {
            // Merges every child's tabular output into the result scenario. It returns the
            // connected children so that Merge can reuse them for rasters and files.
            List<Library> libraries = ConnectToChildLibraries();

            // Throws if Jobs.xml is missing or lists a library file that does not exist.
            SplitConfigurationFile(); // just to validate

            // Decided before any copying, from whether the result scenario names a masking raster
            // file.
            bool shouldSumColumns = GetMaskingRasterFileName() != null;

            DataSheetCollection dataSheets = GetDataSheetsForMerge();

            using (PelbeRexTransactionScope outerTrans = Session.CreateTransactionScope())
            {
                using (DataStore store = ResultScenario.Library.CreateDataStore())
                {
                    foreach (DataSheet mergeDataSheet in dataSheets)
                    {
                        PipelineDataSheetType type = MetaData.PipelineDataSheetMetaData[mergeDataSheet.Name].DataSheetType;
                        bool isSingleRow = type == PipelineDataSheetType.Output && mergeDataSheet.IsSingleRow;

                        // Both sheets and single-row Output sheets are purged before any child is
                        // copied. Other Output sheets keep their existing rows and receive the
                        // child rows as well.
                        if (type == PipelineDataSheetType.Both || isSingleRow)
                        {
                            mergeDataSheet.Purge(store);
                        }
                    }
                }
                outerTrans.Complete();
            }

            // mergeCount advances even when a child fails. Single-row sheets are therefore copied
            // only from the first child in the list, whether or not that copy succeeds.
            int mergeCount = 0;

            foreach (Library childLibrary in libraries)
            {
                try
                {
                    using (DataStore resultStore = ResultScenario.Library.CreateDataStore())
                    {
                        using (DataStore childStore = childLibrary.CreateDataStore())
                        {
                            int scenarioId = GetMergeScenarioId(childStore);
                            Scenario childScenario = GetMergeScenario(childLibrary, scenarioId);

                            // The last argument is true only for the first child, which is what
                            // lets that child's single-row sheets through.
                            MergeData(childStore, resultStore, childScenario, ResultScenario, dataSheets, mergeCount == 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RecordMergeFailedToChildLibraryStatement(childLibrary, ex);
                }
                mergeCount++;
            }

            // Runs only after every child has been copied, so the sums and deduplication cover the
            // rows of all jobs.
            if (shouldSumColumns)
            {
                // merge the outputs
                using (PelbeRexTransactionScope outerTrans = Session.CreateTransactionScope())
                {
                    using (DataStore store = ResultScenario.Library.CreateDataStore())
                    {
                        foreach (DataSheet dataSheet in dataSheets)
                        {
                            if (ShouldSumColumns(dataSheet))
                            {
                                SumColumns(store, dataSheet);
                            }
                        }
                    }
                    outerTrans.Complete();
                }
            }

            return libraries;
        }

        internal void MergeExternalFiles(List<Library> libraries)
        {
            // Moves each child's output files into the result scenario's data folder, datasheet by
            // datasheet. Files ending in .ref are skipped. When a file name already exists in the
            // target, the first file moved is kept and later ones stay in their child folder.
            string targetDir = ResultScenario.Library.GetFolderName(LibraryFolderType.Data, ResultScenario, false);
            DataSheetCollection dataSheets = GetDataSheetsForMerge();
            for (int i = 0; i < libraries.Count; i++)
            {
                Library childLibrary = libraries[i];

                try
                {
                    using (DataStore store = childLibrary.CreateDataStore())
                    {
                        int scenarioId = GetMergeScenarioId(store);
                        string jobDataFolder = GetJobDataFolderName(store.DataStoreConnection.ConnectionString, scenarioId, false);

                        foreach (DataSheet dataSheet in dataSheets)
                        {
                            string dataSheetResultFolder = Path.Combine(jobDataFolder, dataSheet.Name);
                            string dataSheetTargetFolder = Path.Combine(targetDir, dataSheet.Name);

                            if (Directory.Exists(dataSheetResultFolder))
                            {
                                if (!Directory.Exists(dataSheetTargetFolder)) Directory.CreateDirectory(dataSheetTargetFolder);

                                string[] childJobResults = Directory.GetFiles(dataSheetResultFolder);

                                foreach (string source in childJobResults)
                                {
                                    if (!source.ToLower().EndsWith(".ref"))
                                    {
                                        string destination = Path.Combine(dataSheetTargetFolder, Path.GetFileName(source));

                                        //If there are duplicate then ignore it
                                        if (!File.Exists(destination))
                                        {
                                            File.Move(source, destination);
                                        }
                                    }
                                }

                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    RecordMergeFailedToChildLibraryStatement(childLibrary, ex);
                }
            }
        }

        private void MergeData(DataStore sourceStore, DataStore targetStore, Scenario scenario, Scenario targetScenario, DataSheetCollection sheets, bool hasLibraryBeenMerged)
        {
            // Attaches the child database to the result store under a unique alias, copies each
            // sheet's rows for the child scenario, and detaches in finally so the alias is
            // released even when a copy throws. Multi-row sheets are always copied; single-row
            // sheets only when the last argument is true.
            string sourceConnectionString = sourceStore.DataStoreConnection.ConnectionString;
            string sourceAttachedAlias = AttachLibrary(targetStore, sourceConnectionString);

            try
            {
                foreach (DataSheet sheet in sheets)
                {
                    sheet.ResetData();
                    if (!sheet.IsSingleRow || hasLibraryBeenMerged)
                    {
                        CopyRow(sourceAttachedAlias, scenario.Id, targetStore, sheet);
                    }
                }
            }
            finally
            {
                DetachLibrary(targetStore, sourceAttachedAlias);
            }
        }

        private static void MergeRunLog(DataStore sourceStore, DataStore targetStore, int scenarioId, Scenario targetScenario, bool addNewline)
        {
            // Reads the child scenario's RunLog and skips a scenario whose RunStatus is None.
            // Exactly one row with a non-null log must come back, otherwise nothing is recorded.
            string sql = string.Format("SELECT RunLog FROM [{0}] WHERE RunStatus <> {1} AND ScenarioId={2}", "core_Scenario", Convert.ToInt32(RunStatus.None), scenarioId);
            DataTable table = sourceStore.CreateDataTableFromQuery(sql, "RunLog");

            if (table.Rows.Count == 1 && table.Rows[0]["RunLog"] != DBNull.Value)
            {
                string log = Convert.ToString(table.Rows[0]["RunLog"]);
                DataRow sf = targetScenario.Library.DataFeeds.GetDataSheet("core_SysFolder").GetDataRow(targetStore);
                // When the result library's core_SysFolder row sets a temp folder, the full child
                // path is shown; otherwise only the file name, such as Job-2.ssim, is shown.
                bool usesTempFolder = sf != null && sf["TempFolderName"] != DBNull.Value;
                string sourceName = sourceStore.DataStoreConnection.ConnectionString;
                if (!usesTempFolder) sourceName = Path.GetFileName(sourceName);

                targetScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                targetScenario.RecordStatus(StatusType.Status, sourceName);
                targetScenario.RecordStatus(StatusType.Status, log);
                if (addNewline) targetScenario.RecordStatus(StatusType.Status, Environment.NewLine);
            }
        }

        #endregion

        #region Methods (Private)

        /// <summary>
        /// Returns the highest scenario id whose run ended in success, warning or information. With
        /// scenario 1 Success, 4 Failure and 6 Warning the result is 6. When no scenario qualifies
        /// it throws.
        /// </summary>
        private static int GetSuccessfulScenarioId(DataStore store)
        {
            int statusCode = Convert.ToInt32(RunStatus.Success);
            int statusCodeWarn = Convert.ToInt32(RunStatus.Warning);
            int statusCodeInfo = Convert.ToInt32(RunStatus.Information);

            string sql = string.Format("SELECT ScenarioId FROM [{0}] WHERE (RunStatus={1} OR RunStatus={2} OR RunStatus={3}) ORDER BY ScenarioId", "core_Scenario", statusCode, statusCodeWarn, statusCodeInfo);

            int? id = GetNonNullScenarioId(store, sql);

            if (id == null)
            {
                CoreShared.ThrowArgumentException("No merge-able scenarios found: {0}", store.DataStoreConnection.ConnectionString);
            }
            return id.Value;
        }

        /// <summary>
        /// Like GetSuccessfulScenarioId, but failed runs also count, so a failed job's log is still
        /// merged, and it returns null instead of throwing. Adding a scenario 7 with Failure to
        /// that example gives 7.
        /// </summary>
        private static int? GetRunLogScenarioId(DataStore store)
        {
            int statusCode = Convert.ToInt32(RunStatus.Success);
            int statusCodeWarn = Convert.ToInt32(RunStatus.Warning);
            int statusCodeInfo = Convert.ToInt32(RunStatus.Information);
            int statusCodeFailure = Convert.ToInt32(RunStatus.Failure);

            string sql = string.Format("SELECT ScenarioId FROM [{0}] WHERE (RunStatus={1} OR RunStatus={2} OR RunStatus={3} OR RunStatus={4}) ORDER BY ScenarioId", "core_Scenario", statusCode, statusCodeWarn, statusCodeInfo, statusCodeFailure);

            return GetNonNullScenarioId(store, sql);
        }

        /// <summary>
        /// The queries sort ScenarioId in ascending order, so the last row holds the largest id. No
        /// rows give null.
        /// </summary>
        private static int? GetNonNullScenarioId(DataStore store, string querySql)
        {
            DataTable table = store.CreateDataTableFromQuery(querySql, "Merge");

            if (table.Rows.Count == 0)
            {
                return null;
            }
            return Convert.ToInt32(table.Rows[table.Rows.Count - 1]["ScenarioId"]);
        }

        /// <summary>
        /// Opens every library listed in Jobs.xml through SQLite, using each file's full path. A
        /// library whose status is not OK is logged as a warning and left out. If none remain it
        /// throws, naming the Jobs.xml path.
        /// </summary>
        private List<Library> ConnectToChildLibraries()
        {
            List<Library> libraries = new List<Library>();

            foreach (ParallelJob job in SplitConfigurationFile().Jobs)
            {
                DataStoreConnection conn = new DataStoreConnection("SQLite", Path.GetFullPath(job.Library));

                // The store is only needed for Open and is disposed right after; later steps
                // create their own stores from each library.
                using (DataStore store = Session.CreateDataStore(conn))
                {
                    Library library = PelbeRex.Core.Library.Open(conn, store, this.Session);

                    if (library.Status != LibraryStatus.OK)
                    {
                        string message = string.Format("Child library {0} failed to load: Status: {1} - {2}", job.Library, library.Status, library.StatusMessage);
                        ResultScenario.RecordStatus(StatusType.Warning, message);
                        continue;
                    }
                    libraries.Add(library);
                }
            }

            if (libraries.Count == 0)
            {
                string cfgDir = Path.Combine(JobFolderName, "Jobs.xml");
                CoreShared.ThrowArgumentException("No valid child libraries were found to merge: {0}", cfgDir);
            }

            return libraries;
        }

        private void RecordMergeFailedToChildLibraryStatement(Library library, Exception e)
        {
            // Records a blank line and then the child's connection string with the exception
            // message, both as warnings, so the run status reflects the failure.
            string message = string.Format("Failed to merge child library: {0}{1}{2}", library.Connection.ConnectionString, Environment.NewLine, e.Message);
            ResultScenario.RecordStatus(StatusType.Warning, Environment.NewLine);
            ResultScenario.RecordStatus(StatusType.Warning, message);
        }

        private static Scenario GetMergeScenario(Library library, int id)
        {
            // Throws when the id is not among the child library's scenarios.
            if (!library.Scenarios.Contains(id))
            {
                CoreShared.ThrowArgumentException(string.Format("Merge scenario not found in child library: {0} - {1}", library.Connection.ConnectionString, id));
            }
            return library.Scenarios[id];
        }

        private static string AttachLibrary(DataStore store, string fileName)
        {
            // The alias is src_ followed by 32 hex digits, so repeated attaches on one connection
            // do not collide. Single quotes in the path are doubled below to keep the SQL string
            // literal valid. DetachLibrary must be called on the same store.
            string alias = "src_" + Guid.NewGuid().ToString("N");

            using (DbCommand cmd = store.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = store.DatabaseConnection;
                cmd.CommandText = string.Format(CultureInfo.InvariantCulture, "ATTACH DATABASE '{0}' AS {1}", fileName.Replace("'", "''"), alias);
                cmd.ExecuteNonQuery();
            }

            return alias;
        }

        private static void DetachLibrary(DataStore store, string alias)
        {
            using (DbCommand cmd = store.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = store.DatabaseConnection;
                cmd.CommandText = string.Format(CultureInfo.InvariantCulture, "DETACH DATABASE {0}", alias);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies every row of one scenario from the attached source table into main. Key columns
        /// are skipped so the target assigns new keys, and the target sheet's scenario id replaces
        /// the source's. For columns A and B, target 12 and source 3 this runs INSERT INTO
        /// main.[sheet]([ScenarioId],A,B) SELECT 12,A,B FROM alias.[sheet] WHERE [ScenarioId]=3.
        /// </summary>
        private static void CopyRow(string sourceAlias, int sourceScenarioId, DataStore targetStore, DataSheet targetSheet)
        {
            DataSheetColumnCollection columns = new DataSheetColumnCollection();

            foreach (DataSheetColumn col in targetSheet.Columns)
            {
                if (!col.IsPrimaryKey) columns.Add(col);
            }

            string columnList = CoreShared.CreateCommaSeparatedColumnList(columns);
            int targetScenarioId = targetSheet.Scenario.Id;
            string insertColumns;
            string selectColumns;

            // A sheet with only key columns still gets one ScenarioId-only row for each source
            // row.
            if (string.IsNullOrEmpty(columnList))
            {
                insertColumns = "[ScenarioId]";
                selectColumns = targetScenarioId.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                insertColumns = string.Format(CultureInfo.InvariantCulture, "[ScenarioId],{0}", columnList);
                selectColumns = string.Format(CultureInfo.InvariantCulture, "{0},{1}", targetScenarioId, columnList);
            }

            using (DbCommand cmd = targetStore.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = targetStore.DatabaseConnection;
                cmd.CommandText = string.Format(CultureInfo.InvariantCulture, "INSERT INTO main.[{0}]({1}) SELECT {2} FROM {3}.[{0}] WHERE [ScenarioId]={4}", targetSheet.Name, insertColumns, selectColumns, sourceAlias, sourceScenarioId);
                cmd.ExecuteNonQuery();
            }
        }

        private void CopyRow(string sourceAlias, DataStore sourceStore, DataSheet source, DataStore targetStore, DataSheet destination)
        {
            // Copies a parent sheet into the partial library or, when the sheet allows parent
            // references, writes a library reference file instead of copying rows. A source sheet
            // with no data is skipped entirely.
            if (!source.HasData(sourceStore)) return;

            bool allowParentRef = false;

            if (MetaData.PipelineDataSheetMetaData.Contains(source.Name))
            {
                allowParentRef = MetaData.PipelineDataSheetMetaData[source.Name].AllowParentRef;
            }

            // Rows are copied outright when external files are being copied, for single-row
            // sheets, for core_Pipeline, and whenever parent references are not allowed. A sheet
            // missing from the pipeline metadata counts as not allowing them.
            if (ShouldCopyExternalFiles() || source.IsSingleRow || source.Name == "core_Pipeline" || !allowParentRef)
            {
                // ResultScenario.Id is the source scenario here because the source store belongs
                // to the parent library, which holds the result scenario.
                CopyRow(sourceAlias, ResultScenario.Id, targetStore, destination);
                return;
            }

            // Reference the parent library instead of copying the rows
            string refFileName = CoreShared.CreateExternalDataReferenceFileName(destination, true);
            string sourceLibrary = source.Library.Connection.ConnectionString;
            // The reference records the parent library's connection string and the result scenario
            // id in place of the rows.
            ExternalRef.Create(refFileName, ExternalReferenceType.Library, sourceLibrary, ResultScenario.Id.ToString());
        }

        private void CopyExternalDataRefs(Library targetLibrary, DataSheet targetSheet, Scenario sourceScenario)
        {
            // Brings the files of the source sheet's data folder into the partial library. Url,
            // ExtData and Library references are copied unchanged as .ref files. Other files are
            // copied when external files are copied, with a .ref replaced by the file it points
            // to. Otherwise a new File reference to the original is written, so children read the
            // parent's files where they are.
            DataSheet sourceSheet = sourceScenario.GetDataSheet(targetSheet.Name);
            string sourceFolder = this.Library.GetFolderName(LibraryFolderType.Data, sourceSheet, false);
            bool copyFiles = ShouldCopyExternalFiles();

            if (!Directory.Exists(sourceFolder)) return;

            string targetFolder = targetLibrary.GetFolderNameInternal(LibraryFolderType.Data, targetSheet, true, true);
            string dataFolder = this.Library.GetFolderName(LibraryFolderType.Data);

            foreach (string fileName in Directory.GetFiles(sourceFolder))
            {
                bool isRef = Path.GetExtension(fileName) == ".ref";

                if (isRef)
                {
                    ExternalRef externalRef = ExternalRef.Load(fileName);

                    if (externalRef.RefType == ExternalReferenceType.Url ||
                        externalRef.RefType == ExternalReferenceType.ExtData ||
                        externalRef.RefType == ExternalReferenceType.Library)
                    {
                        // File.Copy without overwrite throws if the target file already exists.
                        File.Copy(fileName, Path.Combine(targetFolder, Path.GetFileName(fileName)));
                        continue;
                    }
                }

                if (copyFiles)
                {
                    if (isRef)
                    {
                        string refPath = ExternalRef.LoadRelative(fileName, dataFolder).RefPath;
                        File.Copy(refPath, Path.Combine(targetFolder, Path.GetFileName(refPath)));
                    }
                    else
                    {
                        File.Copy(fileName, Path.Combine(targetFolder, Path.GetFileName(fileName)));
                    }
                }
                else if (isRef)
                {
                    string refPath = ExternalRef.LoadRelative(fileName, dataFolder).RefPath;
                    string refFileName = CoreShared.CreateExternalDataReferenceFileName(Path.Combine(targetFolder, Path.GetFileName(refPath)));
                    ExternalRef.Create(refFileName, ExternalReferenceType.File, refPath, null);
                }
                else
                {
                    string refFileName = CoreShared.CreateExternalDataReferenceFileName(Path.Combine(targetFolder, Path.GetFileName(fileName)));
                    ExternalRef.Create(refFileName, ExternalReferenceType.File, fileName, null);
                }
            }
        }

        private static string GetJobFolderName(string libraryFileName, int scenarioId, string suffix, bool create)
        {
            // Example: library /runs/t3/Job-2.ssim with scenario 1 and suffix .data gives
            // /runs/t3/Job-2.ssim.data/Scenario-1. The folder is created on disk only when create
            // is true.
            string directory = Path.GetDirectoryName(libraryFileName);
            string folder = Path.Combine(directory, Path.GetFileName(libraryFileName) + suffix);

            folder = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "Scenario-{0}", scenarioId));

            if (create)
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        #endregion

        #region Methods (Internal) - Split/Merge

        internal List<string> CreateSplitFiles(int totalJobs)
        {
            // Builds and copies the job libraries now, and returns their paths in job order.
            return InternalCreateSplitFiles(totalJobs, true);
        }

        internal List<string> GetSplitFiles()
        {
            // Lists the library paths exactly as written in Jobs.xml, after checking that each
            // file exists.
            ParallelJobConfig config = SplitConfigurationFile();
            
            List<string> files = new List<string>();

            foreach (ParallelJob job in config.Jobs)
            {
                files.Add(job.Library);
            }

            return files;
        }

        #endregion

        #region Methods (Private) - Split/Merge

        private Library CreatePartialLibraryInternal(int numJobs)
        {
            // Builds Partial.ssim in the job folder, the template every job library is copied
            // from. It holds a clone of the parent library, the project copied under its original
            // keys, a new scenario, and the result scenario's input sheets.
            if (!Directory.Exists(JobFolderName))
            {
                Directory.CreateDirectory(JobFolderName);
            }

            Library parentLibrary = ResultScenario.Library;

            //Clone doesn't copy any rows in child libraries, but you still need the dirs (otherwise the save fails)
            Library partialLibrary = parentLibrary.Clone(PartialLibraryName);

            Project partialProject = partialLibrary.CopyProjectInternal(this.Project, "Partial", CopyOption.UseSourcePrimaryKeys, null);

            // The scenario takes the name of the result scenario's parent when there is one, and
            // Partial otherwise.
            Scenario partialScenario = partialLibrary.CreateScenario(ResultScenario.ParentScenario?.Name ?? "Partial", null, null, partialProject);
            string sourceDataFolder = parentLibrary.GetFolderName(LibraryFolderType.Data);

            // Stored so that PartialScenarioId can report the partial scenario after the split.
            m_PartialScenarioId = partialScenario.Id;

            // Copy the existing scenario data associated with the target output scenario (e.g., supplementary data)
            using (DataStore sourceStore = parentLibrary.CreateDataStore())
            {
                using (DataStore targetStore = partialLibrary.CreateDataStore())
                {
                    DataSheetCollection sheets = GetDataSheetsForSplit(partialScenario);
                    string sourceConnectionString = sourceStore.DataStoreConnection.ConnectionString;
                    string sourceAttachedAlias = AttachLibrary(targetStore, sourceConnectionString);

                    try
                    {
                        foreach (DataSheet destination in sheets)
                        {
                            DataSheet source = ResultScenario.GetDataSheet(destination.Name);
                            //remove everything, and just assume they'll replicate it.
                            CoreShared.DeleteAllTableRows(destination.GetData(targetStore));
                            // Each sheet is cleared first so that the copy is its only data. The
                            // sheet's external files follow on the next line.
                            CopyRow(sourceAttachedAlias, sourceStore, source, targetStore, destination);
                            CopyExternalDataRefs(partialLibrary, destination, ResultScenario);
                        }
                    }
                    finally
                    {
                        DetachLibrary(targetStore, sourceAttachedAlias);
                    }

                    partialLibrary.Projects.Add(partialProject);

                    partialProject.Scenarios.Add(partialScenario);
                    partialLibrary.Scenarios.Add(partialScenario);

                    SetupPartialLibrary(partialLibrary, numJobs);
                    partialLibrary.Save(targetStore); //save it before getting rid of multiprocessing setting for single job version
                    // These direct updates come after Save, so the saved library ends with
                    // multiprocessing turned off and its folder names cleared.
                    ResetChildLibrarySettings(targetStore);
                }
            }

            // Compacts the file before it is copied once per job.
            partialLibrary.CompactLibrary(partialLibrary);
            return partialLibrary;
        }

        internal List<string> InternalCreateSplitFiles(int numJobs, bool copyFilesNow)
        {
            // Create a library with the same project ID (the project we care about for this output)
            CreatePartialLibrary(numJobs);

            List<string> files = new List<string>();

            for (int i = 1; i <= numJobs; i++)
            {
                string jobI = string.Format(CultureInfo.InvariantCulture, "Job-{0}.ssim", i);
                string target = Path.Combine(JobFolderName, jobI);

                if (i == numJobs)
                {
                    if (copyFilesNow) File.Move(PartialLibraryName, target);
                }
                else
                {
                    if (copyFilesNow) File.Copy(PartialLibraryName, target);
                }
                files.Add(target);
            }
            CreateSplitDataFolders(files);
            CreateSplitConfigurationFile(files, numJobs);

            return files;
        }

        private void CreateSplitDataFolders(IEnumerable<string> files)
        {
            // Gives each job its own copy of Partial.ssim.data, named like Job-2.ssim.data: the
            // last job receives the moved folder and the others receive copies. When there is no
            // partial data folder nothing is done.
            string dataFolderExtension = ".data";

            string partial = "Partial.ssim";
            string partialDataDir = partial + dataFolderExtension;
            string partialDataFolderName = Path.Combine(JobFolderName, partialDataDir);

            if (!Directory.Exists(partialDataFolderName))
            {
                return;
            }

            for (int i = 0; i < files.Count(); i++)
            {
                string jobName = Path.GetFileName(files.ElementAtOrDefault(i)) + dataFolderExtension;
                string jobDataFolderName = Path.Combine(JobFolderName, jobName);

                if (i == files.Count() - 1)
                {
                    Directory.Move(partialDataFolderName, jobDataFolderName);
                }
                else
                {
                    CoreShared.CopyDirectory(partialDataFolderName, jobDataFolderName);
                }
            }
        }

        private void CreateSplitConfigurationFileInternal(IEnumerable<string> fileNames, int maximumJobs)
        {
            // Writes Jobs.xml with one entry per job number from 1 to maximumJobs, job i taking
            // the i-th file. If fewer files than jobs are passed, the extra entries get a null
            // library. The parent library path, result scenario id and configured parallel job
            // count are saved with it.
            string cfgPath = Path.Combine(JobFolderName, "Jobs.xml");
            ParallelJobConfig cfg = new ParallelJobConfig();

            for (int i = 1; i <= maximumJobs; i++)
            {
                string library = fileNames.ElementAtOrDefault(i - 1);

                ParallelJob job = new ParallelJob(i, library);

                cfg.Jobs.Add(job);
            }
            int parallelJobs = this.Library.GetConfiguredParallelJobs();
            cfg.Save(this.Library.Connection.ConnectionString, ResultScenario.Id, parallelJobs, cfgPath);
        }

        private ParallelJobConfig SplitConfigurationFile()
        {
            // Loads Jobs.xml from the job folder and checks that each listed library exists.
            // Relative paths are resolved against the current directory by Path.GetFullPath, and a
            // missing file throws.
            string filename = Path.Combine(JobFolderName, "Jobs.xml");

            if (!File.Exists(filename))
            {
                CoreShared.ThrowInvalidOperationException("The split configuration file does not exist.");
            }

            ParallelJobConfig cfg = new ParallelJobConfig();
            cfg.Load(filename);

            foreach (ParallelJob j in cfg.Jobs)
            {
                string fi = Path.GetFullPath(j.Library);
                if (!File.Exists(fi)) CoreShared.ThrowArgumentException("The configuration file contains a reference to a library that does not exist: {0}", fi);
            }

            return cfg;
        }

        internal DataSheetCollection GetDataSheetsForSplit(Scenario targetScenario)
        {
            // Gathers the target scenario's Input and Both sheets, and always appends
            // core_Pipeline. A sheet named in the metadata but missing from the scenario throws.
            DataSheetCollection dataSheets = new DataSheetCollection();

            foreach (PipelineDataSheetMetaData op in MetaData.PipelineDataSheetMetaData)
            {
                if (op.DataSheetType == PipelineDataSheetType.Input || op.DataSheetType == PipelineDataSheetType.Both)
                {
                    DataSheet sheet = targetScenario.GetDataSheet(op.DataSheetName);
                    if (sheet == null) CoreShared.ThrowPackageException("Cannot split scenario: the pipeline datasheet for transformer '{0}' was not found: {1}", Name, op.DataSheetName);
                    dataSheets.Add(sheet);
                }
            }

            dataSheets.Add(targetScenario.GetDataSheet("core_Pipeline"));
            return dataSheets;
        }

        private static void ResetChildLibrarySettings(DataStore store)
        {
            // Makes each child run as a single job, and clears the data, external data and
            // temporary folder names in the copied library.
            store.ExecuteNonQuery("UPDATE [core_Multiprocessing] SET EnableMultiProcessing=0");
            store.ExecuteNonQuery("UPDATE [core_Multiprocessing] SET MaximumJobs=1");
            store.ExecuteNonQuery("UPDATE [core_SysFolder] SET DataFolderName=NULL");
            store.ExecuteNonQuery("UPDATE [core_SysFolder] SET ExternalDataFolderName=NULL");
            store.ExecuteNonQuery("UPDATE [core_SysFolder] SET TempFolderName=NULL");
        }

        /// <summary>
        /// The PelbeRex_SpatialMPChildJob setting is what makes ApplyMaskIfRequired mask the
        /// inputs inside the child.
        /// </summary>
        private void SetupPartialLibrary(Library partialLibrary, int numJobs)
        {
            // SetExternalEnvironment later passes this total as SSIM_TOTAL_JOBS when running
            // inside a job library.
            partialLibrary.SetSettingValue("PelbeRex_MPTotalJobs", numJobs.ToString(CultureInfo.InvariantCulture));
            partialLibrary.SetSettingValue("PelbeRex_IsPartialLibrary", "Yes");
            if (IsSpatialMultiprocessing())
            {
                partialLibrary.SetSettingValue("PelbeRex_SpatialMPChildJob", "Yes");
            }
        }

        #endregion

        #region Methods (constructor)

        /// <summary>
        /// Creates a Transformer instance
        /// </summary>
        public Transformer()
        {
        }

        #endregion

        #region Methods (internal calls from property members)

        internal void InitType(Session session, Library library, Project project, Scenario scenario, Scenario resultScenario, TransformerMetaData metaData)
        {
            // Must be called before the transformer is used, since almost every member reads these
            // fields. Name and DisplayName are copied from the metadata.
            m_Session = session;
            m_Library = library;
            m_Project = project;
            m_Scenario = scenario;
            m_ResultScenario = resultScenario;
            m_MetaData = metaData;
            m_Name = this.MetaData.Name;
            m_DisplayName = metaData.DisplayName;
        }

        #endregion

        #region Methods (Object / IDisposable)

        /// <summary>
        /// Returns the display name
        /// </summary>
        public override string ToString()
        {
            return m_DisplayName;
        }

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the datasheet monitors and the external processes
        /// </summary>
        /// <param name="disposing">True if called from Dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the monitors, the external process and each task's process only once.
            // m_Disposed is set even when called with false.
            if (disposing && !m_Disposed)
            {
                foreach (DataSheetMonitor monitor in m_DataSheetMonitors)
                {
                    monitor.Dispose();
                }

                if (ExternalProcess != null)
                {
                    ExternalProcess.Dispose();
                }

                foreach (ParallelTask task in Tasks)
                {
                    if (task.Process != null)
                    {
                        task.Process.Dispose();
                    }
                }
            }

            m_Disposed = true;
        }

        #endregion

        #region Members

        /// <summary>
        /// Called when a monitored datasheet changes
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnDataSheetChanged(DataSheetMonitorEventArgs e)
        {
            // Only transformers whose metadata names a display-name source update their name. The
            // current DisplayName is passed along with the column and format.
            if (m_MetaData.DisplayNameSource != null)
            {
                DisplayName = e.GetValue(m_MetaData.DisplayNameColumn, DisplayName, m_MetaData.DisplayNameFormat);
            }
        }

        private void PrepareForConfigure()
        {
            // The monitor is added only when that datasheet is not already watched, so repeated
            // Configure calls do not stack monitors.
            if (m_MetaData.DisplayNameSource != null && !CoreShared.DataSheetIsMonitored(m_MetaData.DisplayNameSource, this.DataSheetMonitors))
            {
                MonitorDataSheet(m_MetaData.DisplayNameSource, OnDataSheetChanged, false);
            }
        }

        private void PrepareForRun()
        {
            // Invokes every monitor once, so values such as the display name reflect the current
            // data before a run.
            foreach (DataSheetMonitor sm in m_DataSheetMonitors)
            {
                sm.Invoke();
            }
        }

        #endregion

        #region Methods (public members - external)

        /// <summary>
        /// Monitors a datasheet for changes
        /// </summary>
        protected internal void MonitorDataSheet(string dataSheetName, DataSheetMonitorCallback handler, bool invokeNow)
        {
            // Every call adds a new monitor; the caller decides whether it fires immediately.
            DataSheetMonitor monitor = new DataSheetMonitor(Project, dataSheetName, handler);
            m_DataSheetMonitors.Add(monitor);
            if (invokeNow) monitor.Invoke();
        }

        /// <summary>
        /// Configure the Transformer.
        /// </summary>
        /// <remarks>
        ///  This is called by Pipeline.Configure. The default is to set up and
        ///  invoke the datasheet monitors.
        /// </remarks>
        public virtual void Configure()
        {
            // Watching comes first, so the invocation that follows also runs the display-name
            // monitor.
            PrepareForConfigure();
            PrepareForRun();
        }

        /// <summary>
        /// Initialize the Transformer.
        /// </summary>
        /// <remarks>
        ///  This is called by Pipeline.Run before each Transformer.Run. The
        ///  default is to do nothing.
        /// </remarks>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Transform the Transformer.
        /// </summary>
        /// <remarks>
        ///  This is called by Pipeline.Run. The default is to run the external
        ///  program (or script) that the transformer's metadata specifies.
        /// </remarks>
        public virtual void Transform()
        {
            // The program comes from the package folder when that file exists there, and the
            // script argument must exist in the package. No extra arguments or environment are
            // passed.
            ExternalTransform(GetExternalTransformProgramName(), GetExternalTransformProgramArguments(), null, true, null);
        }

        /// <summary>
        /// Run an external transformer.
        /// </summary>
        protected void ExternalTransform(string programName, string scriptName, string arguments, bool hasProgress, StringDictionary environment)
        {
            // StringDictionary keys are case-insensitive, which lets the lookup below read
            // SSIM_TRANSFER_DIRECTORY after it was added.
            StringDictionary psi = new StringDictionary();
            string args = JoinProgramAndArgs(scriptName, arguments);

            SetExternalEnvironment(psi);
            // Caller-supplied variables are added only for names not already present, so the SSIM_
            // values always take precedence.
            AddCustomEnvironment(environment, psi);

            string transferDir = psi["SSIM_TRANSFER_DIRECTORY"];

            // The transfer folder is emptied and recreated before the run, so every file found
            // there afterward was written during this run.
            CoreShared.DeleteDirectoryIfExists(transferDir);
            CoreShared.CreateDirectoryIfRequired(transferDir, true);

            try
            {
                string statusMessage = string.Concat(programName, " ", args);
                SetStatusMessage(statusMessage);
                RunExternalProcess(programName, args, hasProgress, psi);
            }
            finally
            {
                // Clears the status bar even when the run throws.
                SetStatusMessage(null);
            }

            // Files left in the transfer folder are imported at library, project and scenario
            // scope. This step runs only when the process did not throw.
            DataSheetCollection allSheets = LoadExternalDataAndSheets();

            // Saving before the hooks means overrides see the imported data already stored.
            if (this.Library.HasChanges())
            {
                this.Library.Save();
            }

            try
            {
                // Each imported sheet gets a Data Ready change record before its hook runs.
                // OnAfterExternalDataReady sits in finally, so it fires even when a per-sheet hook
                // throws.
                OnBeforeExternalDataReady();

                foreach (DataSheet ds in allSheets)
                {
                    ds.Changes.Add(new ChangeRecord(this, "Data Ready"));
                    OnExternalDataReady(ds);
                }
            }
            finally
            {
                OnAfterExternalDataReady();
            }
        }

        private void RunExternalProcess(string programName, string args, bool hasProgress, StringDictionary psi)
        {
            // Launches the external program, optionally through conda, and streams its standard
            // output as progress and log commands. It throws TransformerFailedException when the
            // program cannot start, or when it exits non-zero while not canceled.
            bool showExternalWindow = false;
            string failureMessage = null;
            string condaTempDir = null;
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            bool runConda = CoreShared.CanTransformerUseCondaAtRuntime(MetaData, this.Library);
            string exeName = GetExternalProgramPath(programName, runConda);
            bool isRIde = CoreShared.Is_R_IDE_Configuration(this.Library);
            bool isPythonIde = CoreShared.Is_Python_IDE_Configuration(this.Library);
            bool isJuliaIde = CoreShared.Is_Julia_IDE_Configuration(this.Library);

            ProcessStartInfo startInfo = new ProcessStartInfo(exeName, args);

            RecordCondaConfigurationStatus();

            // A window is shown only when the program is R, Python or Julia and the library
            // selects that language's IDE configuration.
            if (IsRProgram(programName))
            {
                showExternalWindow = isRIde;

                if (runConda)
                {
                    string condaEnvFolder = CoreShared.GetCondaEnvironmentFolder(MetaData);
                    // Points R at the environment's lib/R/library folder, so packages load from
                    // the conda environment.
                    startInfo.EnvironmentVariables["R_LIBS_USER"] = Path.Combine(condaEnvFolder, "lib", "R", "library");
                }
            }
            else if (IsPythonProgram(programName))
            {
                showExternalWindow = isPythonIde;
            }
            else if (IsJuliaProgram(programName))
            {
                showExternalWindow = isJuliaIde;
            }

            // Conda always runs hidden, even when an IDE was requested; the conflict is only
            // reported as a status line.
            if (runConda)
            {
                showExternalWindow = false;

                if (isPythonIde)
                {
                    ResultScenario.RecordStatus(StatusType.Status, "Cannot run in Python IDE when 'Use conda' property enabled.");
                }

                if (isRIde)
                {
                    ResultScenario.RecordStatus(StatusType.Status, "Cannot run in R IDE when 'Use conda' property enabled.");
                }
            }

            if (psi != null)
            {
                foreach (string lowerKey in psi.Keys)
                {
                    // StringDictionary keeps its keys in lower case, and names are case sensitive
                    // outside Windows: the SSIM_ names are upper case.
                    string key = lowerKey.ToUpperInvariant();
                    // The dictionary lookup ignores case, so the upper-cased key still finds its
                    // value. A variable of the same name inherited from the current environment is
                    // overwritten.
                    string value = psi[key];

                    if (startInfo.EnvironmentVariables.ContainsKey(key))
                        startInfo.EnvironmentVariables[key] = value;
                    else
                        startInfo.EnvironmentVariables.Add(key, value);
                }
            }

            startInfo.CreateNoWindow = !showExternalWindow;
            startInfo.UseShellExecute = false;
            
            // Output is redirected so the ssim-task lines can be read below and standard error can
            // be captured for the failure message.
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            if (runConda)
            {
                string condaInstallFolder = CoreShared.GetRuntimeCondaInstallationFolder();
                string condaExePath = CoreShared.IsRunningOnMono ? Path.Combine(condaInstallFolder, "bin", "conda") : Path.Combine(condaInstallFolder, "Scripts", "conda.exe");

                string condaEnvDirPath = CoreShared.GetCondaEnvironmentFolder(MetaData);

                //add the --no-capture-output flag to ensure the STDOUT and STDIN are captured
                startInfo.FileName = condaExePath;
                // Example: program python with args "run.py" becomes conda run -p "<env>"
                // --no-capture-output "<env>/python" "run.py".
                startInfo.Arguments = string.Format("run -p \"{0}\" --no-capture-output \"{1}\" {2}", condaEnvDirPath, exeName, args);

                // Not used with --no-capture-output, but conda can still be waiting for STDIN in rare cases, like when non-pinned libraries are being installed
                startInfo.RedirectStandardInput = false;

                // conda run uses TEMP/TMP/TMPDIR to decide where to generate its script.
                // Those env-vars aren't defined in the Transformer runner,
                // so we point a dedicated dir for the conda run process
                condaTempDir = Path.Combine(Path.GetTempPath(), "ssim_conda_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(condaTempDir);
                // Each run gets its own temp folder, which is removed only when the method reaches
                // its end.
                startInfo.Environment["TEMP"] = condaTempDir;
                startInfo.Environment["TMP"] = condaTempDir;
                startInfo.Environment["TMPDIR"] = condaTempDir;

                // Both properties are read directly, so metadata that allows conda must define
                // condaEnv and condaEnvVersion.
                string condaEnv = MetaData.Properties["condaEnv"].Value;
                string condaVersion = MetaData.Properties["condaEnvVersion"].Value;
                ResultScenario.RecordStatus(StatusType.Status, "Conda environment: " + string.Format("{0}-{1}", condaEnv, condaVersion));
                ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
            }

            proc.StartInfo = startInfo;

            if (showExternalWindow)
            {
                // The start info is the same object assigned above, so switching redirection off
                // here still takes effect at Start. Without a redirect, the stream reading below
                // would fail, which is why it is skipped when a window is shown.
                startInfo.CreateNoWindow = false;
                startInfo.RedirectStandardOutput = false;
                startInfo.RedirectStandardError = false;
            }

            m_ExternalProcess = proc;
            // Standard error arrives on a background thread through this handler and is buffered
            // for the failure message.
            proc.ErrorDataReceived += Proc_ErrorDataReceived;
            try
            {
                proc.Start();
                if(!showExternalWindow ) //only if we are redirecting, otherwise the begin will fail.
                {
                    proc.BeginErrorReadLine();
                }
                if (!showExternalWindow)
                {
                    // Reading ends when the process closes its output. Recognised prefixes: status
                    // sets the bar text; log, info and warning record entries; start begins
                    // progress with a step count; step advances it; end completes it. Any other
                    // line is ignored.
                    while (!proc.StandardOutput.EndOfStream)
                    {
                        string line = proc.StandardOutput.ReadLine();
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            if (line.StartsWith("ssim-task-status=", StringComparison.Ordinal))
                            {
                                SetStatusMessage(CoreShared.GetSSIMStatus(line));
                            }
                            else if (line.StartsWith("ssim-task-log=", StringComparison.Ordinal))
                            {
                                RecordStatus(StatusType.Status, CoreShared.GetSSIMStatus(line));
                            }
                            else if (line.StartsWith("ssim-task-info=", StringComparison.Ordinal))
                            {
                                RecordStatus(StatusType.Information, CoreShared.GetSSIMStatus(line));
                            }
                            else if (line.StartsWith("ssim-task-warning=", StringComparison.Ordinal))
                            {
                                RecordStatus(StatusType.Warning, CoreShared.GetSSIMStatus(line));
                            }
                            else if (line.StartsWith("ssim-task-start=", StringComparison.Ordinal))
                            {
                                BeginProgress(CoreShared.GetSSIMStatusInt(line));
                            }
                            else if (line.StartsWith("ssim-task-end=", StringComparison.Ordinal))
                            {
                                CompleteProgress();
                            }
                            else if (line.StartsWith("ssim-task-step=", StringComparison.Ordinal))
                            {
                                StepProgress();
                            }
                        }
                    }
                } 
            }
            catch (Exception e)
            {
                // Any exception while starting or reading output, not just a failure to start,
                // becomes this message, which is thrown after the finally block.
                failureMessage = "The external process could not be started." + Environment.NewLine;
                failureMessage = failureMessage + "Program name was: " + exeName + Environment.NewLine;
                failureMessage = failureMessage + "Arguments were: " + args + Environment.NewLine;
                failureMessage = failureMessage + "Additional information: " + e.Message;
            }
            finally
            {
                SetStatusMessage(null);
                // Progress is completed even on failure, so the status bar is not left part-way.
                if(hasProgress)
                {
                    CompleteProgress();
                }
            }

            if (failureMessage != null)
            {
                throw new TransformerFailedException(failureMessage);
            }

            // When a window is shown, this is the only wait, since no output was read.
            proc.WaitForExit();

            // A non-zero exit after Cancel is not treated as a failure; CheckForCancel below
            // throws the cancel exception instead.
            if (proc.ExitCode != 0 && Status != TaskStatus.Canceled)
            {
                string failureM = "The external program failed." + Environment.NewLine;
                failureM = failureM + "Program name was: " + exeName + Environment.NewLine;
                failureM = failureM + "Arguments were: " + args + Environment.NewLine;
                failureM = failureM + "Exit code was: " + Convert.ToString(proc.ExitCode, CultureInfo.InvariantCulture) + Environment.NewLine;
                
                // Buffered standard-error text is appended when there is any.
                if (!String.IsNullOrEmpty(m_JobStandardOutput))
                {
                    failureM = failureM + "More information:" + Environment.NewLine + m_JobStandardOutput;
                }

                Status = TaskStatus.Failure;

                throw new TransformerFailedException(failureM);
            }

            CheckForCancel();

            // Deletion errors are ignored, so a file left locked in the temp folder cannot fail a
            // run that has finished.
            if (condaTempDir != null && Directory.Exists(condaTempDir))
            {
                try { Directory.Delete(condaTempDir, recursive: true); }
                catch { }
            }
        }

        private void Proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Blank lines are dropped and line breaks removed from each line. Lines a and b
            // arriving in turn give a, a newline, then b.
            if (string.IsNullOrWhiteSpace(e.Data)) return;

            string newString = e.Data.Replace("\r", "").Replace("\n", "");

            if (m_JobStandardOutput == null)
            {
                m_JobStandardOutput = newString;
            }
            else
            {
                m_JobStandardOutput = m_JobStandardOutput + Environment.NewLine + newString;
            }
        }

        private void RecordCondaConfigurationStatus()
        {
            // Runs only for transformers whose metadata has a condaEnv property. It reports either
            // that conda is on but some environments are missing, or that the transformer could
            // use conda while the library setting is off.
            if (!MetaData.Properties.Contains("condaEnv")) return;

            string message = null;

            if (this.Library.UseConda() && !this.Library.CanUseCondaAtRuntime())
            {
                message = "'Use conda' is enabled for this Library but not all required conda environments exist." + Environment.NewLine;
                message = message + "To enable conda, refer to https://docs.modeler.example/getting_started/quickstart_conda.html" + Environment.NewLine;
            }
            else if (CoreShared.IsCondaTransformer(MetaData) && !this.Library.UseConda())
            {
                message = "This Library is capable of using conda environments, but the 'Use conda' property is disabled." + Environment.NewLine;
                message = message + "To enable conda, refer to https://docs.modeler.example/getting_started/quickstart_conda.html" + Environment.NewLine;
            }

            if (message != null)
            {
                ResultScenario.RecordStatus(StatusType.Status, Environment.NewLine);
                ResultScenario.RecordStatus(StatusType.Status, message);
            }
        }

        internal DataSheetCollection LoadExternalDataAndSheets()
        {
            // Imports every file in the scenario's transfer folder, overwriting, at library,
            // project and scenario scope. The returned sheets list library-scope entries first and
            // hold no sheet twice.
            string transferDir = this.Library.GetDataTransferDirectoryName(ResultScenario);
            string[] fileNames = Directory.GetFiles(transferDir);

            DataProvider csv = this.Library.CreateDataProvider("core_csv");
            DataProvider json = this.Library.CreateDataProvider("core_json");
            DataSheetCollection AllSheets = new DataSheetCollection();

            void AddSheets(DataSheetCollection sheets, DataScope scope)
            {
                // Add them to the all sheets collection (no duplicates, first one in gets priority)
                foreach (DataSheet ds in sheets)
                {
                    if (AllSheets.Contains(ds)) continue;
                    AllSheets.Add(ds);
                }
            }

            DataSheetCollection libraryScope = CoreShared.BulkImportNonProjectScopedSheets(this.Library.DataFeeds, fileNames, csv, json, DataTransferMethod.Overwrite, false);
            DataSheetCollection projectScope = CoreShared.BulkImportProjectScopedSheets(this.Project, fileNames, csv, json, DataTransferMethod.Overwrite, false);
            DataSheetCollection scenarioScope = CoreShared.BulkImportNonProjectScopedSheets(ResultScenario.DataFeeds, fileNames, csv, json, DataTransferMethod.Overwrite, false);

            AddSheets(libraryScope, DataScope.Library);
            AddSheets(projectScope, DataScope.Project);
            AddSheets(scenarioScope, DataScope.Scenario);

            return AllSheets;
        }

        private string GetExternalTransformProgramName()
        {
            // A program file inside the package folder takes precedence; otherwise the bare name
            // is returned for later resolution. A missing program name throws.
            if (MetaData.ProgramName == null)
            {
                CoreShared.ThrowTransformerFailedException("The external transformer does not have a program name: {0}", Name);
            }

            string fullName = Path.Combine(MetaData.Package.Location, MetaData.ProgramName);

            if (File.Exists(fullName))
            {
                return fullName;
            }

            return MetaData.ProgramName;
        }

        private string GetExternalTransformProgramArguments()
        {
            // Returns the full path of the script inside the package, or null when the metadata
            // names none. A script that does not exist throws.
            if (MetaData.ProgramArguments == null)
            {
                return null;
            }

            string scriptName = Path.Combine(MetaData.Package.Location, MetaData.ProgramArguments);

            if (!File.Exists(scriptName))
            {
                throw new TransformerFailedException("The external script was not found: " + scriptName);
            }

            return scriptName;
        }

        private static string JoinProgramAndArgs(string scriptName, string arguments)
        {
            // Quotes the script path and appends the extra arguments. (/p/run.py, -x) gives
            // "/p/run.py" -x, (null, -x) gives -x, and (null, null) gives null.
            string args = null;

            if (scriptName != null)
            {
                args = "\"" + scriptName + "\"";
            }

            if (!string.IsNullOrWhiteSpace(arguments))
            {
                args = (args == null) ? arguments : args + " " + arguments;
            }

            return args;
        }

        private string FindExternalExecutable(string fileName, string installationFolder)
        {
            // Takes a bare file name and tries the configured program path; on Windows it then
            // falls back to the installation folder under program files. Returns null when nothing
            // is found, while empty or rooted input throws.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                CoreShared.ThrowArgumentException("The program name is not valid.");
            }

            if (Path.IsPathRooted(fileName))
            {
                CoreShared.ThrowArgumentException("Not expecting a rooted path.");
            }

            string exeName = ResolveProgramPath(fileName);

            if (Path.IsPathRooted(exeName) && File.Exists(exeName))
            {
                return exeName;
            }

            if (!CoreShared.IsRunningOnMono)
            {
                string programFilesFolder = CoreShared.GetProgramFilesFolder(installationFolder);

                if (programFilesFolder == null)
                {
                    return null;
                }

                exeName = Path.Combine(programFilesFolder, exeName);

                if (File.Exists(exeName))
                {
                    return exeName;
                }
            }

            return null;
        }

        private string GetExternalProgramPath(string programName, bool useConda = false)
        {
            // With conda, python sits at the environment root and other programs under bin or
            // Scripts. A relative result is returned as is for the process launcher to find. A
            // rooted one must exist, and on Windows .exe is also tried, so C:\env\Scripts\Rscript
            // becomes C:\env\Scripts\Rscript.exe.
            string path;

            if (useConda)
            {
                string condaEnvFolder = CoreShared.GetCondaEnvironmentFolder(MetaData);

                if (programName.ToLower() == "python")
                {
                    path = Path.Combine(condaEnvFolder, programName);
                }
                else
                {
                    string binFolder = CoreShared.IsRunningOnMono ? "bin" : "Scripts";
                    path = Path.Combine(condaEnvFolder, binFolder, programName);
                }
            }
            else
            {
                path = ResolveProgramPath(programName);
            }

            if (!Path.IsPathRooted(path))
            {
                return path;
            }

            if (!File.Exists(path))
            {
                if (CoreShared.IsRunningOnMono)
                {
                    CoreShared.ThrowArgumentException("The external program '{0}' does not exist.", path);
                }
                else
                {
                    path += ".exe";

                    if (!File.Exists(path))
                    {
                        CoreShared.ThrowArgumentException("The external program '{0}' does not exist (with or without a .exe extension.)", path);
                    }
                }
            }

            return path;
        }

        private string GetConfiguredProgramPath(string programName)
        {
            // Maps R, Python and Julia to the executable column of their library configuration
            // sheet, choosing the IDE column when that IDE configuration is on. Other programs
            // give null.
            if (IsRProgram(programName))
            {
                return CoreShared.Is_R_IDE_Configuration(this.Library)
                    ? GetConfiguredExePath("core_RConfig", "ExePathRStudio", () => CoreShared.GetProgramFilesRStudioPath())
                    : GetConfiguredExePath("core_RConfig", "ExePath", () => CoreShared.GetProgramFilesRScriptPath());
            }

            if (IsPythonProgram(programName))
            {
                return CoreShared.Is_Python_IDE_Configuration(this.Library)
                    ? GetConfiguredExePath("core_PyConfig", "ExePathSpyder", () => CoreShared.GetDefaultVSCodePath())
                    : GetConfiguredExePath("core_PyConfig", "ExePath", () => CoreShared.GetDefaultPyScriptPath());
            }

            if (IsJuliaProgram(programName))
            {
                return CoreShared.Is_Julia_IDE_Configuration(this.Library)
                    ? GetConfiguredExePath("core_JlConfig", "ExePathVSCode", () => CoreShared.GetDefaultVSCodePath())
                    : GetConfiguredExePath("core_JlConfig", "ExePath", () => CoreShared.GetDefaultJlScriptPath());
            }

            return null;
        }

        private string GetConfiguredExePath(string dataSheetName, string columnName, Func<string> getDefaultPath)
        {
            // A configured path is used only when its file exists; otherwise the default getter
            // decides. When the configuration sheet itself is absent the result is null, and no
            // default is tried.
            DataSheet sheet = this.Library.GetDataSheet(dataSheetName);

            if (sheet == null)
            {
                return null;
            }

            DataRow r = sheet.GetDataRow();

            if (r != null && r[columnName] != DBNull.Value)
            {
                string path = CoreShared.GetDataStr(r, columnName);

                if (path != null && File.Exists(path))
                {
                    return path;
                }
            }

            return getDefaultPath();
        }

        private string ResolveProgramPath(string programName)
        {
            // Rooted names pass through unchanged. Otherwise a configured path is used, and
            // failing that the name itself.
            if (Path.IsPathRooted(programName))
            {
                return programName;
            }

            string configured = GetConfiguredProgramPath(programName);

            return configured ?? programName;
        }

        private static bool IsRProgram(string programName)
        {
            // Compares the file name without its extension, ignoring case, so Rscript, Rscript.exe
            // and /usr/bin/rscript all match.
            return string.Equals(Path.GetFileNameWithoutExtension(programName), "Rscript", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPythonProgram(string programName)
        {
            return string.Equals(Path.GetFileNameWithoutExtension(programName), "python", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsJuliaProgram(string programName)
        {
            return string.Equals(Path.GetFileNameWithoutExtension(programName), "julia", StringComparison.OrdinalIgnoreCase);
        }

        private void SetExternalEnvironment(StringDictionary psi)
        {
            // Add throws on a duplicate key, so each SSIM_ name is added exactly once here, and
            // AddCustomEnvironment adds custom names only when they are absent.
            psi.Add("SSIM_PACKAGE_DIRECTORY", MetaData.Package.Location);
            psi.Add("SSIM_PROGRAM_DIRECTORY", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            psi.Add("SSIM_LIBRARY_FILEPATH", Path.GetFullPath(this.Library.Connection.ConnectionString));
            psi.Add("SSIM_PROJECT_ID", ResultScenario.Project.Id.ToString(CultureInfo.InvariantCulture));
            psi.Add("SSIM_SCENARIO_ID", ResultScenario.Id.ToString(CultureInfo.InvariantCulture));
            psi.Add("SSIM_DATA_DIRECTORY", this.Library.GetFolderName(LibraryFolderType.Data));
            psi.Add("SSIM_TEMP_DIRECTORY", this.Library.GetFolderName(LibraryFolderType.Temporary));
            psi.Add("SSIM_TRANSFER_DIRECTORY", this.Library.GetDataTransferDirectoryName(ResultScenario));
            psi.Add("SSIM_CONDA_INSTALLATION", CoreShared.GetCondaPath());
            psi.Add("SSIM_MP_JOBS", Convert.ToString(this.Library.GetConfiguredParallelJobs()));

            string libraryFileName = Path.GetFileName(Path.GetFullPath(this.Library.Connection.ConnectionString));
            // The job id and total are passed only inside job libraries that have
            // PelbeRex_MPTotalJobs set. Job-4.ssim with a total of 6 gives SSIM_JOB_ID 4 and
            // SSIM_TOTAL_JOBS 6.
            Match m = JobPartialRegex.Match(libraryFileName);

            if (m.Success)
            {
                string totalJobs = this.Library.GetSettingValue("PelbeRex_MPTotalJobs");

                if (!string.IsNullOrWhiteSpace(totalJobs))
                {
                    psi.Add("SSIM_JOB_ID", m.Groups[1].Value);
                    psi.Add("SSIM_TOTAL_JOBS", totalJobs);
                }
            }

            if (CoreShared.CanTransformerUseCondaAtRuntime(MetaData, this.Library))
            {
                psi.Add("SSIM_CONDA_RLIB_PATH", CoreShared.GetCondaRLibPath(MetaData));
            }
        }

        private static void AddCustomEnvironment(StringDictionary environment, StringDictionary psi)
        {
            // A null environment adds nothing. Names already present keep their existing values.
            if (environment == null) return;

            foreach (string key in environment.Keys)
            {
                if (!psi.ContainsKey(key))
                {
                    psi.Add(key, environment[key]);
                }
            }
        }

        /// <summary>
        /// Event that happens just before external data is read in
        /// </summary>
        /// <remarks>
        /// Default is to do nothing.
        /// </remarks>
        protected virtual void OnBeforeExternalDataReady()
        {
        }

        /// <summary>
        /// Event that happens when external data is read in
        /// </summary>
        /// <remarks>
        /// This will be called for each datasheet that is read in. Default is to do nothing.
        /// </remarks>
        protected virtual void OnExternalDataReady(DataSheet dataSheet)
        {
        }

        /// <summary>
        /// Event that happens after all external data is read in (so all other DataReady events have already happened).
        /// </summary>
        /// <remarks>
        /// Default is to do nothing.
        /// </remarks>
        protected virtual void OnAfterExternalDataReady()
        {
        }

        /// <summary>
        /// Perform post-processing
        /// </summary>
        public virtual void PostProcess()
        {
        }

        /// <summary>
        /// Stop (cancel) the task.
        /// </summary>
        public void Cancel()
        {
            // Status is set first, so a run that then exits non-zero is reported as canceled
            // rather than failed. The external process tree and each task's tree are then killed.
            this.Status = TaskStatus.Canceled;

            if (ExternalProcess != null)
            {
                PelbeRex.Process.Management.KillProcessTree(ExternalProcess, CoreShared.IsRunningOnMono);
            }

            foreach (ParallelTask task in this.Tasks)
            {
                task.StatusMessage = "Canceled";
                task.Status = TaskStatus.Canceled;
                PelbeRex.Process.Management.KillProcessTree(task.Process, CoreShared.IsRunningOnMono);
            }
        }

        #endregion

        #region Methods (protected members)


        /// <summary>
        /// If true then files that are external references will still be copied to the partial library.
        /// This might not scale well, but useful when debugging.
        /// </summary>
        protected virtual bool ShouldCopyExternalFiles()
        {
            // Reads the EnableCopyExternalFiles flag from the library's multiprocessing sheet;
            // when there is no row the result is false.
            DataSheet sheet = this.Library.GetDataSheet("core_Multiprocessing");
            DataRow r = sheet.GetDataRow();
            return r != null && CoreShared.GetDataBool(r, "EnableCopyExternalFiles");
        }

        /// <summary>
        /// Check if the task has been canceled and, if so, raise an exception.
        /// </summary>
        protected void CheckForCancel()
        {
            // RunExternalProcess calls this after the process ends, so a cancel during the run
            // surfaces as a cancel exception.
            if (this.Status == TaskStatus.Canceled)
            {
                throw new TransformerCanceledException(Properties.Resources.CORE_SIMULATION_CANCELED);
            }
        }

        /// <summary>
        /// Record an information, warning or status statement on the status bar and in the "Run" window.
        /// </summary>
        /// <param name="statusType">
        /// The status level
        /// </param>
        /// <param name="statusMessage">
        /// The status message
        /// </param>
        protected void RecordStatus(StatusType statusType, string statusMessage)
        {
            if (ResultScenario != null)
            {
                // Status lines are recorded unprefixed, while information and warnings get the
                // display name, so warning x from transformer T reads T: x. Nothing is recorded
                // without a result scenario.
                string message;

                // Only insert DisplayName here for Information & Warnings; see Pipeline.OnTransformerBusy for status messages
                if (statusType == StatusType.Status)
                {
                    message = statusMessage;
                }
                else
                {
                    message = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", DisplayName, statusMessage);
                }

                ResultScenario.RecordStatus(statusType, message);
            }
        }

        /// <summary>
        /// Set status message on the status bar.
        /// </summary>
        /// <param name="statusMessage">
        /// The status message
        /// </param>
        protected internal void SetStatusMessage(string statusMessage)
        {
            if (Stage != null)
            {
                // A null or empty message is passed on unprefixed, which is how callers clear the
                // bar.
                string message = statusMessage;
                if (!string.IsNullOrEmpty(message))
                {
                    message = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", DisplayName, statusMessage);
                }
                Stage.Pipeline.RaiseStatusReady(message);
            }
        }

        /// <summary>
        /// Begin a progress bar on the status bar.
        /// </summary>
        /// <param name="totalSteps">
        /// Total steps in the progress bar.
        /// </param>
        protected void BeginProgress(int totalSteps)
        {
            // Progress calls do nothing when no stage is assigned.
            if (Stage != null)
            {
                Stage.Pipeline.RaiseBeginProgress(totalSteps);
            }
        }

        /// <summary>
        /// Step the progress bar on the status bar.
        /// </summary>
        protected void StepProgress()
        {
            if (Stage != null)
            {
                Stage.Pipeline.RaiseStepProgress();
            }
        }

        /// <summary>
        /// Complete the progress bar on the status bar.
        /// </summary>
        protected void CompleteProgress()
        {
            if (Stage != null)
            {
                Stage.Pipeline.RaiseCompleteProgress();
            }
        }

        #endregion

        #region Methods (protected - internal to package)

        /// <summary>
        /// Gets the full path of an external executable.
        /// </summary>
        /// <param name="fileName">
        /// The executable's file name
        /// </param>
        /// <param name="installationFolder">
        /// The installation folder to search when the executable is not configured
        /// </param>
        protected string GetExternalExecutableName(string fileName, string installationFolder)
        {
            // Delegates to FindExternalExecutable, so null means the program was not found and
            // empty or rooted names throw.
            return FindExternalExecutable(fileName, installationFolder);
        }

        /// <summary>
        /// Get the maximum number of jobs to process in parallel.
        /// </summary>
        /// <remarks>
        /// This is typically a value computed by the Transformer, but can be
        /// overridden by a  higher level constraint.  This method should not
        /// take into account the user requested number of jobs because that
        /// will be done elsewhere.
        /// </remarks>
        public virtual int GetMaximumJobs()
        {
            // One job per distinct mask id when a mask is configured, so ids 2, 5 and 9 give 3
            // jobs; otherwise 1.
            LoadMaskingRaster();

            if (this.m_MaskingRaster != null)
            {
                return m_UniqueMaskingIds.Length;
            }
            return 1;
        }

        /// <summary>
        /// Split work into a set number of jobs
        /// </summary>
        /// <remarks>
        /// Default is to create a set number of library subsets by scenario that are saved
        /// to a specified location.
        /// </remarks>
        /// <param name="maximumJobs">
        /// The maximum number of jobs to split into
        /// </param>
        public virtual void Split(int maximumJobs)
        {
            // With a mask and multiprocessing, one job is created per mask id and maximumJobs is
            // not applied. Otherwise the count is the smaller of GetMaximumJobs and maximumJobs
            // when multiprocessing, and 1 when not, so a mask without multiprocessing gives a
            // single job.
            LoadMaskingRaster();

            if (this.m_MaskingRaster != null && MetaData.IsMultiprocessing)
            {
                ProcessMaskingRaster();
                return;
            }
            
            int numJobs = Math.Min(MetaData.IsMultiprocessing ? GetMaximumJobs() : 1, maximumJobs);

            InternalCreateSplitFiles(numJobs, true);
        }

        /// <summary>
        /// Merge work done in a set number of jobs back into one location
        /// </summary>
        /// <remarks>
        /// Default is to merge the library subsets by scenario and resave the
        /// data as a single library.
        /// </remarks>
        public virtual void Merge()
        {
            // Order matters. Tabular rows are merged first, then the per-mask rasters are merged
            // and their per-job copies deleted, so MergeExternalFiles only moves the files that
            // remain, including rasters produced by a single job.
            List<Library> libraries = MergeTabularData();
            if (GetMaskingRasterFileName() != null && MetaData.IsMultiprocessing)
            {
                 var sameNameRasters = this.CreateGlobalSameNameRastersList(libraries);
                 this.CreateSameNameRaster(sameNameRasters);
                 this.DeleteSameNameRastersFromSource(sameNameRasters);
            }

            MergeExternalFiles(libraries);
        }

        #endregion

        #region Methods (protected members - internal to package) - Masking raster related

        /// <summary>
        /// Masks the raster in place when running as a spatial child job, and returns it unchanged
        /// otherwise.
        /// </summary>
        public PelbeRexRaster LoadMaskedInputRaster(string fileName, RasterDataType dataType)
        {
            PelbeRexRaster inputRaster = new PelbeRexRaster(fileName, dataType);
            ApplyMaskIfRequired(inputRaster);
            return inputRaster;
        }

        /// <summary>
        /// True when the result scenario's spatial multiprocessing row has a mask file name.
        /// </summary>
        protected internal bool IsSpatialMultiprocessing()
        {
            DataRow r = ResultScenario.GetDataSheet("core_SpatialMultiprocessing").GetDataRow();
            return !(r == null || r["MaskFileName"] == DBNull.Value);
        }

        #endregion

        #region Methods (protected) - Split/Merge related

        /// <summary>
        /// Returns the child's latest successful scenario, counting warning and information as
        /// success.
        /// </summary>
        protected static int GetMergeScenarioId(DataStore store)
        {
            return GetSuccessfulScenarioId(store);
        }

        /// <summary>
        /// Reads the job number from a path such as .../Job-12.ssim.data/Scenario-1, giving 12. A
        /// path without the pattern gives 0.
        /// </summary>
        protected static int GetJobIdFromFolder(string folderName)
        {
            string regEx = @"^.*Job-([\d]*)\.ssim\.data\.*";
            Match m = Regex.Match(folderName, regEx);

            if (!m.Success)
            {
                return 0;
            }
            return Convert.ToInt32(m.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns &lt;library&gt;.data/Scenario-&lt;id&gt;, creating the folder when create is
        /// true.
        /// </summary>
        protected static string GetJobDataFolderName(string libraryFileName, int scenarioId, bool create)
        {
            return GetJobFolderName(libraryFileName, scenarioId, ".data", create);
        }

        #endregion

        #region Methods (protected) - Split/Merge

        protected void CreatePartialLibrary(int numJobs)
        {
            CreatePartialLibraryInternal(numJobs);
        }

        protected void CreateSplitConfigurationFile(IEnumerable<string> fileNames, int maximumJobs)
        {
            CreateSplitConfigurationFileInternal(fileNames, maximumJobs);
        }

        /// <summary>
        /// Loading also checks that every listed library exists.
        /// </summary>
        protected ParallelJobConfig LoadSplitConfigurationFile()
        {
            return SplitConfigurationFile();
        }

        #endregion

    }
}
