/*
 * Routes log messages from derived objects to whichever of four public logging delegates the owner
 * has set, with one overload per message shape. The plain and id overloads use the
 * first-generation delegates, and the type/function overloads prefer the V2 ones. The
 * five-argument overload falls back to the id overload by folding type and function into the text.
 * A message is dropped when no delegate its overload looks at is set.
 */
using System;
using CYBERO.Delegates;

namespace CYBERO
{
    /// <summary>
    /// Basisklasse für verschiedene Objekte mit einheitlchem Logging und Leerinitialisierung (im Gegenteil von der Version 2, die ein Standard-Logging benutzt)
    /// </summary>
    public class BaseObject
    {
        public LoggingDelegate OnLog = null;
        public LoggingDelegateEx OnLogEx = null;
        public LoggingDelegateV2 OnLogV2 = null;
        public LoggingDelegateExV2 OnLogExV2 = null;
        public string StdLogId = "";
        protected bool AllowDuplicatedLogs = true;

        /// <summary>Initialisert alles leer</summary>
        public BaseObject()
        {
        }

        /// <summary>
        /// With the defaults a message goes to OnLogEx under StdLogId and again to OnLog; setting
        /// AllowDuplicatedLogs false keeps OnLog only for when the extended call did not happen.
        /// </summary>
        protected virtual void WriteLog(string aMsg, int aLogLevel)
        {
            bool lExtended = false;
            if (StdLogId != "" && OnLogEx != null) { OnLogEx(StdLogId, aMsg, aLogLevel); lExtended = true; }
            if (OnLog != null && (AllowDuplicatedLogs || !lExtended)) OnLog(aMsg, aLogLevel);
        }

        protected virtual void WriteLog(string aId, string aMsg, int aLogLevel)
        {
            if (OnLogEx != null) OnLogEx(aId, aMsg, aLogLevel);
            else if (OnLog != null) OnLog(aMsg, aLogLevel);
        }

        /// <summary>
        /// Only the V2 delegates are tried here, so an object wired with just OnLog or OnLogEx
        /// drops these messages. OnLogExV2 gets StdLogId when that is non-empty, and otherwise an
        /// empty id, but only if OnLogV2 is unset.
        /// </summary>
        protected virtual void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            bool lExtended = false;
            if (OnLogExV2 != null && StdLogId != "") { OnLogExV2(StdLogId, aType, aFunction, aMsg, aLogLevel); lExtended = true; }
            else if (OnLogV2 != null) OnLogV2(aType, aFunction, aMsg, aLogLevel);
            else if (OnLogExV2 != null) OnLogExV2("", aType, aFunction, aMsg, aLogLevel);
        }

        protected virtual void WriteLog(string aId, string aType, string aFunction, string aMsg, int aLogLevel)
        {
            if (OnLogExV2 != null) OnLogExV2(aId, aType, aFunction, aMsg, aLogLevel);
            else if (OnLogV2 != null) OnLogV2(aType, aFunction, aMsg, aLogLevel);
            else
            {
                // Example: type Error, function Read and message x become (Error) Read: x.
                aMsg = "(" + aType + ") " + aFunction + ": " + aMsg;
                WriteLog(aId, aMsg, aLogLevel);
            }
        }


    }
}
