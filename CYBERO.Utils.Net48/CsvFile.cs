/*
 * Reads a delimited text file either all at once into Header and Lines, or line by line. Both
 * paths split each line with ParseLine, a small state machine that honours MaskChar quoting, so
 * separators inside quoted fields are kept and doubled mask characters become one. Line-by-line
 * reading keeps the reader in fields and needs the order StartRead, then ReadNext until it returns
 * null, then StopRead. Read errors are logged through the inherited four-argument WriteLog
 * together with the line being read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace CYBERO.Utils
{
    public class CsvFile : BaseObject
    {
        private FileStream _fs;
        private StreamReader _sr;

        /// <summary>Dateiname</summary>
        public string Filename { get { return fFilename; } }
        private string fFilename = "";

        /// <summary>Spaltenuberschriften</summary>
        public List<string> Header = new List<string>();
        /// <summary>Datenliste</summary>
        public List<List<string>> Lines = new List<List<string>>();
        /// <summary>Hat die Datei eine Kopfzeile?</summary>
        public bool HasHeader = true;

        /// <summary>Spaltentrennzeichen</summary>
        public char Seperator = ';';
        /// <summary>VOrgesetzte Zeichenkette innerhalb des csv-Inhalts (auf diese Trennzeichen wird u.a. der Seperator geprüft)</summary>
        public char MaskChar = '"';

        /// <summary>
        /// On .NET Framework Encoding.Default is the system ANSI code page; SetEncoding replaces it
        /// and has to be called before reading.
        /// </summary>
        private Encoding _encoding = System.Text.Encoding.Default;

        #region Init

        public CsvFile(string aFilename) { fFilename = aFilename; }

        #endregion

        #region Feldspezifikation

        /// <summary>Setzt die Encoding um Sonderzeichen bei der ANsteuerung von Files zu berücksichtigen</summary>
        /// <param name="aEncName">Name der Encodingklasse</param>
        public void SetEncoding(string aEncName)
        {
            // An unknown encoding name makes Encoding.GetEncoding throw, and the exception is not
            // caught here.
            _encoding = Encoding.GetEncoding(aEncName);
        }

        #endregion

        #region KOmplettern Einlesen

        /// <summary>Gesamte Datei einlesen</summary>
        /// <returns>true = Ok | false = Lesefehler</returns>
        public bool Read()
        {
            // Returns false when the file is missing or any read fails; rows parsed before the
            // failure stay in Lines. Header and Lines are not cleared, so each call adds to what
            // earlier calls loaded.
            bool lOK = true;
            string ls = "";
            if (File.Exists(this.fFilename))
            {
                try
                {
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for writing.
                    FileStream lfs = new FileStream(this.fFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader lsr = new StreamReader(lfs, _encoding);
                    try
                    {
                        bool lFirst = true;
                        while (!lsr.EndOfStream)
                        {
                            ls = lsr.ReadLine();
                            List<string> lsa = this.ParseLine(ls);
                            if (lsa != null)
                            {
                                // Only the first line can become the header, and only with
                                // HasHeader; header cells are not trimmed here, unlike in
                                // StartRead. Each row keeps its own field count, which may differ
                                // from the header's.
                                if (lFirst && this.HasHeader) this.Header.AddRange(lsa);
                                else Lines.Add(lsa);
                            }
                            lFirst = false;
                        }
                    }
                    finally
                    {
                        // Closing the reader also closes the underlying FileStream.
                        lsr.Close();
                    }

                }
                catch (Exception ex)
                {
                    this.WriteLog("Error", "CsvFile.Read", ls + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    lOK = false;
                }
            }
            else lOK = false;
            return lOK;
        }

        #endregion

        #region Zeileweise einlesen

        /// <summary>
        /// Starten des zeilenweisen Einlesens
        /// </summary>
        /// <returns>true = Ok | false = Fehler</returns>
        public bool StartRead()
        {
            // Header is cleared so that a repeated StartRead does not mix header rows.
            bool lOK = false;
            this.Header.Clear();

            if (File.Exists(this.fFilename))
            {
                string ls = "";
                try
                {
                    _fs = new FileStream(this.fFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    _sr = new StreamReader(_fs, _encoding);
                    if (this.HasHeader)
                    {
                        // On an empty file ReadLine returns null and ParseLine throws; the catch
                        // logs it and StartRead returns false.
                        ls = _sr.ReadLine();
                        List<string> lsa = this.ParseLine(ls);
                        // Header cells are trimmed, so ' Name ' becomes 'Name'; data cells from
                        // ReadNext are not.
                        for (int i = 0; i < lsa.Count; i++) lsa[i] = lsa[i].Trim();
                        this.Header.AddRange(lsa);
                    }
                    lOK = true;
                }
                catch (Exception ex)
                {
                    this.WriteLog("Error", "CsvFile.StartRead", ls + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    lOK = false;
                }
            }
            else lOK = false;
            return lOK;
        }

        /// <summary>
        /// Lesen der nächsten Zeile
        /// </summary>
        /// <returns>gelesene Zeichenfolge (oder NULL bei Fehler oder EoF)</returns>
        public List<string> ReadNext()
        {
            string ls = "";
            try
            {
                // If StartRead has not opened the reader this throws, is logged and returns null,
                // the same value that marks end of file.
                if (!_sr.EndOfStream)
                {
                    ls = _sr.ReadLine();
                    List<string> lsa = this.ParseLine(ls);
                    return lsa;
                }
                else return null;
            }
            catch (Exception ex)
            {
                this.WriteLog("Error", "CsvFile.ReadNext", ls + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
                return null;
            }
        }

        /// <summary>
        /// Beenden des zeilenweisen Einlesens
        /// </summary>
        public void StopRead()
        {
            // Needs a successful StartRead, and throws when there is no reader. Closing the reader
            // also releases the file.
            _sr.Close();
        }

        #endregion

        #region Privat

        /// <summary>Zerlegen einer Zeile ins Datenformat</summary>
        /// <param name="aLine">CSV-Datenzeile</param>
        /// <returns>CSV-Datenfeld</returns>
        private List<string> ParseLine(string aLine)
        {
            // Never returns null: an empty line gives one empty field, and a trailing separator
            // adds an empty last field, so a; gives a and an empty string.
            List<string> lsa = new List<string>();
            StringBuilder ls = new StringBuilder();
            int lMStatus = -1;
            //Einlese-Mask-Status:
            //-1  Nichts
            //0 nix Gesetzt - Aufnahme aktiv
            //1 Maskiert - Filter aktiv
            //2 Maskiert - nach Mask-Zeichen
            for (int i = 0; i < aLine.Length; i++)
            {
                if (lMStatus == -1)
                {
                    if (aLine[i] == this.MaskChar) lMStatus = 1;
                    else if (aLine[i] == this.Seperator) { }
                    else { ls.Append(aLine[i]); lMStatus = 0; }
                }
                else if (lMStatus == 0)
                {
                    // In an unquoted field the mask character is plain text, so a"b stays a"b.
                    if (aLine[i] == this.Seperator) { }
                    else { ls.Append(aLine[i]); }
                }
                else if (lMStatus == 1)
                {
                    if (aLine[i] == this.MaskChar) lMStatus = 2;
                    else { ls.Append(aLine[i]); }
                }
                else if (lMStatus == 2)
                {
                    // A mask character right after a closing one is an escaped literal, so "d""e"
                    // yields d"e. A separator ends the quoted field, and any other character
                    // continues the field unquoted, so "ab"c gives abc.
                    if (aLine[i] == this.MaskChar) { lMStatus = 1; ls.Append(aLine[i]); }
                    else if (aLine[i] == this.Seperator) lMStatus = -1;
                    else { lMStatus = 0; ls.Append(aLine[i]); }
                }
                //Detektion Feldende
                if (lMStatus <= 0)
                {
                    // Separators end the field in states -1, 0 and after a closing mask, but
                    // inside quotes (state 1) they are kept. Trace for a;"b;c";x: the fields are
                    // a, then b;c, then x.
                    if (aLine[i] == this.Seperator)
                    {
                        lsa.Add(ls.ToString());
                        ls.Length = 0;
                        lMStatus = -1;
                    }
                }
            }
            // Adds the field still being built when the line ends, including a quoted field that
            // was never closed.
            lsa.Add(ls.ToString());
            return lsa;
        }

        #endregion
    }
}
