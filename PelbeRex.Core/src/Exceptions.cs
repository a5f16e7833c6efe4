/*
 * Exception types named for areas such as opening or updating a library, running transformers,
 * downloads, publishing, external data, conda and authentication. Each type is sealed and
 * serializable and follows one pattern. A parameterless constructor supplies fixed default text,
 * two constructors take a message and optionally an inner exception, and a private constructor is
 * used by the runtime serializer to rebuild the exception. Only CondaException adds state of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PelbeRex.Core
{
    /// <summary>
    /// Serializable, together with the private (SerializationInfo, StreamingContext) constructor,
    /// lets formatter-based serialization rebuild the exception. That constructor can be private
    /// because the class is sealed and serializers reach it by reflection.
    /// </summary>
    [Serializable()]
    public sealed class OnlineLibraryException : Exception
    {
        public OnlineLibraryException() : base("Online library exception") { }

        /// <summary>
        /// The caller's message is passed to Exception unchanged. The fixed text is used only by
        /// the parameterless constructor.
        /// </summary>
        public OnlineLibraryException(string message) : base(message) { }

        /// <summary>
        /// The inner exception keeps the original cause and its stack trace reachable through
        /// InnerException.
        /// </summary>
        public OnlineLibraryException(string message, Exception innerException) : base(message, innerException) { }

        private OnlineLibraryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class LibraryOpenException : Exception
    {
        public LibraryOpenException() : base("Library open exception") { }

        public LibraryOpenException(string message) : base(message) { }

        public LibraryOpenException(string message, Exception innerException) : base(message, innerException) { }

        private LibraryOpenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class LibraryUpdateException : Exception
    {
        public LibraryUpdateException() : base("Library update exception") { }

        public LibraryUpdateException(string message) : base(message) { }

        public LibraryUpdateException(string message, Exception innerException) : base(message, innerException) { }

        private LibraryUpdateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Cancellation and failure are separate types, so callers can catch a canceled transformer
    /// apart from one that failed.
    /// </summary>
    [Serializable()]
    public sealed class TransformerCanceledException : Exception
    {
        public TransformerCanceledException() : base("Transformer canceled exception") { }

        public TransformerCanceledException(string message) : base(message) { }

        public TransformerCanceledException(string message, Exception innerException) : base(message, innerException) { }

        private TransformerCanceledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class TransformerFailedException : Exception
    {
        public TransformerFailedException() : base("Transformer failed exception") { }

        public TransformerFailedException(string message) : base(message) { }

        public TransformerFailedException(string message, Exception innerException) : base(message, innerException) { }

        private TransformerFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// DownloadException and DownloadCanceledException share no base but Exception, so a catch for
    /// one does not catch the other.
    /// </summary>
    [Serializable()]
    public sealed class DownloadException : Exception
    {
        public DownloadException() : base("Download exception") { }

        public DownloadException(string message) : base(message) { }

        public DownloadException(string message, Exception innerException) : base(message, innerException) { }

        private DownloadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class DownloadCanceledException : Exception
    {
        public DownloadCanceledException() : base("Download canceled exception") { }

        public DownloadCanceledException(string message) : base(message) { }

        public DownloadCanceledException(string message, Exception innerException) : base(message, innerException) { }

        private DownloadCanceledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class DataTranslateException : Exception
    {
        public DataTranslateException() : base("Data translate exception") { }

        public DataTranslateException(string message) : base(message) { }

        public DataTranslateException(string message, Exception innerException) : base(message, innerException) { }

        private DataTranslateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class MultiBandException : Exception
    {
        public MultiBandException() : base("Multiband exception") { }

        public MultiBandException(string message) : base(message) { }

        public MultiBandException(string message, Exception innerException) : base(message, innerException) { }

        private MultiBandException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class PublishException : Exception
    {
        public PublishException() : base("Publish exception") { }

        public PublishException(string message) : base(message) { }

        public PublishException(string message, Exception innerException) : base(message, innerException) { }

        private PublishException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public sealed class ExternalDataException : Exception
    {
        public ExternalDataException() : base("External data exception") { }

        public ExternalDataException(string message) : base(message) { }

        public ExternalDataException(string message, Exception innerException) : base(message, innerException) { }

        private ExternalDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Commands is settable after construction, and none of the constructors fill it.
    /// </summary>
    [Serializable()]
    public sealed class CondaException : Exception
    {
        /// <summary>
        /// Raised when conda fails or a conda environment cannot be created.
        /// </summary>
        public CondaException() : base("Conda exception") { }

        public CondaException(string message) : base(message) { }

        public CondaException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Only Exception's own fields are restored here, and no GetObjectData override writes
        /// Commands, so Commands is null after a serialization round trip.
        /// </summary>
        private CondaException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The conda commands that were run, when the failure came from running them.
        /// </summary>
        public List<string> Commands { get; set; }
    }

    [Serializable()]
    public sealed class AuthException : Exception
    {
        /// <summary>
        /// Raised when the user is not signed in or the license does not allow the operation.
        /// </summary>
        public AuthException() : base("Authentication exception") { }

        public AuthException(string message) : base(message) { }

        public AuthException(string message, Exception innerException) : base(message, innerException) { }

        private AuthException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
