/*
 * Holds a read-only description of one data block for the workbook: an identifying name, a display
 * label, how the block is located (worksheet, table or named range), its location string and its
 * column names. Every value is fixed in the constructor and exposed only through getters. ToString
 * yields the display label, so lists of entries show that text.
 */
using System.Collections.Generic;

namespace PelbeRex.Excel
{
    //class ExcelManifestEntry................................................

    internal class ExcelManifestEntry
    {
        #region Instance Fields

        private readonly string m_Name;
        private readonly string m_DisplayName;
        /// <summary>
        /// The constructor always assigns this field, so the Worksheet initializer never survives
        /// construction.
        /// </summary>
        private readonly ReferenceType m_TransferReferenceType = ReferenceType.Worksheet;
        private readonly string m_Location;
        private readonly IEnumerable<string> m_ColumnNames;

        #endregion

        internal ExcelManifestEntry(

            string name, 
            string displayName,
            ReferenceType referenceType, 
            string location, 
            IEnumerable<string> columnNames
            )
        {
            m_Name = name;
            m_DisplayName = displayName;
            m_TransferReferenceType = referenceType;
            m_Location = location;
            m_ColumnNames = columnNames;
        }

        #region Internal Methods

        internal string Name
        {
            get { return (m_Name); }
        }

        internal string DisplayName
        {
            get { return (m_DisplayName); }
        }

        internal ReferenceType TransferReferenceType
        {
            get { return (m_TransferReferenceType); }
        }

        internal string Location
        {
            get { return (m_Location); }
        }

        internal IEnumerable<string> ColumnNames
        {
            get { return(m_ColumnNames); }
        }

        public override string ToString()
        {
            return (m_DisplayName);
        }

        #endregion
    }
}
