/*
 * Base exception for CMS failures; its three constructors pass the message and inner exception
 * straight to Exception.
 */
namespace Bc.Org.BouncyCastle.Cms
{
    using System;

    [Serializable]
    public class CmsException : Exception
    {
        public CmsException()
        {
        }

        public CmsException(string message) : base(message)
        {
        }

        public CmsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
