/*
 * Holds one transformer's identity and is read-only after construction. It can be built from a
 * bare name, which sets Name and DisplayName to that name and leaves Id at 0 and PackageName and
 * Row null. It can also be built from a DataRow, which reads the TransformerId, Name, DisplayName
 * and PackageName columns and keeps the row.
 */
using System;
using System.Data;


namespace PelbeRex.Core
{
    internal class TransformerRecord
    {
        private readonly int m_Id;
        private readonly string m_Name;
        private readonly string m_DisplayName;
        private readonly string m_PackageName;
        private readonly DataRow m_Row;

        public int Id
        {
            get
            {
                return m_Id;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        public string PackageName
        {
            get
            {
                return m_PackageName;
            }
        }

        public DataRow Row
        {
            get
            {
                return m_Row;
            }
        }

        public TransformerRecord(string transformerName)
        {
            m_Name = transformerName;
            m_DisplayName = transformerName;
        }

        public TransformerRecord(DataRow dr)
        {
            // Convert.ToInt32 throws if TransformerId holds DBNull. The indexer throws if the row
            // has no such column.
            m_Id = Convert.ToInt32(dr["TransformerId"]);
            m_Name = CoreShared.GetDataStr( dr, "Name" );
            m_DisplayName = CoreShared.GetDataStr( dr, "DisplayName" );
            m_PackageName = CoreShared.GetDataStr( dr, "PackageName" );
            // The source row is kept so callers can read columns beyond the four copied into
            // fields.
            m_Row = dr;
        }
    }
}
