/*
 * Plain value pair of an integer start and length, with no checks or methods.
 */
namespace Alerts
{
    internal struct ByteRange
    {
        public int Start, Length;
    }
}
