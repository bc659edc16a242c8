using System.Text.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using CYBERO.Utils.Networking;

namespace CYBERO.Utils
{
    /// <summary>
    /// Receives the text between a function's parentheses and returns the text that replaces the
    /// whole call.
    /// </summary>
    public delegate string ParseFunction(string aParam);

    public enum LogLevel
    {
        /// <summary>
        /// Eintrag in der DebugMSG.log
        /// </summary>
        ERROR = 0,

        /// <summary>
        /// Eintrag in der DebugMSG.log
        /// </summary>
        StatusMSG = 1,

        /// <summary>
        /// Performancemeldung. Eintrag in der DebugMSG.log
        /// </summary>
        Performance = 2,

        /// <summary>
        /// Eintrag in der DebugMSG.log
        /// </summary>
        InfoMSG = 5,

        /// <summary>
        /// Eintrag in der DebugMSG.log
        /// </summary>
        Zusatzausgabe = 10,

        /// <summary>
        /// SQLs. Eintrag in der DebugMSG.log
        /// </summary>
        SQLs = 25,

        /// <summary>
        /// alles, was zum normalen Programmablauf gehoert. Eintrag in der DebugMSG.log
        /// </summary>
        DebugMSG = 30,

        /// <summary>
        /// Sonstiges
        /// </summary>
        Sonstiges = 99,
    }

    /// <summary>
    /// Start and Stop must be called in pairs. The shared nested counter sets the arrow depth, and
    /// Stop decrements before writing so a matching pair gets the same depth.
    /// </summary>
    static class FunctionTrace
    {
        private static int nested;
        public static void Start(LogLevel aLogLevel)
        {
            StackTrace stackTrace = new StackTrace();           // get call stack
            StackFrame[]? stackFrames = stackTrace.GetFrames();  // get method calls (frames)

            // GetFrames can return null; then nothing is logged. Start then also leaves the depth
            // unchanged.
            if (stackFrames == null) return;

            StringBuilder sb = new StringBuilder();
            // Frame 0 is Start itself, so frame 1 is the method being traced.
            sb.Append("funcstart_".PadRight(30)).Append('-', nested).Append('>').Append(stackFrames[1].GetMethod());
            nested++;

            Log.Write("ftrace", "ftrace", sb.ToString(), aLogLevel);
        }

        public static void Stop(LogLevel aLogLevel)
        {
            StackTrace stackTrace = new StackTrace();           // get call stack
            StackFrame[]? stackFrames = stackTrace.GetFrames();  // get method calls (frames)
            nested--;

            if (stackFrames == null) return;

            StringBuilder sb = new StringBuilder();
            sb.Append("funcstop_".PadRight(30)).Append('-', nested).Append('>').Append(stackFrames[1].GetMethod());

            Log.Write("ftrace", "ftrace", sb.ToString(), aLogLevel);
        }
    }
    static class Log
    {
        public static void Write(string aType, string aFunction, string aMessage, LogLevel aLogLevel)
        {
            // The level name is passed as the trace category.
            Trace.WriteLine("(" + aType + ") " + aFunction + ": " + aMessage, aLogLevel.ToString());
        }
    }
    static class DateTimeExtensions
    {
        private static readonly DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// convert DateTime to milliseconds since 01.01.1970
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long DateTimeMilli(this DateTime dt)
        {
            // Local times are converted to UTC first. Utc and Unspecified are taken as UTC.
            // Example: 1970-01-01 00:00:01 UTC gives 1000.
            return (long)((dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt) - Jan1st1970).TotalMilliseconds;
        }

    }

    public struct NdefRecord
    {
        public byte[] raw_data;
        public byte id;
        public byte type;
        public byte[] payload;

        public string payload_hex;
        public string? decoded_data;

        public string? language;
    }

};
