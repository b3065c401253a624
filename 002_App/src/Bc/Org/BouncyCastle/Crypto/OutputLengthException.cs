/*
 * Sits under DataLengthException, so handlers for that type or for CryptoException also catch it.
 * It adds nothing beyond forwarding constructors.
 */
namespace Bc.Org.BouncyCastle.Crypto
{
    using System;

    [Serializable]
    public class OutputLengthException : DataLengthException
    {
        public OutputLengthException()
        {
        }

        public OutputLengthException(string message) : base(message)
        {
        }

        public OutputLengthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
