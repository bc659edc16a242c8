/*
 * Both WriteLog overloads end in the single OnWriteLog delegate, and messages are silently dropped
 * while it is null.
 */
using CYBERO.Delegates;

namespace CYBERO
{
    /// <summary>
    /// Basisklasse für alle Objekte die einheitliches Logging benötigen
    /// </summary>
    public class BaseObjectV2
    {
        public WriteLogV2Delegate OnWriteLog = null;
        public string StdLogId = "";

        protected virtual void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            // StdLogId is passed as the prefix argument, so callers that give none get the
            // object's standard id.
            this.WriteLog(aType, aFunction, aMsg, aLogLevel, this.StdLogId);
        }

        protected virtual void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel, string aPrefix)
        {
            if (this.OnWriteLog != null)
            {
                this.OnWriteLog(aType, aFunction, aMsg, aLogLevel, aPrefix);
            }
        }
    }
}
