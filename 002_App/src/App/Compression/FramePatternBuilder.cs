/*
 * Lays a flat array of codewords into a square grid of side size, stored row by row, filling the
 * reserved cells around them with marker values. Nine fixed positions are set first: corners, edge
 * midpoints and the centre. Their values are 3 or 3 minus a base-3 digit of size minus 25. The
 * codewords are then copied in sixteen runs, each placed after a gap of untouched cells. Two
 * optional flags overwrite single cells last.
 */
using System;

namespace App.Compression
{
	internal static class FramePatternBuilder
	{
		public static short[] BuildPattern(short[] codewords, bool setMarker, bool remove2DBarcode, short size)
		{
			short half = (short)((size + 1) / 2);
			short rest = (short)(size - half);
			// The base-3 digits of selector pick four corner values. For example, size 30 gives
			// selector 5, so digit0 is 2 and digit1 is 1, and the corners at size+1 and size-1
			// hold 1 and 2.
			int selector = size - 25;
			int digit0 = selector % 3;
			int digit1 = (selector - digit0) / 3 % 3;
			int digit2 = (selector - digit0 - digit1 * 3) / 9 % 3;
			int digit3 = (selector - digit0 - digit1 * 3 - digit2 * 9) / 27 % 3;
			// Each pair is {flat index, value}. For size 25, half is 13 and the indices are 12,
			// 24, 26, 300, 312, 324, 600, 612 and 624.
			short[][] markers = new short[][]
			{
				new short[]
				{
					(short)(half - 1),
					3
				},
				new short[]
				{
					(short)(size - 1),
					(short)(3 - digit1)
				},
				new short[]
				{
					(short)(size + 1),
					(short)(3 - digit0)
				},
				new short[]
				{
					(short)(size * (half - 1)),
					3
				},
				new short[]
				{
					(short)((size + 1) * (half - 1)),
					3
				},
				new short[]
				{
					(short)(size * half - 1),
					3
				},
				new short[]
				{
					(short)(size * (size - 1)),
					(short)(3 - digit3)
				},
				new short[]
				{
					(short)(size * (size - 1) + half - 1),
					3
				},
				new short[]
				{
					(short)(size * size - 1),
					(short)(3 - digit2)
				}
			};
			// Each pair is {gap to skip, codewords to copy}. The gaps add up to 54 cells.
			short[][] segments = new short[][]
			{
				new short[]
				{
					3,
					(short)(half - 5)
				},
				new short[]
				{
					3,
					(short)(rest - 4)
				},
				new short[]
				{
					6,
					(short)(half - 5)
				},
				new short[]
				{
					3,
					(short)(rest - 3)
				},
				new short[]
				{
					5,
					(short)(size * (half - 4) - 3)
				},
				new short[]
				{
					2,
					(short)(half - 4)
				},
				new short[]
				{
					3,
					(short)(rest - 3)
				},
				new short[]
				{
					4,
					(short)(half - 4)
				},
				new short[]
				{
					3,
					(short)(rest - 3)
				},
				new short[]
				{
					4,
					(short)(half - 4)
				},
				new short[]
				{
					3,
					(short)(rest - 3)
				},
				new short[]
				{
					2,
					(short)(size * (rest - 3))
				},
				new short[]
				{
					2,
					(short)(half - 4)
				},
				new short[]
				{
					3,
					(short)(rest - 3)
				},
				new short[]
				{
					5,
					(short)(half - 5)
				},
				new short[]
				{
					3,
					(short)(rest - 4)
				}
			};
			// The array has 57 more cells than there are codewords, which leaves room for the gaps
			// and marker cells around the copied runs.
			short[] pattern = new short[codewords.Length + 57];
			for (int i = 0; i < markers.Length; i++)
			{
				pattern[markers[i][0]] = markers[i][1];
			}
			int target = 0;
			int source = 0;
			for (int i = 0; i < segments.Length; i++)
			{
				// The gap is added before the copy, so the cells it skips keep their marker or
				// zero value.
				target += segments[i][0];
				Array.Copy(codewords, source, pattern, target, segments[i][1]);
				source += segments[i][1];
				target += segments[i][1];
			}
			// These flag writes come after the copy, so they overwrite any codeword already in
			// those cells.
			if (setMarker)
			{
				pattern[size - 3] = 3;
			}
			if (!remove2DBarcode)
			{
				pattern[pattern.Length - 3] = 3;
			}
			return pattern;
		}
	}
}
