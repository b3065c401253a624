/*
 * OpenPGP exception for data that fails validation. As a PgpException subclass it is caught by
 * handlers for that base type.
 */
namespace Bc.Org.BouncyCastle.Bcpg.OpenPgp
{
    using System;

    [Serializable]
    public class PgpDataValidationException : PgpException
    {
        public PgpDataValidationException()
        {
        }

        public PgpDataValidationException(string message) : base(message)
        {
        }

        public PgpDataValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
