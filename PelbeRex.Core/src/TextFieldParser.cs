/*
 * Reads a text file line by line and splits each line into fields with CoreShared.CSVParseFields.
 * It returns null once the file is exhausted. The file is opened in the constructor and closed
 * through the explicitly implemented IDisposable.Dispose, so callers dispose it with a using block
 * or a cast.
 */
using System;
using System.IO;


namespace PelbeRex.Core
{
    /// <summary>
    /// A minimal class to support porting VB.NET code that used
    /// Microsoft.VisualBasic.FileIO.TextFieldParser.
    /// Only implements ReadFields() and Dispose() since that 
    /// is what PelbeRex's code used.
    /// </summary>
    internal class TextFieldParser : IDisposable
    {
        private readonly StreamReader m_Reader;
        private bool m_Disposed;

        public TextFieldParser(string fileName)
        {
            m_Reader = File.OpenText(fileName);
        }

        public string[] ReadFields()
        {
            string line = m_Reader.ReadLine();
            // A null from ReadLine means end of file, and passing that null on tells the caller to
            // stop looping.
            if (line == null)
            {
                return null;
            }

            // A blank or whitespace-only line before the end of the file goes to
            // CoreShared.ThrowDataException instead of yielding an empty field array.
            if (string.IsNullOrWhiteSpace(line))
			{
                CoreShared.ThrowDataException("Empty line detected.");
            }

			line = line.Trim() + "\n";

            return CoreShared.CSVParseFields(line);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The m_Disposed flag makes a second Dispose call do nothing.
            if (!m_Disposed)
            {
                if (disposing)
                {
                    m_Reader?.Dispose();
                }
                m_Disposed = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
