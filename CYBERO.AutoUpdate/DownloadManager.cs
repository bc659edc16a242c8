/*
 * Collects download packages and runs them in parallel. AddPaket builds each DownloadPaket with a
 * 1-based index and copies in the manager's LizKey, proxy, service URL and callbacks.
 * StartDownload starts each package's own thread, blocks the caller until all report Finished, and
 * folds their statuses into one result code. ClearPakets empties the list, so numbering starts at
 * 1 again.
 */
using System;
using System.Collections;
using System.Threading;
using CYBERO.Delegates;
using CYBERO.AutoUpdate.Interface;

namespace CYBERO.AutoUpdate
{
    public class DownloadManager
    {
        public int PaketCount {get {return FPaketCount;}}
        /// <summary>
        /// An index outside the list returns null instead of throwing. FPaketCount stays equal to
        /// list.Count because AddPaket and ClearPakets change both together.
        /// </summary>
        public DownloadPaket this[int Index] {get {if(Index >= 0 && Index < FPaketCount){return (DownloadPaket)list[Index];}else return null;}}
        public String LizKey = "";
        public String TempPath = "";
        public String ServiceURL = "";
        public CYBERO.Delegates.LoggingDelegate OnLog = null;
        public CYBERO.Delegates.NotifyIntLongLongDelegate OnProgressDownload = null;
        public string ProxyAdr = "";
        public int ProxyPort = 0;
        public string ProxyUser = "";
        public string ProxyPwd = "";
        private ArrayList list = new ArrayList(1);
        private int FPaketCount = 0;

        /// <summary>
        /// Polls once per second with no time limit, so it returns only after every package has set
        /// Finished. The result is -1 if any package ended with -1, else 1 if any ended with 1
        /// (downloaded) or 2 (already complete), else 0, which is what an empty list gives.
        /// </summary>
        public int StartDownload()
        {
            WriteLog("Lade " + list.Count.ToString() + " Pakete ... ", 2);
            foreach(DownloadPaket p in list)
            {
                p.StartDownload();
            }
            bool Finished = false;
            while(Finished==false)
            {
                Finished = true;
                foreach(DownloadPaket p in list)
                {
                    if(p.Finished==false)
                    {
                        Finished = false;
                        break;
                    }
                }
                if(Finished==false) Thread.Sleep(1000);
            }
            WriteLog("Download abgeschlossen", 2);
            int Erg = 0;
            foreach (DownloadPaket p in list)
            {
                if (p.ReturnStatus == 1 || p.ReturnStatus == 2) Erg = 1;
                else if (p.ReturnStatus == -1) { Erg = -1; break; }
            }
            return Erg;
        }
        public DownloadPaket AddPaket(String aVersion, int aID, String aMD5, long aLen, String aURL="")
        {
            // Values are copied at this point, so later changes to LizKey, the proxy fields,
            // ServiceURL or OnProgressDownload do not reach packages already added. The
            // pre-increment makes the first index 1.
            DownloadPaket p = new DownloadPaket(TempPath, aVersion, aID, aMD5, aLen, ++FPaketCount);
            p.LizKey  = LizKey;
            p.OnLog = new CYBERO.Delegates.LoggingDelegate(WriteLog);
            p.OnProgress = OnProgressDownload;
            p.ProxyAdr  = ProxyAdr;
            p.ProxyPort  = ProxyPort;  
            p.ProxyUser  = ProxyUser;
            p.ProxyPwd  = ProxyPwd;
            p.ServiceURL  = ServiceURL;
            list.Add(p);
            return p;
        }
        public void ClearPakets()
        {
            list.Clear();
            FPaketCount = 0;
        }
        //Logging
        private void WriteLog(String aMsg, int aLevel)
        {
            if(OnLog != null)
            {
                OnLog(aMsg,aLevel);
            }
        }
        private void DoProgressDownload(int aIndex, long aPos, long aLen)
        {
            if(OnProgressDownload != null)
            {
                OnProgressDownload(aIndex, aPos, aLen);
            }
        }
    }
}
