/*
 * Describes one chart variable: the sheet and column to sum, plus the filters and settings that
 * ChartComputationTable reads when it builds its query. Most values are fixed in the constructor;
 * StringId, IncludeDataFilter, TransformerId and Id can change afterwards. StringId starts as the
 * variable name and is rebuilt whenever Id is set, and ToString returns it.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    public class ChartDescriptor : DescriptorBase
    {
        /// <summary>
        /// Backing value for Id.
        /// </summary>
        private int c_Id;
        private string m_StringId;
        private readonly string m_DisaggregateTitle;
        private readonly string m_DisaggregateFilter;
        private string m_IncludeDataFilter;
        private readonly bool m_SkipTimestepZero;
        private readonly string m_VariableSourceColumnName;
        private readonly int? m_VariableSourceValue;
        private readonly string m_SubsetFilter;
        /// <summary>
        /// Not readonly: it can be set after construction and is read when the sum query is built,
        /// where null keeps only rows with no transformer.
        /// </summary>
        private int? m_TransformerId;

        public string StringId
        {
            get { return m_StringId; }
            internal set { m_StringId = value; }
        }

        public string DisaggregateTitle
        {
            get { return m_DisaggregateTitle; }
        }

        public string DisaggregateFilter
        {
            get { return m_DisaggregateFilter; }
        }

        public string IncludeDataFilter
        {
            get { return m_IncludeDataFilter; }
            internal set { m_IncludeDataFilter = value; }
        }

        public bool SkipTimestepZero
        {
            get { return m_SkipTimestepZero; }
        }

        public string VariableSourceColumnName
        {
            get { return m_VariableSourceColumnName; }
        }

        public int? VariableSourceValue
        {
            get { return m_VariableSourceValue; }
        }

        public int? TransformerId
        {
            get { return m_TransformerId; }
            set { m_TransformerId = value; }
        }

        public string SubsetFilter
        {
            get { return m_SubsetFilter; }
        }

        public ChartDescriptor(
            string variableName,
            string variableDisplayName,
            string datasheetName,
            string columnName,
            string disaggregateTitle,
            string disaggregateFilter,
            string includeDataFilter,
            bool skipTimestepZero,
            string variableSourceColumnName,
            int? variableSourceValue,
            string subsetFilter)
            : base(variableName, variableDisplayName, datasheetName, columnName)
        {
            m_DisaggregateTitle = disaggregateTitle;
            m_DisaggregateFilter = disaggregateFilter;
            this.IncludeDataFilter = includeDataFilter;
            m_SkipTimestepZero = skipTimestepZero;
            m_VariableSourceColumnName = variableSourceColumnName;
            m_VariableSourceValue = variableSourceValue;
            m_SubsetFilter = subsetFilter;
            this.StringId = variableName;
        }

        /// <summary>
        /// Setting the id also rebuilds StringId; id 7 with variable "Cost" gives "[7]-[Cost]".
        /// </summary>
        internal int Id
        {
            get { return c_Id; }

            set
            {
                c_Id = value;
                this.StringId = string.Format("[{0}]-[{1}]", c_Id, this.VariableName);
            }
        }

        /// <summary>
        /// The initializer sets Id before StringId, so the clone ends with the source's StringId
        /// even when it differs from the form that setting Id would build.
        /// </summary>
        public ChartDescriptor Clone()
        {
            ChartDescriptor ssClone = new ChartDescriptor(
                VariableName, 
                this.DisplayName, 
                this.DatasheetName,
                this.ColumnName, 
                this.DisaggregateTitle, 
                this.DisaggregateFilter, 
                this.IncludeDataFilter, 
                this.SkipTimestepZero, 
                this.VariableSourceColumnName,
                this.VariableSourceValue,
                this.SubsetFilter)
            {
                Id = this.Id,
                StringId = this.StringId
            };

            return ssClone;
        }

        public override string ToString()
        {
            return this.StringId;
        }
    }

    /// <summary>
    /// Its constructor is internal, so only this assembly creates instances.
    /// </summary>
    public class ChartDescriptorCollection : Collection<ChartDescriptor>
    {
        internal ChartDescriptorCollection()
        {
        }
    }
}
