/*
 * Plain holder for the buffer length, parity byte count and grid side length that a parameter
 * class hands to the image generator.
 */
namespace App.Compression
{
    internal class GartezoImageParams
    {
        private int inputLengthByte;
        private short parityBytes;
        private short codeSquaresPerSide;

        public int InputLengthByte { get => inputLengthByte; set => inputLengthByte = value; }
        public short ParityBytes { get => parityBytes; set => parityBytes = value; }
        public short CodeSquaresPerSide { get => codeSquaresPerSide; set => codeSquaresPerSide = value; }

    }
}
