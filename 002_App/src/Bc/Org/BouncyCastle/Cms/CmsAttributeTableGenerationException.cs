/*
 * CMS exception for attribute-table generation. As a CmsException subclass it is caught by
 * handlers for that base, and its constructors only forward to it.
 */
namespace Bc.Org.BouncyCastle.Cms
{
    using System;

    [Serializable]
    public class CmsAttributeTableGenerationException : CmsException
    {
        public CmsAttributeTableGenerationException()
        {
        }

        public CmsAttributeTableGenerationException(string message) : base(message)
        {
        }

        public CmsAttributeTableGenerationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
