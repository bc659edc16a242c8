/*
 * States of an SSL/TLS authentication on a connection: not begun, in progress, succeeded or
 * failed.
 */
using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace CYBERO.Utils.Networking
{
    public enum SslAuthState
    {
        None,
        Started,
        Finished,
        Failed
    }
}
