using System.IO;

namespace PelbeRex.Tests
{
    // Where the build put the programs (the tests run from that same folder).
    internal static class TestPaths
    {
        public static string BinFolder => Path.GetDirectoryName(typeof(TestPaths).Assembly.Location);

        public static string NewTempFolder()
        {
            string f = Path.Combine(Path.GetTempPath(), "pelberex-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(f);
            return f;
        }
    }
}
