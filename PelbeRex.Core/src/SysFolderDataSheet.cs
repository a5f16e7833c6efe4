/*
 * Validates custom locations for the library's data, temporary, backup, publish and external data
 * folders, all held in one row. Each Validate call first rebuilds two pieces of shared state: the
 * reserved folder paths from the library, and a map from column name to each non-empty folder path
 * in the row. Each proposed path is then tested in a fixed order. It may not be the folder that
 * contains the library, may not equal or sit inside a reserved folder, and may not equal, sit
 * inside or contain another custom folder. The first failing rule throws a data exception. Null or
 * empty values skip every rule.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for system folder locations.
    //------------------------------------------------------------------------------------
    internal class SysFolderDataSheet : DataSheet
    {
        #region Private Constants

        /// <summary>
        /// Each of these messages belongs to one rule below and is thrown as a data exception.
        /// </summary>
        private static readonly string m_sResourceErrorLibraryDir = "A custom PelbeRex folder cannot be the same as the Library's containing folder.";
        private static readonly string m_sResourceErrorReservedFolderName = "The custom PelbeRex folder name is not valid because it is a reserved folder name.";
        private static readonly string m_sResourceErrorChildOfReservedFolder = "A custom PelbeRex folder cannot be a child of a reserved PelbeRex folder.";
        private static readonly string m_sResourceErrorIdenticalToOtherFolder = "A custom PelbeRex folder cannot be identical to another custom PelbeRex folder.";
        private static readonly string m_sResourceErrorChildOfOtherFolder = "A custom PelbeRex folder cannot be a child of another custom PelbeRex folder.";
        private static readonly string m_sResourceErrorParentOfOtherFolder = "A custom PelbeRex folder cannot be the parent of another custom PelbeRex folder.";

        #endregion Private Constants

        #region Private Variables

        /// <summary>
        /// Rebuilt at the start of every Validate call, before any check method reads it.
        /// </summary>
        private List<string> m_reservedFolderNames;
        /// <summary>
        /// Maps each column name to the non-empty path in that column; a column's own entry is
        /// skipped when that column is checked, so a folder is never compared with itself.
        /// </summary>
        private Dictionary<string, string> m_dataFolderLookup;

        #endregion Private Constants

        #region Public Methods

        public override void Validate(object proposedValue, string columnName)
        {
            base.Validate(proposedValue, columnName);

            m_reservedFolderNames = GetReservedFolderNames();
            // For a single value, the other folders come from the sheet's current row, which may
            // still hold the old value of the column being checked; that entry is skipped by
            // column name.
            m_dataFolderLookup = GetDataFolderLookup(GetDataRow());

            ValidateProposedFolderLocation(proposedValue, columnName);
        }

        public override void Validate(DataTable proposedData, DataTransferMethod transferMethod)
        {
            base.Validate(proposedData, transferMethod);
            
            m_reservedFolderNames = GetReservedFolderNames();
            // A table is checked against its own first row only, so each proposed path is compared
            // with the other proposed paths, not with the stored ones.
            m_dataFolderLookup = GetDataFolderLookup(proposedData.Rows[0]);

            // All five columns are checked in turn, and the first rule that fails stops the
            // remaining checks.
            ValidateProposedFolderLocation(proposedData.Rows[0]["DataFolderName"], "DataFolderName");
            ValidateProposedFolderLocation(proposedData.Rows[0]["TempFolderName"], "TempFolderName");
            ValidateProposedFolderLocation(proposedData.Rows[0]["BackupFolderName"], "BackupFolderName");
            ValidateProposedFolderLocation(proposedData.Rows[0]["PublishFolderName"], "PublishFolderName");
            ValidateProposedFolderLocation(proposedData.Rows[0]["ExternalDataFolderName"], "ExternalDataFolderName");
        }
        
        #endregion Public Methods

        #region Private Methods

        private void ValidateProposedFolderLocation(object proposedValue, string columnName)
        {
            string proposedFolderLocation = GetProposedFolderLocation(proposedValue);
            if (proposedFolderLocation == null) return;

            ValidateCannotBeLibraryFolder(proposedFolderLocation);
            ValidateCannotBeReservedFolderName(proposedFolderLocation);
            ValidateCannotBeChildOfReservedFolder(proposedFolderLocation);
            ValidateCannotBeIdenticalToOtherFolder(proposedFolderLocation, columnName);
            ValidateCannotBeChildOfOtherFolder(proposedFolderLocation, columnName);
            ValidateCannotBeParentOfOtherFolder(proposedFolderLocation, columnName);
        }

        private void ValidateCannotBeLibraryFolder(string newFolderLocation)
        {
            // The connection string is used as the library file path, and its parent is the folder
            // the library sits in.
            DirectoryInfo dir = new DirectoryInfo(Library.Connection.ConnectionString);

            if (CoreShared.PathsIdentical(newFolderLocation, dir.Parent.FullName))
            {
                CoreShared.ThrowDataException(m_sResourceErrorLibraryDir);
            }
        }

        private void ValidateCannotBeReservedFolderName(string newFolderLocation)
        {
            foreach (string folderName in m_reservedFolderNames)
            {
                // A proposed path equal to any of the five library folder paths is refused.
                if (CoreShared.PathsIdentical(folderName, newFolderLocation))
                {
                    CoreShared.ThrowDataException(m_sResourceErrorReservedFolderName);
                }
            }
        }

        private void ValidateCannotBeChildOfReservedFolder(string newFolderLocation)
        {
            foreach (string folderName in m_reservedFolderNames)
            {
                // The arguments are parent first, then child, so this refuses any path nested
                // under a reserved folder.
                if (CoreShared.ParentDirectoryContainsChild(folderName, newFolderLocation))
                {
                    CoreShared.ThrowDataException(m_sResourceErrorChildOfReservedFolder);
                }
            }
        }

        private void ValidateCannotBeIdenticalToOtherFolder(string newFolderLocation, string newColumnName)
        {
            foreach (KeyValuePair<string, string> datafolderInfo in m_dataFolderLookup)
            {
                // For example, validating TempFolderName against a row whose DataFolderName
                // already holds the same path throws here.
                if (datafolderInfo.Key != newColumnName &&
                    CoreShared.PathsIdentical(newFolderLocation, datafolderInfo.Value))
                {
                    CoreShared.ThrowDataException(m_sResourceErrorIdenticalToOtherFolder);
                }
            }
        }

        private void ValidateCannotBeChildOfOtherFolder(string newFolderLocation, string newColumnName)
        {
            foreach (KeyValuePair<string, string> datafolderInfo in m_dataFolderLookup)
            {
                // Here the other custom folder is the parent and the proposed path is the child.
                if (datafolderInfo.Key != newColumnName &&
                    CoreShared.ParentDirectoryContainsChild(datafolderInfo.Value, newFolderLocation))
                {
                    CoreShared.ThrowDataException(m_sResourceErrorChildOfOtherFolder);
                }
            }
        }

        private void ValidateCannotBeParentOfOtherFolder(string newFolderLocation, string newColumnName)
        {
            foreach (KeyValuePair<string, string> datafolderInfo in m_dataFolderLookup)
            {
                // The arguments are reversed from the previous check: the proposed path is the
                // parent, and any other folder inside it is refused.
                if (datafolderInfo.Key != newColumnName &&
                    CoreShared.ParentDirectoryContainsChild(newFolderLocation, datafolderInfo.Value))
                {
                    CoreShared.ThrowDataException(m_sResourceErrorParentOfOtherFolder);
                }
            }
        }

        private List<string> GetReservedFolderNames()
        {
            // The paths are requested from the library on every call, with true passed for each of
            // the five folder types.
            return new List<string>()
            {
                Library.GetFolderNameInternal(LibraryFolderType.Data, true),
                Library.GetFolderNameInternal(LibraryFolderType.Temporary, true),
                Library.GetFolderNameInternal(LibraryFolderType.Backup, true),
                Library.GetFolderNameInternal(LibraryFolderType.Publish, true),
                Library.GetFolderNameInternal(LibraryFolderType.ExtData, true),
            };
        }

        private Dictionary<string, string> GetDataFolderLookup(DataRow dr)
        {
            Dictionary<string, string> dataFolderResults = new Dictionary<string, string>();

            // A null row yields an empty map, so only the library-folder and reserved-folder rules
            // can fail.
            if (dr != null)
            {
                AddDataFolderToDictionary("DataFolderName", ref dataFolderResults, dr);
                AddDataFolderToDictionary("TempFolderName", ref dataFolderResults, dr);
                AddDataFolderToDictionary("BackupFolderName", ref dataFolderResults, dr);
                AddDataFolderToDictionary("PublishFolderName", ref dataFolderResults, dr);
                AddDataFolderToDictionary("ExternalDataFolderName", ref dataFolderResults, dr);
            }

            return dataFolderResults;
        }

        /// <summary>
        /// Null or empty paths are left out, so a folder that is not set never matches another
        /// folder.
        /// </summary>
        private static void AddDataFolderToDictionary(string colName, ref Dictionary<string, string> dict, DataRow dr)
        {
            string location = CoreShared.GetDataStr(dr, colName);

            if (!string.IsNullOrEmpty(location))
            {
                dict.Add(colName, location);
            }
        }

        private static string GetProposedFolderLocation(object proposedValue)
        {
            if (proposedValue == null || proposedValue == DBNull.Value)
            {
                return null;
            }

            // Non-string values are converted to text before the empty check.
            string proposedFolderLocation = Convert.ToString(proposedValue);

            if (string.IsNullOrEmpty(proposedFolderLocation))
            {
                return null;
            }

            return proposedFolderLocation;
        }
        
        #endregion Private Methods
    }
}
