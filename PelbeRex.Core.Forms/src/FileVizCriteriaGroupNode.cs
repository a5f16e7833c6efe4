/*
 * Tree node that only groups other criteria nodes under a caption.
 */
namespace PelbeRex.Core.Forms
{
    internal class FileVizCriteriaGroupNode : BaseTreeNode
    {
        public FileVizCriteriaGroupNode(string text) : base(text)
        {
        }
    }
}
