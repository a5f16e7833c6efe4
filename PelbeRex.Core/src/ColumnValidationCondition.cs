namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the condition(s) for the column DataSheetValidationType
    /// </summary>
    public enum ColumnValidationCondition
    {
        /// <summary>
        /// Default. Always returns true. Used when 0 extra parms to specify 
        /// </summary>
        None = 0,

        /// <summary>
        /// Checks if a value is between parm1 and parm2
        /// </summary>
        Between = 1,

        /// <summary>
        /// Checks if a value equals parm1
        /// </summary>
        Equal = 2,

        /// <summary>
        /// Checks if a value is greater than parm1
        /// </summary>
        Greater = 3,

        /// <summary>
        /// Checks if a value greater than or equal to parm1
        /// </summary>
        GreaterEqual = 4,

        /// <summary>
        /// Checks if a value less than parm1
        /// </summary>
        Less = 5,

        /// <summary>
        /// Checks if a value less than or equal to parm1
        /// </summary>
        LessEqual = 6,

        /// <summary>
        /// Checks if a value is not between parm1 and parm2
        /// </summary>
        NotBetween = 7,

        /// <summary>
        /// Checks if a value does not equal parm1
        /// </summary>
        NotEqual = 8
    }
}
