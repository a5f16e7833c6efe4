using System.Collections.Generic;

namespace PelbeRex.Core
{
    // List of transformers.
    public sealed class TransformerCollection : List<Transformer>
    {
        // Constructor kept 'internal' so external code cannot create the collection directly.
        internal TransformerCollection()
        {
        }
    }
}
