/*
 * Holds the layout chosen for one Gartezo image: the size of the buffer that the length prefix and
 * message are copied into, the parity count passed to BitChunker.PackBits, and the squares per
 * side used when encoding and rendering.
 */
namespace Crypto
{
    internal class GartezoParams
    {
        private int _inputLengthByte;
        public int InputLengthByte
        {
            get
            {
                return _inputLengthByte;
            }
            set
            {
                _inputLengthByte = value;
            }
        }

        private short _parityBytes;
        public short ParityBytes
        {
            get
            {
                return _parityBytes;
            }
            set
            {
                _parityBytes = value;
            }
        }

        private short _codeSquaresPerSide;
        public short CodeSquaresPerSide
        {
            get
            {
                return _codeSquaresPerSide;
            }
            set
            {
                _codeSquaresPerSide = value;
            }
        }
    }
}
