namespace Crypto
{
    /// <summary>
    /// One family of Gartezo layouts: its input length limit, the width of its length prefix and
    /// the layout chosen for a message length.
    /// </summary>
    internal interface IGartezoGenerator
    {
        bool LengthInTwoBytes { get; }
        GartezoParams GetImageParams(int messageLength);
        void ValidateInputValueLength(string inputValue);
    }
}
