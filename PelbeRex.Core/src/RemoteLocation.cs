/*
 * Immutable holder of one index URL string, stored as given without validation.
 */
namespace PelbeRex.Core
{
    internal class RemoteLocation
    {
        private readonly string m_indexUrl;

        public string IndexUrl
        {
            get
            {
                return m_indexUrl;
            }
        }

        public RemoteLocation(string indexUrl)
        {
            m_indexUrl = indexUrl;
        }
    }
}
