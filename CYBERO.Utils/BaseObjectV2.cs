/*
 * Lighter logging base with a single callback, OnWriteLog. The four-argument WriteLog passes
 * StdLogId as the last argument, and nothing is logged while no callback is set.
 */
namespace CYBERO
{
    public class BaseObjectV2
    {
        public WriteLogV2Delegate? OnWriteLog;

        public string StdLogId = "";

        public BaseObjectV2()
        {

        }

        protected virtual void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            WriteLog(aType, aFunction, aMsg, aLogLevel, StdLogId);
        }

        protected virtual void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel, string aPrefix)
        {
            if (OnWriteLog != null)
            {
                OnWriteLog(aType, aFunction, aMsg, aLogLevel, aPrefix);
            }
        }

    }
}
