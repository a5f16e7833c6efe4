/*
 * UTF-8 encoding that replaces every backslash with a forward slash before encoding a string.
 */
using System;
using System.Text;

namespace PelbeRex.Core
{
    internal class CompressionEncoder : UTF8Encoding
    {
        public CompressionEncoder() : base(true)
        {}

        public override Byte[] GetBytes(String s)
        {
            s = s.Replace("\\", "/");
            return base.GetBytes(s);
        }
    }
}
