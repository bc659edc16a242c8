/*
 * Static helpers that read from and write to a bare TcpClient without a connection object, and
 * report through the optional static OnLog callback.
 */
using System;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;
using CYBERO.Delegates;

namespace CYBERO.Utils.Networking
{
    public class NetworkUtils
    {
        public static LoggingDelegate OnLog;
        
        /// <summary>
        /// Does not block: Poll with a zero timeout checks readability, and the loop reads only
        /// while the stream reports data available. Each chunk of up to 1024 bytes is decoded as
        /// UTF-8 and appended. Returns true if anything was appended.
        /// </summary>
        public static bool ReadInput(TcpClient aClient, StringBuilder aInput)
        {
            bool res = false;
            if (aClient.Client.Poll(0, SelectMode.SelectRead))
            {
                NetworkStream stream = aClient.GetStream();
                byte[] buffer = new byte[1024];
                int no = 0;
                if (stream.DataAvailable)
                {
                    while (stream.DataAvailable)
                    {
                        no = stream.Read(buffer, 0, buffer.Length);
                        aInput.Append(Encoding.UTF8.GetString(buffer, 0, no));
                        res = true;
                    }
                }
            }

            return res;
        }

        public static bool WriteOutput(TcpClient aClient, string aOutput)
        {
            Byte[] sendBytes = Encoding.ASCII.GetBytes(aOutput);
            return WriteOutput(aClient, sendBytes);
        }

        /// <summary>
        /// On an IOException, closes the client with a zero-second linger so the socket is reset,
        /// and returns false. Other exception types are not caught here.
        /// </summary>
        public static bool WriteOutput(TcpClient aClient, Byte[] aOutput)
        {
            try
            {
                WriteLog("Output -> " + BitConverter.ToString(aOutput), LogLevels.DebugInfo3);

                NetworkStream stream = aClient.GetStream();
                stream.Write(aOutput, 0, aOutput.Length);

                return true;
            }
            catch (System.IO.IOException)
            {
                WriteLog("Connection to CompanyCardServer broken -> Close socket", LogLevels.DebugInfo1);
                aClient.Client.LingerState = new LingerOption(true, 0);
                aClient.Close();
            }

            return false;
        }

        #region delegates

        /// <summary>
        /// Does nothing while OnLog is unset.
        /// </summary>
        public static void WriteLog(string aMsg, int aLogLevel)
        {
            if (OnLog != null) OnLog(aMsg, aLogLevel);
        }

        #endregion
    }
}
