/*
 * Turns a framed input stream into a readable in-memory stream. DecryptStream reads the frame,
 * unmasks the header to get the flags, cipher id and key, and builds the cipher through GetCipher
 * and CreateCipher. It then decrypts and/or decompresses the rest of the input into a
 * MemoryStream, using CopyStream and StreamUtil.Decompress. No state is kept between calls.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using StreamUtil = StreamUtils;

namespace Alerts
{
    internal class StreamDecryptor
    {
        public static Stream DecryptStream(Stream input)
        {
            int headerLength;
            byte[] header;
            int ivLength;
            byte[] iv;
            int index;
            MemoryStream decompressed;

            // Frame layout: UInt16 header length, the header bytes, a one-byte IV length, the IV
            // bytes, then the body up to the end of the stream.
            BinaryReader reader = new BinaryReader(input);

            headerLength = reader.ReadUInt16();
            header = new byte[headerLength];
            reader.Read(header, 0, headerLength);

            ivLength = reader.ReadByte();
            iv = new byte[ivLength];
            reader.Read(iv, 0, iv.Length);
            // The header is unmasked by XOR with the IV repeated, so with a 4-byte IV, header byte
            // 5 uses iv[1]. An IV length of zero with a non-empty header throws
            // DivideByZeroException here.
            for (index = 0; index < headerLength; index++)
            {
                header[index] = (byte)(header[index] ^ (iv[index % ivLength]));
            }

            byte flags = 0;
            SymmetricAlgorithm algorithm = null;
            using (BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false)))
            {
                // Header layout: a length-prefixed string that is skipped, then the flags, cipher
                // id, key offset, key length and key bytes.
                headerReader.ReadString();
                flags = headerReader.ReadByte();
                byte algorithmId = headerReader.ReadByte();
                byte keyOffset = headerReader.ReadByte();
                int keyLength = headerReader.ReadByte();
                byte[] key = new byte[keyLength];
                headerReader.Read(key, 0, keyLength);
                if (keyOffset < 64)
                {
                    headerReader.Read(key, 0, keyLength);
                }
                else
                {
                    // Offsets of 64 or more take the key from the assembly's public key blob
                    // starting at keyOffset + 12, so offset 64 with length 16 copies bytes 76 to
                    // 91. An assembly without a public key throws.
                    byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
                    if (publicKey == null)
                    {
                        throw new InvalidOperationException();
                    }

                    Buffer.BlockCopy(publicKey, keyOffset + 12, key, 0, keyLength);
                }

                algorithm = GetCipher(algorithmId);
                // The IV that masked the header is reused as the cipher IV. Key and IV lengths
                // must suit the chosen cipher, or these setters throw.
                algorithm.Key = key;
                algorithm.IV = iv;
            }

            MemoryStream output = new MemoryStream();
            if ((flags & 2) != 0)
            {
                // Bit 2 marks an encrypted body, and disposing the CryptoStream also closes the
                // input stream. Flags 3 also decompresses the decrypted bytes afterwards.
                using (CryptoStream cryptoStream = new CryptoStream(reader.BaseStream, algorithm.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    CopyStream(cryptoStream, output);
                }
                if ((flags & 1) != 0)
                {
                    output.Position = 0L;
                    decompressed = new MemoryStream();
                    StreamUtil.Decompress(output, decompressed);
                    output = decompressed;
                }
            }
            else
            {
                // Without bit 2, only a flags value of exactly 1 decompresses, while 0, 4 or 5
                // copy the body unchanged.
                if (flags == 1)
                {
                    StreamUtil.Decompress(reader.BaseStream, output);
                }
                else
                {
                    CopyStream(reader.BaseStream, output);
                }
            }

            // Rewound so that callers read from the start.
            output.Position = 0L;
            return output;

        }

        public static SymmetricAlgorithm GetCipher(byte algorithmId)
        {
            return CreateCipher(algorithmId);
        }

        private static SymmetricAlgorithm CreateCipher(byte algorithmId)
        {
            // Ids 1 to 7 map to ciphers, and any other id returns null.
            switch (algorithmId)
            {
                case 1:
                {
                    return DES.Create();
                }
                case 2:
                {
                    return Aes.Create();
                }
                case 3:
                {
                    return TripleDES.Create();
                }
                case 4:
                {
                    return Rijndael.Create();
                }
                case 5:
                {
                    return RC2.Create();
                }
                case 6:
                {
                    return new CustomCipher();
                }
                case 7:
                {
                    return new LegacyCipher();
                }

                default:
                {
                    return null;
                }
            }
        }

        public static void CopyStream(Stream source, Stream destination)
        {
            // Copies in 4096-byte chunks until Read returns 0. Neither stream is closed, and the
            // destination is left at its end.
            byte[] buffer = new byte[4096];
            while (true)
            {
                int read = source.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return;
                }

                destination.Write(buffer, 0, read);
            }
        }
    }
}
