/*
 * Immutable holder for a single error flag, fixed at construction and exposed as Error.
 */
namespace PelbeRex.Core.Forms
{
    internal class MRVRowTagData
    {
        private readonly bool m_error;

        public bool Error
        {
            get { return m_error; }
        }

        public MRVRowTagData(bool error)
        {
            m_error = error;
        }
    }
}
