/*
 * Short-form Gartezo parameters: a 25-square grid, one length byte, and payloads of up to 200 hex
 * characters.
 */
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace App.Compression
{
    internal class ShortGartezoParameters : IGartezoGenerator
    {
        public bool LengthInTwoBytes => false;

        public GartezoImageParams GetImageParams(int messageLength)
        {
            GartezoImageParams imgParams = new GartezoImageParams();
            // Payloads of 89 bytes or more use the 101-byte buffer, which the 100-byte maximum
            // plus one length byte fills exactly; payloads of up to 88 bytes fit the 89-byte one.
            bool valueIsModerate = messageLength + 1 > 89;

            imgParams.InputLengthByte = valueIsModerate ? 101
                : 89;
            imgParams.CodeSquaresPerSide = 25;
            imgParams.ParityBytes = valueIsModerate ? (short)38
                : (short)50;

            return imgParams;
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
