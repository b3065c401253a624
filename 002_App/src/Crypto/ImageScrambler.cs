namespace Crypto
{
	using System;

	/// <summary>
	/// Class that rearranges bits into the cell layout of an image.
	/// </summary>
	internal static class ImageScrambler
	{
		#region public methods
		/// <summary>
		/// Method that rearranges the given bits into the image layout and sets the marker cells.
		/// </summary>
		public static short[] Scramble(short[] codewords, bool setMarker, bool remove2DBarcode, short imageHeight)
		{
			// Used for logic below
			var numberOfColumns = (short)((imageHeight + 1) / 2);
			short numberOfRows = 0;
			short[][] newLayout;

			// Get back the uneven height
			numberOfRows = (short)(imageHeight - numberOfColumns);

			// Create a new layout (shifted bits)
			newLayout = new short[][]
			{
				new short[]
				{
					3, (short) (numberOfColumns - 5)
				},
				new short[]
				{
					3, (short) (numberOfRows-4)
				},
				new short[]
				{
					6, (short) (numberOfColumns-5)
				},
				new short[]
				{
					3, (short) (numberOfRows-3)
				},
				new short[]
				{
					5, (short)(imageHeight * (numberOfColumns - 4)-3)
				},
				new short[]
				{
					2, (short) (numberOfColumns-4)
				},
				new short[]
				{
					3, (short) (numberOfRows-3)
				},
				new short[]
				{
					4, (short) (numberOfColumns-4)
				},
				new short[]
				{
					3, (short) (numberOfRows-3)
				},
				new short[]
				{
					4, (short) (numberOfColumns-4)
				},
				new short[]
				{
					3, (short) (numberOfRows-3)
				},
				new short[]
				{
					2, (short) (imageHeight*(numberOfRows - 3))
				},
				new short[]
				{
					2, (short) (numberOfColumns-4)
				},
				new short[]
				{
					3, (short) (numberOfRows-3)
				},
				new short[]
				{
					5, (short) (numberOfColumns-5)
				},
				new short[]
				{
					3, (short) (numberOfRows-4)
				}
			};

			// Get back the indexes used by the extra bits. Bits are stored (mod 3) + can't be 0/1
			var evenOut = imageHeight - 25;
			var before = evenOut % 3;
			var after1 = (evenOut - before) / 3 % 3;
			var after2 = ((evenOut - before) - after1 * 3) / 9 % 3;
			var after3 = (((evenOut - before) - after1 * 3) - after2 * 9) / 27 % 3;

			var pattern = new short[codewords.Length + 57];

			var markers = new short[][]
			{
				new short[]
				{
					(short) (numberOfColumns - 1),
					3
				},
				new short[]
				{
					(short) (imageHeight - 1),
					(short) (3 - after1)
				},
				new short[]
				{
					(short) (imageHeight + 1),
					(short) (3 - before)
				},
				new short[]
				{
					(short) (imageHeight * (numberOfColumns - 1)),
					3
				},
				new short[]
				{
					(short) ((imageHeight + 1) * (numberOfColumns - 1)),
					3
				},
				new short[]
				{
					(short) (imageHeight * numberOfColumns-1),
					3
				},
				new short[]
				{
					(short) (imageHeight * (imageHeight - 1)),
					(short) (3 - after3)
				},
				new short[]
				{
					(short) (imageHeight * (imageHeight - 1) + numberOfColumns - 1),
					3
				},
				new short[]
				{
					(short) (imageHeight*imageHeight-1),
					(short) (3 - after2)
				}
			};

			// Set missing bits
			for (var j = 0; j < markers.Length; j++)
			{
				pattern[markers[j][0]] = markers[j][1];
			}

			var position = 0;
			var indexInFirst = 0;

			//Rearange the order of bits and fill array
			for (var j = 0; j < newLayout.Length; j++)
			{
				position += newLayout[j][0];
				Array.Copy(codewords, indexInFirst, pattern, position, newLayout[j][1]);
				position += newLayout[j][1];
				indexInFirst += newLayout[j][1];
			}

			// Remove to 2D barcode
			if (setMarker)
			{
				pattern[(imageHeight - 3)] = 3;
			}

			if (!remove2DBarcode)
			{
				pattern[pattern.Length - 3] = 3;
			}

			return pattern;
		}
		#endregion
	}
}
