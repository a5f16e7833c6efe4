/*
 * Entry point that creates the package manager program and returns its Run result as the exit
 * code.
 */
namespace Startup
{
    static class Program
    {
        private static int Main()
        {
            PackageManager.PackageManagerProgram program = new PackageManager.PackageManagerProgram();
            return program.Run();
        }
    }
}
