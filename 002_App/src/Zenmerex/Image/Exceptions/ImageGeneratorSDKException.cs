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
        /// ErrorCode and Cause are stored beside the base state and restored on deserialization.
        /// </summary>
        protected ImageGeneratorSDKException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            ErrorCode = info.GetInt32(nameof(ErrorCode));
            Cause = (Exception)info.GetValue(nameof(Cause), typeof(Exception));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorCode), ErrorCode);
            info.AddValue(nameof(Cause), Cause, typeof(Exception));
        }
    }
}
