/*
 * CMS exception for stream processing. It derives from IOException, so code that catches I/O
 * errors also catches it.
 */
namespace Bc.Org.BouncyCastle.Cms
{
    using System;
    using System.IO;

    [Serializable]
    public class CmsStreamException : IOException
    {
        public CmsStreamException()
        {
        }

        public CmsStreamException(string message) : base(message)
        {
        }

        public CmsStreamException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
