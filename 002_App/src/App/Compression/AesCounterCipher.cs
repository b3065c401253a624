/*
 * Runs AES in counter mode: an ECB encryptor without padding turns each 16-byte counter block into
 * keystream, which is XORed with the input, so the same call both encrypts and decrypts. The
 * counter starts as a copy of the IV and keeps advancing across calls, so consecutive Process
 * calls continue one keystream. Dispose clears the counter, and any processing after that fails.
 */
using System;
using System.Security.Cryptography;

namespace App.Compression
{
	internal sealed class AesCounterCipher : IDisposable
	{
		/// <summary>
		/// Holds the key so that its length test can serve as the Array.Exists predicate over
		/// ValidKeySizes.
		/// </summary>
		private sealed class KeyHolder
		{
			public bool MatchesKeyLength(int sz)
			{
				return sz == this.Key.Length;
			}

			public byte[] Key;
		}

		public const int BlockSize = 16;

		private readonly ICryptoTransform transform;

		private bool disposed;

		private byte[] counter = new byte[16];

		/// <summary>
		/// AES-128, 192 and 256 key lengths in bytes; any other length is rejected.
		/// </summary>
		public static readonly int[] ValidKeySizes = new int[] { 16, 24, 32 };

		public AesCounterCipher(byte[] key, byte[] iv)
		{
			KeyHolder holder = new KeyHolder();
			holder.Key = key;
			if (holder.Key == null)
			{
				throw new ArgumentNullException(StringTable.gn(14300), StringTable.gn(14281));
			}
			if (!Array.Exists(ValidKeySizes, holder.MatchesKeyLength))
			{
				throw new ArgumentException(string.Format(StringTable.gn(14263), ValidKeySizes[0], ValidKeySizes[1], ValidKeySizes[2], holder.Key.Length));
			}
			if (iv == null)
			{
				throw new ArgumentNullException(StringTable.gn(14205), StringTable.gn(14188));
			}
			if (16 != iv.Length)
			{
				throw new ArgumentException(string.Format(StringTable.gn(14164), 16));
			}
			disposed = false;
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.None;
			// The IV is copied, so later changes to the caller's array do not affect the counter.
			Buffer.BlockCopy(iv, 0, counter, 0, 16);
			byte[] zeroIv = new byte[16];
			transform = aes.CreateEncryptor(holder.Key, zeroIv);
		}

		public void Process(byte[] output, byte[] input, int length)
		{
			TransformBlocks(output, input, length);
		}

		private void TransformBlocks(byte[] output, byte[] input, int length)
		{
			Validate(output, input, length);
			int offset = 0;
			byte[] keystream = new byte[16];
			while (length > 0)
			{
				transform.TransformBlock(counter, 0, counter.Length, keystream, 0);
				// Increments the counter as a big-endian number with carry: ...00 FF becomes ...01
				// 00, and all FF bytes wrap to all zeros.
				for (int i = counter.Length - 1; i >= 0; i--)
				{
					counter[i]++;
					if (counter[i] != 0)
					{
						break;
					}
				}
				// The last block, full or partial, ends the call; unused keystream from a partial
				// block is dropped, so the next call starts on a fresh counter block. Example:
				// length 20 XORs 16 bytes, then 4, and advances the counter twice.
				if (length <= 16)
				{
					for (int i = 0; i < length; i++)
					{
						output[i + offset] = (byte)(input[i + offset] ^ keystream[i]);
					}
					return;
				}
				for (int i = 0; i < 16; i++)
				{
					output[i + offset] = (byte)(input[i + offset] ^ keystream[i]);
				}
				length -= 16;
				offset += 16;
			}
		}

		/// <summary>
		/// Argument checks come before the disposed check, so a null buffer on a disposed instance
		/// reports the argument error; a length of 0 passes and leaves the counter unchanged.
		/// </summary>
		private void Validate(byte[] output, byte[] input, int length)
		{
			if (input == null)
			{
				throw new ArgumentNullException(StringTable.gn(14107), StringTable.gn(14097));
			}
			if (output == null)
			{
				throw new ArgumentNullException(StringTable.gn(14065), StringTable.gn(14056));
			}
			if (length < 0 || length > input.Length)
			{
				throw new ArgumentOutOfRangeException(string.Format(StringTable.gn(14046), input.Length));
			}
			if (output.Length < length)
			{
				throw new ArgumentOutOfRangeException(string.Format(StringTable.gn(13987), length));
			}
			if (disposed)
			{
				throw new ObjectDisposedException(StringTable.gn(13929));
			}
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing && transform != null)
				{
					transform.Dispose();
				}
				if (counter != null)
				{
					Array.Clear(counter, 0, counter.Length);
				}
				counter = null;
			}
			// Set even on repeated calls, so Dispose can safely run more than once.
			disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
