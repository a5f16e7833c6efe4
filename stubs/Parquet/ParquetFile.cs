// Stand-in: a reader of flat Parquet files (see ParquetApi.cs). It reads the footer (Thrift
// compact protocol), then a column chunk's pages: PLAIN and dictionary encodings, data pages v1 and
// v2, uncompressed, Snappy, gzip or Zstandard. Columns hold the physical values, with strings,
// dates and timestamps converted; optional columns give nullable values.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Parquet
{
    internal sealed class ParquetFile : IDisposable
    {
        private const int TypeBoolean = 0, TypeInt32 = 1, TypeInt64 = 2, TypeInt96 = 3, TypeFloat = 4, TypeDouble = 5, TypeByteArray = 6, TypeFixedLenByteArray = 7;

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
            public int TypeLength;
            public bool Optional;
            public int ConvertedType = -1;
            public int LogicalType = -1;
            public bool TimestampMillis;
            public bool TimestampNanos;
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

            if (m_Stream.Length < 12 || Encoding.ASCII.GetString(tail, 4, 4) != "PAR1")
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
                column.TypeLength = (int)Get(element, 2, 0L);
                column.Optional = Get(element, 3, 0L) == 1;
                column.ConvertedType = (int)Get(element, 6, -1L);

                object logical;

                if (element.TryGetValue(10, out logical))
                {
                    foreach (var pair in (Dictionary<short, object>)logical)
                    {
                        column.LogicalType = pair.Key;

                        // TIMESTAMP(isAdjustedToUTC, unit): unit is MILLIS(1), MICROS(2) or NANOS(3).
                        if (pair.Key == 8)
                        {
                            var unit = (Dictionary<short, object>)((Dictionary<short, object>)pair.Value)[2];
                            column.TimestampMillis = unit.ContainsKey(1);
                            column.TimestampNanos = unit.ContainsKey(3);
                        }
                    }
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

            lock (m_Stream)
            {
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
                int pageStart = pos;
                pos += compressedSize;

                if (pageType == 2)
                {
                    // Dictionary page: PLAIN values.
                    var dh = (Dictionary<short, object>)header[7];
                    byte[] page = Decompress(chunk.Codec, data, pageStart, compressedSize, uncompressedSize);
                    int offset = 0;
                    dictionary = ReadPlain(column, page, ref offset, (int)Get(dh, 1, 0L));
                }
                else if (pageType == 0)
                {
                    var ph = (Dictionary<short, object>)header[5];
                    int count = (int)Get(ph, 1, 0L);
                    int encoding = (int)Get(ph, 2, 0L);
                    byte[] page = Decompress(chunk.Codec, data, pageStart, compressedSize, uncompressedSize);
                    int offset = 0;
                    int[] defLevels = null;

                    if (column.Optional)
                    {
                        int length = BitConverter.ToInt32(page, offset);
                        offset += 4;
                        defLevels = DecodeHybrid(page, offset, length, 1, count);
                        offset += length;
                    }

                    ReadPageValues(column, page, offset, page.Length, encoding, count, defLevels, dictionary, values);
                }
                else if (pageType == 3)
                {
                    var ph = (Dictionary<short, object>)header[8];
                    int count = (int)Get(ph, 1, 0L);
                    int encoding = (int)Get(ph, 4, 0L);
                    int defLength = (int)Get(ph, 5, 0L);
                    int repLength = (int)Get(ph, 6, 0L);
                    bool compressed = !ph.ContainsKey(7) || (bool)ph[7];
                    int[] defLevels = null;

                    // Levels are never compressed in v2 pages; the values that follow may be.
                    if (column.Optional)
                    {
                        defLevels = DecodeHybrid(data, pageStart + repLength, defLength, 1, count);
                    }

                    int valuesStart = pageStart + repLength + defLength;
                    int valuesLength = compressedSize - repLength - defLength;
                    byte[] page = compressed
                        ? Decompress(chunk.Codec, data, valuesStart, valuesLength, uncompressedSize - repLength - defLength)
                        : Slice(data, valuesStart, valuesLength);

                    ReadPageValues(column, page, 0, page.Length, encoding, count, defLevels, dictionary, values);
                }
            }

            return ToArray(column, values);
        }

        private void ReadPageValues(Column column, byte[] page, int offset, int end, int encoding, int count, int[] defLevels, List<object> dictionary, List<object> values)
        {
            int present = count;

            if (defLevels != null)
            {
                present = 0;

                foreach (int level in defLevels)
                {
                    if (level == 1) present++;
                }
            }

            List<object> read;

            if (encoding == 0)
            {
                read = ReadPlain(column, page, ref offset, present);
            }
            else if (encoding == 2 || encoding == 8)
            {
                // PLAIN_DICTIONARY / RLE_DICTIONARY: a bit width, then hybrid-encoded indices.
                if (dictionary == null)
                {
                    throw new IOException("The parquet file has a dictionary-encoded page without a dictionary.");
                }

                int bitWidth = page[offset];
                int[] indices = DecodeHybrid(page, offset + 1, end - offset - 1, bitWidth, present);
                read = new List<object>(present);

                foreach (int index in indices)
                {
                    read.Add(dictionary[index]);
                }
            }
            else if (encoding == 3 && column.Type == TypeBoolean)
            {
                int length = BitConverter.ToInt32(page, offset);
                int[] bits = DecodeHybrid(page, offset + 4, length, 1, present);
                read = new List<object>(present);

                foreach (int bit in bits)
                {
                    read.Add(bit != 0);
                }
            }
            else
            {
                throw new NotSupportedException("The parquet encoding is not supported: " + encoding);
            }

            int next = 0;

            for (int i = 0; i < count; i++)
            {
                values.Add(defLevels == null || defLevels[i] == 1 ? read[next++] : null);
            }
        }

        private static List<object> ReadPlain(Column column, byte[] page, ref int offset, int count)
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
                        result.Add(ConvertInt32(column, BitConverter.ToInt32(page, offset)));
                        offset += 4;
                        break;
                    case TypeInt64:
                        result.Add(ConvertInt64(column, BitConverter.ToInt64(page, offset)));
                        offset += 8;
                        break;
                    case TypeInt96:
                        long nanos = BitConverter.ToInt64(page, offset);
                        int julianDay = BitConverter.ToInt32(page, offset + 8);
                        result.Add(new DateTime(1970, 1, 1).AddDays(julianDay - 2440588).AddTicks(nanos / 100));
                        offset += 12;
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
                        result.Add(ConvertBytes(column, Slice(page, offset + 4, length)));
                        offset += 4 + length;
                        break;
                    case TypeFixedLenByteArray:
                        result.Add(ConvertBytes(column, Slice(page, offset, column.TypeLength)));
                        offset += column.TypeLength;
                        break;
                    default:
                        throw new NotSupportedException("The parquet type is not supported: " + column.Type);
                }
            }

            if (column.Type == TypeBoolean)
            {
                offset += (count + 7) / 8;
            }

            return result;
        }

        // DATE (converted type 6, logical type 6): days since 1970-01-01.
        private static object ConvertInt32(Column column, int value)
        {
            if (column.ConvertedType == 6 || column.LogicalType == 6)
            {
                return new DateTime(1970, 1, 1).AddDays(value);
            }

            return value;
        }

        // TIMESTAMP_MILLIS (9), TIMESTAMP_MICROS (10) or the TIMESTAMP logical type (8).
        private static object ConvertInt64(Column column, long value)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            if (column.ConvertedType == 9 || (column.LogicalType == 8 && column.TimestampMillis))
            {
                return epoch.AddMilliseconds(value);
            }
            else if (column.LogicalType == 8 && column.TimestampNanos)
            {
                return epoch.AddTicks(value / 100);
            }
            else if (column.ConvertedType == 10 || column.LogicalType == 8)
            {
                return epoch.AddTicks(value * 10);
            }

            return value;
        }

        // UTF8 (converted type 0), ENUM (4), JSON (19) or the STRING (1), ENUM (4), JSON (7) logical types.
        private static object ConvertBytes(Column column, byte[] value)
        {
            if (column.ConvertedType == 0 || column.ConvertedType == 4 || column.ConvertedType == 19 ||
                column.LogicalType == 1 || column.LogicalType == 4 || column.LogicalType == 7)
            {
                return Encoding.UTF8.GetString(value);
            }

            return value;
        }

        private static Array ToArray(Column column, List<object> values)
        {
            Type type = null;

            foreach (object value in values)
            {
                if (value != null)
                {
                    type = value.GetType();
                    break;
                }
            }

            if (type == null)
            {
                type = typeof(object);
            }
            else if (column.Optional && type.IsValueType)
            {
                type = typeof(Nullable<>).MakeGenericType(type);
            }

            Array array = Array.CreateInstance(type, values.Count);

            for (int i = 0; i < values.Count; i++)
            {
                array.SetValue(values[i], i);
            }

            return array;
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

        // Codecs: UNCOMPRESSED (0), SNAPPY (1), GZIP (2), ZSTD (6).
        private static byte[] Decompress(int codec, byte[] data, int offset, int length, int uncompressedLength)
        {
            switch (codec)
            {
                case 0:
                    return Slice(data, offset, length);
                case 1:
                    var snappy = new byte[uncompressedLength];
                    Snappier.Snappy.Decompress(new ReadOnlySpan<byte>(data, offset, length), snappy);
                    return snappy;
                case 2:
                    var gzip = new byte[uncompressedLength];

                    using (var stream = new GZipStream(new MemoryStream(data, offset, length), CompressionMode.Decompress))
                    {
                        int read = 0;

                        while (read < uncompressedLength)
                        {
                            int n = stream.Read(gzip, read, uncompressedLength - read);

                            if (n == 0) break;

                            read += n;
                        }
                    }

                    return gzip;
                case 6:
                    var zstd = new byte[uncompressedLength];

                    using (var decompressor = new ZstdSharp.Decompressor())
                    {
                        decompressor.Unwrap(data, offset, length, zstd, 0, uncompressedLength);
                    }

                    return zstd;
                default:
                    throw new NotSupportedException("The parquet compression codec is not supported: " + codec);
            }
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
                    case 11:
                        int mapSize = (int)ReadVarint(m_Data, ref m_Pos);
                        var map = new List<object>();

                        if (mapSize > 0)
                        {
                            byte types = m_Data[m_Pos++];

                            for (int i = 0; i < mapSize; i++)
                            {
                                map.Add(ReadValue(types >> 4));
                                map.Add(ReadValue(types & 0x0f));
                            }
                        }

                        return map;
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
