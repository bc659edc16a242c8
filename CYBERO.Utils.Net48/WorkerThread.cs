/*
 * Run loops forever, asking the OnGetJob delegate for a job and calling Process on each one it
 * returns. After a job it pauses 5 ms; when the delegate returns null it waits one second.
 * Exceptions are logged and the loop continues.
 */
using System;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
    public class WorkerThread : BasisThread
    {
        public OnGetJobDelegate OnGetJob = null;
        private BasisJob job = null;

        public WorkerThread() {
        }
        /// <summary>
        /// Holds the job being processed: set from OnGetJob before Process runs and null again once
        /// it finishes.
        /// </summary>
        public BasisJob CurrentJob
        {
            get { return job; }
        }

        protected override void Run() {
            WriteLog("Info", "Workerthread.Run", "Worker thread " + this.Name + " started", LogLevels.StatusMsg1);
            while (true) {
                try {
                    if (OnGetJob!=null)
                    {
                        job = OnGetJob();
                        if (job != null)
                        {
                            job.Process();
                            job = null;
                            System.Threading.Thread.Sleep(5);
                        }
                        else System.Threading.Thread.Sleep(1000);
                    }
                }
                catch (Exception ex) {
                    this.WriteLog("Error", "Workerthread.Run", "Error (WorkerThread.Run): " + ex.Message + "\r\n" + ex.StackTrace, LogLevels.ERROR);
                }
            }
        }
    }
}
