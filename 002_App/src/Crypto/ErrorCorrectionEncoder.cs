using System;
using ZXing.Common.ReedSolomon;

namespace Crypto
{
    /// <summary>
    /// Reed-Solomon encoder over GF(256): a block comes back as its data symbols followed by the
    /// given number of parity symbols.
    /// </summary>
    internal class ErrorCorrectionEncoder
    {
        private readonly short eccCount;
        private readonly ReedSolomonEncoder encoder = new ReedSolomonEncoder(GenericGF.QR_CODE_FIELD_256);

        public ErrorCorrectionEncoder(short eccCount)
        {
            this.eccCount = eccCount;
        }

        public short[] Encode(short[] block)
        {
            var symbols = new int[block.Length + eccCount];
            Array.Copy(block, symbols, block.Length);
            encoder.encode(symbols, eccCount);
            return Array.ConvertAll(symbols, symbol => (short)symbol);
        }
    }
}
