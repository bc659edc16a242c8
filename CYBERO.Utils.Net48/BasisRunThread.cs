/*
 * Runs a background thread that keeps calling the overridable Run method while the Running flag is
 * set, and stops it cooperatively through Abort. Start creates the thread over RunMain, which
 * loops until Stop or Abort clears Running. Abort can also force Thread.Abort and then waits with
 * Join. Its own logging delegates and WriteLog methods hide those of BasisThread, sending text to
 * a per-file delegate when LogExClass is set and to a plain delegate otherwise.
 */
using System;
using System.Threading;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
    public abstract class BasisRunThread : BasisThread
    {
        #region Properties

        public bool Running { get; set; }
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Hides BasisThread.OnWriteLog: the value lands in fWriteLog, not in the base's
        /// fWriteLogBasic, so base-class logging methods never use it.
        /// </summary>
        public LoggingDelegate OnWriteLog { get { return fWriteLog; } set { fWriteLog = value; } }
        public LoggingDelegateEx OnWriteLogFile { get { return fWriteLogFile; } set { this.fWriteLogFile = value; } }

        protected LoggingDelegate fWriteLog = null;
        protected LoggingDelegateEx fWriteLogFile = null;

        #endregion

        #region Init
        public BasisRunThread()
        {
            Running = false;
        }
        /// <summary>
        /// Setting LogExClass here routes WriteLog and WriteLogException to OnWriteLogFile under
        /// this id, once that delegate is set.
        /// </summary>
        public BasisRunThread(string aLogFile)
        {
            this.LogExClass = aLogFile;
            Running = false;
        }

        #endregion

        #region Thread

        /// <summary>
        /// Replaces the base Start: the thread is always a background thread and Name is not
        /// applied. Running is set before the thread starts so that RunMain's loop does not exit at
        /// once.
        /// </summary>
        public override void Start()
        {
            WriteLog("Starte Thread... ", 1);
            Running = true;
            thread = new Thread(this.RunMain);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Does nothing when Start was never called. Otherwise it clears Running and calls Stop, so
        /// the loop ends after the current Run returns; aNow true also raises ThreadAbortException
        /// inside the thread. Join then blocks until the thread finishes, so with aNow false a Run
        /// that never returns blocks the caller.
        /// </summary>
        public void Abort(bool aNow)
        {
            if (thread != null)
            {
                Running = false;
                WriteLog("Beende Thread... ", 1);
                Stop();
                if (aNow) thread.Abort();
                thread.Join();
            }
        }

        private void RunMain()
        {
            StartTime = DateTime.Now;
            WriteLog("Thread wurde gestarted... ", 1);
            // Run is called over and over; with the default Run that is one pass every 100 ms.
            while (Running)
            {
                try
                {
                    Run();
                }
                catch (ThreadAbortException)
                {
                    // The runtime raises ThreadAbortException again at the end of this catch, so
                    // after an abort the thread leaves here and the final log line below is not
                    // written. Any other exception from Run is not caught and leaves the thread
                    // unhandled.
                    Running = false;
                }
            }
            WriteLog("Thread wurde beendet... ", 1);
        }

        protected virtual void Run()
        {
            Thread.Sleep(100);
        }

        protected virtual void Stop()
        {
            Running = false;
        }

        #endregion

        #region Logging

        /// <summary>
        /// Hides BasisThread.WriteLog(string, int), so calls made from BasisThread's own methods
        /// still use the base delegates. A non-empty LogExClass with OnWriteLogFile set takes
        /// precedence; otherwise the prefixed message goes to OnWriteLog.
        /// </summary>
        protected void WriteLog(string aMsg, int aLevel)
        {
            if (this.LogExClass != "" && this.fWriteLogFile != null)
            {
                WriteLogFile(this.LogExClass, aMsg, aLevel);
            }
            else if (fWriteLog != null)
            {
                if (!this.LogPrefix.Equals("")) aMsg = "(" + this.LogPrefix + ") " + aMsg;
                fWriteLog(aMsg, aLevel);
            }
        }

        protected void WriteLogFile(string aFile, string aMsg, int aLevel)
        {
            if (fWriteLogFile != null)
            {
                if (!this.LogPrefix.Equals("")) aMsg = "(" + this.LogPrefix + ") " + aMsg;
                fWriteLogFile(aFile, aMsg, aLevel);
            }
        }

        protected void WriteLogException(string aFunktion, Exception aEx)
        {
            if (this.LogExClass != "" && this.fWriteLogFile != null)
            {
                WriteLogFileException(this.LogExClass, aFunktion, aEx);
            }
            else if (fWriteLog != null)
            {
                string ls = "";
                // Example: prefix P and function Load give (P) ERROR: Load --> then a line break,
                // the exception message, a line break and the stack trace.
                if (!this.LogPrefix.Equals("")) ls = "(" + this.LogPrefix + ") " + "ERROR: " + aFunktion + " --> " + Environment.NewLine + ls;
                else ls = "ERROR: " + aFunktion + " --> " + Environment.NewLine + ls;
                ls += aEx.Message + Environment.NewLine + aEx.StackTrace;
                fWriteLog(ls, 0);
            }
        }

        /// <summary>
        /// Writes the error twice at level 0: once under aFile and once under the id ERROR with
        /// (File: aFile) in front.
        /// </summary>
        protected void WriteLogFileException(string aFile, string aFunktion, Exception aEx)
        {
            string ls = "";
            if (fWriteLogFile != null)
            {
                if (!this.LogPrefix.Equals("")) ls = "(" + this.LogPrefix + ") " + "ERROR: " + aFunktion + " --> " + Environment.NewLine + ls;
                else ls = "ERROR: " + aFunktion + " --> " + Environment.NewLine + ls;
                ls += aEx.Message + Environment.NewLine + aEx.StackTrace;
                fWriteLogFile(aFile, ls, 0);
                fWriteLogFile("ERROR", "(File: " + aFile + ") - " + ls, 0);
            }
        }

        #endregion
    }
}
