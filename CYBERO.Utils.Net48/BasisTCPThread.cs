/*
 * Thread base that carries a TcpClient handed in at construction; the socket property reads and
 * replaces that same field, and the work itself goes in an override of Run.
 */
using System.Net.Sockets;

namespace CYBERO.Utils
{
    public abstract class BasisTCPThread : BasisThread
    {
        #region Properties

        protected TcpClient client;
        public TcpClient socket {set{client = value;}get{return client;}}

        #endregion

        #region Init
        public BasisTCPThread(TcpClient aConnection)
        {
            client = aConnection;
        }
        #endregion
    }
}
