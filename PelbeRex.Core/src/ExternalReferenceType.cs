/*
 * Internal reference kinds; NotSet is 5, so the default 0 is File, not NotSet.
 */
namespace PelbeRex.Core
{
    internal enum ExternalReferenceType
    {
        File = 0,
        Folder = 1,
        Url = 2,
        ExtData = 3,
        Library = 4,
        NotSet = 5
    }
}
