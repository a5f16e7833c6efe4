// Stand-in: Parquet (Parquet.Net is served for net8+ only). Only the members CoreShared calls, reading
// flat Parquet files through the plain reader in ParquetFile.cs.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Parquet.Schema
{
    public class DataField
    {
        internal DataField(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }

        internal int Index { get; }
    }

    public class ParquetSchema
    {
        private readonly DataField[] m_Fields;

        internal ParquetSchema(DataField[] fields)
        {
            m_Fields = fields;
        }

        public DataField[] GetDataFields()
        {
            return m_Fields;
        }
    }
}

namespace Parquet.Data
{
    public class DataColumn
    {
        internal DataColumn(Array data)
        {
            Data = data;
        }

        public Array Data { get; }
    }
}

namespace Parquet
{
    public sealed class ParquetReader : IDisposable
    {
        private readonly ParquetFile m_File;

        private ParquetReader(ParquetFile file)
        {
            m_File = file;
        }

        /// <summary>
        /// This stub opens the file and reads its footer before the task is made, so a missing or
        /// damaged file throws from this call itself. Parquet.Net's async CreateAsync puts that
        /// error into the returned task instead.
        /// </summary>
        public static Task<ParquetReader> CreateAsync(string filePath)
        {
            return Task.FromResult(new ParquetReader(new ParquetFile(File.OpenRead(filePath))));
        }

        public Parquet.Schema.ParquetSchema Schema
        {
            get { return m_File.Schema; }
        }

        public int RowGroupCount
        {
            get { return m_File.RowGroupCount; }
        }

        public ParquetRowGroupReader OpenRowGroupReader(int index)
        {
            return new ParquetRowGroupReader(m_File, index);
        }

        public void Dispose()
        {
            m_File.Dispose();
        }
    }

    public sealed class ParquetRowGroupReader : IDisposable
    {
        private readonly ParquetFile m_File;
        private readonly int m_RowGroup;

        internal ParquetRowGroupReader(ParquetFile file, int rowGroup)
        {
            m_File = file;
            m_RowGroup = rowGroup;
        }

        public Task<Parquet.Data.DataColumn> ReadColumnAsync(Parquet.Schema.DataField field)
        {
            return Task.FromResult(new Parquet.Data.DataColumn(m_File.ReadColumn(m_RowGroup, field.Index)));
        }

        public void Dispose()
        {
        }
    }
}
