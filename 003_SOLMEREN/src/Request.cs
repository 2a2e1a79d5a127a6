/*
 * Make atomically copies the request field's value into m_request using Interlocked.Exchange.
 */
using System.Threading;

namespace SOLMEREN
{
    public class Request
    {
        private int m_request;
        private int request;

        public void Make()
        {
            Interlocked.Exchange(ref m_request, request);
        }
    }
}
