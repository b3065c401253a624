/*
 * Long-form Gartezo parameters: payloads of up to 1070 hex characters with a two-byte length
 * prefix, using a larger grid as the byte count grows.
 */
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace App.Compression
{
    internal class LongGartezoParameters : IGartezoGenerator
    {
        public bool LengthInTwoBytes => true;

        public GartezoImageParams GetImageParams(int messageLength)
        {
            // Each InputLengthByte is the upper bound plus the two prefix bytes; for example,
            // below 200 bytes the largest payload is 199, and 199 plus 2 gives 201.
            if (messageLength < 200)
            {
                return new GartezoImageParams
                {
                    ParityBytes = 88,
                    CodeSquaresPerSide = 35,
                    InputLengthByte = 201
                };

            }
            if (messageLength < 352)
            {
                return new GartezoImageParams
                {
                    ParityBytes = 136,
                    CodeSquaresPerSide = 45,
                    InputLengthByte = 353
                };

            }
            if (messageLength < 402)
            {
                return new GartezoImageParams
                {
                    ParityBytes = 336,
                    CodeSquaresPerSide = 55,
                    InputLengthByte = 403
                };
           }  
           // The 1070-character cap gives at most 535 bytes, which with the prefix need 537 of the
           // 541 available.
           return new GartezoImageParams
            {
                ParityBytes = 198,
                CodeSquaresPerSide = 55,
                InputLengthByte = 541
            };
        }

        public void ValidateInputValueLength(string inputValue)
        {
            if (inputValue.Length > ImageGeneratorSDKConstants.DYNAMIC_GARTEZO_IMAGE_MAX_INPUT_VALUE_LENGTH)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
            }
        }
    }
}
