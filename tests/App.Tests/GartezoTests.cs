using System;
using System.Linq;
using SkiaSharp;
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using Xunit;

namespace App.Tests
{
    public class GartezoTests
    {
        private static readonly SKColor[] ModuleColours = { SKColors.White, SKColors.Red, SKColors.Lime, SKColors.Blue };

        internal static string Hex(int bytes) => string.Concat(Enumerable.Range(0, bytes).Select(i => ((i * 37 + 11) & 0xff).ToString("x2")));

        internal static bool SamePixels(SKBitmap a, SKBitmap b) => a.Width == b.Width && a.Bytes.SequenceEqual(b.Bytes);

        [Fact]
        public void SignIsFramedGridOfColouredModules()
        {
            const int square = 4;
            var sdk = new ImageGeneratorSDK();
            using var sign = sdk.GenerateGartezoSign(square, Hex(40));
            var bitmap = sign.ImageBitmap;

            Assert.Equal(square * 35, bitmap.Width);
            Assert.Equal(square * 35, bitmap.Height);
            // The black frame band runs from cell 2 to cell 4 on every side.
            Assert.Equal(SKColors.Black, bitmap.GetPixel(3 * square, 17 * square));
            Assert.Equal(SKColors.Black, bitmap.GetPixel(17 * square, 32 * square));
            var drawn = (from i in Enumerable.Range(5, 25)
                         from j in Enumerable.Range(5, 25)
                         select bitmap.GetPixel(i * square + 1, j * square + 1)).ToList();
            Assert.All(drawn, colour => Assert.Contains(colour, ModuleColours));
            Assert.All(ModuleColours.Skip(1), colour => Assert.Contains(colour, drawn));

            using var defaulted = sdk.GenerateGartezoSign(square, Hex(40), true);
            using var offPaper = sdk.GenerateGartezoSign(square, Hex(40), false);
            Assert.True(SamePixels(bitmap, defaulted.ImageBitmap));
            Assert.False(SamePixels(bitmap, offPaper.ImageBitmap));
        }

        [Theory]
        [InlineData(88)]
        [InlineData(89)]
        [InlineData(100)]
        public void BothShortLayoutsFillTheGrid(int bytes)
        {
            using var sign = new ImageGeneratorSDK().GenerateGartezoSign(2, Hex(bytes));
            Assert.Equal(70, sign.ImageBitmap.Width);
        }

        [Theory]
        [InlineData(null, 5, -5004)]
        [InlineData("", 5, -5004)]
        [InlineData("abc", 0, -5007)]
        [InlineData("zz", 0, -5006)]
        [InlineData("ab", 0, -5003)]
        [InlineData("ab", 81, -5003)]
        public void SignRejectsBadInput(string input, int square, int code)
        {
            var error = Assert.Throws<ImageGeneratorSDKException>(() => new ImageGeneratorSDK().GenerateGartezoSign(square, input));
            Assert.Equal(code, error.ErrorCode);
        }

        [Fact]
        public void LengthIsCheckedBeforeHexAndSize()
        {
            var sdk = new ImageGeneratorSDK();
            Assert.Equal(-5005, Assert.Throws<ImageGeneratorSDKException>(() => sdk.GenerateGartezoSign(0, new string('z', 201))).ErrorCode);
            Assert.Equal(-5005, Assert.Throws<ImageGeneratorSDKException>(() => sdk.GenerateDynamicGartezoImage(0, new string('z', 1071), true)).ErrorCode);
            Assert.Equal(-5006, Assert.Throws<ImageGeneratorSDKException>(() => sdk.GenerateGartezoSign(0, "zz1")).ErrorCode);
        }

        [Fact]
        public void DynamicImageUpTo200CharactersIsTheSign()
        {
            var sdk = new ImageGeneratorSDK();
            using var dynamic = sdk.GenerateDynamicGartezoImage(3, Hex(100), false);
            using var sign = sdk.GenerateGartezoSign(3, Hex(100), false);
            Assert.True(SamePixels(sign.ImageBitmap, dynamic.ImageBitmap));
        }

        [Theory]
        [InlineData(101, 35)]
        [InlineData(199, 35)]
        [InlineData(200, 45)]
        [InlineData(352, 55)]
        [InlineData(402, 55)]
        [InlineData(535, 55)]
        public void DynamicImageGridGrowsWithPayload(int bytes, int modulesPerSide)
        {
            using var image = new ImageGeneratorSDK().GenerateDynamicGartezoImage(2, Hex(bytes), true);
            Assert.Equal(2 * (modulesPerSide + 10), image.ImageBitmap.Width);
        }
    }
}
