/*
 * Exception type used for every generator failure, carrying a numeric error code and optionally
 * the exception that caused it; its Message shows only that code.
 */
using System;
using System.Runtime.Serialization;

namespace TorsaRel.Image.Exceptions
{
    [Serializable]
    public class ImageGeneratorSDKException : Exception
    {
        /// <summary>
        /// The cause of the error in the ImageGeneratorSDKException.
        /// </summary>
        public Exception Cause { get; private set; }

        /// <summary>
        /// The error code of the exception.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Constructor for ImageGeneratorSDKException.
        /// </summary>
        /// <param name="errorCode">Error code of the exception</param>
        /// <param name="cause">The thrown exception</param>
        public ImageGeneratorSDKException(int errorCode, Exception cause)
        {
            // The generators shown pass negative codes from -5000 to -5008.
            this.ErrorCode = errorCode;
            // The cause is kept in its own property and not passed to the base constructor, so
            // InnerException stays null and callers read the wrapped exception through Cause.
            this.Cause = cause;
        }

        /// <summary>
        ///  Constructor for ImageGeneratorSDKException.
        /// </summary>
        /// <param name="errorCode">Error code of the exception</param>
        public ImageGeneratorSDKException(int errorCode) : this(errorCode, null)
        {
        }

        /// <summary>
        /// Override the message display to add error code
        /// </summary>
        public override string Message => string.Format("Error: {0}", this.ErrorCode);

        /// <summary>
        /// Serialization constructor that restores the error code and the cause after the base state.
        /// </summary>
        protected ImageGeneratorSDKException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.ErrorCode = info.GetInt32(nameof(ErrorCode));
            this.Cause = (Exception)info.GetValue(nameof(Cause), typeof(Exception));
        }

        /// <summary>
        /// Sets the serialization data of the exception.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorCode), this.ErrorCode);
            info.AddValue(nameof(Cause), this.Cause, typeof(Exception));
        }
    }
}
