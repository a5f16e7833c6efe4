/*
 * Internal enum with two system locations, Base 0 and User 1.
 */
namespace PelbeRex.Core
{
    internal enum SystemLocation
    {
        Base = 0,
        User = 1
    }
}
