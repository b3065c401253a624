using System;
using System.IO;
using System.Linq;
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using Xunit;

namespace App.Tests
{
    public class ImageResponseTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("image-sdk-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Theory]
        [InlineData("sign.png", new byte[] { 0x89, 0x50, 0x4E, 0x47 })]
        [InlineData("sign.jpeg", new byte[] { 0xFF, 0xD8, 0xFF })]
        [InlineData("sign.jpg", new byte[] { 0xFF, 0xD8, 0xFF })]
        [InlineData("sign.webp", new byte[] { 0x52, 0x49, 0x46, 0x46 })]
        public void SaveImageWritesTheFormatOfTheExtension(string name, byte[] magic)
        {
            using var sign = new ImageGeneratorSDK().GenerateGartezoSign(3, GartezoTests.Hex(20));
            var path = Path.Combine(folder, name);
            sign.SaveImage(path);
            Assert.Equal(magic, File.ReadAllBytes(path).Take(magic.Length));
        }

        [Fact]
        public void SaveImageRejectsUnknownExtensionAndBlankPath()
        {
            using var sign = new ImageGeneratorSDK().GenerateGartezoSign(3, GartezoTests.Hex(20));
            var path = Path.Combine(folder, "sign.xyz");
            Assert.Equal(-5000, Assert.Throws<ImageGeneratorSDKException>(() => sign.SaveImage(path)).ErrorCode);
            Assert.False(File.Exists(path));
            Assert.Throws<ArgumentNullException>(() => sign.SaveImage(null));
            Assert.Throws<ArgumentNullException>(() => sign.SaveImage("  "));
        }

        [Theory]
        [InlineData("sign.BMP")]
        [InlineData("sign.heif")]
        public void SaveImageRejectsFormatsItCannotWrite(string name)
        {
            using var sign = new ImageGeneratorSDK().GenerateGartezoSign(3, GartezoTests.Hex(20));
            var path = Path.Combine(folder, name);
            Assert.Equal(-5000, Assert.Throws<ImageGeneratorSDKException>(() => sign.SaveImage(path)).ErrorCode);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void DisposeFreesBitmapAndClearsMatrix()
        {
            var qr = new ImageGeneratorSDK().GenerateBWQRCode(100, "hello", 1);
            var matrix = qr.BooleanMatrix;
            var bitmap = qr.ImageBitmap;
            Assert.Contains(matrix, row => row.Contains(true));
            qr.Dispose();
            Assert.Null(qr.BooleanMatrix);
            Assert.All(matrix, row => Assert.Null(row));
            Assert.Equal(IntPtr.Zero, bitmap.Handle);
        }
    }
}
