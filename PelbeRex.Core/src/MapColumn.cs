namespace PelbeRex.Core
{
    /// <summary>
    /// Column names shared by the core_Map and core_MapFacet tables.
    /// </summary>
    internal enum MapColumn
    {
        MapId,
        Name,
        Variable
    }
}
