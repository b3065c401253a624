/*
 * Declares the image generator SDK's public calls: a VERSION string, two GenerateGartezoSign
 * overloads (one adds an onPaper flag), GenerateDynamicGartezoImage, and GenerateBWQRCode, which
 * takes an image size and an error-correction level.
 */
namespace TorsaRel.Image.Generators {
    /// <summary>
    /// The image generator SDK's public calls.
    /// </summary>
    public interface IImageGeneratorSDK {
        string VERSION { get; }

        GartezoImageResponse GenerateGartezoSign(int squareSize, string inputValue);

        GartezoImageResponse GenerateGartezoSign(int squareSize, string inputValue, bool onPaper);

        GartezoImageResponse GenerateDynamicGartezoImage(int squareSize, string inputValue, bool onPaper);

        BWQRCodeResponse GenerateBWQRCode(int imageSize, string inputValue, int errorCorrectionLevel);
    }
}
