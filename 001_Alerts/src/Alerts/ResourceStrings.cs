// Accessor for the strings that the code hides from a reader. They are not decoded here: every id
// gives null, so a job that needs one of them ends where that null takes it.
namespace Alerts
{
    internal static class ResourceStrings
    {
        internal static string GetString(int id)
        {
            return null;
        }
    }
}
