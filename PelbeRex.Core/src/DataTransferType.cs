using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// Data transfer types to specify the cloning procedure to use
    /// between one library and another.
    /// </summary>
    [Flags]
    internal enum DataTransferType
    {
        /// <summary>
        /// Copy the entire library to the new file. All scenarios
        /// and results will be copied.
        /// </summary>
        Library = 1,

        /// <summary>
        /// Create a new library file with a scenario. By default,
        /// any scenario result data will also be copied. Other scenarios
        /// will not be copied.
        /// </summary>
        Scenario = 2,

        /// <summary>
        /// Create a new library file with just the datasheets. None
        /// of the scenario results data will be included.
        /// </summary>
        DataSheet = 4
    }
}
