/*
 * Internal library status codes; 0 is OK, and 1 and 2 are failures.
 */
namespace PelbeRex.Core
{
    internal enum LibraryStatus
    {
        OK = 0,
        PackageFailed = 1,
        GeneralFailure = 2
    }
}
