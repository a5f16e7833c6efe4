/*
 * Keyed collection of package references, where each reference's Name is its lookup key.
 */
namespace PelbeRex.Core
{
    internal sealed class PackageReferenceCollection : PelbeRexKeyedCollection<string, PackageReference>
    {
        protected override string GetKeyForItem(PackageReference item)
        {
            return item.Name;
        }
    }
}
