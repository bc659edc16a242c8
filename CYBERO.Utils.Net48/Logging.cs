using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace CYBERO.Utils
{
    /// <summary>
    /// Main Logging Class.
    /// It writes Log Messages in LogPath with a given loglevel. Each Loglevel will only be written if his priority number is lower than the loglevel property
    /// </summary>
    public class Logging
    {
        private string LogPath = "";
        private int vLogLevel = 0;
        private string Filename = "";
        private int LogSize = 0;
        private bool CreateNewVehilceFile = false;
        private bool CreateDayFolder = false;
        private bool FileForMonth = false;
        private LogObjekt globallock = null;

        private Dictionary<string, LogObjekt> locks = null;

        private bool DeleteFiles = true;
        private int DeleteIntervall = 12; // Hours
        private int DeleteBackFromDays = 5;
        private DateTime CheckDeleteFiles = new DateTime(2000,1,1,0,0,0);
        private Thread DelThread = null;

        private bool CachedMode = false;
        private Thread CacheWriter = null;


        /// <summary>
        /// Creates a New Log Object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        public Logging(string aLogPath, int aLogLevel, string aFilename)
        {
            // Defaults: daily files, no size limit, one shared file, no day folders, and a cleanup
            // every 12 hours of files older than 3 days.
            InitLogging(aLogPath, aLogLevel, aFilename, false, 0, false, false, true, 12, 3);
        }


        /// <summary>
        /// Creates an new Instance of a Log Object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        /// <param name="aDeleteFiles"></param>
        /// <param name="aDeleteIntervall">How often will the delete be running</param>
        /// <param name="aDeleteBackFromDays"></param>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aDeleteFiles, int aDeleteIntervall, int aDeleteBackFromDays)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, false, 0, false, false, aDeleteFiles, aDeleteIntervall, aDeleteBackFromDays);
        }

        /// <summary>
        /// Creates an new Instance of a Log Object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        /// <param name="aFileForMonth">true if a new file gets created each month, otheriwse a new day..</param>
        /// <param name="aLogSize">Size of the Logfile in KB. If the logfile gets bigger, the old fill will be deleted</param>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, false, false, true, 12, 3);
        }


        /// <summary>
        /// Creates an new Instance of a Log Object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        /// <param name="aFileForMonth">true if a new file gets created each month, otheriwse a new day..</param>
        /// <param name="aLogSize">Size of the Logfile in KB. If the logfile gets bigger, the old fill will be deleted</param>
        /// <param name="aDeleteFiles"></param>
        /// <param name="aDeleteIntervall">How often will the delete be running</param>
        /// <param name="aDeleteBackFromDays"></param>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aDeleteFiles, int aDeleteIntervall, int aDeleteBackFromDays)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, false, false, aDeleteFiles, aDeleteIntervall, aDeleteBackFromDays);
        }

        /// <summary>
        /// Creates a new Log Object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        /// <param name="aFileForMonth">Should a new Logfile be created each month</param>
        /// <param name="aLogSize">Size of the Logfile, if the logfile gets bigger the old old file will be deleted</param>
        /// <param name="aCreateNewVehilceFile">Should a new file be create for each log object</param>
        /// <param name="aDeleteBackFromDays"></param>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, int aDeleteBackFromDays = 5)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, aCreateNewVehilceFile, false, true, 12, aDeleteBackFromDays);
        }


        /// <summary>
        /// Initialize a new instance of a log object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        /// <param name="aFileForMonth">Should a new Logfile be created each month</param>
        /// <param name="aLogSize">Size of the Logfile, if the logfile gets bigger the old old file will be deleted</param>
        /// <param name="aCreateNewVehilceFile">Should a new file be create for each log object</param>
        /// <param name="aCreateDayFolder">Create for each day in the month a new subfolder for the logfiles</param>
        /// <param name="aDeleteBackFromDays"></param>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, bool aCreateDayFolder, int aDeleteBackFromDays = 5)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, aCreateNewVehilceFile, aCreateDayFolder, true, 12, aDeleteBackFromDays);
        }

        /// <summary>
        /// Initialize a new instance of a log object
        /// </summary>
        /// <param name="aLogPath"></param>
        /// <param name="aLogLevel"></param>
        /// <param name="aFilename"></param>
        /// <param name="aFileForMonth">Should a new Logfile be created each month</param>
        /// <param name="aLogSize">Size of the Logfile, if the logfile gets bigger the old old file will be deleted</param>
        /// <param name="aCreateNewVehilceFile">Should a new file be create for each log object</param>
        /// <param name="aCreateDayFolder">Create for each day in the month a new subfolder for the logfiles</param>
        /// <param name="aDeleteFiles">Delete old logfiles</param>
        /// <param name="aDeleteBackFromDays">all logfiles older from  x -days will be deleted</param>
        public Logging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, bool aCreateDayFolder, bool aDeleteFiles, int aDeleteBackFromDays = 5)
        {
            InitLogging(aLogPath, aLogLevel, aFilename, aFileForMonth, aLogSize, aCreateNewVehilceFile, aCreateDayFolder, aDeleteFiles, 12, aDeleteBackFromDays);
        }

        /// <summary>
        /// All constructors end here; aLogSize is in KB and aDeleteIntervall in hours.
        /// </summary>
        private void InitLogging(string aLogPath, int aLogLevel, string aFilename, bool aFileForMonth, int aLogSize, bool aCreateNewVehilceFile, bool aCreateDayFolder, bool aDeleteFiles, int aDeleteIntervall,  int aDeleteBackFromDays)
        {
            LogPath = aLogPath;
            vLogLevel = aLogLevel;
            Filename = aFilename;
            LogSize = aLogSize;
            FileForMonth = aFileForMonth;
            CreateNewVehilceFile = aCreateNewVehilceFile;
            // Exactly one of locks and globallock is created and the other stays null, so every
            // use must branch on CreateNewVehilceFile first.
            if (CreateNewVehilceFile)
                locks = new Dictionary<string, LogObjekt>();
            else
                globallock = new LogObjekt("global");

            CreateDayFolder = aCreateDayFolder;
            DeleteFiles = aDeleteFiles;
            DeleteIntervall = aDeleteIntervall;
            DeleteBackFromDays = aDeleteBackFromDays;
        }

        /// <summary>
        /// Activates the Cache Functionality, ein this mode the writing of the logfiles dosn't occure syncron. A new thread processed the write action each two seconds
        /// This mode is useful , if you have many logentries in one second
        /// </summary>
        public void AktivateCachedMode()
        {
            // Once set, Write only appends to Cache; the background writer flushes every two
            // seconds and does not keep the process alive.
            CachedMode = true;
            CacheWriter = new Thread(doWriteCache);
            CacheWriter.IsBackground = true;
            CacheWriter.Start();

        }
        /// <summary>
        /// Never returns; an exception ends only the current pass, and the next pass follows after
        /// the two-second sleep.
        /// </summary>
        private void doWriteCache()
        {

            while (true)
            {
                try
                {

                    if (CreateNewVehilceFile)
                    {
                        Dictionary<string, LogObjekt> templocks;
                        // The dictionary is copied under its lock so WriteLog can add new vehicles
                        // while this pass writes; each entry is then locked on its own, blocking
                        // only writers for that vehicle.
                        lock (locks)
                        {
                            templocks = new Dictionary<string, LogObjekt>(locks);
                        }
                        foreach (KeyValuePair<string,LogObjekt> ll in templocks)
                        {
                            LogObjekt ref_lock = ll.Value;
                            try
                            {
                                lock (ref_lock.LockObj)
                                {
                                    if (ref_lock.Cache.Length > 0)
                                    {
                                        // Writing and clearing under the same lock means no line
                                        // can be appended in between and lost; if the write
                                        // throws, Cache is kept and retried on the next pass.
                                        _WriteFile(ref_lock, ref_lock.Cache.ToString());
                                        ref_lock.Cache.Clear();
                                    }

                                }
                            }
                            catch (Exception)
                            {
                                // die anderen Fahrzeuge trotzdem schreiben
                            }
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
                catch (Exception)
                {
                }
                

                Thread.Sleep(2000);
            }
        }

        private void CheckDeleteLogFiles()
        {
            try
            {
                if (DeleteFiles)
                {
                    // CheckDeleteFiles starts far in the past, so the first write triggers a
                    // cleanup; afterwards it runs at most once per DeleteIntervall hours.
                    if (CheckDeleteFiles.AddHours(DeleteIntervall) < DateTime.Now)
                    {
                        StartDeleteLogFiles();
                        CheckDeleteFiles = DateTime.Now;
                    }
                }
            }
            catch (Exception)
            {
            }
           
        }

        private void StartDeleteLogFiles()
        {
            try
            {
                bool Start = true;
                // At most one delete thread runs; while the previous one is alive the request is
                // dropped and not retried until the next interval.
                if (DelThread != null)
                {
                    if (DelThread.IsAlive)
                    {
                        Start = false;
                    }
                }
                if (Start)
                {
                    // This is a foreground thread, so a running cleanup keeps the process alive
                    // until it finishes.
                    DelThread = new Thread(DoDelete);
                    DelThread.Start();
                }
            }
            catch (Exception)
            {
            }
       
        }
        private void DoDelete()
        {
            try
            {
                // With DeleteBackFromDays 3, anything created more than 3 days before now is
                // removed. FileForMonth pushes the cutoff back one more month, so a monthly file
                // created at the start of its month is kept while it is still being written.
                DateTime date = DateTime.Now.AddDays(-1 * DeleteBackFromDays);
                if (FileForMonth)
                    date = date.AddMonths(-1);
                DirectoryInfo info = new DirectoryInfo(LogPath);
                // Folders are checked first, by creation time; the name test is a substring match,
                // so any folder or file containing Filename counts.
                foreach (DirectoryInfo subdir in info.GetDirectories("*" + Filename + "*", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        if (subdir.CreationTime < date)
                            subdir.Delete(true);
                    }
                    catch
                    {
                        // keine FE
                    }
                   
                   
                }
                // AllDirectories also reaches files inside day folders that were too young to
                // delete above, and in any other subfolder.
                foreach (FileInfo file in info.GetFiles("*" + Filename + "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // Each failed delete is skipped on its own, so one locked file does not
                        // stop the rest.
                        if (file.CreationTime < date)
                            file.Delete();
                    }
                    catch
                    {
                        // keine FE
                    }
                   
                }
            }
            catch (Exception)
            {
            }
          
        }
        /// <summary>
        /// Writes a log message
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="aLogLevel"></param>
        public void WriteLog(string aMessage, int aLogLevel)
        {
            // Strict comparison: a logger built with level 0 writes nothing, and one with level 26
            // writes Debug (25) but drops DebugInfo2 (26).
            if (aLogLevel< vLogLevel)
            {
                // When LogPath does not exist the message is dropped; this class only creates day
                // subfolders, never LogPath itself.
                if (Directory.Exists(LogPath))
                {
                    if (!CreateNewVehilceFile)
                        Write(globallock, aMessage, aLogLevel);
                    else
                        WriteLog("", aMessage, aLogLevel);
                }
            }

        }
        /// <summary>
        /// Writes a log message
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="aLogLevel"></param>
        public void WriteLog(string aMessage, LogLevel aLogLevel)
        {
            WriteLog(aMessage, (int)aLogLevel);
        }

        /// <summary>
        /// Writes a log message if the flag to create for each vehicle a file e return
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="aLogLevel"></param>
        public void WriteLog(string aVehicleID, string aMessage, int aLogLevel)
        {
            if (aLogLevel < vLogLevel)
            {
                if (Directory.Exists(LogPath))
                {
                    // Without per-vehicle files, aVehicleID is ignored and the shared entry is
                    // used.
                    LogObjekt ref_lock = globallock;
                    if (CreateNewVehilceFile)
                    {
                        lock (locks)
                        {
                            // Lookup and insert happen under one lock so concurrent callers with a
                            // new ID share a single entry; entries are never removed.
                            if (!locks.TryGetValue(aVehicleID, out ref_lock))
                            {
                                ref_lock = new LogObjekt(aVehicleID);
                                locks.Add(aVehicleID, ref_lock);
                            }
                        }
                    }
                    Write(ref_lock, aMessage, aLogLevel);
                }
            }
         

        }
        /// <summary>
        /// Writes a log message if the flag to create for each vehicle a file e return
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="aLogLevel"></param>
        public void WriteLog(string aVehicleID, string aMessage, LogLevel aLogLevel)
        {
            WriteLog(aVehicleID, aMessage, (int)aLogLevel);
        }


        /// <summary>
        /// Writes a log message
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="aFunction"></param>
        /// <param name="aMessage"></param>
        /// <param name="aLogLevel"></param>
        public void WriteLog(string aType, string aFunction, string aMessage, int aLogLevel)
        {
            StringBuilder MSGBuilder = new StringBuilder();
            // Produces "(Type) Function: message", as in "(Info) BaseConnection.InitStream: Init
            // non SSL connection".
            MSGBuilder.Append("(").Append(aType).Append(") ").Append(aFunction).Append(": ").Append(aMessage);

            WriteLog(MSGBuilder.ToString(), aLogLevel);
        }
        /// <summary>
        /// Writes a log message if the flag to create for each vehicle a file e return
        /// </summary>
        /// <param name="aVehicleID"></param>
        /// <param name="aType"></param>
        /// <param name="aFunction"></param>
        /// <param name="aMessage"></param>
        /// <param name="aLogLevel"></param>
        public void WriteLog(string aVehicleID, string aType, string aFunction, string aMessage, int aLogLevel)
        {
            StringBuilder MSGBuilder = new StringBuilder();
            MSGBuilder.Append("(").Append(aType).Append(") ").Append(aFunction).Append(": ").Append(aMessage);

            WriteLog(aVehicleID, MSGBuilder.ToString(), aLogLevel);
        }



        private void Write(LogObjekt aLock, string aMSG, int aLogLevel)
        {
            // Named threads get their name prefixed, as in "(Thread: Worker) " before the message.
            if (Thread.CurrentThread.Name != null)
                aMSG = "(Thread: " + Thread.CurrentThread.Name + ") " + aMSG;
            lock (aLock.LockObj)
            {
                // Write errors are swallowed here, so the message is dropped and WriteLog does not
                // throw because of the file.
                try
                {
                    StringBuilder logmsg = new StringBuilder();
                    // A line reads like "dd.MM.yyyy HH:mm:ss.f (25): text", with tenths of a
                    // second and the numeric level.
                    logmsg.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.f"));
                    logmsg.Append(" (");
                    logmsg.Append(aLogLevel);
                    logmsg.Append("): ");
                    logmsg.AppendLine(aMSG);
                    if (CachedMode)
                    {
                        aLock.Cache.Append(logmsg.ToString());
                    }
                    else
                    {
                        _WriteFile(aLock, logmsg.ToString());
                    }
                }
               catch
                {
                    // We will asume an error happens when the user deletes the logs, so we will ignore this 
                }
                finally
                {

                }               
            }
        }
        private void _WriteFile(LogObjekt aLock, string aData)
        {
            string fullpath = "";
           
            if (CreateDayFolder)
            {
               // One folder per day, Filename_yyyy-MM-dd, under LogPath; its name contains
               // Filename, so DoDelete matches it and removes it once it is old enough.
               string DayFolder = Filename + "_" + DateTime.Now.Date.ToString("yyyy-MM-dd");
                fullpath = Path.Combine(LogPath, DayFolder);
                if (!Directory.Exists(fullpath))
                    Directory.CreateDirectory(fullpath);
            } else
            {
                fullpath = LogPath;
            }
            
            // The name is VehicleID_Filename_date.log, with the date as yyyy-MM-dd, or yyyy-MM
            // with FileForMonth; the local date in the name starts a new file at midnight or at
            // the month change.
            fullpath = Path.Combine(fullpath, aLock.VehicleID + "_" + Filename + "_" + DateTime.Now.ToString(FileForMonth ? "yyyy-MM" : "yyyy-MM-dd") + ".log");
            bool DelLog = false;
            if (LogSize > 0)
            {
              
                   
                if (File.Exists(fullpath))
                {
                    FileInfo fileI = new FileInfo(fullpath);
                    // Integer division rounds down: with LogSize 100 the file is replaced once it
                    // holds 103424 bytes (101 KB) or more. The check runs before writing, so a
                    // file can exceed the limit by one write; 0 or less turns it off.
                    if ((fileI.Length / 1024) > LogSize)
                    {
                        DelLog = true;
                    }
                }
            }
            FileStream file = null;
            // Append creates a missing file; Create truncates the oversized one so it starts over.
            if (!DelLog)
                file = new FileStream(fullpath, FileMode.Append, FileAccess.Write);
            else
                file = new FileStream(fullpath, FileMode.Create, FileAccess.Write);

            StreamWriter writer = new StreamWriter(file);
            if (DelLog)
            {
                // The marker line goes first into the emptied file, so readers see where the old
                // content was discarded.
                writer.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " NEUES LOGFILE WURDE ERSTELLT UND DAS ALTE GELOESCHT!!, max Filesize: " + LogSize.ToString() + " KB");
            }
            writer.Write(aData);
            writer.Flush();
            writer.Close();
            file.Close();
            // Runs after every write, while the caller still holds the entry's lock.
            CheckDeleteLogFiles();
        }
    
    }


    /// <summary>
    /// One per output file; LockObj serializes file writes and Cache access for that file, and
    /// VehicleID becomes the file name prefix.
    /// </summary>
    public class LogObjekt
    {       
    


        private string vVehicleID = "";
        public string VehicleID
        {
            get { return vVehicleID; }           
        }

        private object lockObj = null;
        public object LockObj
        {
            get { return lockObj; }            
        }

        /// <summary>
        /// Filled only in cached mode and guarded by LockObj.
        /// </summary>
        public StringBuilder Cache = new StringBuilder();

        public LogObjekt(string aVehileID)
        {
            vVehicleID = aVehileID;
            lockObj = new object();
        }
     
    }
}
