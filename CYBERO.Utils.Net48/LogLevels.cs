/*
 * Numeric log levels for Logging.WriteLog, which writes a message only when its level is below the
 * configured level. Smaller numbers are therefore more important. Several names share one value,
 * such as ERROR, Error and exceptions at 0, and DebugInfo1 and Debug at 25.
 */
namespace CYBERO.Utils
{
#pragma warning disable 1591
    public class LogLevels
    {
        public static int ERROR=     0;
        public static int Error=     0;
        public static int exceptions= 0;
        public static int SystemMsg= 1;
        public static int StatusMsg1= 2;
        public static int StatusMsg2= 3;
        public static int StatusMsg3= 4;
        public static int StatusMsg4= 5;
        public static int Performance= 10;
        public static int DebugInfo1 = 25;
        public static int Debug = 25;
        public static int DebugInfo2 = 26;
        public static int DebugInfo3 = 27;
        public static int Verbose1 = 31;
        public static int Verbose2 = 32;
        public static int Verbose3 = 33;
        public static int SQL = 99;

    }
#pragma warning restore 1591

}
