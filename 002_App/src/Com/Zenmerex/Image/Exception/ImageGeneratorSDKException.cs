/*
 * Carries one of the numeric failure codes from ImageGeneratorSDKErrorCodes, plus an optional
 * exception that caused it; both can be read and replaced after construction.
 */
namespace Com.Zenmerex.Image.Exception
{
    using Com.Zenmerex.Image.Internal;
    using System;

    [Serializable]
    public class ImageGeneratorSDKException : Exception
    {
        private int errorCode;
        /// <summary>
        /// Kept in its own field and not handed to the base constructor, so InnerException stays
        /// null and callers must read it through GetCause.
        /// </summary>
        private Exception cause;

        public ImageGeneratorSDKException(int errorCode, Exception cause)
        {
            this.errorCode = errorCode;
            this.cause = cause;
        }

        public ImageGeneratorSDKException(int errorCode) : this(errorCode, null)
        {
        }

        public int GetErrorCode()
        {
            return errorCode;
        }

        public void SetErrorCode(int errorCode)
        {
            this.errorCode = errorCode;
        }

        public Exception GetCause()
        {
            return cause;
        }

        public void SetCause(Exception cause)
        {
            this.cause = cause;
        }

        public string GetErrorMessage()
        {
            return StringResources.Get(199083) + errorCode;
        }
    }
}
