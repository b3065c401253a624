namespace Crypto
{
	using System;

	/// <summary>
	/// Array Extensions.
	/// </summary>
	internal static class ArrayUtil
	{
		/// <summary>
		/// Copies a section of an array of a certain length.
		/// </summary>
		/// <typeparam name="T">Type of array elements.</typeparam>
		/// <param name="array">Array to be copied.</param>
		/// <param name="beginIndex">Beginning copy index from array.</param>
		/// <param name="length">Amount of elements.</param>
		/// <returns>New array with copied items.</returns>
		public static T[] Slice<T>(T[] array, int beginIndex, int length)
		{
			var resultArray = new T[length];
			System.Array.Copy(array, beginIndex, resultArray, 0, length);
			return resultArray;
		}

		/// <summary>
		/// Concatenates the given arrays, preserving order.
		/// </summary>
		/// <typeparam name="T">Type of array elements.</typeparam>
		/// <param name="first">First array.</param>
		/// <param name="second">Second array.</param>
		/// <returns>A concatenation of the two arrays.</returns>
		public static T[] Concat<T>(T[] first, T[] second)
		{
			T[] result = new T[first.Length + second.Length];
			first.CopyTo(result, 0);
			second.CopyTo(result, first.Length);
			return result;
		}
	}
}
