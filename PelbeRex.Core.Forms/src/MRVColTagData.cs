/*
 * Immutable holder for one error flag, set in the constructor and read through Error.
 */
namespace PelbeRex.Core.Forms
{
    internal class MRVColTagData
    {
        private readonly bool m_error;

        public bool Error
        {
            get { return m_error; }
        }

        public MRVColTagData(bool error)
        {
            m_error = error;
        }
    }
}
