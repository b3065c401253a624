/*
 * ASN.1 exception derived from IOException, so it is caught wherever I/O errors are; its
 * constructors forward to the base.
 */
namespace Bc.Org.BouncyCastle.Asn1
{
    using System;
    using System.IO;

    [Serializable]
    public class Asn1Exception : IOException
    {
        public Asn1Exception()
        {
        }

        public Asn1Exception(string message) : base(message)
        {
        }

        public Asn1Exception(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
