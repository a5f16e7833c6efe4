/*
 * Wraps a lookup DataTable used for validation lists, pairing a display column with an optional
 * value column. The constructor checks the table and column names and defaults Name and
 * WorksheetName to the table's name. When both columns are given, it builds two lookup maps in
 * opposite directions: display text to integer value, and integer value to display text. Each
 * build scans all rows not marked Deleted and throws DataException on a duplicate key, so a table
 * with a value column must have unique texts and unique values.
 */
using System.Data;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;
using System.Globalization;

namespace PelbeRex.Excel
{
    //class ValidationTable...................................................

    internal class ValidationTable
    {
        #region Instance Fields

        private readonly DataTable m_DataSource;
        private readonly string m_DisplayMember;
        private readonly string m_ValueMember;
        /// <summary>
        /// Both maps stay null unless a value member was supplied, so callers must check before
        /// using them.
        /// </summary>
        private readonly Dictionary<string, int> m_DisplayDictionary;
        private readonly Dictionary<int, string> m_ValueDictionary;
        /// <summary>
        /// Created empty and exposed without a setter, so callers add prefixes to this same list.
        /// </summary>
        private readonly List<string> m_ExcludeColumnPrefixes = new List<string>();
        private string m_Name;
        private string m_WorksheetName;
        private bool m_IsVisible = true;

        #endregion

        internal ValidationTable(
            DataTable dataSource, 
            string displayMember, 
            string valueMember = null)
        {
            // Checks run in order so each message names the first problem: missing table, missing
            // TableName, empty display member, then a display column absent from the table.
            Utilities.VALIDATE_CONDITION(
                dataSource != null, 
                "The DataTable is not valid.");

            Utilities.VALIDATE_STRING(
                dataSource.TableName, 
                "You must specify a name for all validation DataTables.");

            Utilities.VALIDATE_STRING(
                displayMember, 
                "The display member column is not valid.");

            Utilities.VALIDATE_TABLE_COLUMN(
                displayMember, 
                dataSource, 
                "The column does not exist in the specified table.");

            // The value member is optional; its column is checked only when a non-empty name is
            // given.
            if (!string.IsNullOrEmpty(valueMember))
            {
                Utilities.VALIDATE_STRING(
                    valueMember, 
                    "The value member column is not valid.");

                Utilities.VALIDATE_TABLE_COLUMN(
                    valueMember, 
                    dataSource, 
                    "The column does not exist in the specified table.");
            }

            m_Name = dataSource.TableName;
            m_DataSource = dataSource;
            m_DisplayMember = displayMember;
            m_ValueMember = valueMember;
            m_WorksheetName = dataSource.TableName;

            // The display member is already known to be non-empty here, so the maps are built
            // exactly when a value member was given.
            if (!string.IsNullOrEmpty(displayMember) & !string.IsNullOrEmpty(valueMember))
            {
                m_DisplayDictionary = this.CreateDisplayDictionary();
                m_ValueDictionary = this.CreateValueDictionary();
            }
        }

        #region Internal Methods

        internal string Name
        {
            get { return (m_Name); }
            set { m_Name = value; }
        }

        internal DataTable DataSource
        {
            get { return (m_DataSource); }
        }

        internal string WorksheetName
        {
            get { return (m_WorksheetName); }
            set { m_WorksheetName = value; }
        }

        internal bool IsVisible
        {
            get { return (m_IsVisible); }
            set { m_IsVisible = value; }
        }

        internal string DisplayMember
        {
            get { return (m_DisplayMember); }
        }

        internal string ValueMember
        {
            get { return (m_ValueMember); }
        }

        internal Dictionary<string, int> DisplayDictionary
        {
            get { return (m_DisplayDictionary); }
        }

        internal Dictionary<int, string> ValueDictionary
        {
            get { return (m_ValueDictionary); }
        }

        internal List<string> ExcludeColumnPrefixes
        {
            get { return (m_ExcludeColumnPrefixes); }
        }

        /// <summary>
        /// Maps display text to value. Rows marked Deleted are skipped because reading their
        /// current values throws. With rows ('Red',1) and ('Blue',2) the result is {Red:1, Blue:2};
        /// a second 'Red' row throws DataException. Values go through VB conversion, so a value
        /// cell of '3' becomes 3.
        /// </summary>
        private Dictionary<string, int> CreateDisplayDictionary()
        {           
            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (DataRow dr in this.DataSource.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    string str = Conversions.ToString(dr[DisplayMember]);
                    int val = Conversions.ToInteger(dr[ValueMember]);

                    if (result.ContainsKey(str))
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture,
                            "There are duplicate display strings for '{0}' in the table '{1}'. ",
                            str, this.DataSource.TableName));
                    }
                    else
                    {
                        result.Add(str, val);
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// Mirror of CreateDisplayDictionary keyed by value; rows ('Red',1) and ('Blue',1) pass the
        /// display build but throw here on the repeated 1. Because the constructor builds the
        /// display map first, a duplicate text is reported before a duplicate value.
        /// </summary>
        private Dictionary<int, string> CreateValueDictionary()
        {
            Dictionary<int, string> result = new Dictionary<int, string>();

            foreach (DataRow dr in this.DataSource.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    string str = Conversions.ToString(dr[DisplayMember]);
                    int val = Conversions.ToInteger(dr[ValueMember]);

                    if (result.ContainsKey(val))
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture,
                            "There are duplicate values for '{0}' in the table '{1}'. ",
                            val.ToString(CultureInfo.InvariantCulture), this.DataSource.TableName));
                    }
                    else
                    {
                        result.Add(val, str);
                    }
                }
            }

            return (result);
        }
        #endregion
    }
}
