using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// Helper class for reading and writing chart settings from the database.
    /// </summary>
    /// <remarks>
    /// Chart settings are stored in the core_Chart datasheet as a single row per chart.
    /// </remarks>
    class ChartSettingsHelper
    {
        private readonly int m_Id;
        private readonly Project m_Project;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="chartId">Chart ID.</param>
        /// <param name="project">Project containing the chart.</param>
        public ChartSettingsHelper(int chartId, Project project)
        {
            m_Id = chartId;           
            m_Project = project;
        }

        /// <summary>
        /// Method to set the chart is modified.
        /// </summary>
        /// <param name="ignoreReadOnly">Whether to ignore the read only flag.</param>
        public void SetChartModified(bool ignoreReadOnly = false)
        {
            DataSheet ds = m_Project.GetDataSheet("core_Chart");

            bool readOnly = false;

            if (!ignoreReadOnly)
            {
                // The read-only flag lives in the same chart row, so it is read through the row
                // lookup like any other setting.
                readOnly = GetChartBool("IsReadOnly");
            }

            // A change record is added only while the datasheet has none, so repeated edits leave
            // a single "Chart Modified" entry; a read-only chart never gets one.
            if (ds.Changes.Count == 0 && !readOnly)
            {
                ds.Changes.Add(new ChangeRecord(this, "Chart Modified"));
            }
        }

        /// <summary>
        /// Method to set a chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetChartValue(string columnName, object value)
        {
            DataRow row = GetChartRow();
            row[columnName] = value;

            this.SetChartModified(false);
        }
        
        /// <summary>
        /// Method to get a Boolean chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public bool GetChartBool(string columnName)
        {
            DataRow row = GetChartRow();

            return CoreShared.GetDataBool(row, columnName);
        }

        /// <summary>
        /// Method to set a Boolean chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetChartBool(string columnName, bool value)
        {
            DataRow row = GetChartRow();

            // Booleans are stored as integers in the row rather than as bool values.
            row[columnName] = Booleans.BoolToInt(value);

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to set the chart as read only.
        /// </summary>
        /// <remarks>A flag which marks the chart as read only.</remarks>
        /// <param name="value">Value to set.</param>
        public void SetChartReadOnly(bool value)
        {
            DataRow row = GetChartRow();

            row["IsReadOnly"] = Booleans.BoolToInt(value);

            // Read-only is bypassed here so that toggling the flag itself is always recorded, even
            // when the chart was or has just become read-only.
            this.SetChartModified(true);
        }

        /// <summary>
        /// Method to get an integer chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public int GetChartInt(string columnName)
        {
            DataRow row = GetChartRow();

            // Throws when the column is DBNull; use GetChartNullableInt for columns that may be
            // empty.
            return Convert.ToInt32(row[columnName], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Method to set an integer chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetChartInt(string columnName, int value)
        {
            DataRow row = GetChartRow();
            row[columnName] = value;

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get an integer chart value that may be null.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public int? GetChartNullableInt(string columnName)
        {
            DataRow row = GetChartRow();

            if (row[columnName] == DBNull.Value)
            {
                return null;
            }
            else
            {
                return Convert.ToInt32(row[columnName], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Method to get a double value which may be null.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public double? GetChartNullableDouble(string columnName)
        {
            DataRow row = GetChartRow();

            if (row[columnName] == DBNull.Value)
            {
                return null;
            }
            else
            {
                return Convert.ToDouble(row[columnName], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Method to set a nullable double value.
        /// </summary>
        /// <param name="columnName">The column name to set.</param>
        /// <param name="value">The value to set.</param>
        public void SetChartNullableDouble(string columnName, double? value)
        {
            DataRow row = this.GetChartRow();

            // Null is written as DBNull because a DataRow cannot hold a C# null.
            if (value is null)
            {
                row[columnName] = DBNull.Value;
            }
            else
            {
                row[columnName] = value.Value;
            }

            this.SetChartModified(false);
        }            

        /// <summary>
        /// Method to get a string chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public string GetChartString(string columnName)
        {
            DataRow row = GetChartRow();

            if (row[columnName] == DBNull.Value)
            {
                return null;
            }
            else
            {
                string s = Convert.ToString(row[columnName], CultureInfo.InvariantCulture);

                // Whitespace-only text is returned as null, matching how SetChartString stores it.
                if (string.IsNullOrWhiteSpace(s))
                {
                    return null;
                }
                else
                {
                    return s.Trim();
                }
            }
        }

        /// <summary>
        /// Method to set a string chart value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetChartString(string columnName, string value)
        {
            DataRow row = GetChartRow();

            // Blank or whitespace-only input is stored as DBNull, so readers see null instead of
            // an empty string; other text is trimmed first.
            if (string.IsNullOrWhiteSpace(value))
            {
                row[columnName] = DBNull.Value;
            }
            else
            {
                row[columnName] = value.Trim();
            }

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get the chart type.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Handles missing ChartType value.
        /// </remarks>
        public ChartType GetChartType()
        {
            DataRow row = GetChartRow();

            // Handle under-specified ChartType

            if (row["ChartType"] == DBNull.Value)
            {
                return ChartType.Line;
            }

            // The stored value is cast directly to long, so the column must hold a 64-bit integer;
            // any other boxed type throws InvalidCastException.
            if ((long)row["ChartType"] == 0L)
            {
                return ChartType.Line;
            }

            // Every nonzero value, including ones outside the known range, is read as a column
            // chart.
            return ChartType.Column;
        }

        /// <summary>
        /// Method to set a chart type.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        public void SetChartType(ChartType value)
        {
            DataRow row = GetChartRow();

            // Stored as the enum's integer value, which the reader compares against 0 for Line.
            row["ChartType"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get the timesteps.
        /// </summary>
        /// <param name="chartType">Chart type.</param>
        /// <returns></returns>
        public string GetTimesteps(ChartType chartType)
        {
            // Line and column charts keep separate timestep strings, so switching chart type keeps
            // each one's selection.
            if (chartType == ChartType.Line)
            {
                return GetChartString("TimestepsLine");
            }
            else
            {
                return GetChartString("TimestepsColumn");
            }
        }

        /// <summary>
        /// Method to set the timesteps.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        /// <param name="chartType">Chart type.</param>
        public void SetTimesteps(string value, ChartType chartType)
        {
            if (chartType == ChartType.Line)
            {
                SetChartString("TimestepsLine", value);
            }
            else
            {
                SetChartString("TimestepsColumn", value);
            }
        }

        /// <summary>
        /// Method to get the iteration type.
        /// </summary>
        /// <returns></returns>
        public IterationType GetIterationType()
        {
            DataRow row = GetChartRow();

            if (row["IterationType"] == DBNull.Value)
            {
                return IterationType.MeanValue;
            }

            long type = (long)row["IterationType"];

            if (type == 0L)
            {
                return IterationType.MeanValue;
            }

            if (type == 1L)
            {
                return IterationType.SingleValue;
            }

            // Any stored value other than 0 or 1 falls through to all iterations.
            return IterationType.AllValue;
        }

        /// <summary>
        /// Method to set the iteration type.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        public void SetIterationType(IterationType value)
        {
            DataRow row = GetChartRow();

            row["IterationType"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get an iteration value.
        /// </summary>
        /// <returns></returns>
        public int? GetIteration()
        {
            DataRow row = GetChartRow();

            if (row["Iteration"] == DBNull.Value)
            {
                return null;
            }
            else
            {
                return Convert.ToInt32(row["Iteration"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Method to set an iteration value.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        public void SetIteration(int value)
        {
            DataRow row = GetChartRow();

            row["Iteration"] = value;

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get the error bar type.
        /// </summary>
        /// <returns></returns>
        public ErrorBarType GetErrorBarType()
        {
            DataRow row = GetChartRow();

            if (row["ErrorBarType"] == DBNull.Value)
            {
                return ErrorBarType.None;
            }

            long type = (long)row["ErrorBarType"];

            if (type == 0L)
            {
                return ErrorBarType.None;
            }

            if (type == 1L)
            {
                return ErrorBarType.MinMax;
            }

            // Any stored value other than 0 or 1 is read as percentile error bars.
            return ErrorBarType.Percentile;
        }

        /// <summary>
        /// Method to set the error bar type.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        public void SetErrorBarType(ErrorBarType value)
        {
            DataRow row = GetChartRow();

            row["ErrorBarType"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get the panel line thickness.
        /// </summary>
        /// <returns></returns>
        public int GetPanelLineThickness()
        {
            int? n = this.GetChartNullableInt("PanelLineThickness");

            // A null thickness yields 2, not 0.
            return n ?? 2;
        }

        /// <summary>
        /// Method to get the panel Y-axis number style.
        /// </summary>
        /// <returns></returns>
        public ChartNumberStyle GetPanelYAxisNumberStyle()
        {
            DataRow row = GetChartRow();

            if (row["PanelYAxisNumberStyle"] == DBNull.Value)
            {
                return ChartNumberStyle.Number;
            }

            long typeInteger = (long)row["PanelYAxisNumberStyle"];

            if (typeInteger == 0L)
            {
                return ChartNumberStyle.Number;
            }
            else if (typeInteger == 1L)
            {
                return ChartNumberStyle.Currency;
            }
            else
            {
                // Values above 1 all map to scientific; the Y axis has no date styles, unlike the
                // X axis.
                return ChartNumberStyle.Scientific;
            }
        }

        /// <summary>
        /// Method to set the panel Y-axis number style.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        public void SetPanelYAxisNumberStyle(ChartNumberStyle value)
        {
            DataRow row = GetChartRow();
            row["PanelYAxisNumberStyle"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get the Y-axis decimal places.
        /// </summary>
        /// <returns></returns>
        public int GetYAxisDecimalPlaces()
        {
            int? n = this.GetChartNullableInt("PanelYAxisDecimalPlaces");

            // A null Y-axis setting yields 2 decimal places, while the X axis defaults to 0.
            return n ?? 2;
        }

        /// <summary>
        /// Method to get the panel X-axis number style.
        /// </summary>
        /// <returns></returns>
        public ChartNumberStyle GetPanelXAxisNumberStyle()
        {
            DataRow row = GetChartRow();

            if (row["PanelXAxisNumberStyle"] == DBNull.Value)
            {
                return ChartNumberStyle.Number;
            }

            long typeInteger = (long)row["PanelXAxisNumberStyle"];

            if (typeInteger == 0L)
            {
                return ChartNumberStyle.Number;
            }
            else if (typeInteger == 1L)
            {
                return ChartNumberStyle.Currency;
            }
            else if (typeInteger == 2L)
            {
                return ChartNumberStyle.Scientific;
            }
            else if (typeInteger == 100L)
            {
                return ChartNumberStyle.DateTime_yyyy_MM_dd;
            }
            else if (typeInteger == 101L)
            {
                return ChartNumberStyle.DateTime_yyyy_MMM;
            }
            else if (typeInteger == 102L)
            {
                return ChartNumberStyle.DateTime_MMM_dd;
            }
            else
            {
                // Default choice if we find something unexpected                    

                return ChartNumberStyle.Number;
            }
        }

        /// <summary>
        /// Method to set the panel X-axis number style.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        public void SetPanelXAxisNumberStyle(ChartNumberStyle value)
        {
            DataRow row = GetChartRow();
            row["PanelXAxisNumberStyle"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            this.SetChartModified(false);
        }

        /// <summary>
        /// Method to get the X-axis decimal places.
        /// </summary>
        /// <returns></returns>
        public int GetXAxisDecimalPlaces()
        {
            int? n = this.GetChartNullableInt("PanelXAxisDecimalPlaces");

            // A null X-axis setting yields 0 decimal places.
            return n ?? 0;
        }

        /// <summary>
        /// Method to get the chart row.
        /// </summary>
        /// <returns></returns>
        public DataRow GetChartRow()
        {
            // The chart row is looked up by primary key, which the table may not have yet.
            DataTable dt = m_Project.GetDataSheet("core_Chart").GetData();

            if (dt.PrimaryKey.Length == 0)
            {
                // The first column is taken as the key when none is set; Rows.Find throws on a
                // table without a primary key.
                dt.PrimaryKey = new DataColumn[] { dt.Columns[0] };
            }

            // Returns null when no row has this chart ID, and every caller then fails on the
            // indexer.
            return dt.Rows.Find(m_Id);
        }
    }
}
