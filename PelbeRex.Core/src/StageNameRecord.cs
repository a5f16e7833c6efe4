/*
 * Wraps one stage-name DataRow, reading its values once in the constructor into read-only fields
 * and keeping the row itself for later access.
 */
using System.Data;

namespace PelbeRex.Core
{
    internal class StageNameRecord
    {
        private readonly int m_Id;
        private readonly string m_Name;
        private readonly int? m_TransformerId;
        private readonly bool m_IsAuto;
        private readonly DataRow m_Row;

        public int Id { get { return m_Id; } }
        public string Name { get { return m_Name; } }
        public int? TransformerId { get { return m_TransformerId; } }
        public bool IsAuto { get { return m_IsAuto; } }
        public DataRow Row { get { return m_Row; } }

        public StageNameRecord(DataRow dr)
        {
            // StageNameId must hold a value Convert.ToInt32 accepts; a DBNull here throws.
            m_Id = System.Convert.ToInt32(dr["StageNameId"]);
            m_Name = CoreShared.GetDataStr(dr, "Name");
            // Read through the nullable helper, so a missing transformer gives null rather than an
            // exception.
            m_TransformerId = CoreShared.GetNullableInt(dr, "TransformerId");
            m_IsAuto = CoreShared.GetDataBool(dr["IsAuto"]);
            m_Row = dr;
        }
    }
}
