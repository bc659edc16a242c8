/*
 * Finds downloaded update packages, orders them into a version chain and installs them one after
 * another. FindUpdates reads the installed version and builds an UpdatePaket for each status file
 * in PaketPath. It keeps those that pass CheckFertig, ParseHeader and CheckMD5, then links them so
 * that each package's ReqVersion equals the previous package's Version. StartUpdate (on its own
 * thread) or StartUpdateSync runs the chain in order, stops at a failure or restart request, and
 * forwards package events. FindUpdates or AddUpdateScript must fill the list first.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Configuration;

using CYBERO.Delegates;
using CYBERO.Base;
using CYBERO.Utils;

namespace CYBERO.AutoUpdate
{
    /// <summary>
    /// Numeric action codes in separate blocks (1–7, 10–11, 20, 30, 40–41, 50, 60, 70, 80–81,
    /// 90–91); this class defines only the values.
    /// </summary>
    public class UpdateAktion
    {
        public const int FileCopy = 1;
        public const int Unzip = 2;
        public const int Execute = 3;
        public const int Script = 4;
        public const int FileDelete = 5;
        public const int MakeDir = 6;
        public const int DirCopy = 7;
        public const int ServiceStart = 10;
        public const int ServiceStop = 11;
        public const int Selfupdate = 20;
        public const int Wait = 30;
        public const int SetParam = 40;
        public const int GetParam = 41;
        public const int CreateShortcut = 50;
        public const int DirDelete = 60;
        public const int BackupDir = 70;
        public const int CheckRegistry = 80;
        public const int CheckFile = 81;
        public const int Chmod = 90;
        public const int Chown = 91;
    }

    public class UpdateManager : BaseObject
    {
        public int Count { get { return paket_liste.Count; } }
        public UpdatePaket this[int Index] { get { if (Index >= 0 && Index < paket_liste.Count) { return (UpdatePaket)paket_liste[Index]; } else return null; } }
        //Properties
        public bool Started { get { return FStarted; } }
        public bool Finished { get { return FFinished; } set { FFinished = value; } }
        public bool Restart { get { return FRestart; } }
        /// <summary>
        /// Read it after Finished. It holds the result of the last package run, or true if the list
        /// was empty.
        /// </summary>
        public bool UpdateSuccessful {get { return fUpdateSuccessful;}}
        public string LastError { get { return _LastError; } }
        public string PaketPath = "";
        public string BasePath = "";
        public string TempPath = "";
        public string ClientPath = "";
        public String cnstr = "";
        public int DB_Type = DbUtils.ctFirebird;
        public string ExeVersion = "";
        /// <summary>
        /// Copied into each package when the package is created, so later changes do not reach
        /// packages already in the list.
        /// </summary>
        public bool DoServiceHandling = true;
        public bool NoVersionCheck = false;
        public String BackupPath = "";
        //Members
        public Thread thread = null;
        private String _LastError = "";
        //Events
        public event CYBERO.Delegates.NotifyStringDelegate OnStartPaket = null;
        public event CYBERO.Delegates.NotifyBoolDelegate OnFinished = null;
        public event CYBERO.Delegates.NotifyIntStrDelegate OnBeforeAction = null;
        public event CYBERO.Delegates.NotifyIntIntStrDelegate OnAfterAction = null;
        public event CYBERO.Delegates.NotifyIntDelegate OnPaketLength = null;
        public event CYBERO.Delegates.NotifyIntDelegate OnPaketStep = null;
        public event CYBERO.Delegates.NotifyStrStrDelegate OnShowMessage = null;

        //Status
        private bool FStarted = false;
        private bool FFinished = false;
        private bool FRestart = false;
        private bool fUpdateSuccessful = false;
        //Intern
        private String SWVersion = "";
        private ArrayList paket_liste = new ArrayList(10);

        /// <summary>
        /// BASE_PATH and TEMP_PATH get a trailing directory separator, while PAKET_PATH and
        /// CLIENT_PATH are used as they are. A missing BASE_PATH or TEMP_PATH key gives null, and
        /// the EndsWith call throws. A missing DB_TYPE falls back to DbUtils.ctFirebird.
        /// </summary>
        public UpdateManager()
        {
            BasePath = ConfigurationSettings.AppSettings["BASE_PATH"];
            if (!BasePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                BasePath = BasePath + Path.DirectorySeparatorChar.ToString();
            PaketPath = ConfigurationSettings.AppSettings["PAKET_PATH"];

            TempPath = ConfigurationSettings.AppSettings["TEMP_PATH"];
            if (!TempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                TempPath = TempPath + Path.DirectorySeparatorChar.ToString();
            ClientPath = ConfigurationSettings.AppSettings["CLIENT_PATH"];
            cnstr = ConfigurationSettings.AppSettings["CNSTR"];

            if (ConfigurationSettings.AppSettings["DB_TYPE"] != null)
                DB_Type = Convert.ToInt32(ConfigurationSettings.AppSettings["DB_TYPE"]);
            else
                DB_Type = DbUtils.ctFirebird;
        }

        /// <summary>
        /// Unlike the config-file constructor, this one adds no trailing separators. It sets
        /// TempPath from WorkPath and PaketPath from PackagePath (the TEMP_PATH key), and leaves
        /// BackupPath, ExeVersion and DoServiceHandling at their defaults.
        /// </summary>
        public UpdateManager(AutoUpdateSettings aSettings)
        {
            BasePath = aSettings.BasePath;
            PaketPath = aSettings.PackagePath;
            TempPath = aSettings.WorkPath;
            ClientPath = aSettings.ClientPath;
            cnstr = aSettings.CnStr;
            DB_Type = aSettings.CnType;
            NoVersionCheck = aSettings.NoVersionCheck;
        }
        //Update-Funktionen
        /*Diese Funktion ist für den Selbst-Update gedacht => der Rest wird durch den RestartHandler-Service erledigt */
        public bool FindUpdates()
        {
            WriteLog("Searching for updates", 1);
            bool Erg = false;
            // Without ExeVersion, the installed version comes from CYBERO.Base.Info using the
            // connection string. Otherwise it is the ProductVersion of the file at the ExeVersion
            // path.
            if (ExeVersion.Equals(""))
            {
                CYBERO.Base.Info Info = new CYBERO.Base.Info();
                Info.OnLogV2 = OnLogV2;
                Info.CnStr = cnstr;
                SWVersion = Info.GetVersion();
            }
            else
            {
                //Versionnummer holen
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(ExeVersion);
                SWVersion = fv.ProductVersion;
            }
            WriteLog("Current version: " + SWVersion, 1);
            WriteLog("Searching for updates in: " + PaketPath, 1);
            //alle Update-Pakete suchen
            UpdatePaket P = null;
            ArrayList temp_paket_liste = new ArrayList(10);
            String[] status_files = Directory.GetFiles(PaketPath, "_*");
            String data_file = "";
            foreach (String stat_file in status_files)
            {
                // Drops the leading underscore and appends .dat, so "_2.1" pairs with "2.1.dat" in
                // the same folder, matching the names DownloadPaket writes.
                data_file = Path.Combine(Path.GetDirectoryName(stat_file), Path.GetFileName(stat_file).Substring(1) + ".dat");
                P = new UpdatePaket(stat_file, data_file);
                P.OnLogV2 = OnLogV2;
                P.TempPath = TempPath;
                P.BasePath = BasePath;
                P.ClientPath = ClientPath;
                P.OnBeforeAction += new CYBERO.Delegates.NotifyIntStrDelegate(EvBeforeAction);
                P.OnAfterAction += new CYBERO.Delegates.NotifyIntIntStrDelegate(EvAfterAction);
                P.OnPaketLength += new CYBERO.Delegates.NotifyIntDelegate(EvPaketLength);
                P.OnPaketStep += new CYBERO.Delegates.NotifyIntDelegate(EvPaketStep);
                P.OnShowMessage += new CYBERO.Delegates.NotifyStrStrDelegate(EvShowMessage);
                P.CnStr = cnstr;
                P.DB_Type = DB_Type;
                P.DoServiceHandling = DoServiceHandling;
                WriteLog("Status-Datei: " + stat_file, 1);
                if (P.CheckFertig())
                {
                    if (P.ParseHeader())
                    {
                        // A package with no required version is treated as applying to the
                        // installed version, so it can start the chain.
                        if (P.ReqVersion == "") P.ReqVersion = SWVersion;
                        if (BackupPath != "") P.BackupPath = BackupPath;//Gets overwritten by parsing Backup-Tag
                        if (P.CheckMD5())
                            temp_paket_liste.Add(P);//es ist OK, in die Liste aufnehmen

                        else
                            WriteLog("MD5 checksum error", 1);
                    }
                }
                else
                    WriteLog("Not completed", 1);
            }
            // The list is rebuilt here, which also drops packages added earlier through
            // AddUpdateScript.
            paket_liste.Clear();
            string tmp_pk_version = SWVersion;
            bool fertig = true;
            int counter = 0;
            // Each pass walks the candidates in directory order. Any package whose ReqVersion
            // equals the current tail is appended, and the tail moves to its Version at once, so
            // several links can join in one pass. Example: installed 1.0, candidates B (1.1→1.2)
            // then A (1.0→1.1). Pass 1 adds A, pass 2 adds B, and pass 3 adds nothing and ends. Of
            // two packages with the same ReqVersion, only the first met is used. With
            // NoVersionCheck every package joins in pass 1, in directory order.
            do//verkettete pakete suchen
            {
                fertig = true;
                foreach (UpdatePaket P1 in temp_paket_liste)
                {
                    if ((P1.ReqVersion.Equals(tmp_pk_version) || NoVersionCheck) && !paket_liste.Contains(P1))
                    {
                        paket_liste.Add(P1);
                        tmp_pk_version = P1.Version;
                        fertig = false;
                    }
                }
                if (!fertig)
                {
                    counter += 1;
                    // Stops after 32 passes that each added something.
                    if (counter == 32)
                        fertig = true;
                }

            } while (!(fertig));
            Erg = paket_liste.Count > 0;
            return Erg;
        }
        /// <summary>
        /// Appends a single script file as a package at the end of the list, without the
        /// CheckFertig, header and MD5 checks that FindUpdates applies.
        /// </summary>
        public void AddUpdateScript(String aFileName)
        {
            UpdatePaket P = new UpdatePaket(aFileName);
            P.OnLogV2 = OnLogV2;
            P.TempPath = TempPath;
            P.BasePath = BasePath;
            P.ClientPath = ClientPath;
            P.OnBeforeAction += new CYBERO.Delegates.NotifyIntStrDelegate(EvBeforeAction);
            P.OnAfterAction += new CYBERO.Delegates.NotifyIntIntStrDelegate(EvAfterAction);
            P.OnPaketLength += new CYBERO.Delegates.NotifyIntDelegate(EvPaketLength);
            P.OnPaketStep += new CYBERO.Delegates.NotifyIntDelegate(EvPaketStep);
            P.OnShowMessage += new CYBERO.Delegates.NotifyStrStrDelegate(EvShowMessage);
            P.CnStr = cnstr;
            P.DoServiceHandling = DoServiceHandling;
            paket_liste.Add(P);
        }
        /// <summary>
        /// The thread is not marked as background, so it keeps the process alive until the update
        /// ends. Watch Finished or OnFinished for the outcome.
        /// </summary>
        public void StartUpdate()
        {
            thread = new Thread(new ThreadStart(UpdateFu));
            thread.Start();
        }
        /// <summary>
        /// Runs on the caller's thread and returns when the run has ended.
        /// </summary>
        public bool StartUpdateSync()
        {
            UpdateFu();
            return fUpdateSuccessful;
        }
        /// <summary>
        /// Packages run in list order. A restart request stops the loop right after that package,
        /// before its result is checked. A failed package also stops the loop, so later packages do
        /// not run. An exception skips OnFinished and propagates, but the finally block still sets
        /// Finished.
        /// </summary>
        private void UpdateFu()
        {
            FStarted = true;
            try
            {
                WriteLog("Start Update (UpdateManager)", 1);
                int Paket_Counter = 0;
                // Starts as true, so an empty list reports success.
                fUpdateSuccessful = true;
                WriteLog("paket_liste count = " + paket_liste.Count, 1);
                foreach (UpdatePaket P in paket_liste)
                {
                    EvStartPaket(P.Version);
                    WriteLog("Update paket " + P.Version, 1);
                    fUpdateSuccessful = P.StartUpdate();
                    _LastError = P.LastError;
                    FRestart = P.Restart;
                    if (FRestart)
                    {
                        //Restart Updater for patching
                        break;
                    }
                    Paket_Counter++;
                    if (!fUpdateSuccessful)
                    {
                        break;
                    }
                }
                EvFinished(fUpdateSuccessful);
            }
            finally
            {
                FFinished = true;
            }
        }

        //Eventhandling
        private void EvStartPaket(String aPaket)
        {
            if (OnStartPaket != null)
                OnStartPaket(aPaket);
        }
        private void EvFinished(bool aValue)
        {
            if (OnFinished != null)
                OnFinished(aValue);
        }
        private void EvAfterAction(int aCode, int aStatus, String aMsg)
        {
            if (OnAfterAction != null)
                OnAfterAction(aCode, aStatus, aMsg);
        }
        private void EvBeforeAction(int aCode, String aMsg)
        {
            if (OnBeforeAction != null)
                OnBeforeAction(aCode, aMsg);
        }    
        private void EvPaketLength(int aLength)
        {
            if(OnPaketLength != null)
            {
                OnPaketLength(aLength);
            }
        }
        private void EvPaketStep(int aStep)
        {
            if (OnPaketStep != null)
            {
                OnPaketStep(aStep);
            }
        }
        /// <summary>
        /// Without a subscriber the package receives true.
        /// </summary>
        private bool EvShowMessage(String aModus, string aMessage)
        {
            if (OnShowMessage != null)
            {
                return OnShowMessage(aModus, aMessage);
            }
            else
            {
                return true;
            }
        }        
    }
}
