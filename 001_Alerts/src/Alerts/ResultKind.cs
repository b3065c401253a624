/*
 * Sandbox aliases Development, so both have value 3 and compare equal.
 */
namespace Alerts
{
    internal enum ResultKind {
        Success,
        Failure,
        Production,
        Development,
        Sandbox = Development
    }
}
