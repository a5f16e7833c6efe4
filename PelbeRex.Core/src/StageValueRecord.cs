/*
 * Wraps one stage-value DataRow, copying its ids, run order and auto flag into read-only fields at
 * construction and keeping the source row.
 */
using System.Data;

namespace PelbeRex.Core
{
    internal class StageValueRecord
    {
        private readonly int m_Id;
        private readonly int m_StageNameId;
        private readonly int m_TransformerId;
        private readonly int? m_RunOrder;
        private readonly bool m_IsAuto;
        private readonly DataRow m_Row;

        public int Id { get { return m_Id; } }
        public int StageNameId { get { return m_StageNameId; } }
        public int TransformerId { get { return m_TransformerId; } }
        public int? RunOrder { get { return m_RunOrder; } }
        public bool IsAuto { get { return m_IsAuto; } }
        public DataRow Row { get { return m_Row; } }

        public StageValueRecord(DataRow dr)
        {
            m_Id = System.Convert.ToInt32(dr["StageValueId"]);
            m_StageNameId = System.Convert.ToInt32(dr["StageNameId"]);
            // Unlike StageNameRecord, TransformerId is required here: it is converted directly, so
            // a DBNull throws.
            m_TransformerId = System.Convert.ToInt32(dr["TransformerId"]);
            // RunOrder may be absent and is kept as null.
            m_RunOrder = CoreShared.GetNullableInt(dr, "RunOrder");
            m_IsAuto = CoreShared.GetDataBool(dr["IsAuto"]);
            m_Row = dr;
        }
    }
}
