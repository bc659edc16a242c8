/*
 * Base classes for work that runs on its own thread. BasisThread creates a thread on the virtual
 * Run and offers logging that adds LogPrefix and routes to an extended or plain V2 callback.
 * BasisTCPThread only adds a TcpClient. BasisRunThread runs its own Run repeatedly while Running
 * is true, stops through Abort(bool), and logs through older callbacks, optionally into a named
 * log file.
 */
using System.Net.Sockets;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
    public abstract class BasisThread
    {
        protected LoggingDelegateV2 fWriteLogV2;
        protected LoggingDelegateExV2 fWriteLogExV2;

        public Thread? thread;
        /// <summary>
        /// Alias of LogExClass; both names read and write the same field.
        /// </summary>
        public string StdLogID { get => LogExClass; set => LogExClass = value; }
        public LoggingDelegateV2? OnWriteLogV2 { get => fWriteLogV2; set => fWriteLogV2 = value; }
        public LoggingDelegateExV2? OnWriteLogExV2 { get => fWriteLogExV2; set => fWriteLogExV2 = value; }


        /// <summary>
        /// When non-empty, every log message gets (LogPrefix) in front, so prefix Sync turns
        /// Started into (Sync) Started.
        /// </summary>
        protected string LogPrefix = "";
        /// <summary>
        /// When non-empty, WriteLog uses the extended callback with this value as the id; in
        /// BasisRunThread it names the log file target.
        /// </summary>
        public string LogExClass = "";
        public bool IsBackground = true;
        public string Name = "";


        public BasisThread()
        {
            // empty
        }

        public BasisThread(bool aBackground)
        {
            IsBackground = aBackground;
        }

        public BasisThread(string aName)
        {
            Name = aName;
        }

        public BasisThread(string aName, bool aBackground)
        {
            Name = aName;
            IsBackground = aBackground;
        }


        /// <summary>
        /// Name and IsBackground are read here, so set them before Start. Each call creates a new
        /// thread and replaces the reference in thread.
        /// </summary>
        public virtual void Start()
        {
            thread = new Thread(new ThreadStart(Run));
            thread.IsBackground = IsBackground;
            if (Name != "")
            {
                thread.Name = Name;
            }
            thread.Start();
        }

        public void Suspend()
        {
            thread?.Suspend();
        }

        public void Resume()
        {
            thread?.Resume();
        }

        public void Join()
        {
            thread?.Join();
        }

        public void Abort()
        {
            thread?.Abort();
        }

        protected virtual void Run()
        {
        }

        /// <summary>
        /// Routes to the extended callback with LogExClass when both are set, otherwise to the
        /// plain one with empty type and function. With neither set, the message is dropped.
        /// </summary>
        protected void WriteLog(string aMsg, int aLevel)
        {
            if (!LogPrefix.Equals(""))
            {
                aMsg = "(" + LogPrefix + ") " + aMsg;
            }

            if (LogExClass != "" && fWriteLogExV2 != null)
            {
                fWriteLogExV2(LogExClass, "", "", aMsg, aLevel);
            }
            else if (fWriteLogV2 != null)
            {
                fWriteLogV2("", "", aMsg, aLevel);
            }
        }

        /// <summary>
        /// Uses the given id instead of LogExClass; the plain callback, if used, gets no id.
        /// </summary>
        protected void WriteLogEx(string aID, string aMsg, int aLevel)
        {
            if (!LogPrefix.Equals(""))
            {
                aMsg = "(" + LogPrefix + ") " + aMsg;
            }

            if (fWriteLogExV2 != null)
            {
                fWriteLogExV2(aID, "", "", aMsg, aLevel);
            }
            else if (fWriteLogV2 != null)
            {
                fWriteLogV2("", "", aMsg, aLevel);
            }
        }

        protected void WriteLog(string aType, string aFunction, string aMsg, int aLevel)
        {
            if (!LogPrefix.Equals(""))
            {
                aMsg = "(" + LogPrefix + ") " + aMsg;
            }

            if (LogExClass != "" && fWriteLogExV2 != null)
            {
                fWriteLogExV2(LogExClass, aType, aFunction, aMsg, aLevel);
            }
            else if (fWriteLogV2 != null)
            {
                fWriteLogV2(aType, aFunction, aMsg, aLevel);
            }
        }

        protected void WriteLog(string aID, string aType, string aFunction, string aMsg, int aLevel)
        {
            if (!LogPrefix.Equals(""))
            {
                aMsg = "(" + LogPrefix + ") " + aMsg;
            }

            if (fWriteLogExV2 != null)
            {
                fWriteLogExV2(aID, aType, aFunction, aMsg, aLevel);
            }
            else if (fWriteLogV2 != null)
            {
                fWriteLogV2(aType, aFunction, aMsg, aLevel);
            }
        }
    }

    public abstract class BasisTCPThread : BasisThread
    {
        protected TcpClient client;


        public BasisTCPThread(TcpClient aConnection)
        {
            client = aConnection;
        }

        public TcpClient socket { get => client; set => client = value; }
    }

    public abstract class BasisRunThread : BasisThread
    {
        /// <summary>
        /// Older callbacks used by this class's own WriteLog methods. The inherited V2 overloads
        /// with type and function still use the V2 callbacks.
        /// </summary>
        protected LoggingDelegate fWriteLog;
        protected LoggingDelegateEx fWriteLogFile;
        public bool Running { get; set; }
        public DateTime StartTime { get; set; }


        public LoggingDelegate? OnWriteLog { get => fWriteLog; set => fWriteLog = value; }
        public LoggingDelegateEx? OnWriteLogFile { get => fWriteLogFile; set => fWriteLogFile = value; }


        public BasisRunThread()
        {
            Running = false;
        }

        /// <summary>
        /// aLogFile becomes LogExClass, so WriteLog and WriteLogException send messages to that
        /// file through OnWriteLogFile when it is set.
        /// </summary>
        public BasisRunThread(string aLogFile)
        {
            LogExClass = aLogFile;
            Running = false;
        }


        /// <summary>
        /// Unlike the base Start, the thread is always background and unnamed. Running is set
        /// before the thread starts so that RunMain's loop does not exit at once.
        /// </summary>
        public override void Start()
        {
            WriteLog("Starte Thread... ", 1);
            Running = true;
            thread = new Thread(new ThreadStart(RunMain));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Clears Running, calls Stop, and with aNow interrupts a sleeping or waiting thread, then
        /// blocks until RunMain returns. Without aNow the call waits for the current Run to finish
        /// on its own. Does nothing if Start was never called.
        /// </summary>
        public void Abort(bool aNow)
        {
            if (thread != null)
            {
                Running = false;
                WriteLog("Beende Thread... ", 1);
                Stop();
                if (aNow)
                {
                    thread.Interrupt();
                }
                thread.Join();
            }
        }

        /// <summary>
        /// Calls Run repeatedly until Running turns false. A ThreadInterruptedException, as raised
        /// by Abort(true) during a sleep or wait, ends the loop; any other exception propagates out
        /// of this thread method.
        /// </summary>
        private void RunMain()
        {
            StartTime = DateTime.Now;
            WriteLog("Thread wurde gestarted... ", 1);
            while (Running)
            {
                try
                {
                    Run();
                }
                catch (ThreadInterruptedException)
                {
                    Running = false;
                }
            }
            WriteLog("Thread wurde beendet... ", 1);
        }

        /// <summary>
        /// Declared anew, hiding BasisThread.Run, so subclasses of this class override this one and
        /// RunMain calls it. The default 100 ms sleep keeps an empty loop from spinning.
        /// </summary>
        protected virtual void Run()
        {
            Thread.Sleep(100);
        }

        protected virtual void Stop()
        {
            Running = false;
        }

        /// <summary>
        /// Hides the base WriteLog(string, int). With LogExClass and the file callback set, the
        /// message goes to that file; otherwise it goes to OnWriteLog. The prefix is added once on
        /// either path.
        /// </summary>
        protected void WriteLog(string aMsg, int aLevel)
        {
            if (LogExClass != "" && fWriteLogFile != null)
            {
                WriteLogFile(LogExClass, aMsg, aLevel);
            }
            else
            {
                if (fWriteLog != null)
                {
                    if (!LogPrefix.Equals(""))
                    {
                        aMsg = "(" + LogPrefix + ") " + aMsg;
                    }
                    fWriteLog(aMsg, aLevel);
                }
            }
        }

        protected void WriteLogFile(string aFile, string aMsg, int aLevel)
        {
            if (fWriteLogFile != null)
            {
                if (!LogPrefix.Equals(""))
                {
                    aMsg = "(" + LogPrefix + ") " + aMsg;
                }
                fWriteLogFile(aFile, aMsg, aLevel);
            }
        }


        /// <summary>
        /// Builds the text as an optional (prefix), then ERROR:, aFunktion and --&gt;, then a line
        /// break, the exception message, a line break and the stack trace, all logged at level 0.
        /// For example, prefix Sync and function Run give (Sync) ERROR: Run --&gt; followed by the
        /// message lines.
        /// </summary>
        protected void WriteLogException(string aFunktion, Exception aEx)
        {
            if (LogExClass != "" && fWriteLogFile != null)
            {
                WriteLogFileException(LogExClass, aFunktion, aEx);
            }
            else
            {
                string lwMsg = "";
                if (fWriteLog != null)
                {
                    if (!LogPrefix.Equals(""))
                    {
                        lwMsg = "(" + LogPrefix + ") ERROR: " + aFunktion + " --> " + Environment.NewLine + lwMsg;
                    }
                    else
                    {
                        lwMsg = "ERROR: " + aFunktion + " --> " + Environment.NewLine + lwMsg;
                    }
                    lwMsg = lwMsg + aEx.Message + Environment.NewLine + aEx.StackTrace;
                    fWriteLog(lwMsg, 0);
                }
            }
        }

        /// <summary>
        /// Writes the same text twice: once to aFile, and once under the ERROR target led by (File:
        /// aFile) - .
        /// </summary>
        protected void WriteLogFileException(string aFile, string aFunktion, Exception aEx)
        {
            string lwMsg = "";
            if (fWriteLogFile != null)
            {
                if (!LogPrefix.Equals(""))
                {
                    lwMsg = "(" + LogPrefix + ") ERROR: " + aFunktion + " --> " + Environment.NewLine + lwMsg;
                }
                else
                {
                    lwMsg = "ERROR: " + aFunktion + " --> " + Environment.NewLine + lwMsg;
                }
                lwMsg = lwMsg + aEx.Message + Environment.NewLine + aEx.StackTrace;
                fWriteLogFile(aFile, lwMsg, 0);
                fWriteLogFile("ERROR", "(File: " + aFile + ") - " + lwMsg, 0);
            }
        }
    }
}
