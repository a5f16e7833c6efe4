using PelbeRex.Core;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// Provides methods to access and manage cached chart data.
    /// </summary>    
    public static class ChartCache
    {
        /// <summary>
        /// Gets the cached chart data for the specified parameters.
        /// </summary>
        /// <param name="resultScenario">Result scenario for the cached data.</param>
        /// <param name="query">Query string.</param>
        /// <param name="tag">Optional tag; null is okay.</param>
        /// <returns>
        /// The cached chart data; otherwise, null if there is no cached data for the specified parameters.
        /// </returns>
        public static DataTable GetCachedData(Scenario resultScenario, string query, string tag)
        {
            return GetCachedData(resultScenario, query, tag, false);
        }

        /// <summary>
        /// Gets the cached chart data for the specified parameters.
        /// </summary>
        /// <param name="resultScenario">Result scenario for the cached data.</param>
        /// <param name="query">Query string.</param>
        /// <param name="tag">Optional tag; null is okay.</param>
        /// <param name="isTimestepDateTime">Indicates if the timestep column should be treated as a DataTime rather than an integer.</param>
        /// <returns>
        /// The cached chart data; otherwise, null if there is no cached data for the specified parameters.
        /// </returns>        
        public static DataTable GetCachedData(
            Scenario resultScenario, string query, string tag, bool isTimestepDateTime)
        {
            ValidateResultScenario(resultScenario);

            ValidateQuery(query);

            // The file name depends on the query hash and the tag, so the same query with a
            // different tag reads a different file.
            string path = GetCacheFileName(resultScenario, query, tag);

            if (File.Exists(path))
            {
                // The invariant culture keeps parsing independent of the user's locale.
                DataTable dt = new DataTable("csv") { Locale = CultureInfo.InvariantCulture };

                // The caller must pass the same timestep kind that was used when the file was
                // written; otherwise a date field such as "2020-1-5" makes Convert.ToInt32 throw.
                if (isTimestepDateTime)
                {
                    dt.Columns.Add("Iteration", typeof(int));
                    dt.Columns.Add("Timestep", typeof(DateTime));
                    dt.Columns.Add("SumOfAmount", typeof(double));
                }
                else
                {
                    dt.Columns.Add("Iteration", typeof(int));
                    dt.Columns.Add("Timestep", typeof(int));
                    dt.Columns.Add("SumOfAmount", typeof(double));
                }                                

                using (StreamReader sr = new StreamReader(path))
                {
                    string line = null;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // No quoting is handled, so a value containing a comma would shift the
                        // fields. Every line must have at least three fields, or the index throws.
                        string[] values = line.Split(',');

                        object iteration = DBNull.Value;
                        object timestep = DBNull.Value;
                        object amount = DBNull.Value;

                        // An empty field becomes DBNull, matching how SetCachedData writes nulls
                        // as empty text.
                        if (!string.IsNullOrEmpty(values[0]))
                        {
                            iteration = Convert.ToInt32(values[0]);
                        }

                        if (!string.IsNullOrEmpty(values[1]))
                        {
                            if (isTimestepDateTime)
                            {
                                // Parses the "year-month-day" form written by SetCachedData, with
                                // no zero padding; for example, "2020-1-5" becomes 5 January 2020.
                                string[] tsValue = values[1].Split('-');
                                timestep = new DateTime(Convert.ToInt32(tsValue[0]), Convert.ToInt32(tsValue[1]), Convert.ToInt32(tsValue[2]));
                            }
                            else
                            {
                                timestep = Convert.ToInt32(values[1]);
                            }
                        }

                        if (!string.IsNullOrEmpty(values[2]))
                        {
                            // Kept as a string; the row's double column converts it when the row
                            // is added, and that conversion is culture-sensitive.
                            amount = values[2];
                        }

                        dt.Rows.Add(iteration, timestep, amount);
                    }
                }

                return dt;
            }

            // Null means no cache file exists; an empty file still returns a table with zero rows.
            return null;
        }

        /// <summary>
        /// Sets the cached chart data for the specified parameters.
        /// </summary>
        /// <param name="resultScenario">Result scenario for the cached data.</param>
        /// <param name="query">Query string.</param>
        /// <param name="data">Cached chart data; data columns must have names and types as follows: 
        /// "Iteration" (must be an integer), "Timestep" (must be an integer or a date), "SumOfAmount" (can be any valid numeric type).
        /// Required.</param>
        /// <param name="tag">Optional tag; can be null.</param>        
        public static void SetCachedData(Scenario resultScenario, string query, DataTable data, string tag)
        {
            ValidateResultScenario(resultScenario);

            ValidateQuery(query);

            ValidateData(data);

            string path = GetCacheFileName(resultScenario, query, tag);

            // Existing entries are never overwritten; a caller must remove the file before writing
            // new data for the same query and tag.
            if (File.Exists(path))
            {
                CoreShared.ThrowArgumentException("Cached data exists for the specified query.");
            }

            // Decided from the column type, not the values, so an object-typed Timestep column
            // holding dates is written unformatted.
            bool timestepIsDate = data.Columns["Timestep"].DataType == typeof(DateTime);

            using (StreamWriter sw = new StreamWriter(path))
            {
                foreach (DataRow row in data.Rows)
                {
                    object iter = row["Iteration"];
                    object ts = row["Timestep"];
                    object amount = row["SumOfAmount"];

                    // Null timesteps are written as an empty field, which GetCachedData reads back
                    // as DBNull.
                    if (ts != null && ts != DBNull.Value)
                    {
                        if (timestepIsDate)
                        {
                            DateTime date = Convert.ToDateTime(ts);
                            // The date is written without padding or a time part; time of day is
                            // lost.
                            ts = string.Format("{0}-{1}-{2}", date.Year, date.Month, date.Day);
                        }
                    }

                    // Written using the invariant culture, so a double always uses a period
                    // decimal separator and does not break the comma-split read.
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", iter, ts, amount));
                }
            }
        }

        /// <summary>
        /// Gets the full path to the chart cache folder for the specified result scenario; 
        /// the folder is created if it does not exist.
        /// </summary>
        /// <param name="scenario">Result scenario for the cached data.</param>
        /// <returns>Full path to the chart cache folder.</returns>
        public static string GetCacheFolderName(Scenario scenario)
        {
            // The cache sits under the scenario's temporary library folder; the true argument is
            // passed on to GetFolderName.
            string root = scenario.Library.GetFolderName(LibraryFolderType.Temporary, scenario, true);
            string cacheFolder = Path.Combine(root, "chart.cache");

            // Creating the folder on every lookup means callers can build paths without checking
            // for the folder first.
            if (!Directory.Exists(cacheFolder))
            {
                Directory.CreateDirectory(cacheFolder);
            }

            return cacheFolder;
        }

        private static void ValidateQuery(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                CoreShared.ThrowArgumentException("The query argument is not valid.");
            }
        }

        private static void ValidateResultScenario(Scenario resultScenario)
        {
            if (resultScenario == null)
            {
                CoreShared.ThrowArgumentException("The scenario argument is not valid.");
            }

            // Only result scenarios may use the cache, for both reading and writing.
            if (!resultScenario.IsResult)
            {
                CoreShared.ThrowArgumentException("The scenario must be a result scenario.");
            }
        }

        private static void ValidateData(DataTable data)
        {
            // An exact column count is required, so extra columns are rejected even when the three
            // required names exist. Column types are not checked here. A null table throws
            // NullReferenceException before any argument check.
            if (data.Columns.Count != 3 ||
                !data.Columns.Contains("Iteration") ||
                !data.Columns.Contains("Timestep") ||
                !data.Columns.Contains("SumOfAmount"))
            {
                CoreShared.ThrowArgumentException("The chart cache data is not in the correct format.");
            }
        }

        private static string GetCacheFileName(Scenario scenario, string query, string tag)
        {
            string folder = GetCacheFolderName(scenario);
            string fileName = GetQueryHashString(query);

            // Null adds no suffix, but an empty tag also yields the bare hash, so the two share
            // one file.
            if (tag != null)
            {
                // The tag is appended directly to the file name, so it must contain only
                // characters that are valid in a file name.
                fileName += tag;
            }

            return Path.Combine(folder, fileName);
        }

        private static string GetQueryHashString(string query)
        {
            // SHA-1 gives 20 bytes, which become a fixed 40-character lowercase hex name no matter
            // how long the query is.
            using (SHA1Cng hasher = new SHA1Cng())
            {
                byte[] hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(query));

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    // "x2" writes each byte as two lowercase hex digits; for example, byte 10
                    // becomes "0a", keeping the name length fixed.
                    sb.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
                }

                return sb.ToString();
            }
        }
    }
}
