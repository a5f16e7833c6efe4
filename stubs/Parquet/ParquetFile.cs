// Stand-in: a plain reader of flat Parquet files (see ParquetApi.cs), for what CoreShared reads.
// It reads the footer (Thrift compact protocol), then a column chunk's dictionary pages and data
// pages v1: PLAIN and dictionary encodings, uncompressed or Snappy, physical types BOOLEAN, INT32,
// INT64, FLOAT, DOUBLE and BYTE_ARRAY (UTF-8 strings, else bytes); optional columns give null where
// a value is missing. Anything else (data pages v2, INT96, FIXED_LEN_BYTE_ARRAY, decimals, dates,
// times, timestamps, other codecs or encodings) throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Parquet
{
    internal sealed class ParquetFile : IDisposable
    {
        private const int TypeBoolean = 0, TypeInt32 = 1, TypeInt64 = 2, TypeFloat = 4, TypeDouble = 5, TypeByteArray = 6;

        private readonly Stream m_Stream;
        private readonly List<Column> m_Columns = new List<Column>();
        private readonly List<List<Chunk>> m_RowGroups = new List<List<Chunk>>();

        public ParquetFile(Stream stream)
        {
            m_Stream = stream;

            try
            {
                ReadFooter();
            }
            catch
            {
                stream.Dispose();
                throw;
            }

            var fields = new Parquet.Schema.DataField[m_Columns.Count];

            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = new Parquet.Schema.DataField(m_Columns[i].Name, i);
            }

            Schema = new Parquet.Schema.ParquetSchema(fields);
        }

        public Parquet.Schema.ParquetSchema Schema { get; private set; }

        public int RowGroupCount
        {
            get { return m_RowGroups.Count; }
        }

        public void Dispose()
        {
            m_Stream.Dispose();
        }

        private class Column
        {
            public string Name;
            public int Type;
            public bool Optional;
            public bool IsString;
        }

        private class Chunk
        {
            public int Codec;
            public long NumValues;
            public long Start;
            public long Length;
        }

        // --- Footer -------------------------------------------------------------------------------

        private void ReadFooter()
        {
            byte[] tail = ReadAt(m_Stream.Length - 8, 8);

            if (Encoding.ASCII.GetString(tail, 4, 4) != "PAR1")
            {
                throw new IOException("Not a parquet file.");
            }

            int footerLength = BitConverter.ToInt32(tail, 0);
            byte[] footer = ReadAt(m_Stream.Length - 8 - footerLength, footerLength);
            var meta = new ThriftReader(footer, 0).ReadStruct();

            // The schema is flat: a root element, then one leaf per column.
            var schema = (List<object>)meta[2];

            for (int i = 1; i < schema.Count; i++)
            {
                var element = (Dictionary<short, object>)schema[i];

                if (Get(element, 5, 0L) > 0 || Get(element, 3, 0L) == 2)
                {
                    throw new NotSupportedException("Nested or repeated parquet columns are not supported.");
                }

                var column = new Column();
                column.Name = Encoding.UTF8.GetString((byte[])element[4]);
                column.Type = (int)Get(element, 1, 0L);
                column.Optional = Get(element, 3, 0L) == 1;

                // Converted type (field 6): UTF8 (0); DECIMAL, DATE, TIME_* and TIMESTAMP_* (5 to 10).
                // Logical type (field 10, a union): STRING (1); DECIMAL, DATE, TIME, TIMESTAMP (5 to 8).
                long converted = Get(element, 6, -1L);
                long logical = -1;
                object union;

                if (element.TryGetValue(10, out union))
                {
                    foreach (short key in ((Dictionary<short, object>)union).Keys)
                    {
                        logical = key;
                    }
                }

                column.IsString = converted == 0 || logical == 1;

                if (column.Type == 3 || column.Type == 7 || (converted >= 5 && converted <= 10) || (logical >= 5 && logical <= 8))
                {
                    throw new NotSupportedException(string.Format(
                        "The parquet column '{0}' is not supported: INT96, FIXED_LEN_BYTE_ARRAY, decimal, date, time and timestamp columns are not read.",
                        column.Name));
                }

                m_Columns.Add(column);
            }

            if (meta.ContainsKey(4))
            {
                foreach (Dictionary<short, object> rowGroup in (List<object>)meta[4])
                {
                    var chunks = new List<Chunk>();

                    foreach (Dictionary<short, object> columnChunk in (List<object>)rowGroup[1])
                    {
                        var md = (Dictionary<short, object>)columnChunk[3];
                        var chunk = new Chunk();
                        chunk.Codec = (int)Get(md, 4, 0L);
                        chunk.NumValues = Get(md, 5, 0L);
                        long dataOffset = Get(md, 9, 0L);
                        long dictOffset = Get(md, 11, 0L);
                        chunk.Start = (dictOffset > 0 && dictOffset < dataOffset) ? dictOffset : dataOffset;
                        chunk.Length = Get(md, 7, 0L);
                        chunks.Add(chunk);
                    }

                    m_RowGroups.Add(chunks);
                }
            }
        }

        private static long Get(Dictionary<short, object> s, short id, long defaultValue)
        {
            object value;
            return s.TryGetValue(id, out value) ? Convert.ToInt64(value) : defaultValue;
        }

        private byte[] ReadAt(long position, int count)
        {
            if (position < 0 || count < 0)
            {
                throw new IOException("The parquet file is damaged.");
            }

            var buffer = new byte[count];
            m_Stream.Position = position;
            int read = 0;

            while (read < count)
            {
                int n = m_Stream.Read(buffer, read, count - read);

                if (n == 0)
                {
                    throw new EndOfStreamException();
                }

                read += n;
            }

            return buffer;
        }

        // --- Column chunks ------------------------------------------------------------------------

        public Array ReadColumn(int rowGroup, int columnIndex)
        {
            Column column = m_Columns[columnIndex];
            Chunk chunk = m_RowGroups[rowGroup][columnIndex];
            byte[] data = ReadAt(chunk.Start, (int)chunk.Length);
            var values = new List<object>();
            List<object> dictionary = null;
            int pos = 0;

            while (values.Count < chunk.NumValues && pos < data.Length)
            {
                var reader = new ThriftReader(data, pos);
                var header = reader.ReadStruct();
                pos = reader.Position;

                int pageType = (int)Get(header, 1, 0L);
                int uncompressedSize = (int)Get(header, 2, 0L);
                int compressedSize = (int)Get(header, 3, 0L);
                byte[] page = Decompress(chunk.Codec, data, pos, compressedSize, uncompressedSize);
                pos += compressedSize;

                if (pageType == 2)
                {
                    // Dictionary page: PLAIN values.
                    var dh = (Dictionary<short, object>)header[7];
                    dictionary = ReadPlain(column, page, 0, (int)Get(dh, 1, 0L));
                }
                else if (pageType == 0)
                {
                    var ph = (Dictionary<short, object>)header[5];
                    ReadDataPage(column, page, (int)Get(ph, 1, 0L), (int)Get(ph, 2, 0L), dictionary, values);
                }
                else
                {
                    throw new NotSupportedException("The parquet page type is not supported (only data pages v1 and dictionary pages are read): " + pageType);
                }
            }

            // The values come back as an object[] of boxed values, with null for missing ones,
            // whatever the column type. Parquet.Net instead gives a typed array, such as int[], or
            // int?[] for an optional column.
            return values.ToArray();
        }

        // A data page v1: for an optional column, the definition levels (4-byte length, then
        // hybrid-encoded with bit width 1), then the values that are present.
        private static void ReadDataPage(Column column, byte[] page, int count, int encoding, List<object> dictionary, List<object> values)
        {
            int offset = 0;
            int present = count;
            int[] defLevels = null;

            if (column.Optional)
            {
                int length = BitConverter.ToInt32(page, 0);
                defLevels = DecodeHybrid(page, 4, length, 1, count);
                offset = 4 + length;
                present = 0;

                foreach (int level in defLevels)
                {
                    if (level == 1) present++;
                }
            }

            List<object> read;

            if (encoding == 0)
            {
                read = ReadPlain(column, page, offset, present);
            }
            else if (encoding == 2 || encoding == 8)
            {
                // PLAIN_DICTIONARY / RLE_DICTIONARY: a bit width, then hybrid-encoded indices.
                if (dictionary == null)
                {
                    throw new IOException("The parquet file has a dictionary-encoded page without a dictionary.");
                }

                int bitWidth = page[offset];
                int[] indices = DecodeHybrid(page, offset + 1, page.Length - offset - 1, bitWidth, present);
                read = new List<object>(present);

                foreach (int index in indices)
                {
                    read.Add(dictionary[index]);
                }
            }
            else
            {
                throw new NotSupportedException("The parquet encoding is not supported (only PLAIN and dictionary encodings are read): " + encoding);
            }

            int next = 0;

            for (int i = 0; i < count; i++)
            {
                values.Add(defLevels == null || defLevels[i] == 1 ? read[next++] : null);
            }
        }

        private static List<object> ReadPlain(Column column, byte[] page, int offset, int count)
        {
            var result = new List<object>(count);

            for (int i = 0; i < count; i++)
            {
                switch (column.Type)
                {
                    case TypeBoolean:
                        result.Add((page[offset + i / 8] & (1 << (i % 8))) != 0);
                        break;
                    case TypeInt32:
                        result.Add(BitConverter.ToInt32(page, offset));
                        offset += 4;
                        break;
                    case TypeInt64:
                        result.Add(BitConverter.ToInt64(page, offset));
                        offset += 8;
                        break;
                    case TypeFloat:
                        result.Add(BitConverter.ToSingle(page, offset));
                        offset += 4;
                        break;
                    case TypeDouble:
                        result.Add(BitConverter.ToDouble(page, offset));
                        offset += 8;
                        break;
                    case TypeByteArray:
                        int length = BitConverter.ToInt32(page, offset);
                        result.Add(column.IsString ? (object)Encoding.UTF8.GetString(page, offset + 4, length) : Slice(page, offset + 4, length));
                        offset += 4 + length;
                        break;
                }
            }

            return result;
        }

        // RLE / bit-packing hybrid: runs of one repeated value, or groups of 8 bit-packed values.
        private static int[] DecodeHybrid(byte[] data, int offset, int length, int bitWidth, int count)
        {
            var result = new int[count];
            int end = offset + length;
            int n = 0;
            int byteWidth = (bitWidth + 7) / 8;

            while (n < count && offset < end)
            {
                long header = ReadVarint(data, ref offset);

                if ((header & 1) == 0)
                {
                    int runLength = (int)(header >> 1);
                    int value = 0;

                    for (int b = 0; b < byteWidth; b++)
                    {
                        value |= data[offset + b] << (8 * b);
                    }

                    offset += byteWidth;

                    for (int i = 0; i < runLength && n < count; i++)
                    {
                        result[n++] = value;
                    }
                }
                else
                {
                    int valueCount = (int)(header >> 1) * 8;
                    long bitPos = (long)offset * 8;

                    for (int i = 0; i < valueCount; i++)
                    {
                        int value = 0;

                        for (int b = 0; b < bitWidth; b++, bitPos++)
                        {
                            if ((data[bitPos >> 3] & (1 << (int)(bitPos & 7))) != 0)
                            {
                                value |= 1 << b;
                            }
                        }

                        if (n < count)
                        {
                            result[n++] = value;
                        }
                    }

                    offset += valueCount * bitWidth / 8;
                }
            }

            return result;
        }

        private static long ReadVarint(byte[] data, ref int offset)
        {
            long result = 0;
            int shift = 0;
            byte b;

            do
            {
                b = data[offset++];
                result |= (long)(b & 0x7f) << shift;
                shift += 7;
            }
            while ((b & 0x80) != 0);

            return result;
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            var result = new byte[length];
            Buffer.BlockCopy(data, offset, result, 0, length);
            return result;
        }

        // Codecs: UNCOMPRESSED (0) and SNAPPY (1).
        private static byte[] Decompress(int codec, byte[] data, int offset, int length, int uncompressedLength)
        {
            if (codec == 0)
            {
                return Slice(data, offset, length);
            }
            else if (codec == 1)
            {
                var result = new byte[uncompressedLength];
                Snappier.Snappy.Decompress(new ReadOnlySpan<byte>(data, offset, length), result);
                return result;
            }

            throw new NotSupportedException("The parquet compression codec is not supported (only uncompressed and Snappy are read): " + codec);
        }

        // --- Thrift compact protocol --------------------------------------------------------------

        // Reads structs as field id -> value: integers as long, binary as byte[], lists as
        // List<object>, structs as Dictionary<short, object>.
        private sealed class ThriftReader
        {
            private readonly byte[] m_Data;
            private int m_Pos;

            public ThriftReader(byte[] data, int position)
            {
                m_Data = data;
                m_Pos = position;
            }

            public int Position
            {
                get { return m_Pos; }
            }

            public Dictionary<short, object> ReadStruct()
            {
                var result = new Dictionary<short, object>();
                short lastId = 0;

                while (true)
                {
                    byte header = m_Data[m_Pos++];

                    if (header == 0)
                    {
                        return result;
                    }

                    int type = header & 0x0f;
                    int delta = header >> 4;
                    short id = delta != 0 ? (short)(lastId + delta) : (short)ZigZag(ReadVarint(m_Data, ref m_Pos));
                    lastId = id;

                    result[id] = type == 1 ? (object)true : type == 2 ? (object)false : ReadValue(type);
                }
            }

            private object ReadValue(int type)
            {
                switch (type)
                {
                    case 1:
                    case 2:
                        // Booleans inside lists take a byte each.
                        return m_Data[m_Pos++] == 1;
                    case 3:
                        return (long)(sbyte)m_Data[m_Pos++];
                    case 4:
                    case 5:
                    case 6:
                        return ZigZag(ReadVarint(m_Data, ref m_Pos));
                    case 7:
                        double d = BitConverter.ToDouble(m_Data, m_Pos);
                        m_Pos += 8;
                        return d;
                    case 8:
                        int length = (int)ReadVarint(m_Data, ref m_Pos);
                        byte[] bytes = Slice(m_Data, m_Pos, length);
                        m_Pos += length;
                        return bytes;
                    case 9:
                    case 10:
                        byte listHeader = m_Data[m_Pos++];
                        int size = listHeader >> 4;

                        if (size == 15)
                        {
                            size = (int)ReadVarint(m_Data, ref m_Pos);
                        }

                        var list = new List<object>(size);

                        for (int i = 0; i < size; i++)
                        {
                            list.Add(ReadValue(listHeader & 0x0f));
                        }

                        return list;
                    case 12:
                        return ReadStruct();
                    default:
                        throw new IOException("The parquet metadata is damaged.");
                }
            }

            private static long ZigZag(long n)
            {
                return (long)((ulong)n >> 1) ^ -(n & 1);
            }
        }
    }
}
