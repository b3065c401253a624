namespace Crypto
{
	using System.Collections.ObjectModel;
	using System;
	using System.Text;
	using System.Linq;
	using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

	/// <summary>
	/// Universal methods can be used to generate images. 
	/// </summary>
	internal static class BitPacking
	{
		#region public methods

		/// <summary>
		/// Converts Boolean array to a number.
		/// </summary>
		/// <param name="bitArray">Bit array to be converted.</param>
		/// <returns>Converted int.</returns>
		public static int BoolsToInt(bool[] bitArray)
		{
			// tmp result
			int result = 0;
			// number with a 1 from the bitArray
			int second = 1;

			if (bitArray.Length > 31)
			{
				throw new TorsaRel.Image.Exceptions.ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}

			for (int i = bitArray.Length - 1; i >= 0; i--)
			{
				if (bitArray[i] == true)
				{
					result += second;
				}
				second = second * 2;
			}

			return result; //total
		}


		/// <summary>
		/// Convert a boolean array to a byte array.
		/// </summary>
		/// <remarks>Convert a boolean array of any size to a byte array where the first and last byte maybe only be partially filled.</remarks>
		/// <param name="theBitArray">The bit array.</param>
		/// <returns>Converted bytes.</returns>
		public static byte[] BoolsToBytes(bool[] theBitArray)
		{
			var theArraySizeInBytes = (theBitArray.Length + 7) / 8;
			var theResultingByteArray = new byte[theArraySizeInBytes];
			int numberOfBitsAdded = 0;
			 // Array index
			int j = theArraySizeInBytes - 1;
			for (int i = theBitArray.Length - 1; i >= 0; i--)
			{
				if (theBitArray[i] == true)
				{
					// Number of ^2 to add
					var aNumberToAdd = 1 << numberOfBitsAdded;
					// Merges both bytes.
					var byteToAdd = theResultingByteArray[j] | aNumberToAdd;
					// Force leftmost 8 bits to zero
					theResultingByteArray[j] = (byte)(255 & byteToAdd);
				}
				numberOfBitsAdded++;
				if (numberOfBitsAdded == 8)
				{
					j--;
					numberOfBitsAdded = 0;
				}
			}
			return theResultingByteArray;
		}

		/// <summary>
		/// Convert a byte collection to a boolean array.
		/// </summary>
		/// <remarks>Each byte gives eight booleans, most significant bit first.</remarks>
		/// <param name="theBytes">The bytes.</param>
		/// <returns>Boolean array.</returns>
		public static bool[] BytesToBools(ReadOnlyCollection<byte> theBytes)
		{
			var theBoolArray = new bool[theBytes.Count * 8];
			 // Array index
			int j = 0;
			for (int i = 0; i < theBytes.Count; i++)
			{
				var theByte = theBytes[i];
				for (int bit = 7; bit >= 0; bit--)
				{
					var shifted = theByte >> bit;
					theBoolArray[j] = (shifted & 1) == 1;
					j++;
				}
			}
			return theBoolArray;
		}

		/// <summary>
		/// Convert Integer to a boolean array of a given size.
		/// </summary>
		/// <remarks>Convert an integer to a boolean array of a given size.</remarks> 
		/// <param name="inputInteger">The int.</param>
		/// <param name="theSize">The size in bits.</param>
		/// <returns>Boolean array.</returns>
		public static bool[] LongToBools(long inputInteger, short theSize)
		{
			// Convert from number to bit
			var concatenatedBitStringFixedSizeForStaticRandomInput = DecimalToBinary((ulong)inputInteger);
			var theArraySize = System.Math.Max(concatenatedBitStringFixedSizeForStaticRandomInput.Length, (int)theSize);
			var theBoolArray = new bool[theArraySize]; // Init bool array with 0

			var diff = theBoolArray.Length - concatenatedBitStringFixedSizeForStaticRandomInput.Length;
			var j = 0;
			//Convert back to boolean array
			for (var i = diff; i < theBoolArray.Length; i++)
			{
				theBoolArray[i] = concatenatedBitStringFixedSizeForStaticRandomInput[j] == '1';
				j++;
			}
			return theBoolArray;
		}

		private static String DecimalToBinary(ulong number)
		{
			if (number == 0)
			{
				return "0";
			}

			var result = new StringBuilder();

			while (number != 0)
			{
				result.Insert(0, ((number & ((ulong)1)) == 1) ? ('1') : ('0'));
				number >>= 1;
			}

			return result.ToString();
		}

		#endregion
	}
}
