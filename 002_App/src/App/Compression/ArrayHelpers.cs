/*
 * Slice copies length elements from offset into a new array; Concat returns a new array holding a
 * followed by b.
 */
using System;

namespace App.Compression
{
	internal static class ArrayHelpers
	{
		public static T[] Slice<T>(T[] arr, int offset, int length)
		{
			T[] array = new T[length];
			Array.Copy(arr, offset, array, 0, length);
			return array;
		}

		public static T[] Concat<T>(T[] a, T[] b)
		{
			T[] array = new T[a.Length + b.Length];
			a.CopyTo(array, 0);
			b.CopyTo(array, a.Length);
			return array;
		}
	}
}
