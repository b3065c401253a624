namespace Crypto
{
    /// <summary>
    /// Accessor for the strings that the code hides from a reader. They are not decoded here:
    /// every id gives null.
    /// </summary>
    internal static class VersionProvider
    {
        public static string GetString(int id)
        {
            return null;
        }
    }
}
