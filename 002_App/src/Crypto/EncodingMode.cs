namespace Crypto
{
    /// <summary>
    /// QR code mode detected from the text; it selects the character limit.
    /// </summary>
    internal enum EncodingMode
    {
        Numeric,
        Alphanumeric,
        ISO8859_1,
        ShiftJISX0208
    }
}
