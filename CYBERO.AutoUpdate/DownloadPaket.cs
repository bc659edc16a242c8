/*
 * Downloads one update package from the update web service into a data file, part by part, on a
 * background thread, and keeps a status file beside it so an interrupted download can resume.
 * Download asks CheckFiles whether to start fresh, resume or skip, then requests 2 MiB parts from
 * the current offset. Each part is checked against its MD5, appended, and recorded in the status
 * file. At the end the whole file's MD5 must match, or both files are deleted and the download
 * starts over. DownloadManager polls Finished and ReturnStatus.
 */
using System;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using CYBERO.Delegates;

namespace CYBERO.AutoUpdate
{
    public class DownloadPaket
    {
        /// <summary>
        /// Length requested per service call. A part may come back shorter, and pos advances only
        /// by the decoded length.
        /// </summary>
        private const int PaketSize = 2 * 1024 * 1024;
        /// <summary>
        /// Step for the progress log: a line is written only when pos lands exactly on a multiple
        /// of this value.
        /// </summary>
        private const int LogPaketSize = 1 * 1024 * 1024;
        public bool Finished { get { return FFinished; } }
        /// <summary>
        /// 1 after a verified download, 2 when the files were already complete, -1 after an
        /// exception or a rejected part, and 0 while running.
        /// </summary>
        public int ReturnStatus { get { return FReturnStatus; } }
        public string Version { get { return FVersion; } }
        public int ID { get { return PaketID; } }
        public String ProxyAdr = "";
        public int ProxyPort = 0;
        public String ProxyUser = "";
        public String ProxyPwd = "";
        public String ServiceURL = "";
        public string LizKey = "";
        //Properties
        public CYBERO.Delegates.LoggingDelegate OnLog = null;
        public CYBERO.Delegates.NotifyIntLongLongDelegate OnProgress = null;
        public string StatusFile = "";
        public string DataFile = "";
        //Daten
        private string Path = "";
        private string FVersion = "";
        private int PaketID = 0;
        private string MD5 = "";
        private long Len = 0;
        private int Index = 0;
        /// <summary>
        /// Count of bytes appended so far. It is also the value sent to the service as the part
        /// number.
        /// </summary>
        private long pos = 0;
        //Status
        private bool FFinished = false;
        private int FReturnStatus = 0;
        private Thread thread = null;

        public DownloadPaket(String aPath, String aVersion, int aPaketID, String aMD5, long aLen, int aIndex)
        {
            Path = aPath;
            FVersion = aVersion;
            PaketID = aPaketID;
            MD5 = aMD5;
            Len = aLen;
            Index = aIndex;
        }
        public void StartDownload()
        {
            thread = new Thread(new ThreadStart(Download));
            // A background thread does not keep the process alive; callers wait by watching
            // Finished.
            thread.IsBackground = true;
            thread.Start();
        }
        public void Download()
        {
            String dbg_info = "0x0";
            try
            {
                WriteLog("Prüfe Paket ...", 3);
                dbg_info = "0x1";
                // For Version "2.1" the files are "_2.1" and "2.1.dat" in Path.
                // UpdateManager.FindUpdates pairs the files by the same naming rule.
                StatusFile = System.IO.Path.Combine(Path, "_" + FVersion);
                DataFile = System.IO.Path.Combine(Path, FVersion + ".dat");
                // 0 means complete, 1 means start fresh with pos 0, and 2 means resume at the
                // offset read from the status file.
                int Mode = CheckFiles(StatusFile, DataFile);
                dbg_info = "0x2";
                if (Mode > 0)
                {
                    AutoUpdate.Interface.LanteRexServiceProxy Service = new AutoUpdate.Interface.LanteRexServiceProxy();
                    dbg_info = "0x3";
                    // The proxy, with its port and credentials, is used only when an address is
                    // set.
                    if (!ProxyAdr.Equals(""))
                    {
                        WriteLog("Proxy: " + ProxyAdr + " - " + Convert.ToInt32(ProxyPort).ToString(), 1);
                        Service.Proxy = new System.Net.WebProxy(ProxyAdr, ProxyPort);
                        Service.Proxy.Credentials = new System.Net.NetworkCredential(ProxyUser, ProxyPwd);
                    }
                    // When ServiceURL is empty, the proxy object keeps the URL it was created
                    // with.
                    if (ServiceURL != "") Service.Url = ServiceURL;
                    dbg_info = "0x4";
                    AutoUpdate.Interface.UpdateFileResponseMD5 GetMD5response;
                    byte[] temp;
                    FileStream fs = null;
                    dbg_info = "0x5";
                    bool Fertig = false;
                    while (Fertig == false)
                    {
                        // The service is asked by byte offset, not by a running part count; a
                        // fresh start (Mode 1) always begins at 0.
                        int paketnr = (int)pos;
                        if (Mode == 1) paketnr = 0;
                        bool Neu = false;
                        dbg_info = "0x6";
                        if (Mode == 1) WriteLog("Starte Download ...", 3);
                        else if (Mode == 2) WriteLog("Setze Download fort ...", 3);
                        dbg_info = "0x7";
                        // One hasher serves every part and the final whole-file hash, because each
                        // ComputeHash call starts a new hash.
                        System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();

                        dbg_info = "0x8";
                        // Ends when pos reaches Len or the service marks a part as the last one
                        // (fertig == 1). A failed call, a null response or a bad part leaves pos
                        // unchanged, so the same offset is requested again.
                        while (pos < Len && Neu == false)
                        {
                            dbg_info = "0x9";
                            GetMD5response = null;
                            bool check = false;
                            try
                            {
                                dbg_info = "0x10";
                                GetMD5response = Service.GetUpdateFileMD5(LizKey, PaketID, paketnr, PaketSize);
                                if (GetMD5response != null)
                                    check = true;
                            }
                            catch (Exception e)
                            {
                                // A failed call is retried at the same offset after 2 s. A null
                                // response is retried at once, with no pause.
                                WriteLog("Fehler beim Download von Part: (dbg_info=" + dbg_info + ") " + paketnr.ToString() + "\r\n" + e.Message + "\r\n" + e.StackTrace, 0);
                                Thread.Sleep(2000);
                            }//EndTry
                            dbg_info = "0x11";
                            if (check == true)
                            {
                                // Any status other than 1 is thrown outside the inner try and
                                // reaches the outer catch. The download then stops with
                                // ReturnStatus -1, and both files stay on disk for a later resume.
                                if (GetMD5response.data.status == 1)
                                {
                                    try
                                    {
                                        dbg_info = "0x12";
                                        // The hash is taken over the ASCII bytes of the Base64
                                        // text as received, not over the decoded data. It is
                                        // compared as uppercase hex without dashes,
                                        // case-sensitively.
                                        byte[] b = System.Text.Encoding.ASCII.GetBytes(GetMD5response.data.content);
                                        dbg_info = "0x13";
                                        md5Hasher.ComputeHash(b);
                                        dbg_info = "0x14";
                                        byte[] hash = md5Hasher.Hash;
                                        dbg_info = "0x15";
                                        string Hashdata = BitConverter.ToString(hash).Replace("-", "");
                                        dbg_info = "0x16";
                                        if (Hashdata == GetMD5response.md5)
                                        {
                                            dbg_info = "0x17";
                                            temp = Convert.FromBase64String(GetMD5response.data.content);
                                            dbg_info = "0x18";
                                            // The file is opened and closed for each part, so the
                                            // part is on disk before WriteStatus records the new
                                            // offset. FileMode.Append also creates the file on the
                                            // first part.
                                            fs = new FileStream(DataFile, FileMode.Append, FileAccess.Write);
                                            dbg_info = "0x19";
                                            fs.Write(temp, 0, temp.Length);
                                            dbg_info = "0x20";
                                            fs.Close();
                                            dbg_info = "0x21";
                                            pos += temp.Length;
                                            dbg_info = "0x22";
                                            paketnr = (int)pos;
                                            dbg_info = "0x23";
                                            // Status is written after the data, so the stored
                                            // offset never exceeds the bytes already in the data
                                            // file.
                                            WriteStatus(StatusFile);
                                            dbg_info = "0x24";
                                            if (GetMD5response.data.fertig == 1) Neu = true;
                                            dbg_info = "0x25";
                                            // Example: three full parts give pos 6,291,456, which
                                            // is 6 × 1,048,576, so "6 MB" is logged. After a
                                            // shorter part pos is usually off this grid, and no
                                            // line is logged.
                                            if (pos % LogPaketSize == 0) //ca alle 1x MB
                                                WriteLog((pos / LogPaketSize).ToString() + " MB geladen", 4);
                                            dbg_info = "0x26";
                                            if (OnProgress != null)
                                                OnProgress(Index, pos, Len);
                                            dbg_info = "0x27";
                                        }
                                        else //MD5 Fehler, neuen Paket anfordern
                                            WriteLog("MD5 Fehler bei Packet Nummer " + paketnr.ToString(), 0);
                                    }
                                    catch (Exception e)
                                    {
                                        WriteLog("Fehler beim Verarbeiten von Part (dbg_info=" + dbg_info + "): " + paketnr.ToString() + "\r\n" + e.Message + "\r\n" + e.StackTrace, 0);
                                        // Decoding, file and hash errors are logged, and the same
                                        // offset is retried after 1 s.
                                        Thread.Sleep(1000);
                                    }
                                }
                                else // der Dienst liefert den Teil nicht (z.B. abgelehnt): Download abbrechen
                                    throw new Exception("Status " + GetMD5response.data.status.ToString() + " bei Part " + paketnr.ToString());
                            }
                        }//while pos<Len
                        WriteLog("Download abgeschlossen", 3);
                        dbg_info = "0x28";
                        // With Len 0 no part is fetched, so on a fresh start the data file does
                        // not exist. This Open then throws, and the download ends with
                        // ReturnStatus -1.
                        fs = new FileStream(DataFile, FileMode.Open, FileAccess.Read, FileShare.Read, 8196);
                        dbg_info = "0x29";
                        md5Hasher.ComputeHash(fs);
                        dbg_info = "0x30";
                        fs.Close();
                        dbg_info = "0x31";
                        string MD5GesamtHex = BitConverter.ToString(md5Hasher.Hash);
                        dbg_info = "0x32";
                        MD5GesamtHex = MD5GesamtHex.Replace("-", "");
                        dbg_info = "0x33";
                        WriteLog("MD5: " + MD5 + " - " + MD5GesamtHex, 3);
                        dbg_info = "0x34";
                        // String.Equals is case-sensitive, so the expected MD5 matches only as
                        // uppercase hex without dashes.
                        if (MD5.Equals(MD5GesamtHex))
                        {
                            dbg_info = "0x35";
                            Fertig = true;
                            FReturnStatus = 1;
                            WriteLog("MD5 Prüfung OK", 3);
                        }
                        else
                        {
                            dbg_info = "0x36";
                            // The outer loop then restarts from offset 0 and repeats until the
                            // whole-file hash matches or an exception ends the download. The first
                            // Append and WriteStatus recreate the deleted files.
                            Mode = 1;
                            pos = 0;
                            dbg_info = "0x37";
                            File.Delete(DataFile);
                            dbg_info = "0x38";
                            File.Delete(StatusFile);
                            dbg_info = "0x39";
                            WriteLog("MD5 Prüfung nicht OK", 3);
                        }
                    }//While Fertig==false
                }
                else if (Mode == 0)//fertig
                {
                    dbg_info = "0x40";
                    // Complete from an earlier run: nothing is fetched, and progress jumps
                    // straight to Len of Len.
                    FReturnStatus = 2;
                    dbg_info = "0x41";
                    if (OnProgress != null) OnProgress(Index, Len, Len);
                    dbg_info = "0x42";
                }
            }
            catch (Exception e)
            {
                WriteLog("Fehler in Download-Schleife (dbg_info=" + dbg_info + ") \r\n" + e.Message + "\r\n" + e.StackTrace, 0);
                FReturnStatus = -1;
            }
            finally
            {
                // Set in finally, so it is set after success and after exceptions too, which lets
                // DownloadManager's polling loop end.
                FFinished = true;
            }
        }
        /// <summary>
        /// Returns 2 only for an existing file pair whose header matches this package's version,
        /// ID, MD5 and length and whose stored offset is below Len; pos is set to that offset.
        /// Returns 0 when the stored offset is at or beyond Len, and 1 otherwise, after deleting
        /// any leftover files.
        /// </summary>
        private int CheckFiles(String aStatusFile, String aDataFile)
        {
            int Aktion = 1;
            bool DataFileExists = false;
            bool StatusFileExists = false;
            DataFileExists = File.Exists(aDataFile);
            StatusFileExists = File.Exists(aStatusFile);

            if (DataFileExists == true && StatusFileExists == true)
            {//Alles ok
                Aktion = 2;
            }
            else if (DataFileExists ^ StatusFileExists)
            {//nur eine der beiden Dateien existiert
                // File.Delete does not throw for a file that is absent, so deleting both files is
                // harmless when only one exists.
                File.Delete(aStatusFile); File.Delete(aDataFile);
                Aktion = 1;//erneut starten
            }
            else
            {//gar keine existiert
                Aktion = 1;//erneut starten
            }
            if (Aktion == 2)
            {//Datei-Paare sind vorhanden
                try
                {//Status-File einlesen
                    FileStream fs = new FileStream(aStatusFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    StreamReader sr = new StreamReader(fs);
                    // Five lines in the order WriteStatus writes them: version, package ID, MD5,
                    // length, offset.
                    string _FVersion = sr.ReadLine();
                    string _PaketID = sr.ReadLine();
                    string _MD5 = sr.ReadLine();
                    string _Len = sr.ReadLine();
                    string _pos = sr.ReadLine();
                    sr.Close();
                    fs.Close();
                    long _templen = 0;
                    int _tempPaketID = 0;
                    long _temppos = 0;
                    try
                    {
                        // Convert.ToInt32 returns 0 for a missing (null) line and throws for text
                        // that is not an int, including values above int.MaxValue. In that case
                        // all three values fall back to 0, which matches only if PaketID and Len
                        // are 0 too.
                        _templen = Convert.ToInt32(_Len);
                        _temppos = Convert.ToInt32(_pos);
                        _tempPaketID = Convert.ToInt32(_PaketID);
                    }
                    catch
                    {
                        _templen = 0;
                        _temppos = 0;
                        _tempPaketID = 0;
                    }
                    if (FVersion.Equals(_FVersion) && _tempPaketID == PaketID && MD5.Equals(_MD5) && _templen == Len)
                    {//Ist das richtige Paket
                        // Example: a stored offset of 4,194,304 with Len 10,000,000 resumes at
                        // 4,194,304, while an offset equal to Len counts as fully downloaded.
                        if (_temppos < _templen) pos = _temppos;
                        else Aktion = 0;//Packet fertig geladen
                    }
                    else
                    {//neu starten
                        WriteLog("Geladene Daten Fehlerhaft => Starte erneut", 3);
                        File.Delete(aStatusFile); File.Delete(aDataFile);
                        Aktion = 1;
                    }
                }
                catch (Exception e)
                {
                    WriteLog("Fehler beim Lesen des Status-File: \r\n" + e.Message + "\r\n" + e.StackTrace, 0);
                    File.Delete(aStatusFile); File.Delete(aDataFile);
                    Aktion = 1;
                }
            }
            if (Aktion == 1)
            {//Datei-Paare neu erzeugen
                // Writes a fresh header only; the data file is created by the first appended part.
                // pos is written before it is reset, and on a new object it is already 0.
                FileStream fsStatus = new FileStream(aStatusFile, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fsStatus);
                sw.WriteLine(FVersion);
                sw.WriteLine(PaketID.ToString());
                sw.WriteLine(MD5);
                sw.WriteLine(Len.ToString());
                sw.WriteLine(pos.ToString());
                sw.Close();
                fsStatus.Close();
                pos = 0;
            }
            return Aktion;
        }
        private void WriteStatus(String aStatusFile)
        {
            // FileMode.Create truncates, so the file always holds a single five-line header, which
            // CheckFiles reads on the next run.
            FileStream fsStatus = new FileStream(aStatusFile, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fsStatus);
            sw.WriteLine(FVersion);
            sw.WriteLine(PaketID.ToString());
            sw.WriteLine(MD5);
            sw.WriteLine(Len.ToString());
            sw.WriteLine(pos.ToString());
            sw.Close();
            fsStatus.Close();
        }
        private void WriteLog(String aMsg, int aLevel)
        {
            if (OnLog != null)
            {
                // Each message is prefixed with the package version, which lets lines from
                // parallel downloads be told apart in one log.
                aMsg = "(" + FVersion + ") " + aMsg;
                OnLog(aMsg, aLevel);
            }
        }
        private void DoProgress()
        {
            if (OnProgress != null)
            {
                OnProgress(Index, pos, Len);
            }
        }
    }


}
