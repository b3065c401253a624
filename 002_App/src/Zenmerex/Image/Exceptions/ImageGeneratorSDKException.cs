using System;
using System.Runtime.Serialization;

namespace Zenmerex.Image.Exceptions
{
    /// <summary>
    /// Contains all information for an error code during the image generation
    /// </summary>
    [Serializable]
    public class ImageGeneratorSDKException : Exception
    {
        public int ErrorCode { get; private set; }
        /// <summary>
        /// Cause is separate from InnerException; base is never given the wrapped exception, so
        /// InnerException stays null.
        /// </summary>
        public Exception Cause { get; private set; }

        /// <summary>
        /// The message carries only the numeric code. Callers need ErrorCode or Cause for the
        /// details.
        /// </summary>
        public override string Message => $"Error: {ErrorCode}";

        public ImageGeneratorSDKException(int errorCode, Exception cause)
        {
            ErrorCode = errorCode;
            Cause = cause;
        }

        public ImageGeneratorSDKException(int errorCode) : this(errorCode, null) {}

        /// <summary>
        /// Only the base state is restored on deserialization. ErrorCode and Cause are not stored,
        /// so they come back as 0 and null.
        /// </summary>
        protected ImageGeneratorSDKException(SerializationInfo info, StreamingContext context) 
            : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
