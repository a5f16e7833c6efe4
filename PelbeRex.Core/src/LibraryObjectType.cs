/*
 * Internal library object kinds numbered from 1, so the default 0 matches no member.
 */
namespace PelbeRex.Core
{
    internal enum LibraryObjectType
    {
        Folder = 1,
        Project = 2,
        Scenario = 3
    }
}
