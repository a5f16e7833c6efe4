using System;
using System.Collections.Generic;
using System.Data;

namespace PelbeRex.Core
{
    /// <summary>
    /// DistributionTypeDataSheet.
    /// </summary>
    internal class DistributionTypeDataSheet : DataSheet
    {
        /// <summary>
        /// Overridden to filter by package permissions.
        /// </summary>
        public override string CreateFilterSpec()
        {
            // Filter on package names for permissions

            return CoreShared.CreateUserDistributionTypeFilter(Project);
        }

        /// <summary>
        /// Overridden to delete rows.
        /// </summary>
        /// <param name="rows">Rows to delete.</param>
        public override void DeleteRows(IEnumerable<DataRow> rows)
        {
            // Delete everything except internal distributions

            List<DataRow> deleteRows = new List<DataRow>();

            foreach (DataRow row in rows)
            {
                // Internal distributions and rows with blank names are dropped silently instead of
                // raising an error.
                if (DataContainsDistributionTypeName(row["Name"]) && !DataIsInternal(row))
                {
                    deleteRows.Add(row);
                }
            }

            if (deleteRows.Count > 0)
            {
                base.DeleteRows(deleteRows);
            }
        }

        /// <summary>
        /// Overridden to validate data.
        /// </summary>
        /// <param name="proposedValue">Proposed data.</param>
        /// <param name="columnName">Name of column with proposed data.</param>
        public override void Validate(object proposedValue, string columnName)
        {
            // Blocked names are not allowed

            bool nameIsBlocked = IsBlockedName(Convert.ToString(proposedValue, System.Globalization.CultureInfo.InvariantCulture));

            if (nameIsBlocked)
            {
                CoreShared.ThrowDataException("The distribution type name '{0}' is reserved for internal use.  Please choose another name.", proposedValue);
            }

            // Call base class

            base.Validate(proposedValue, columnName);
        }

        /// <summary>
        /// Overridden to validate data.
        /// </summary>
        /// <param name="proposedData">Proposed data.</param>
        /// <param name="transferMethod">Transfer method being used to transfer data.</param>
        public override void Validate(DataTable proposedData, DataTransferMethod transferMethod)
        {
            foreach (DataRow row in proposedData.Rows)
            {
                if (DataContainsDistributionTypeName(row["Name"]))
                {
                    // Blocked names must also match the internal flag

                    string name = Convert.ToString(row["Name"], System.Globalization.CultureInfo.InvariantCulture);
                    bool nameIsInternal = DataIsInternal(row);
                    bool nameIsBlocked = IsBlockedName(name);

                    if (nameIsInternal && !nameIsBlocked)
                    {
                        // Both directions are enforced: a reserved name must be marked internal,
                        // and an internal row must use a reserved name.
                        CoreShared.ThrowDataException(string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "The distribution type name '{0}' is incorrectly marked as internal.",
                            name));
                    }
                    else if (!nameIsInternal && nameIsBlocked)
                    {
                        CoreShared.ThrowDataException(string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "The distribution type name '{0}' is reserved for internal use.  Please choose another name.",
                            name));
                    }
                }
            }

            // Call base class

            base.Validate(proposedData, transferMethod);
        }

        // Determines whether the given object contains a string distribution type name

        private static bool DataContainsDistributionTypeName(object data)
        {
            if (data == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(Convert.ToString(data, System.Globalization.CultureInfo.InvariantCulture)))
            {
                return false;
            }

            return true;
        }

        // Determines whether the given row contains an internal distribtion

        private static bool DataIsInternal(DataRow row)
        {
            if (row["IsInternal"] == DBNull.Value)
            {
                return false;
            }
            else
            {
                // The unboxing cast expects the flag to be stored as a long; a value of any other
                // boxed type throws InvalidCastException.
                if ((long)row["IsInternal"] != Booleans.BoolToInt(true))
                {
                    return false;
                }
            }

            return true;
        }

        // Determines whether the provided data has a name that is reserved for an internal distribution type

        private static bool IsBlockedName(object name)
        {
            if (DataContainsDistributionTypeName(name) == false)
            {
                return false;
            }

            // Convert to string and test equality (case insensitive, white space cleaning should already have occurred
            // by this point)

            string s = Convert.ToString(name, System.Globalization.CultureInfo.InvariantCulture);
            // Matching ignores case, so "normal" is blocked too. Leading or trailing spaces are
            // not trimmed here.
            if (string.Compare(s, "Beta", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(s, "Gamma", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(s, "Normal", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(s, "Uniform", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(s, "Uniform Integer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }
    }
}
