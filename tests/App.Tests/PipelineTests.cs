using System;
using System.Linq;
using Crypto;
using SkiaSharp;
using Xunit;
using ZXing.Common.ReedSolomon;

namespace App.Tests
{
    public class PipelineTests
    {
        [Theory]
        [InlineData(92, 50)]
        [InlineData(406, 336)]
        public void EveryBlockCarriesValidParity(int dataBytes, int parity)
        {
            var random = new Random(dataBytes);
            var bits = Enumerable.Range(0, dataBytes * 8).Select(_ => random.Next(2) == 1).ToArray();
            var blocks = BitChunker.PackBits(bits, parity);

            Assert.Equal(dataBytes + parity, blocks.Sum(block => block.Length));
            var decoder = new ReedSolomonDecoder(GenericGF.QR_CODE_FIELD_256);
            foreach (var block in blocks)
            {
                var received = block.Select(symbol => (int)symbol).ToArray();
                Assert.True(decoder.decode(received, parity / blocks.Count));
                Assert.Equal(block.Select(symbol => (int)symbol), received);
            }
        }

        [Fact]
        public void EachModuleIsDrawnInTheColourOfItsCode()
        {
            var colours = new[] { SKColors.White, SKColors.Red, SKColors.Lime, SKColors.Blue };
            var code = Enumerable.Range(0, 625).Select(i => (short)(i * 7 % 4)).ToArray();
            using var image = GartezoImageRenderer.CreateGartezoImage(code, 6, 25);

            for (int i = 0; i < 625; i++)
            {
                // The code fills the grid column by column, starting five cells in.
                int x = (5 + i / 25) * 6 + 2, y = (5 + i % 25) * 6 + 2;
                Assert.Equal(colours[code[i]], image.ImageBitmap.GetPixel(x, y));
            }
        }
    }
}
