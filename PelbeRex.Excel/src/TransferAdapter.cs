/*
 * Binds a DataTable to the Excel objects it is written to or read from. It keeps the worksheet,
 * ranges, table object, visibility, protection, filter and sort settings alongside the source
 * table, a view of it and a second transfer table. The constructor validates the table and, when
 * name or display name is not given, derives it from TableName; the worksheet name always comes
 * from TableName. DataLocation is kept in step with the reference type: setting WorksheetName or
 * ReferenceType recomputes it, so the address used depends on which of the two was set last.
 * TransferAdapterCollection indexes adapters by Name.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace PelbeRex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    //class TransferAdapter...................................................

    internal class TransferAdapter
    {
        #region Private Fields

        private string m_Name;
        private string m_DisplayName;
        private DataTable m_DataSource;
        private DataView m_DataSourceView;
        private DataTable m_TransferDataSource;

        private string m_WorksheetName;
        private Excel.Worksheet m_Worksheet;
        private string m_DataLocation;
        /// <summary>
        /// Top-left cell of the block in A1 notation; defaults to the first cell of the sheet.
        /// </summary>
        private string m_StartingRangeSpecifier = "A1";
        private Excel.Range m_StartingRange;
        private Excel.Range m_FullRange;
        private Excel.Range m_DataRange;
        private Excel.Range m_HeaderRowRange;
        private Excel.ListObject m_TableObject;
        private bool m_IsProtected;
        private bool m_IsVisible = true;
        private bool m_IsAutoFilter = true;
        private string m_FilterSpecification;
        private string m_SortSpecification;
        /// <summary>
        /// Defaults to Worksheet, so the constructor's WorksheetName assignment also sets
        /// DataLocation to the table name.
        /// </summary>
        private ReferenceType m_ReferenceType = ReferenceType.Worksheet;

        /// <summary>
        /// Both descriptor collections are created once and have no setter, so callers fill them in
        /// place rather than replacing them.
        /// </summary>
        private readonly ColumnDescriptorCollection m_ColumnDescriptors = 
            new ColumnDescriptorCollection();
        private readonly ColumnDescriptorCollection m_TransferColumnDescriptors = 
            new ColumnDescriptorCollection();

        #endregion

        public override string ToString()
        {
            return (m_DisplayName);
        }

        public TransferAdapter(DataTable dataSource) : this(null, null, dataSource)
        {
        }

        public TransferAdapter(string name, DataTable dataSource) : this(name, null, dataSource)
        {
        }

        public TransferAdapter(string name, string displayName, DataTable dataSource)
        {
            // A null table, or one with an empty TableName, throws DataException, because
            // TableName supplies the default name, display name and worksheet name.
            Utilities.VALIDATE_NOT_NULL(
                dataSource, 
                "The DataTable is not valid.");

            Utilities.VALIDATE_STRING(
                dataSource.TableName, 
                "You must specify a name for all validation DataTables.");

            // Only null selects the default; an empty string passed as name or display name is
            // kept as given.
            if (name == null)
            {
                m_Name = dataSource.TableName;
            }
            else
            {
                m_Name = name;
            }

            if (displayName == null)
            {
                m_DisplayName = dataSource.TableName;
            }
            else
            {
                m_DisplayName = displayName;
            }

            m_DataSource = dataSource;
            // Assigned through the property so its validation and DataLocation update run; e.g. a
            // table named 'Orders' yields WorksheetName and DataLocation 'Orders'.
            WorksheetName = dataSource.TableName;
        }

        #region Internal Methods

        internal string Name
        {
            get { return (m_Name); }

            set { m_Name = value; }
        }

        internal string DisplayName
        {
            get { return (m_DisplayName); }

            set { m_DisplayName = value; }
        }

        internal DataTable DataSource
        {
            get { return (m_DataSource); }

            set { m_DataSource = value; }
        }

        internal DataView DataSourceView
        {
            get { return (m_DataSourceView); }

            set { m_DataSourceView = value; }
        }

        internal DataTable TransferDataSource
        {
            get { return (m_TransferDataSource); }

            set { m_TransferDataSource = value; }
        }

        public string WorksheetName
        {
            get { return (m_WorksheetName); }

            // Rejects null or empty names with DataException. DataLocation follows the sheet name
            // only while the reference type is Worksheet; for Table or NamedRange the generated
            // name stays.
            set
            {
                Utilities.VALIDATE_STRING(
                    value, 
                    "The Editing Worksheet name is not valid.");

                m_WorksheetName = value;

                if (m_ReferenceType == ReferenceType.Worksheet)
                { 
                    m_DataLocation = value; 
                }
            }
        }       

        internal Excel.Worksheet Worksheet
        {
            get { return (m_Worksheet); }

            set { m_Worksheet = value; }
        }

        internal string StartingRangeSpecifier
        {
            get { return (m_StartingRangeSpecifier); }

            set { m_StartingRangeSpecifier = value; }
        }

        internal Excel.Range StartingRange
        {
            get { return (m_StartingRange); }

            set { m_StartingRange = value; }
        }   
        
        internal Excel.Range FullRange
        {
            get { return (m_FullRange); }

            set { m_FullRange = value; }
        }

        internal Excel.Range DataRange
        {
            get { return (m_DataRange); }

            set { m_DataRange = value; }
        }

        internal Excel.Range HeaderRowRange
        {
            get { return (m_HeaderRowRange); }

            set { m_HeaderRowRange = value; }
        }

        internal Excel.ListObject TableObject
        {
            get { return (m_TableObject); }

            set { m_TableObject = value; }
        }

        /// <summary>
        /// Set directly, this overrides the derived address until WorksheetName or ReferenceType is
        /// assigned again.
        /// </summary>
        internal string DataLocation
        {
            get { return (m_DataLocation); }
            
            set { m_DataLocation = value; }
        }

        internal bool IsProtected
        {
            get { return (m_IsProtected); }

            set { m_IsProtected = value; }
        }

        internal bool IsVisible
        {
            get { return (m_IsVisible); }
            
            set { m_IsVisible = value; }
        }

        internal bool IsAutoFilter
        {
            get { return (m_IsAutoFilter); }
            set { m_IsAutoFilter = value; }
        }        

        internal string FilterSpecification
        {
            get { return (m_FilterSpecification); }
            set { m_FilterSpecification = value; }
        }

        internal string SortSpecification
        {
            get { return (m_SortSpecification);}
            set { m_SortSpecification = value; }
        }

        public ReferenceType ReferenceType
        {
            get { return (m_ReferenceType); }

            // Recomputes DataLocation from the current Name, e.g. Name 'Sales Data' gives
            // 'Table_Sales_Data' for Table and 'Range_Sales_Data' for NamedRange. A later change
            // to Name does not update it; reassign ReferenceType to refresh it. A value other than
            // these three leaves DataLocation unchanged.
            set
            {
                m_ReferenceType = value;

                if (value == ReferenceType.Worksheet)
                {
                    m_DataLocation = m_WorksheetName;
                }
                else if (value == ReferenceType.Table)
                {
                    m_DataLocation = Utilities.CreateExcelTableName(m_Name);
                }
                else if (value == ReferenceType.NamedRange)
                {
                    m_DataLocation = Utilities.CreateExcelRangeName(m_Name);
                }
            }
        }

        public ColumnDescriptorCollection ColumnDescriptors
        {
            get { return (m_ColumnDescriptors); }
        }

        internal ColumnDescriptorCollection TransferColumnDescriptors
        {
            get { return (m_TransferColumnDescriptors); }
        }

        #endregion
    }

    //class TransferAdapterCollection.........................................

    internal sealed class TransferAdapterCollection : KeyedCollection<string, TransferAdapter>
    {
        internal TransferAdapterCollection()
        {
        }

        /// <summary>
        /// Adapters are keyed by Name as it is at insertion. Adding two adapters with the same Name
        /// throws ArgumentException, and renaming an adapter already in the collection leaves it
        /// under its old key.
        /// </summary>
        protected override string GetKeyForItem(TransferAdapter item)
        {
            return item.Name;
        }
    } 
}
