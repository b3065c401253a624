/*
 * OpenPGP exception for a key that fails validation. Handlers for PgpException catch it too, and
 * its constructors only forward to the base.
 */
namespace Bc.Org.BouncyCastle.Bcpg.OpenPgp
{
    using System;

    [Serializable]
    public class PgpKeyValidationException : PgpException
    {
        public PgpKeyValidationException()
        {
        }

        public PgpKeyValidationException(string message) : base(message)
        {
        }

        public PgpKeyValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
