/*
 * Wraps a System.Threading.Thread around the overridable Run method, applying the background flag
 * and name when Start creates the thread. Suspend, Resume, Join and Abort pass straight to that
 * thread and do nothing before Start. Four settable logging delegates serve overloads that prepend
 * LogPrefix and choose a delegate. The id-based delegates are used when LogExClass is set and the
 * plain ones otherwise, with the V2 ones tried first for type/function messages before falling
 * back to one formatted string.
 */
using System;
using System.Linq;
using System.Threading;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
    public abstract class BasisThread
    {
        #region Properties

        /// <summary>
        /// Empty by default; derived classes set it to put (prefix) in front of every message.
        /// </summary>
        protected string LogPrefix = "";

        /// <summary>
        /// Serves as the log id: StdLogID reads and writes this same field, and a non-empty value
        /// selects the id-taking delegates.
        /// </summary>
        public string LogExClass = "";
        protected LoggingDelegate fWriteLogBasic = null;
        protected LoggingDelegateEx fWriteLogEx = null;
        protected LoggingDelegateV2 fWriteLogV2 = null;
        protected LoggingDelegateExV2 fWriteLogExV2 = null;

        public string StdLogID { get { return this.LogExClass; } set { this.LogExClass = value; } }

        public LoggingDelegate OnWriteLog { get { return fWriteLogBasic; } set { fWriteLogBasic = value; } }
        public LoggingDelegateEx OnWriteLogEx { get { return this.fWriteLogEx; } set { this.fWriteLogEx = value; } }
        public LoggingDelegateV2 OnWriteLogV2 { get { return this.fWriteLogV2; } set { this.fWriteLogV2 = value; } }
        public LoggingDelegateExV2 OnWriteLogExV2 { get { return this.fWriteLogExV2; } set { this.fWriteLogExV2 = value; } }
        #endregion

        #region Thread

        /// <summary>
        /// Replaced on each Start, so Suspend, Resume, Join and Abort act only on the most recently
        /// started thread.
        /// </summary>
        public Thread thread = null;
        public bool IsBackground = true;
        public string Name = "";

        public BasisThread() { }

        public BasisThread(bool aBackground)
        {
            this.IsBackground = aBackground;
        }

        public BasisThread(string aName)
        {
            this.Name = aName;
        }

        public BasisThread(string aName, bool aBackground)
        {
            this.Name = aName;
            this.IsBackground = aBackground;
        }

        /// <summary>
        /// Each call creates a new Thread; Name is applied only when non-empty.
        /// </summary>
        public virtual void Start()
        {
            this.thread = new Thread(this.Run);
            this.thread.IsBackground = this.IsBackground;
            if (this.Name != "") this.thread.Name = this.Name;
            thread.Start();
        }

        public void Suspend()
        {
            if (this.thread != null) this.thread.Suspend();
        }

        public void Resume()
        {
            if (this.thread != null) this.thread.Resume();
        }

        public void Join()
        {
            if (this.thread != null) this.thread.Join();
        }

        public void Abort()
        {
            if (this.thread != null) this.thread.Abort();
        }

        /// <summary>
        /// Empty by default, so a thread started without an override ends at once.
        /// </summary>
        protected virtual void Run()
        {

        }

        #endregion

        #region Log

        protected void WriteLog(string aMsg, int aLevel)
        {
            if (!this.LogPrefix.Equals("")) aMsg = "(" + this.LogPrefix + ") " + aMsg;
            // Example: LogExClass Worker with OnWriteLogEx set sends (Worker, msg, level); with
            // LogExClass empty the message goes to OnWriteLog, and with neither delegate it is
            // dropped.
            if (this.LogExClass != "" && this.fWriteLogEx != null)
            {
                this.fWriteLogEx(this.LogExClass, aMsg, aLevel);
            }
            else if (this.fWriteLogBasic != null) fWriteLogBasic(aMsg, aLevel);
        }

        /// <summary>
        /// Uses aID instead of LogExClass; if only OnWriteLog is set the id is lost and just the
        /// message is written.
        /// </summary>
        protected void WriteLogEx(string aID, string aMsg, int aLevel)
        {
            if (!this.LogPrefix.Equals("")) aMsg = "(" + this.LogPrefix + ") " + aMsg;
            if (this.fWriteLogEx != null)
            {
                this.fWriteLogEx(aID, aMsg, aLevel);
            }
            else if (this.fWriteLogBasic != null) fWriteLogBasic(aMsg, aLevel);
        }

        /// <summary>
        /// Tries OnWriteLogExV2 with LogExClass first, then OnWriteLogV2, then passes the text
        /// (type) function: message to the single-string overloads.
        /// </summary>
        protected void WriteLog(string aType, string aFunction, string aMsg, int aLevel)
        {
            if (!this.LogPrefix.Equals("")) aMsg = "(" + this.LogPrefix + ") " + aMsg;
            if (this.LogExClass != "" && this.fWriteLogExV2 != null) this.fWriteLogExV2(this.LogExClass, aType, aFunction, aMsg, aLevel);
            else if (this.fWriteLogV2 != null) this.fWriteLogV2(aType, aFunction, aMsg, aLevel);
            else
            {
                aMsg = "(" + aType + ") " + aFunction + ": " + aMsg;
                if (this.LogExClass != "") this.WriteLogEx(this.LogExClass, aMsg, aLevel); else this.WriteLog(aMsg, aLevel);
            }
        }

        /// <summary>
        /// Works like the four-argument overload but with an explicit id; OnWriteLogExV2 receives
        /// aID even when it is empty.
        /// </summary>
        protected void WriteLog(string aID, string aType, string aFunction, string aMsg, int aLevel)
        {
            if (!this.LogPrefix.Equals("")) aMsg = "(" + this.LogPrefix + ") " + aMsg;
            if (this.fWriteLogExV2 != null) this.fWriteLogExV2(aID, aType, aFunction, aMsg, aLevel);
            else if (this.fWriteLogV2 != null) this.fWriteLogV2(aType, aFunction, aMsg, aLevel);
            else
            {
                aMsg = "(" + aType + ") " + aFunction + ": " + aMsg;
                this.WriteLogEx(aID, aMsg, aLevel);
            }
        }

        #endregion
    }
}
