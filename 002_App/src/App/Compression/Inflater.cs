/*
 * Decompresses a Huffman-coded stream with back-references, one block at a time, into caller
 * buffers. InflaterStream reads each block header through BitReader, then either copies stored
 * bytes or decodes symbols against a fixed or per-block table. Every output byte is also written
 * to OutputWindow, the circular history that back-references copy from. Read keeps block state
 * between calls, so output can be pulled in any chunk size, and a match longer than the space left
 * resumes on the next call.
 */
using System;
using System.IO;

namespace App.Compression;

internal sealed class Inflater
{
    /// <summary>
    /// Stops once Read returns 0, which happens after the final block is consumed.
    /// </summary>
    public static void CopyTo(Stream source, Stream destination)
    {
        var buffer = new byte[4096];
        var reader = new InflaterStream(source);
        while (true)
        {
            var read = reader.Read(buffer, 0, buffer.Length);
            if (read <= 0) break;
            destination.Write(buffer, 0, read);
        }
    }

    public sealed class InflaterStream
    {
        /// <summary>
        /// Block types come from a 4-bit header field; StoredLengthMask is XORed onto a stored
        /// block's 16-bit length.
        /// </summary>
        private const int StoredBlock = 11;
        private const int FixedBlock = 2;
        private const int DynamicBlock = 1;
        private const int StoredLengthMask = 52530;
        private const int EndOfBlock = 256;
        private const int MaxLengthSymbol = 285;

        #region 字段

        /// <summary>
        /// 32769 bytes of history; CopyMatch rejects distances beyond this size.
        /// </summary>
        private readonly OutputWindow window
            = new OutputWindow(32768 + 1);
        private BitReader input;
        private int blockType = -1;
        /// <summary>
        /// Kept with pendingLength so that a match cut short by a full buffer resumes on the next
        /// Read.
        /// </summary>
        private int distance = -1;
        private HuffmanTable table;
        private bool isLastBlock;
        private int storedRemaining;
        /// <summary>当前块的起始位置（位）</summary>
        private long blockStartBit;
        /// <summary>当前已读取了多少位</summary>
        private long bitPosition;
        private bool finished;
        private int pendingLength;
        /// <summary>
        /// Stored blocks set this at once, since their data is counted by storedRemaining instead.
        /// </summary>
        private bool blockEnded;

        #endregion

        public InflaterStream(Stream source) => input = new BitReader(source);

        #region 读取压缩流

        /// <summary>
        /// A data call that returns 0 means the block is exhausted, so blockType is reset to -1 and
        /// the next header is read within the same call. Example: asking for 100 bytes with 30 left
        /// in this block and 200 in the next returns all 100.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished) return 0;
            var total = 0;
            while (total < count)
            {
                if (blockType < 0) finished = !ReadBlockHeader();
                if (finished) break;
                var read = ReadBlockData(buffer, offset + total, count - total);
                if (read <= 0)
                {
                    blockType = -1;
                    continue;
                }
                total += read;
            }
            return total;
        }

        /// <summary>
        /// 进一步解压当前流，直到解压到指定长度
        /// </summary>
        public bool Skip(int count)
        {
            // Discards output in chunks of at most 1024: skipping 2500 reads 1024, 1024 and 452.
            // Returns false if the stream ends first.
            var buffer = new byte[1024];
            int read;
            while (count > 0
                   && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        /// <summary>
        /// 解压当前整个流
        /// </summary>
        public void Drain()
        {
            var buffer = new byte[1024];
            do { } while (Read(buffer, 0, 1024) > 0);
        }

        /// 初始化块
        /// 如果之前已读到尾块则返回false
        /// 否则返回true
        private bool ReadBlockHeader()
        {
            // Returning false here tells Read the whole stream is finished.
            if (isLastBlock) return false;
            blockStartBit = input.totalBitsRead;
            isLastBlock = input.ReadBits(1) > 0;
            blockType = input.ReadBits(4);
            if (blockType == StoredBlock)
            {
                // Stored data starts on a byte boundary, so the rest of the current byte is
                // dropped before the 16-bit length.
                input.AlignToByte();
                storedRemaining = input.ReadBits(16) ^ StoredLengthMask;
                table = null;
                blockEnded = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                table = InflateTables.hf;
                blockEnded = false;
            }
            else if (blockType == DynamicBlock)
            {
                ReadDynamicTables(input, out var literalCodes, out var distanceCodes);
                storedRemaining = 0;
                // A dynamic block builds its own table from its header's code lengths; a fixed
                // block reuses the shared table.
                table = InflateTables.hp(literalCodes, distanceCodes);
                blockEnded = false;
            }
            bitPosition = input.totalBitsRead;
            return true;
        }

        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            var start = offset;
            // Stored bytes go straight to the caller and into the window; the call returns 0 once
            // storedRemaining reaches 0.
            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    var length = Math.Min(count, storedRemaining);
                    input.ReadRawBytes(buffer, offset, length);
                    window.WriteBytes(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!blockEnded)
            {
                if (pendingLength > 0) CopyMatch(buffer, ref offset, ref count);
                if (count > 0)
                {
                    do
                    {
                        var symbol = DecodeSymbol(input, table.it);
                        // On end-of-block the call returns what it has; the next call returns 0
                        // because blockEnded is set, which sends Read to the next header.
                        blockEnded = symbol == EndOfBlock;
                        if (blockEnded) break;
                        if (symbol < EndOfBlock)
                        {
                            buffer[offset++] = (byte)symbol;
                            window.WriteByte((byte)symbol);
                            count--;
                            continue;
                        }
                        // Symbols 257 to 285 start a match: a length from the symbol plus extra
                        // bits, then a distance decoded with table.iu; larger symbols produce no
                        // output.
                        if (symbol <= MaxLengthSymbol)
                        {
                            var length = ReadLength(input, symbol);
                            distance = ReadDistance(input, table.iu);
                            pendingLength = length;
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    } while (count > 0);
                }
            }
            bitPosition = input.totalBitsRead;
            return offset - start;
        }

        /// <summary>
        /// Copies min(pendingLength, count) bytes and leaves the rest pending. A match longer than
        /// its distance repeats the last distance bytes: distance 3 and length 7 after abc gives
        /// abcabca, written as abc, abc, a, each also into the window.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            if (distance <= 0 || distance > window.size)
                throw new InvalidDataException("Invalid back-reference distance in compressed stream.");
            var length = Math.Min(pendingLength, count);
            var chunk = window.GetLastBytes(distance, Math.Min(length, distance));
            count -= length;
            pendingLength -= length;
            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset += chunk.Length;
                length -= chunk.Length;
                window.WriteBytes(chunk, 0, chunk.Length);
            }
            Array.Copy(chunk, 0, buffer, offset, length);
            offset += length;
            window.WriteBytes(chunk, 0, length);
        }

        private static int DecodeSymbol(BitReader reader, HuffmanNode node)
        {
            // Follows ir on a 1 bit and iq on a 0 bit until a node whose io is set, and returns
            // its ip.
            while (node != null && !node.io)
                node = reader.ReadBits(1) > 0 ? node.ir : node.iq;
            return node.ip;
        }

        private static int ReadLength(BitReader reader, int symbol)
        {
            InflateTables.hs(symbol, out var baseLength, out var extraBits);
            return extraBits > 0 ? baseLength + reader.ReadBits(extraBits) : baseLength;
        }

        private static int ReadDistance(BitReader reader, HuffmanNode node)
        {
            var symbol = DecodeSymbol(reader, node);
            if (symbol < 0 || symbol >= InflateTables.hj.Length || symbol >= InflateTables.hk.Length)
                throw new InvalidDataException("Invalid distance symbol in compressed stream.");
            // The result is the hj entry plus as many extra bits as the hk entry gives; with zero
            // no input is read.
            var baseDistance = InflateTables.hj[symbol];
            var extraBits = InflateTables.hk[symbol];
            if (extraBits > 0)
            {
                var extra = reader.ReadBits(extraBits);
                return baseDistance + extra;
            }
            return baseDistance;
        }

        private void ReadDynamicTables(BitReader reader, out CodeEntry[] literalCodes, out CodeEntry[] distanceCodes)
        {
            // Header counts: 257 to 288 literal codes, 1 to 32 distance codes, 4 to 19 code-length
            // codes. Example: 5 bits of 29 give 286 literal codes.
            var literalCount = reader.ReadBits(5) + 257;
            var distanceCount = reader.ReadBits(5) + 1;
            var codeLengthCount = reader.ReadBits(4) + 4;
            var order = InflateTables.hg;
            var codeLengths = new int[19];
            for (var i = 0; i < codeLengthCount; i++)
                codeLengths[order[i]] = reader.ReadBits(3);

            var codeLengthTree = InflateTables.hq(InflateTables.hn(codeLengths));
            // Both tables' lengths are read as one sequence, so a repeat may span the boundary;
            // the first literalCount go to literals, the rest to distances.
            var lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalCodes = new CodeEntry[literalCount];
            for (var i = 0; i < literalCount; i++)
                literalCodes[i].im = lengths[i];
            InflateTables.ho(literalCodes);

            distanceCodes = new CodeEntry[distanceCount];
            for (var i = 0; i < distanceCount; i++)
                distanceCodes[i].im = lengths[i + literalCount];
            InflateTables.ho(distanceCodes);
        }

        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            var lengths = new int[count];
            for (var i = 0; i < count; i++)
            {
                var symbol = DecodeSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    // 16 repeats the previous length 3 to 6 times, so it cannot come first or run
                    // past count.
                    var repeat = reader.ReadBits(2) + 3;
                    if (i == 0 || i + repeat > count)
                        throw new InvalidDataException("Invalid code length repeat in compressed stream.");
                    for (var j = 0; j < repeat; j++)
                        lengths[i + j] = lengths[i - 1];
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    var repeat = reader.ReadBits(3) + 3;
                    // 17 and 18 are zero runs of 3 to 10 and 11 to 138; the array already holds
                    // zeros, so the index only advances.
                    i += repeat - 1;
                }
                else if (symbol == 18)
                {
                    var repeat = reader.ReadBits(7) + 11;
                    i += repeat - 1;
                }
            }
            return lengths;
        }

        #endregion
    }

    /// <summary>
    /// Reads bits least-significant first, buffering whole bytes in a 32-bit word and counting each
    /// consumed bit in totalBitsRead.
    /// </summary>
    private sealed class BitReader
    {
        #region 字段

        private readonly Stream stream;
        internal long totalBitsRead;
        private uint bitBuffer;
        private int bitOffset, bitCount;

        #endregion

        internal BitReader(Stream source) => stream = source;

        #region 读写数据

        internal int ReadBits(int count)
        {
            totalBitsRead += count;
            // Adds bytes above those held until count bits are unread; at end of input ReadByte
            // gives -1 and the checked cast throws OverflowException.
            for (var missing = count - (bitCount - bitOffset); missing > 0; missing -= 8) {
                bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
            }
            // Example: 8 bits held, offset 5; reading 5 loads a byte (16 held), returns bits 5 to
            // 9, then shifts out 10, leaving 6 held at offset 0.
            var value = (int)(bitBuffer >> bitOffset) & ((1 << count) - 1);
            bitOffset += count;
            if (bitCount == bitOffset) {
                bitCount = bitOffset = 0;
                bitBuffer = 0;
                return value;
            }
            // Keeping bitOffset below 8 between calls bounds a 16-bit read at 30 buffered bits,
            // within the 32-bit word.
            if (bitOffset >= 8) {
                bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return value;
        }
        internal void AlignToByte()
        {
            if (bitCount != bitOffset)
                totalBitsRead += bitCount - bitOffset;
            bitCount = bitOffset = 0;
            bitBuffer = 0;
        }
        internal void ReadRawBytes(byte[] buffer, int offset, int count)
        {
            // After the aligned 16-bit length read the bit buffer is empty, so raw bytes follow
            // directly; ReadExactly throws EndOfStreamException if input ends early.
            stream.ReadExactly(buffer, offset, count);
            totalBitsRead += count << 3;
        }

        #endregion
    }

    /// <summary>
    /// Circular history; position is the next write index and wraps to 0 at size.
    /// </summary>
    private sealed class OutputWindow
    {
        private int position;
        internal int size;
        internal long totalWritten;
        private byte[] buffer;

        internal OutputWindow(int capacity)
        {
            size = capacity;
            buffer = new byte[capacity];
        }
        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= size)
                position = 0;
            totalWritten++;
        }
        internal void WriteBytes(byte[] source, int offset, int count)
        {
            totalWritten += count;
            if (count >= size) {
                Array.Copy(source, offset + count - size, buffer, 0, size);
                position = 0;
                return;
            }
            // Writes crossing the end are split: size 10, position 8, 5 bytes go to indexes 8 and
            // 9, then 0 to 2, leaving position 3.
            if (position + count > size) {
                var tail = size - position;
                var head = position + count - size;
                Array.Copy(source, offset, buffer, position, tail);
                Array.Copy(source, offset + tail, buffer, 0, head);
                position = head;
            } else {
                Array.Copy(source, offset, buffer, position, count);
                if ((position += count) == size)
                    position = 0;
            }
        }
        /// <summary>
        /// Returns count bytes starting back bytes before position, with count never above back.
        /// Example: size 10, position 2, back 5, count 4 reads indexes 7, 8, 9, then 0.
        /// </summary>
        internal byte[] GetLastBytes(int back, int count)
        {
            var result = new byte[count];
            if (position >= back)
                Array.Copy(buffer, position - back, result, 0, count);
            else {
                var wrapped = back - position;
                if (wrapped >= count)
                    Array.Copy(buffer, size - wrapped, result, 0, count);
                else {
                    Array.Copy(buffer, size - wrapped, result, 0, wrapped);
                    Array.Copy(buffer, 0, result, wrapped, count - wrapped);
                }
            }
            return result;
        }
    }
}
