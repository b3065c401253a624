using System;
using System.Security.Cryptography;

namespace Crypto
{
	/// <summary>
	/// Class using the AES algorithm to encrypt and decrypt data.
	/// </summary>
	/// <remarks>
	/// Each AES encryptor uses the ECB mode with no IV and allows an amount of encryptions up to 2^128.
	/// <para>
	/// This class implements the Dispose and so should be disposed when no longer used.
	/// </para>
	/// </remarks>
	internal sealed class AesCounterCipher : IDisposable
	{
		public const int BlockSize = 16;

		private const int INTEGER_SIZE = 16;

		private const int COUNTER_SIZE = 16;

		public static readonly int[] ValidKeySizes = new int[] { 16, 24, 32 };

		/// <summary>
		/// Initialization vector for keystream generation. Effectively a 16-byte unsigned integer stored in big endian order.
		/// </summary>
		private byte[] counter = new byte[COUNTER_SIZE];

		/// <summary>
		/// Generates key stream blocks.
		/// </summary>
		private readonly ICryptoTransform encryptor;
		private bool disposed;

		#region constructors

		/// <summary>
		/// Create a new AES encryptor.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="counter">Initial counter.</param>
		public AesCounterCipher(byte[] key, byte[] counter)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key", "Key cannot be null.");
			}

			if (!Array.Exists(ValidKeySizes, delegate(int size) { return size == key.Length; }))
			{
				throw new ArgumentException(string.Format("Key size {0}/{1}/{2} expected but got {3}.",
				                                          ValidKeySizes[0], ValidKeySizes[1], ValidKeySizes[2],
				                                          key.Length));
			}

			if (counter == null)
			{
				throw new ArgumentNullException("counter", "Counter cannot be null.");
			}

			if (COUNTER_SIZE != counter.Length)
			{
				throw new ArgumentException(string.Format("Counter size {0} expected.", COUNTER_SIZE));
			}

			this.disposed = false;

			var aesCsp = Aes.Create();
			aesCsp.Mode = CipherMode.ECB;
			aesCsp.Padding = PaddingMode.None;

			var iv = new byte[BlockSize];
			this.encryptor = aesCsp.CreateEncryptor(key, iv);

			Buffer.BlockCopy(counter, 0, this.counter, 0, INTEGER_SIZE);
		}
		#endregion

		#region methods

		/// <summary>
		/// Decrypt some data.
		/// </summary>
		/// <param name="input">The data to be decrypted.</param>
		/// <param name="bytes">The number of bytes to be decrypted.</param>
		public void Transform(byte[] output, byte[] input, int bytes)
		{
			this.Crypt(output, input, bytes);
		}

		#region Private methods

		/// <summary>
		/// Decrypt some data.
		/// </summary>
		/// <param name="input">The data to be decrypted.</param>
		/// <param name="bytes">The number of bytes to be decrypted. Effectively input's size.</param>
		private void Crypt(byte[] output, byte[] input, int bytes)
		{
			this.CheckInputs(output, input, bytes);

			var keyStreamBlock = new byte[BlockSize];
			var offset = 0;
			while (bytes > 0)
			{
				this.encryptor.TransformBlock(counter, 0, counter.Length, keyStreamBlock, 0);
				// increment counter
				for (int i = counter.Length - 1; i >= 0; i--)
				{
					if (++counter[i] != 0)
					{
						break;
					}
				}

				// xor data with key stream
				if (bytes <= BlockSize)
				{
					for (int i = 0; i < bytes; ++i)
					{
						output[i + offset] = (byte)(input[i + offset] ^ keyStreamBlock[i]);
					}
					return;
				}

				for (int i = 0; i < BlockSize; ++i)
				{
					output[i + offset] = (byte)(input[i + offset] ^ keyStreamBlock[i]);
				}
				bytes -= BlockSize;
				offset += BlockSize;
			}
		}

		/// <summary>
		/// Check provided input for the crypt method.
		/// </summary>
		/// <param name="input">The data to be checked.</param>
		/// <param name="bytes">The number of bytes to be processed. Effectively input's size.</param>
		private void CheckInputs(byte[] output, byte[] input, int bytes)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input", "Encryption input cannot be null.");
			}

			if (output == null)
			{
				throw new ArgumentNullException("output", "Encryption output cannot be null.");
			}

			if (bytes < 0 || bytes > input.Length)
			{
				throw new ArgumentOutOfRangeException(string.Format("Number of bytes should be smaller than or as big as input array size {0}.", input.Length));
			}

			if (output.Length < bytes)
			{
				throw new ArgumentOutOfRangeException(string.Format("Encryption output array must be bigger than or as big as the number of bytes: {0}.", bytes));
			}

			if (!this.disposed)
			{
				// Okay
			}
			else
			{
				throw new ObjectDisposedException("This AES instance has already been disposed!");
			}
		}

		/// <summary>
		/// Cleanup.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (this.encryptor != null)
					{
						this.encryptor.Dispose();
					}
				}

				// Clear contents
				if (this.counter != null)
				{
					Array.Clear(this.counter, 0, this.counter.Length);
				}

				this.counter = null;
			}

			this.disposed = true;
		}
		#endregion

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Clean up.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
