/*
 * Chooses Gartezo layouts for longer messages, in four size tiers, with a two-byte length prefix.
 */
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace Crypto
{
    internal class LongGartezoGenerator : IGartezoGenerator
    {
        public bool LengthInTwoBytes => true;

        public GartezoParams GetImageParams(int messageLength)
        {
            // Each tier's InputLengthByte is the largest message in that tier plus two prefix
            // bytes. A 300-byte message falls in the second tier, giving a 353-byte buffer, 136
            // parity bytes and 45 squares per side. Messages of 402 bytes or more get the 541-byte
            // layout, which fits up to 539 bytes.
            if (messageLength < 200)
            {
                return new GartezoParams
                {
                    ParityBytes = 88,
                    CodeSquaresPerSide = 35,
                    InputLengthByte = 201
                };
            }
            else if (messageLength < 352)
            {
                return new GartezoParams
                {
                    ParityBytes = 136,
                    CodeSquaresPerSide = 45,
                    InputLengthByte = 353
                };
            }
            else if (messageLength < 402)
            {
                return new GartezoParams
                {
                    ParityBytes = 336,
                    CodeSquaresPerSide = 55,
                    InputLengthByte = 403
                };
            }

            return new GartezoParams
            {
                ParityBytes = 198,
                CodeSquaresPerSide = 55,
                InputLengthByte = 541
            };
        }

        public void ValidateInputValueLength(string inputValue)
        {
            // This limits the hex string's character count, which is twice the byte count.
            if (inputValue.Length > ImageGeneratorSDKConstants.DYNAMIC_GARTEZO_IMAGE_MAX_INPUT_VALUE_LENGTH)
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
        }
    }
}
