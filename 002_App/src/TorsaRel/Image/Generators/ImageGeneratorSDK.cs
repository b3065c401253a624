/*
 * Exposes image generation that hands work to generators in Crypto and gives callers one failure
 * type: an ImageGeneratorSDKException passes through unchanged, and any other exception is wrapped
 * as INTERNAL_ERROR with the original kept as its cause. The Gartezo calls meet in GenerateImage,
 * which receives whichever generator the public method picked.
 */
using System;
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace TorsaRel.Image.Generators {
    public class ImageGeneratorSDK : IImageGeneratorSDK {
        public string VERSION => Crypto.VersionProvider.GetString(10401);

        public GartezoImageResponse GenerateGartezoSign(int squareSize, string inputValue) {
            // The two-argument form always renders with onPaper set to true.
            return GenerateGartezoSign(squareSize, inputValue, true);
        }

        public GartezoImageResponse GenerateGartezoSign(int squareSize, string inputValue, bool onPaper) {
            return GenerateImage(new Crypto.ShortGartezoGenerator(), squareSize, inputValue, onPaper);
        }

        public GartezoImageResponse GenerateDynamicGartezoImage(int squareSize, string inputValue, bool onPaper) {
            // Inputs up to the constant's length take the short path; a null input fails this test
            // and is handed to LongGartezoGenerator.
            if (inputValue != null && inputValue.Length <= ImageGeneratorSDKConstants.CRONTOSIGN_MAX_INPUT_VALUE_LENGTH) {
                return GenerateGartezoSign(squareSize, inputValue, onPaper);
            } else {
                return GenerateImage(new Crypto.LongGartezoGenerator(), squareSize, inputValue, onPaper);
            }
        }

        public BWQRCodeResponse GenerateBWQRCode(int imageSize, string inputValue, int errorCorrectionLevel) {
            try {
                return Crypto.QrCodeGenerator.GenerateBWQRCode(imageSize, inputValue, errorCorrectionLevel);
            } catch (ImageGeneratorSDKException) {
                throw;
            } catch (Exception e) {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, e);
            }
        }

        /// <summary>
        /// The generator is chosen by the caller; this only adds the shared error wrapping.
        /// </summary>
        private static GartezoImageResponse GenerateImage(Crypto.IGartezoGenerator gartezoGenerator, int squareSize, string inputValue, bool onPaper) {
            try {
                return Crypto.GartezoImageGenerator.GenerateGartezoImage(gartezoGenerator, squareSize, inputValue, onPaper);
            } catch (ImageGeneratorSDKException) {
                throw;
            } catch (Exception e) {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, e);
            }
        }
    }
}
