/*
 * Supplies the size limit, length-prefix width and layout parameters for one family of Gartezo
 * images.
 */
namespace App.Compression
{
    internal interface IGartezoGenerator
    {
        bool LengthInTwoBytes { get; }
        GartezoImageParams GetImageParams(int messageLength);
        void ValidateInputValueLength(string inputValue);
    }
}
