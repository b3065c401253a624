using System.Linq;
using SkiaSharp;
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace App.Tests
{
    public class QrCodeTests
    {
        [Fact]
        public void QrCodeIsDrawnFromItsMatrixAndDecodesBack()
        {
            const string text = "Transfer 120.50 EUR to account 42";
            using var qr = new ImageGeneratorSDK().GenerateBWQRCode(180, text, 2);
            var bitmap = qr.ImageBitmap;
            Assert.Equal(180, bitmap.Width);
            Assert.Equal(180, bitmap.Height);

            var grey = new byte[180 * 180];
            for (int y = 0; y < 180; y++)
            {
                for (int x = 0; x < 180; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    Assert.Equal(qr.BooleanMatrix[y][x] ? SKColors.Black : SKColors.White, pixel);
                    grey[y * 180 + x] = pixel.Red;
                }
            }

            var source = new RGBLuminanceSource(grey, 180, 180, RGBLuminanceSource.BitmapFormat.Gray8);
            var result = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
            Assert.Equal(text, result.Text);
        }

        [Theory]
        [InlineData(24, "abc", 1, -5002)]
        [InlineData(2801, "abc", 1, -5002)]
        [InlineData(100, "abc", 0, -5008)]
        [InlineData(100, "abc", 5, -5008)]
        [InlineData(24, "", 1, -5004)]
        [InlineData(100, null, 1, -5004)]
        public void QrCodeRejectsBadInput(int size, string text, int level, int code)
        {
            var error = Assert.Throws<ImageGeneratorSDKException>(() => new ImageGeneratorSDK().GenerateBWQRCode(size, text, level));
            Assert.Equal(code, error.ErrorCode);
        }

        [Fact]
        public void TextPastItsModeCapacityIsRejected()
        {
            var sdk = new ImageGeneratorSDK();
            // Capital letters take the ISO 8859-1 mode: 1273 characters at level 4.
            using (sdk.GenerateBWQRCode(400, new string('A', 1273), 4)) { }
            var error = Assert.Throws<ImageGeneratorSDKException>(() => sdk.GenerateBWQRCode(400, new string('A', 1274), 4));
            Assert.Equal(-5002, error.ErrorCode);
        }
    }
}
