/*
 * Chooses the single-byte-length Gartezo layout, which always has 25 squares per side and one of
 * two buffer sizes picked by message length.
 */
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace Crypto
{
    internal class ShortGartezoGenerator : IGartezoGenerator
    {
        public bool LengthInTwoBytes => false;

        public GartezoParams GetImageParams(int messageLength)
        {
            var imageParams = new GartezoParams();
            // The +1 counts the length byte. An 88-byte message fills the 89-byte buffer exactly
            // and keeps 50 parity bytes, while 89 bytes or more switch to the 101-byte buffer with
            // 38.
            var messageLengthIsAbove89Bytes = messageLength + 1 > 89;
            imageParams.InputLengthByte = messageLengthIsAbove89Bytes ? 101 : 89;
            imageParams.CodeSquaresPerSide = 25;
            imageParams.ParityBytes = messageLengthIsAbove89Bytes ? (short)38 : (short)50;
            return imageParams;
        }

        public void ValidateInputValueLength(string inputValue)
        {
            if (inputValue.Length > ImageGeneratorSDKConstants.CRONTOSIGN_MAX_INPUT_VALUE_LENGTH)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
            }
        }
    }
}
