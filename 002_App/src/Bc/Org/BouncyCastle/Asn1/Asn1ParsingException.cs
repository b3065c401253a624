/*
 * ASN.1 parsing exception derived from InvalidOperationException rather than IOException, so
 * IOException handlers do not catch it.
 */
namespace Bc.Org.BouncyCastle.Asn1
{
    using System;

    [Serializable]
    public class Asn1ParsingException : InvalidOperationException
    {
        public Asn1ParsingException()
        {
        }

        public Asn1ParsingException(string message) : base(message)
        {
        }

        public Asn1ParsingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
