/*
 * Wraps received packets into read-only descriptors for handlers: data and source for plain sends,
 * plus the result ident for calls and results, plus the status code for results. A function call
 * descriptor keeps the connection it came in on so that the handler can answer on it. Its SendData
 * picks the synchronous or async reply from the command byte of the received call.
 * FunctionCallOptions and FunctionHandlerItem are plain holders for call settings and registered
 * handlers.
 */
using System.Text;

namespace CYBERO.ComCloud {
    /// <summary>
    /// Extracts the source and data from the packet once, at construction.
    /// </summary>
    public class DataReceivedEventArgs(CrossPacket aPacket) {
        public DataReceivedDescriptor Data { get; set; } = new (aPacket);
    }

    /// <summary>
    /// Both constructors give a timeout of 60 unless another value is passed.
    /// </summary>
    public class FunctionCallOptions(int aTimeout = 60) {
        public FunctionCallOptions() : this(60) { }

        public int Timeout { get; set; } = aTimeout;

        public int Tag { get; set; }

        public string TagString { get; set; } = "";

        /// <summary>
        /// Copies all three settings from aSource into this instance.
        /// </summary>
        public void Assign(FunctionCallOptions aSource) {
            Timeout = aSource.Timeout;
            TagString = aSource.TagString;
            Tag = aSource.Tag;
        }

        public override string ToString() {
            return "Timeout: " + Timeout;
        }

    } // FunctionCallOptions


    /// <summary>
    /// The data holds only the packet's data block from GetData, not the routing fields around it.
    /// </summary>
    public class DataReceivedDescriptor {
        public string Source { get; protected set; }
        public byte[] Data { get; protected set; }

        public DataReceivedDescriptor(CrossPacket aPacket) {
            Source = aPacket.SrcIdentifier;
            Data = aPacket.GetData();
        }

        public DataReceivedDescriptor() {
            
        }

        /// <summary>
        /// Decodes the data as UTF-8, matching the string overloads that encode outgoing data that
        /// way.
        /// </summary>
        public string GetDataString() {
            return Encoding.UTF8.GetString(Data);
        }
    }

    /// <summary>
    /// Adds the result ident that a reply must echo back.
    /// </summary>
    public class FunctionDescriptor : DataReceivedDescriptor {
        public string ResultIdent { get; protected set; }

        public FunctionDescriptor(CrossPacket aPacket) : base(aPacket) {
            ResultIdent = aPacket.ResultIdent;
        }

        public FunctionDescriptor() { }
    }


    /// <summary>
    /// The connection is kept so that a handler can reply with SendData without needing another
    /// reference.
    /// </summary>
    public class FunctionCallDescriptor(CrossPacket aPacket, ComCloudConnection aConnection) : FunctionDescriptor(aPacket) {
        private ComCloudConnection _connection = aConnection;

        public string FunctionName { get; private set; } = aPacket.FunctionName;

        /// <summary>
        /// Stores the incoming command so that the reply kind can be chosen later.
        /// </summary>
        public int OriginalPacketType { get; private set; } = aPacket.Command;

        public void SendData(byte[] aData, byte aCode = 1) {
            if (_connection != null) {
                // Only a plain synchronous call gets SendFunctionResult; async and queued calls
                // get the A variant. The reply goes to the caller's Source with its ResultIdent;
                // without a connection nothing is sent.
                if (OriginalPacketType == CrossPacket.cmdCallOnEndpoint) {
                    _connection.SendFunctionResult(Source, ResultIdent, aCode, aData);
                }
                else {
                    _connection.SendFunctionResultA(Source, ResultIdent, aCode, aData);
                }
            }
        }

        public void SendData(string aData, byte aCode = 1) {
            if (_connection != null) {
                if (OriginalPacketType == CrossPacket.cmdCallOnEndpoint) {
                    _connection.SendFunctionResult(Source, ResultIdent, aCode, aData);
                }
                else {
                    _connection.SendFunctionResultA(Source, ResultIdent, aCode, aData);
                }
            }
        }

        /// <summary>
        ///  Sends a FunctionResult including error code, without additional data
        /// </summary>
        /// <param name="aCode">error code</param>
        public void SendData(byte aCode = 1) {
            // Sends only the status code, with an empty string as data.
            SendData("", aCode);
        }
    } // functionDescriptor

    /// <summary>
    /// The status code is read from the packet's code byte.
    /// </summary>
    public class FunctionResultDescriptor : FunctionDescriptor {
        public int StatusCode { get; protected set; }

        public FunctionResultDescriptor(CrossPacket aPacket) : base(aPacket) {
            StatusCode = aPacket.GetStatusCode();
        }

        /// <summary>
        /// Constructor for FunctionResults recieved by SendQueueManager
        /// </summary>
        public FunctionResultDescriptor(string aSource, string aResultIdent, int aCode) {
            Source = aSource;
            ResultIdent = aResultIdent;
            StatusCode = aCode;
            // With no packet, the data is set to an empty array so that Data and GetDataString
            // have a value to work on.
            Data = new byte[0];
        }
    }

    /// <summary>
    /// Links a function name to the handler for incoming calls and to the handler for returned
    /// results.
    /// </summary>
    public class FunctionHandlerItem {
        public string FunctionName { get; set; }

        public Action<FunctionCallDescriptor> FunctionHandler { get; set; }

        public Action<FunctionResultDescriptor, CalledFunction> ResultHandler { get; set; }

        public FunctionHandlerItem() {
            
        }
    }
}
