using System;

namespace CYBERO
{
    public delegate void WriteLogV2Delegate(string aType, string aFunction, string aMsg, int aLogLevel, string aPrefix);
}

namespace CYBERO.Delegates
{
    #region delegates

    public delegate void LoggingDelegate(string aMsg, int aLevel);
    public delegate void LoggingDelegateEx(string aVehicle, string aMsg, int aLevel);
    public delegate void LoggingDelegateExV2(string aVehicle, string aType, string aFunctiion, string aMsg, int aLogLevel);
    public delegate void LoggingDelegateV2(string aType, string aFunction, string aMsg, int aLogLevel);

    public delegate void NotifyBoolDelegate(bool aValue);
    public delegate void NotifyIntLongDelegate(int val1, Int64 val2);
    public delegate void NotifyIntIntStrDelegate(int aVal1, int aVal2, string aVal3);
    public delegate void NotifyIntIntDelegate(int val1, int val2);
    public delegate void NotifyIntDelegate(int value);

    #endregion
}
