/*
 * Declares the callback signatures used across the library for logging and for simple
 * notifications, plus the ILogging interface. Logging comes in a plain form (message and level),
 * forms that add a vehicle id, function name or type, and forms that take the LogLevel enum
 * instead of an int. The notify delegates differ only in the argument types they pass on.
 */
using System;

namespace CYBERO
{
    /// <summary>
    /// Lives in the CYBERO namespace rather than CYBERO.Delegates and adds a prefix argument to the
    /// V2 logging signature.
    /// </summary>
    public delegate void WriteLogV2Delegate(string aType, string aFunction, string aMsg, int aLogLevel, string aPrefix);
}

namespace CYBERO.Delegates
{
    public delegate void LoggingDelegate(string aMsg, int aLevel);
    public delegate void LoggingDelegateEx(string aVehicle, string aMsg, int aLevel);

    /// <summary>
    /// V2 signatures split the log entry into a type and a function name besides the message.
    /// </summary>
    public delegate void LoggingDelegateV2(string aType, string aFunction, string aMsg, int aLogLevel);
    public delegate void LoggingDelegateExV2(string aVehicle, string aType, string aFunction, string aMsg, int aLogLevel);

    public delegate void NotifyBoolDelegate(bool aValue);
    public delegate void NotifyIntDelegate(int value);
    public delegate void NotifyIntIntDelegate(int val1, int val2);

    public delegate void NotifyIntIntStrDelegate(int aVal1, int aVal2, String aVal3);
    public delegate void NotifyIntLongDelegate(int val1, Int64 val2);
    public delegate void NotifyIntLongLongDelegate(int val1, Int64 val2, Int64 val3);
    public delegate void NotifyIntStrDelegate(int aVal, string aVal2);
    public delegate void NotifyIntStrIntIntDelegate(int aVal1, String aVal2, int aVal3, int aVal4);
    public delegate void NotifyObjectDelegate(object value);
    /// <summary>
    /// The only notify delegate that returns a value, so a caller can act on the handler's bool
    /// answer.
    /// </summary>
    public delegate bool NotifyStrStrDelegate(String aVal, String aVal2);
    public delegate void NotifyStringDelegate(string aMsg);
    public delegate void NotifyVoidDelegate();

    public delegate void WriteLogDelegate(string aMessage, int aLogLevel);
    /// <summary>
    /// These two take the LogLevel enum, while the other logging delegates take the level as a
    /// plain int.
    /// </summary>
    public delegate void WriteLogLogLevelDelegate(string aMessage, CYBERO.Utils.LogLevel aLogLevel);
    public delegate void WriteLogVehicleLogLevelDelegate(string aVehicleID, string aMessage, CYBERO.Utils.LogLevel aLogLevel);

    public delegate void WriteLogFunktionDelegate(string aFunktion, string aMessage, int aLogLevel);
    /// <summary>
    /// Logs an exception object instead of a message and level.
    /// </summary>
    public delegate void WriteLogFunktionExDelegate(string aFunktion, Exception aException);

    public delegate void WriteLogVehicleDelegate(string aVehicleID, string aMessage, int aLogLevel);

};

namespace CYBERO.Utils
{
    /// <summary>
    /// interface defining logging methods
    /// </summary>
    public interface ILogging
    {
        /// <summary>
        /// The two overloads differ only by the leading vehicle id.
        /// </summary>
        void WriteLog(string aType, string aFunction, string aMessage, int aLogLevel);
        void WriteLog(string aVehicleID, string aType, string aFunction, string aMessage, int aLogLevel);
        /// <summary>
        /// Get the currently used log file name
        /// </summary>
        /// <returns>Path and name of current log file</returns>
        string GetCurrentLogFilename();
    }
}
