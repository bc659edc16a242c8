/*
 * Outcome codes for parsing a received packet: OK is positive, while the negative values tell an
 * incomplete packet apart from a checksum failure or a malformed one. A callback signature for
 * reporting an aborted connection sits alongside.
 */
using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Transactions;

using CYBERO.Utils.Networking;
using CYBERO.Delegates;
using FirebirdSql.Data.FirebirdClient;
using System.ComponentModel.Design;

namespace CYBERO.Utils.Networking
{
    public delegate void OnAbortConnectionDelegate(BaseConnection aConnection);

    public enum PacketParseResult
    {
        OK = 1,
        Incomplete = -1,
        ChecksumError = -2,
        ParseError = -3
    }
}
