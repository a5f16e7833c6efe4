namespace PelbeRex.Core
{
    /// <summary>
    /// Provides meta data about a transformer.
    /// </summary>
    internal class TransformerMetaData : MetaDataClass
    {
        private readonly Package m_Package;
        /// <summary>
        /// Created once per transformer and never replaced, so sheets added through the
        /// PipelineDataSheetMetaData property stay attached to this instance.
        /// </summary>
        private readonly PipelineDataSheetMetaDataCollection m_PipelineDataSheetMetaData = new PipelineDataSheetMetaDataCollection();
        /// <summary>
        /// The flags below are independent booleans with setters; nothing here stops more than one
        /// from being true at the same time.
        /// </summary>
        private bool m_IsPipeline;
        private bool m_IsExport;
        private bool m_IsFolderExport;
        private bool m_IsRasterExport;
        private bool m_IsStochasticTime;
        private bool m_IsMultiprocessing;
        /// <summary>
        /// Program name and arguments stay null until set, so any consumer must handle the unset
        /// case.
        /// </summary>
        private string m_ProgramName;
        private string m_ProgramArguments;

        /// <summary>
        /// Gets the package to which this transformer belongs.
        /// </summary>
        public Package Package
        {
            get
            {
                return m_Package;
            }
        }

        /// <summary>
        /// Gets or sets true if the transformer is a pipeline transformer; 
        /// otherwise false.
        /// </summary>
        public bool IsPipeline
        {
            get
            {
                return m_IsPipeline;
            }
            set
            {
                m_IsPipeline = value;
            }
        }

        /// <summary>
        /// Gets or sets true if the transformer is an export transformer; 
        /// otherwise false.
        /// </summary>
        public bool IsExport
        {
            get
            {
                return m_IsExport;
            }
            set
            {
                m_IsExport = value;
            }
        }

        /// <summary>
        /// Gets or sets true if the transformer is a folder export transformer; 
        /// otherwise false.
        /// </summary>
        public bool IsFolderExport
        {
            get
            {
                return m_IsFolderExport;
            }
            set
            {
                m_IsFolderExport = value;
            }
        }

        /// <summary>
        /// Gets or sets true if the transformer is a raster export transformer; 
        /// otherwise false.
        /// </summary>
        public bool IsRasterExport
        {
            get
            {
                return m_IsRasterExport;
            }
            set
            {
                m_IsRasterExport = value;
            }
        }

        /// <summary>
        /// Gets or sets true if the transformer is a time-since calculator 
        /// transformer; otherwise false.
        /// </summary>
        public bool IsStochasticTime
        {
            get
            {
                return m_IsStochasticTime;
            }
            set
            {
                m_IsStochasticTime = value;
            }
        }

        /// <summary>
        /// Gets or sets true if the transformer supports multi-processing 
        /// (using spatial splitting); otherwise false.
        /// </summary>
        public bool IsMultiprocessing
        {
            get
            {
                return m_IsMultiprocessing;
            }
            set
            {
                m_IsMultiprocessing = value;
            }
        }

        /// <summary>
        /// Gets or sets name of program to run for the transformer command.
        /// </summary>
        public string ProgramName
        {
            get
            {
                return m_ProgramName;
            }
            set
            {
                m_ProgramName = value;
            }
        }

        /// <summary>
        /// Gets or sets the program arguments for the transformer command.
        /// </summary>
        public string ProgramArguments
        {
            get
            {
                return m_ProgramArguments;
            }
            set
            {
                m_ProgramArguments = value;
            }
        }

        /// <summary>
        /// Collection of <see cref="PipelineDataSheetMetaData"/> objects.
        /// </summary>
        public PipelineDataSheetMetaDataCollection PipelineDataSheetMetaData
        {
            get
            {
                return m_PipelineDataSheetMetaData;
            }
        }

        /// <summary>
        /// Initializes a new instance of the TransformerMetaData class.
        /// </summary>
        /// <param name="package">Package.</param>
        public TransformerMetaData(Package package)
        {
            // The owning package is fixed at construction; only the flags, program fields and
            // sheet collection change afterwards.
            m_Package = package;
        }

        /// <summary>
        /// Gets a string representation the transformer meta data (Name).
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns Name, which is also the key in TransformerMetaDataCollection, so list
            // displays match lookup keys.
            return this.Name;
        }
    }
}
