/*
 * Writes timestamped log lines to files under LogPath, either into one shared file or, with
 * per-vehicle files enabled, into one file per vehicle ID, each guarded by its own LogObjekt lock.
 * WriteLog filters by level and picks the LogObjekt. Write formats the line and either writes it
 * through _WriteFile or, after AktivateCachedMode, appends it to the object's Cache, which a
 * background thread flushes every two seconds. _WriteFile builds the path with GetLogFileName,
 * restarts oversized files, and then triggers the periodic background deletion of old log files
 * and folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;

namespace CYBERO.Utils
{
    public class Logging : ILogging
    {
        /// <summary>
        /// A message is written only when its level is strictly below this value. For example, with
        /// 3, levels 0 to 2 pass and level 3 is dropped.
        /// </summary>
        private int vLogLevel;
        /// <summary>
        /// Maximum file size in KB before the file is restarted; 0 disables the check.
        /// </summary>
        private int LogSize;
        private bool CreateNewVehilceFile;
        private bool CreateDayFolder;
        private bool FileForMonth;

        /// <summary>
        /// InitLogging creates exactly one of globallock and locks, depending on
        /// CreateNewVehilceFile; the other stays null.
        /// </summary>
        private LogObjekt globallock;
        Dictionary<string, LogObjekt> locks;

        private string LogPath = "";
        private string Filename = "";

        private bool DeleteFiles = true;
        /// <summary>
        /// Minimum number of hours between two deletion runs.
        /// </summary>
        private int DeleteIntervall = 12;
        /// <summary>
        /// Time of the last deletion run. Starting far in the past makes the first file write
        /// trigger a run.
        /// </summary>
        private DateTime CheckDeleteFiles = new DateTime(2000, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Age in days beyond which matching files and folders are deleted.
        /// </summary>
        private int DeleteBackFromDays = 5;

        private Thread DelThread;

        public bool EnableDebugOutput { get; set; }

        #region Construktors
        public Logging(string aLogPath, int aLogLevel, string aFilename)
        {
            // Defaults: daily files, no size limit, one shared file, and a deletion run every 12
            // hours for items older than 3 days.
            InitLogging(aLogPath, aLogLevel, aFilename, false, 0, false, false, true, 12, 3);
        }

        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aDeleteFiles, int aDeleteIntervall, int aDeleteBackFromDays)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, false, 0, false, false, aDeleteFiles, aDeleteIntervall, aDeleteBackFromDays);
        }

        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, false, false, true, 12, 3);
        }

        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aDeleteFiles, int aDeleteIntervall, int aDeleteBackFromDays)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, false, false, aDeleteFiles, aDeleteIntervall, aDeleteBackFromDays);
        }

        /// <summary>
        /// Unlike the shorter constructors, which pass 3, the deletion age defaults to 5 days here.
        /// </summary>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, int aDeleteBackFromDays = 5)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, aCreateNewVehilceFile, false, true, 12, aDeleteBackFromDays);
        }

        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, bool aCreateDayFolder, int aDeleteBackFromDays = 5)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, aCreateNewVehilceFile, aCreateDayFolder, true, 12, aDeleteBackFromDays);
        }

        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, bool aCreateDayFolder, bool aDeleteFiles, int aDeleteBackFromDays = 5)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, aCreateNewVehilceFile, aCreateDayFolder, aDeleteFiles, 12, aDeleteBackFromDays);
        }

        private void InitLogging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, bool aCreateDayFolder, bool aDeleteFiles, int aDeleteIntervall, int aDeleteBackFromDays)
        {
            LogPath = aLogPath;
            vLogLevel = aLogLevel;
            Filename = aFilename;
            LogSize = aLogSize;
            FileForMonth = aFileForMonth;
            CreateNewVehilceFile = aCreateNewVehilceFile;
            if (CreateNewVehilceFile)
                locks = new Dictionary<string, LogObjekt>();
            else
                globallock = new LogObjekt("global");

            CreateDayFolder = aCreateDayFolder;

            DeleteFiles = aDeleteFiles;
            DeleteIntervall = aDeleteIntervall;
            DeleteBackFromDays = aDeleteBackFromDays;
        }

        #endregion  Construktors


        #region Delete Old Logfiles
        /// <summary>
        /// Called after every file write. It starts a deletion run only when DeleteFiles is set and
        /// DeleteIntervall hours have passed since the last run, so with 12 a busy log deletes
        /// about twice a day. Errors are swallowed so that cleanup problems do not reach the
        /// writer.
        /// </summary>
        private void CheckDeleteLogFiles()
        {
            try
            {
                if (DeleteFiles && CheckDeleteFiles.AddHours(DeleteIntervall) < DateTime.Now)
                {
                    StartDeleteLogFiles();
                    CheckDeleteFiles = DateTime.Now;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts a new deletion thread only when the previous one has finished, so a slow run is
        /// not duplicated by the next trigger.
        /// </summary>
        private void StartDeleteLogFiles()
        {
            try
            {
                bool nextthr = true;
                if (DelThread != null)
                    if (DelThread.IsAlive)
                        nextthr = false;
                if (nextthr)
                {
                    DelThread = new Thread(DoDelete);
                    DelThread.Start();
                }
            }
            catch (Exception) { }
        }

        private void DoDelete()
        {
            try
            {
                //Dirs + Files loeschen
                //1.Loeschen
                //2.Create Time < Now - DeleteBackFromDays 
                DateTime dtNow = DateTime.Now;
                DateTime dtDelete;

                // With 5 days the cutoff is now minus 5 days. With FileForMonth it is now minus
                // one month minus 5 days, so a month file is kept well past its own month.
                dtDelete = dtNow.AddDays(-1 * DeleteBackFromDays);
                if (FileForMonth)
                    dtDelete = dtDelete.AddMonths(-1);

                DirectoryInfo di = new DirectoryInfo(LogPath);

                // Top-level folders whose names contain Filename, such as the day folders from
                // GetLogFileName, are removed with their contents when created before the cutoff.
                // The age comes from CreationTime, not from the date in the name.
                foreach (DirectoryInfo subdir in di.GetDirectories("*" + Filename + "*", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        if (subdir.CreationTime < dtDelete)
                            subdir.Delete(true);
                    }
                    catch 
                    {
                    }
                }

                // Files are searched in all subfolders. Each failed delete is ignored on its own,
                // so one locked file does not stop the rest.
                foreach (FileInfo fi in di.GetFiles("*" + Filename + "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        if (fi.CreationTime < dtDelete)
                            fi.Delete();
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception) { }
        }
        #endregion Delete Old Logfiles


        #region ILogging Implementation
        /// <summary>
        /// Without per-vehicle files the line goes to the shared file. With them it is routed to
        /// the vehicle entry with the empty ID. Lines are dropped when LogPath does not exist,
        /// because LogPath itself is not created here.
        /// </summary>
        public void WriteLog(string aMessage, int aLogLevel)
        {
            if ((aLogLevel < vLogLevel) && (Directory.Exists(LogPath)))
            {
                if (!CreateNewVehilceFile)
                    Write(globallock, aMessage, aLogLevel);
                else
                    WriteLog("", aMessage, aLogLevel);
            }
        }

        public void WriteLog(string aMessage, LogLevel aLogLevel)
        {
            WriteLog(aMessage, (int)aLogLevel);
        }

        /// <summary>
        /// Looks up or creates the vehicle's LogObjekt under lock(locks), so concurrent first
        /// writes for the same ID share one entry, and entries are never removed. Without
        /// per-vehicle files the ID is ignored and the shared object is used.
        /// </summary>
        public void WriteLog(string aVehicleID, string aMessage, int aLogLevel)
        {
            if ((aLogLevel < vLogLevel) && (Directory.Exists(LogPath)))
            {
                LogObjekt logobj = globallock;
                if (CreateNewVehilceFile)
                {
                    lock (locks)
                    {
                        if (!locks.TryGetValue(aVehicleID, out logobj))
                        {
                            logobj = new LogObjekt(aVehicleID);
                            locks.Add(aVehicleID, logobj);
                        }
                    }
                }
                Write(logobj, aMessage, aLogLevel);
            }
        }

        public void WriteLog(string aVehicleID, string aMessage, LogLevel aLogLevel)
        {
            WriteLog(aVehicleID, aMessage, (int)aLogLevel);
        }

        /// <summary>
        /// Formats the line as "(type) function: message" before the overload it calls applies the
        /// level check.
        /// </summary>
        public void WriteLog(string aType, string aFunction, string aMessage, int aLogLevel)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(").Append(aType).Append(") ").Append(aFunction).Append(": ").Append(aMessage);
            WriteLog(sb.ToString(), aLogLevel);
        }

        public void WriteLog(string aVehicleID, string aType, string aFunction, string aMessage, int aLogLevel)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(").Append(aType).Append(") ").Append(aFunction).Append(": ").Append(aMessage);
            WriteLog(aVehicleID, sb.ToString(), aLogLevel);
        }
        #endregion ILogging Implementation


        #region Writeing
        private bool CachedMode;
        private Thread CacheWriter;
        /// <summary>
        /// Switches Write to buffering and starts the flusher as a background thread. A background
        /// thread does not keep the process alive, so lines buffered since the last pass may not
        /// reach the file at exit.
        /// </summary>
        public void AktivateCachedMode()
        {
            CachedMode = true;
            CacheWriter = new Thread(doWriteCache);
            CacheWriter.IsBackground = true;
            CacheWriter.Start();
        }

        private void doWriteCache()
        {
            while (true)
            {
                try
                {
                    if (CreateNewVehilceFile)
                    {
                        Dictionary<string, LogObjekt> templocks;
                        // The dictionary is copied under its lock so WriteLog can add vehicles
                        // while this loop iterates. New entries are flushed on the next pass.
                        lock (locks)
                            templocks = new Dictionary<string, LogObjekt>(locks);
                        foreach (var ll in templocks)
                        {
                            LogObjekt lo = ll.Value;
                            try
                            {
                                lock (lo.LockObj)
                                {
                                    // Writing and clearing under the same LockObj that Write holds
                                    // means no line can be appended between ToString and Clear and
                                    // then lost.
                                    if (lo.Cache.Length > 0)
                                    {
                                        _WriteFile(lo, lo.Cache.ToString());
                                        lo.Cache.Clear();
                                    }
                                }
                            }
                            catch (Exception) { } // die anderen Fahrzeuge trotzdem schreiben
                        }
                    }
                    else
                    {
                        if (globallock.Cache.Length > 0)
                        {
                            lock (globallock.LockObj)
                            {
                                _WriteFile(globallock, globallock.Cache.ToString());
                                globallock.Cache.Clear();
                            }
                        }
                    }
                }
                catch (Exception) { }
                // Buffered lines reach disk roughly two seconds after being logged, plus the write
                // time.
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Named threads get a "(Thread: name)" prefix, and the final line reads "dd.MM.yyyy
        /// HH:mm:ss.f (level): message". Holding LockObj keeps lines for the same file from
        /// interleaving and, in cached mode, guards Cache against the flusher. Any exception drops
        /// the line without reporting it.
        /// </summary>
        private void Write(LogObjekt aLock, string aMSG, int aLogLevel)
        {
            if (Thread.CurrentThread.Name != null)
                aMSG = "(Thread: " + Thread.CurrentThread.Name + ") " + aMSG;
            lock (aLock.LockObj)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.f"));
                    sb.Append(" (");
                    sb.Append(aLogLevel);
                    sb.Append("): ");
                    sb.AppendLine(aMSG);

                    if (CachedMode)
                        aLock.Cache.Append(sb.ToString());
                    else
                        _WriteFile(aLock, sb.ToString());

                    return;

                }
                catch
                {
                }
            }
        }

        private void _WriteFile(LogObjekt aLock, string aData)
        {
            string aDateiname = GetLogFileName(aLock);
            bool newdat = false;

            // The size is checked in KB with integer division. With LogSize 500, a file of 512,999
            // bytes (500 KB) is still appended to, while one of 513,024 bytes (501 KB) is
            // truncated and restarted with a notice line. The old content is discarded, not
            // rotated.
            if (LogSize > 0)
                if (File.Exists(aDateiname))
                    if ((new FileInfo(aDateiname).Length / 1024) > LogSize)
                        newdat = true; //Größe des Files überschritten -> File löschen und neu anfangen, immer wenn Logfileschreiben angesprungen wird

            FileStream FStream = null;

            if (!newdat)
                FStream = new FileStream(aDateiname, FileMode.Append, FileAccess.Write);
            else
                FStream = new FileStream(aDateiname, FileMode.Create, FileAccess.Write);

            StreamWriter writer = new StreamWriter(FStream);

            if (newdat)
                writer.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " NEUES LOGFILE WURDE ERSTELLT UND DAS ALTE GELOESCHT!!, max Filesize: " + LogSize.ToString() + " KB");
            writer.Write(aData);
            writer.Flush();
            writer.Close();
            FStream.Close();

            // Runs while the caller still holds the LogObjekt lock; the deletion itself happens on
            // a separate thread.
            CheckDeleteLogFiles();
        }

        /// <summary>
        /// Builds LogPath[/Filename_yyyy-MM-dd]/VehicleID_Filename_&lt;date&gt;.log, with the date
        /// as yyyy-MM for monthly files and yyyy-MM-dd otherwise. The shared object's ID is
        /// "global", so its file starts with "global_". The day folder is created on demand, and
        /// every part uses the current time, so a new file begins at each day or month change.
        /// </summary>
        private string GetLogFileName(LogObjekt aLock)
        {
            string result = "";
            if (CreateDayFolder)
            {
                string f = Filename + "_" + DateTime.Now.Date.ToString("yyyy-MM-dd");
                result = Path.Combine(LogPath, f);
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
            }
            else
                result = LogPath;


            result = Path.Combine(result, aLock.VehicleID + "_" + Filename + "_" + DateTime.Now.ToString(FileForMonth ? "yyyy-MM" : "yyyy-MM-dd") + ".log");
            return result;
        }
        #endregion Writeing

        /// <summary>
        /// Returns the path the shared file would have right now, and it may create today's day
        /// folder as a side effect.
        /// </summary>
        public string GetCurrentLogFilename()
        {
            return GetLogFileName(globallock ?? new LogObjekt("")); // Datei-pro-Fahrzeug: allgemeine Meldungen gehen an Fahrzeug ""
        }

    }



    /// <summary>
    /// Ein Objekt pro fahrzeug wird angelegt. Notwendig um nicht alle in EINE! datei schreiben zu müssen
    /// </summary>
    public class LogObjekt
    {
        /// <summary>
        /// Lock that serializes writes to this object's file and access to its Cache.
        /// </summary>
        object lockObj;

        public string VehicleID
        {
            get { return vVehicleID; }
        }
        public object LockObj
        {
            get { return lockObj; }
        }
        private string vVehicleID = "";

        /// <summary>
        /// Lines buffered in cached mode; Write appends them and doWriteCache clears them, both
        /// under LockObj.
        /// </summary>
        public StringBuilder Cache = new StringBuilder();

        public LogObjekt(string aVehileID)
        {
            vVehicleID = aVehileID;
            lockObj = new object();
        }
    }
}
