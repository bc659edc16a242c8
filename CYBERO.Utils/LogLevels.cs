namespace CYBERO.Utils
{
    /// <summary>
    /// 	USE THIS CLASS!!!
    /// </summary>
    public class LogLevels
    {
        /// <summary>
        /// All members are static, so an instance carries no state.
        /// </summary>
        public LogLevels()
        {

        }

        ///<summary>
        /// 	[0] ERROR: Fehler im System, Fehler Exceptions ect
        /// </summary>
        public static int ERROR = 0;

        ///<summary>
        /// 	[0] FatalERROR: schwere Fehler, die den Ablauf abbrechen
        /// </summary>
        public static int FatalERROR = 0;

        ///<summary>
        /// 	[1] WARNING: Warnungen, der Ablauf geht weiter
        /// </summary>
        public static int WARNING = 1;

        ///<summary>
        /// 	[1] SystemMsg: Systemmeldungen wie Starten / Verbindungsabbau / Neustart / Einlesung der Parameter-Cache / Gemeldicht ect.
        /// </summary>
        public static int SystemMsg = 1;

        ///<summary>
        /// 	[2..5] StatusMsg: Informationsmeldungen wie akutelle Befüllung / CacheLock verursacht durch TasksServer / Anzahl Fahrzeugen in der Navihelp / Events für Laufzettelerstellung ect.
        /// </summary>
        public static int StatusMsg1 = 2;
        /// <summary>
        /// The levels are public static fields, not constants, so they can be reassigned at run
        /// time.
        /// </summary>
        public static int StatusMsg2 = 3;
        public static int StatusMsg3 = 4;
        public static int StatusMsg4 = 5;

        ///<summary>
        /// 	[10] Performance: Performance
        /// </summary>
        public static int Performance = 10;

        ///<summary>
        /// 	[25..27] DebugInfo: kritische Entwicklermeldungen wie empfangene Daten (XLS Layout im Verifier) ect.
        /// </summary>
        public static int DebugInfo1 = 25;
        public static int DebugInfo2 = 26;
        public static int DebugInfo3 = 27;

        ///<summary>
        /// 	[31..33] Verbose: Alles
        /// </summary>
        public static int Verbose1 = 31;
        public static int Verbose2 = 32;
        public static int Verbose3 = 33;

        ///<summary>
        /// 	[99] SQL: nur SQL statements
        /// </summary>
        public static int SQL = 99;

    }

    /// <summary>
    /// 	Typen der Logeinträge (aType)
    /// </summary>
    public static class LogTypes
    {
        /// <summary>
        /// Used as aType in WriteLog, where it appears in parentheses before the function name.
        /// </summary>
        public const string Debug = "Debug";
    }
}
