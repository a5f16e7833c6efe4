namespace PelbeRex.Core
{
    /// <summary>
    /// Represents the status code as well as an optional user-defined message 
    /// regarding the package.
    /// </summary>
    internal class PackageStatus
    {
        /// <summary>
        /// Left at the enum's default value until assigned, so a status built with the
        /// parameterless constructor carries that default code.
        /// </summary>
        private PackageStatusCode m_Code;
        /// <summary>
        /// Defaults to "None" rather than null, so the message is a string unless a caller sets it
        /// to null.
        /// </summary>
        private string m_Message = "None";

        /// <summary>
        /// Gets or sets the status code for the current package.
        /// </summary>
        public PackageStatusCode Code
        {
            get
            {
                return m_Code;
            }
            set
            {
                m_Code = value;    
            }
        }

        /// <summary>
        /// Gets or sets the optional user-defined message associated with the 
        /// package.
        /// </summary>
        public string Message
        {
            get
            {
                return m_Message;
            }
            set
            {
                m_Message = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the PackageStatus class.
        /// </summary>
        public PackageStatus()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PackageStatus class using the 
        /// specified code and message.
        /// </summary>
        /// <param name="code">Status code.</param>
        /// <param name="message">Optional status description.</param>
        public PackageStatus(PackageStatusCode code, string message)
        {
            this.Code = code;
            // Stored as given, so passing null here replaces the "None" default.
            this.Message = message;
        }
    }
}
