/*
 * Internal pipeline data sheet kinds with explicit values: Input 0, Output 1, Both 2.
 */
namespace PelbeRex.Core
{
    internal enum PipelineDataSheetType
    {
        Input = 0,
        Output = 1,
        Both = 2
    }
}
