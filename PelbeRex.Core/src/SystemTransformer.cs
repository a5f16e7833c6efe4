/*
 * Transformer subclass with an empty constructor and no members of its own.
 */
using System.Diagnostics.CodeAnalysis;

namespace PelbeRex.Core
{
    [ExcludeFromCodeCoverage]
    internal sealed class SystemTransformer : Transformer
    {
        public SystemTransformer()
        {
        }
    }
}
