/*
 * Static helpers for the Excel layer: parsing comma-separated lists, converting ReferenceType to
 * and from its display text, building Excel table and range names, converting colors, reading
 * nullable cells from DataRows, and checking arguments. The parsing and validation paths raise
 * DataException, with the validation routines all funnelling through VALIDATE_CONDITION, so
 * callers can catch one exception type for bad input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Excel = Microsoft.Office.Interop.Excel;
using Core = Microsoft.VisualBasic.CompilerServices.ProjectData;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PelbeRex.Excel
{
    //class Utilities.........................................................

    [StandardModule]
    [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "VB legacy code")]
    [SuppressMessage("Style", "IDE1006:NamingStyle", Justification = "VB legacy code")]
    [SuppressMessage("Microsoft.MaintainabilityRules",
        "SA1649:FileNameMustMatchTypeName", Justification = "VB legacy code")]
    internal sealed class Utilities
    {
        #region Internal Methods

        // Converts CSV string to List of fields.

        public static List<string> ListFromCSVString(string input)
        {
            // Null or empty input returns an empty list. Otherwise each field is trimmed, and any
            // field that is blank after trimming throws: ' a, b ,c' gives ['a','b','c'], while
            // 'a,,b' and 'a,' throw.
            List<string> result = new List<string>();

            if (!string.IsNullOrEmpty(input))
            {
                string[] fields = input.Split(',');

                if (fields.Length == 0)
                {
                    ThrowInvalidInputException(input);
                }

                foreach (string field in fields)
                {
                    string trimmedField = field.Trim();

                    if (string.IsNullOrEmpty(trimmedField))
                    {
                        ThrowInvalidInputException(input);
                    }
                    else
                    {
                        result.Add(trimmedField);
                    }
                }
            }

            return (result);
        }

        // Converts to data adapter reference type enum.

        [
        SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", 
            MessageId = "0")
        ]
        public static ReferenceType ReferenceTypeFromString(string r)
        {
            ReferenceType result;

            // CompareString with textCompare false is a binary, case-sensitive match, so only the
            // exact texts 'Table', 'Named Range' and 'Worksheet' are accepted; 'table' throws
            // DataException.
            if (Operators.CompareString(r, "Table", false) == 0)
            {
                result = ReferenceType.Table;
            }
            else if (Operators.CompareString(r, "Named Range", false) == 0)
            {
                result = ReferenceType.NamedRange;
            }
            else if (Operators.CompareString(r, "Worksheet", false) == 0)
            {
                result = ReferenceType.Worksheet;
            }
            else
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture,
                    "A reference type of '{0}' is not valid.", r));
            }

            return (result);
        }

        /// <summary>
        /// Inverse of ReferenceTypeFromString; a value outside the three known members returns null
        /// rather than throwing.
        /// </summary>
        public static string StringFromReferenceType(ReferenceType r)
        {
            string result;

            if (r == ReferenceType.Table)
            {
                result = "Table";
            }
            else if (r == ReferenceType.NamedRange)
            {
                result = "Named Range";
            }
            else if (r == ReferenceType.Worksheet)
            {
                result = "Worksheet";
            }
            else
            {
                result = null;
            }

            return (result);
        }

        /// <summary>
        /// Spaces become underscores and a prefix is added: 'Sales Data' gives 'Table_Sales_Data'.
        /// A null name throws NullReferenceException.
        /// </summary>
        public static string CreateExcelTableName(string name)
        {
            string tableName = name.Replace(" ", "_");

            return "Table_" + tableName;
        }

        /// <summary>
        /// Same scheme as CreateExcelTableName with the 'Range_' prefix, so a table and a range
        /// built from one name never collide.
        /// </summary>
        public static string CreateExcelRangeName(string name)
        {
            string rangeName = name.Replace(" ", "_");

            return "Range_" + rangeName;
        }

        // Converts .NET color to VBA color.

        [
        SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", 
            MessageId = "0")
        ]
        public static int RGBFromColor(Color clr)
        {
            // Information.RGB packs the channels as R + G*256 + B*65536, the layout Excel color
            // properties use; e.g. pure red gives 255 and pure blue gives 16711680. Alpha is
            // dropped.
            return Information.RGB(clr.R, clr.G, clr.B);
        }

        /// <summary>
        /// DBNull maps to null so callers can tell a missing value from an empty string; any other
        /// value is converted with VB string conversion rules. An unknown column name throws from
        /// the DataRow indexer.
        /// </summary>
        public static string DBRowStr(DataRow dr, string columnName)
        {
            return dr[columnName] == DBNull.Value ? null : Conversions.ToString(dr[columnName]);
        }

        #endregion

        #region Private Methods

        public static void ThrowInvalidInputException(string input)
        {
            throw new DataException(string.Format(CultureInfo.InvariantCulture,
                "The input string '{0}' is not in the correct format.", input));
        }

        #endregion

        #region Validation Routines

        public static void VALIDATE_STRING(string validateString, string errorMsg)
        {
            VALIDATE_CONDITION(!string.IsNullOrEmpty(validateString), errorMsg);
        }

        /// <summary>
        /// Passes only when the table has a column of that name; the string indexer of
        /// DataColumnCollection returns null for an unknown name rather than throwing.
        /// </summary>
        public static void VALIDATE_TABLE_COLUMN(string columnName, DataTable table, string errorMsg)
        {
            VALIDATE_CONDITION((table.Columns[columnName] != null), errorMsg);
        }

        public static void VALIDATE_NOT_NULL(object obj, string errorMsg)
        {
            VALIDATE_CONDITION(obj != null, errorMsg);
        }

        public static void VALIDATE_CONDITION(bool condition, string errorMsg)
        {
            if (!condition)
            {
                throw new DataException(errorMsg);
            }
        }

        #endregion
    }
}
