namespace Crypto
{
    /// <summary>
    /// Patterns that pick the QR code mode, tried in this order.
    /// </summary>
    internal static class RegexPatterns
    {
        public const string NumberModeMatcher = "[0-9]+";
        public const string AlphanumericModeMatcher = "[\u0061-\u007A \u0030-\u0039 \u0024 \u0025 \u002A \u002B \u002D \u002E \u002F \u003A]+";
        public const string ISO88591ModeMatcher = "[0-9 \u0061-\u007A \u0041-\u005A \u0020 \u0024 \u0025 \u002A \u002B \u002D \u002E \u002F \u003A]+";
        public const string ShiftJISModeMatcher = "^[\0-\u00FF]+$";
    }
}
