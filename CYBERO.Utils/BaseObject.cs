/*
 * Routes log messages to two optional callbacks: OnLogExV2, which also receives an id, and the
 * plainer OnLogV2. Each WriteLog overload picks its callbacks by whether they are set and whether
 * StdLogId is non-empty. With neither callback set, nothing is logged.
 */
using CYBERO.Delegates;

namespace CYBERO
{
    public class BaseObject
    {
        public LoggingDelegateV2 OnLogV2;
        public LoggingDelegateExV2 OnLogExV2;

        public string StdLogId = "";
        protected bool AllowDuplicatedLogs = true;


        public BaseObject()
        {

        }

        /// <summary>
        /// Calls OnLogExV2 when StdLogId is set, and by default calls OnLogV2 as well. Clearing
        /// AllowDuplicatedLogs limits OnLogV2 to messages the extended callback did not take.
        /// </summary>
        protected virtual void WriteLog(string aMsg, int aLogLevel)
        {
            bool lwLogged = false;

            if (StdLogId != "" && OnLogExV2 != null)
            {
                OnLogExV2(StdLogId, "", "", aMsg, aLogLevel);
                lwLogged = true;
            }

            if (OnLogV2 != null)
            {
                if (AllowDuplicatedLogs || !lwLogged)
                {
                    OnLogV2("", "", aMsg, aLogLevel);
                }
            }
        }

        /// <summary>
        /// Exactly one callback fires: the extended one with StdLogId, else the plain one, else the
        /// extended one with an empty id.
        /// </summary>
        protected virtual void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            if (OnLogExV2 != null && StdLogId != "")
            {
                OnLogExV2(StdLogId, aType, aFunction, aMsg, aLogLevel);
            }
            else if (OnLogV2 != null)
            {
                OnLogV2(aType, aFunction, aMsg, aLogLevel);
            }
            else if (OnLogExV2 != null)
            {
                OnLogExV2("", aType, aFunction, aMsg, aLogLevel);
            }
        }

        protected virtual void WriteLog(string aId, string aType, string aFunction, string aMsg, int aLogLevel)
        {
            if (OnLogExV2 != null)
            {
                OnLogExV2(aId, aType, aFunction, aMsg, aLogLevel);
            }
            else if (OnLogV2 != null)
            {
                OnLogV2(aType, aFunction, aMsg, aLogLevel);
            }
        }
    }
}
