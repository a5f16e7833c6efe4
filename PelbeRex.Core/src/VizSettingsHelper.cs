using System;
using System.Data;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// Helper class for reading and writing map and image settings from the database.
    /// </summary>
    /// <remarks>
    /// Map settings are stored in the core_Map datasheet and image settings in the core_Image
    /// datasheet, as a single row per map or image.
    /// </remarks>
    class VizSettingsHelper
    {
        private readonly string m_DataSheetName;
        private readonly int m_Id;
        private readonly Project m_Project;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataSheetName">Datasheet holding the settings: core_Map or core_Image.</param>
        /// <param name="id">Map or image ID.</param>
        /// <param name="project">Project containing the map or image.</param>
        public VizSettingsHelper(string dataSheetName, int id, Project project)
        {
            m_DataSheetName = dataSheetName;
            m_Id = id;
            m_Project = project;
        }

        /// <summary>
        /// Method to set the map or image is modified.
        /// </summary>
        /// <param name="ignoreReadOnly">Whether to ignore the read only flag.</param>
        public void SetModified(bool ignoreReadOnly = false)
        {
            DataSheet ds = m_Project.GetDataSheet(m_DataSheetName);

            bool readOnly = false;

            if (!ignoreReadOnly)
            {
                readOnly = GetBool("IsReadOnly");
            }

            if (ds.Changes.Count == 0 && !readOnly)
            {
                ds.Changes.Add(new ChangeRecord(this, m_DataSheetName == "core_Map" ? "Map Modified" : "Image Modified"));
            }
        }

        /// <summary>
        /// Method to set a value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetValue(string columnName, object value)
        {
            DataRow row = GetRow();
            row[columnName] = value;

            this.SetModified(false);
        }

        /// <summary>
        /// Method to get a Boolean value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public bool GetBool(string columnName)
        {
            DataRow row = GetRow();

            return CoreShared.GetDataBool(row, columnName);
        }

        /// <summary>
        /// Method to set a Boolean value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetBool(string columnName, bool value)
        {
            DataRow row = GetRow();

            row[columnName] = Booleans.BoolToInt(value);

            this.SetModified(false);
        }

        /// <summary>
        /// Method to set the map or image as read only.
        /// </summary>
        /// <param name="value">Value to set.</param>
        public void SetReadOnly(bool value)
        {
            DataRow row = GetRow();

            row["IsReadOnly"] = Booleans.BoolToInt(value);

            // Read-only is bypassed so that toggling the flag itself is always recorded.
            this.SetModified(true);
        }

        /// <summary>
        /// Method to get an integer value that may be null.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public int? GetNullableInt(string columnName)
        {
            DataRow row = GetRow();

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
        /// Method to set an integer value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetInt(string columnName, int value)
        {
            DataRow row = GetRow();
            row[columnName] = value;

            this.SetModified(false);
        }

        /// <summary>
        /// Method to get a string value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns></returns>
        public string GetString(string columnName)
        {
            DataRow row = GetRow();

            if (row[columnName] == DBNull.Value)
            {
                return null;
            }
            else
            {
                string s = Convert.ToString(row[columnName], CultureInfo.InvariantCulture);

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
        /// Method to set a string value.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="value">Value to be set.</param>
        public void SetString(string columnName, string value)
        {
            DataRow row = GetRow();

            if (string.IsNullOrWhiteSpace(value))
            {
                row[columnName] = DBNull.Value;
            }
            else
            {
                row[columnName] = value.Trim();
            }

            this.SetModified(false);
        }

        public string GetTimesteps()
        {
            return GetString("Timesteps");
        }

        public void SetTimesteps(string value)
        {
            SetString("Timesteps", value);
        }

        public int? GetIteration()
        {
            return GetNullableInt("Iteration");
        }

        public void SetIteration(int value)
        {
            SetInt("Iteration", value);
        }

        public bool GetShowScenarioName()
        {
            return GetBool("ShowScenarioName");
        }

        public void SetShowScenarioName(bool value)
        {
            SetBool("ShowScenarioName", value);
        }

        public bool GetShowScenarioId()
        {
            return GetBool("ShowScenarioId");
        }

        public void SetShowScenarioId(bool value)
        {
            SetBool("ShowScenarioId", value);
        }

        public bool GetShowIndicatorLabel()
        {
            return GetBool("ShowIndicatorLabel");
        }

        public void SetShowIndicatorLabel(bool value)
        {
            SetBool("ShowIndicatorLabel", value);
        }

        public bool GetShowTimestepLabel()
        {
            return GetBool("ShowTimestepLabel");
        }

        public void SetShowTimestepLabel(bool value)
        {
            SetBool("ShowTimestepLabel", value);
        }

        public bool GetShowTimestepPrefix()
        {
            return GetBool("ShowTimestepPrefix");
        }

        public void SetShowTimestepPrefix(bool value)
        {
            SetBool("ShowTimestepPrefix", value);
        }

        public bool GetShowTimestamp()
        {
            return GetBool("ShowTimestamp");
        }

        public void SetShowTimestamp(bool value)
        {
            SetBool("ShowTimestamp", value);
        }

        public bool GetNestLabels()
        {
            return GetBool("NestLabels");
        }

        public void SetNestLabels(bool value)
        {
            SetBool("NestLabels", value);
        }

        /// <summary>
        /// A null panel size yields 100, the size a new map or image panel starts with.
        /// </summary>
        public int GetPanelSize()
        {
            int? n = GetNullableInt("PanelSize");

            return n ?? 100;
        }

        public void SetPanelSize(int value)
        {
            SetInt("PanelSize", value);
        }

        public string GetViewExtent()
        {
            return GetString("ViewExtent");
        }

        public void SetViewExtent(string value)
        {
            SetString("ViewExtent", value);
        }

        /// <summary>
        /// Method to get the map or image row.
        /// </summary>
        /// <returns></returns>
        public DataRow GetRow()
        {
            DataTable dt = m_Project.GetDataSheet(m_DataSheetName).GetData();

            if (dt.PrimaryKey.Length == 0)
            {
                dt.PrimaryKey = new DataColumn[] { dt.Columns[0] };
            }

            return dt.Rows.Find(m_Id);
        }
    }
}
