/*
 * Turns an encrypted license text into LizLine records. ParseStream replaces LizKey with its
 * decoded form, derives a 16-byte key from it with CreateLMD, then decodes each line and splits it
 * into six fields. Liz_OK becomes true only when at least one line was added and nothing threw.
 * Any exception, including a malformed line, sets it false and is logged. LizKey must be set
 * before ParseStream; a second call would decode the already decoded key again and append to
 * LizLines without clearing them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CYBERO.Utils.Crypt;
using CYBERO.Delegates;
using System.Globalization;

namespace CYBERO.Base.Liz
{
    public class LizObject
    {
        private bool liz_OK = false;
        private string lizKey = "";
        /// <summary>
        /// Copied from LizLines.Count only after a successful parse; LizParser.GetRight loops up to
        /// this value, not up to the list's count.
        /// </summary>
        private int lizLineCount = 0;
        private List<LizLine> lizLines = new List<LizLine>();

        public LoggingDelegate OnWriteLog = null;

        public bool Liz_OK
        {
            get { return liz_OK; }
        }

        public string LizKey
        {
            get { return lizKey; }
            set { lizKey = value; }
        }

        public int LizLineCount
        {
            get { return lizLineCount; }
        }

        public List<LizLine> LizLines
        {
            get
            {
                return this.lizLines;
            }
            set { lizLines = value; }
        }

        public void ParseStream(string aLizStr)
        {
            try
            {
                Blowfish bf = new Blowfish();
                // From here on LizKey holds the decoded key, which is the value LizParser.Lizkey
                // later returns.
                LizKey = bf.DecodeBL(LizKey);
                WriteLog("LizenzKey: ***", 5);
                string[] zeilenArray = new string[] { "\r\n" };

                // Only CRLF separates records; empty entries from blank lines or a trailing CRLF
                // are dropped.
                string[] ausgabe = aLizStr.Split(zeilenArray, StringSplitOptions.RemoveEmptyEntries);

                for (int x = 0; x < ausgabe.Length; x++)
                {
                    WriteLog(ausgabe[x], 5);
                }

                // The decoded key must give at least 16 UTF-8 bytes; with fewer, Array.Copy throws
                // and the catch marks the license invalid.
                byte[] keyByteArray = Encoding.UTF8.GetBytes(LizKey);
                byte[] ivByteArray = new byte[16];
                Array.Copy(keyByteArray, 0, ivByteArray, 0, 16);
                keyByteArray = bf.CreateLMD(LizKey, 16);

                for (int x = 0; x < ausgabe.Length; x++)
                {
                    LizLine ll = new LizLine();
                    string s = bf.DecodeBL(ausgabe[x], keyByteArray);
                    string[] latArray = s.Split(new Char[] { ';' });
                    // A record with any count of fields other than six aborts the whole parse.
                    // Lines added before it stay in LizLines, but Liz_OK ends up false.
                    if (latArray.Length != 6)
                    {
                        throw new Exception("Ungültige Lizenz");
                    }

                    ll.Typ = latArray[0];
                    ll.Value = latArray[1];
                    
                    // Dates are parsed with German culture, so the day comes before the month; an
                    // unparsable start date falls back to the first day of 1900.
                    if (!DateTime.TryParse(latArray[2], CultureInfo.CreateSpecificCulture("de-DE"), DateTimeStyles.None, out ll.DatumVon))
                        ll.DatumVon = new DateTime(1900, 1, 1);
                    
                    // An unparsable end date becomes 3650 days, about ten years, after the moment
                    // of parsing.
                    if (!DateTime.TryParse(latArray[3], CultureInfo.CreateSpecificCulture("de-DE"), DateTimeStyles.None, out ll.DatumBis))
                        ll.DatumBis = DateTime.Now + new TimeSpan(3650, 0, 0, 0, 0);
                    
                    // A non-numeric count or module ID becomes 0.
                    if (!Int32.TryParse(latArray[4], out ll.Anzahl))
                        ll.Anzahl = 0;
                    
                    if (!Int32.TryParse(latArray[5], out ll.ModulID))
                        ll.ModulID = 0;

                    LizLines.Add(ll);
                    WriteLog(ll.PrintLine(), 5);
                }
                if (LizLines.Count > 0)
                {
                    lizLineCount = LizLines.Count;
                    liz_OK = true;
                }
            }
            catch (Exception ex)
            {
                liz_OK = false;
                WriteLog(ex.Message + System.Environment.NewLine + ex.StackTrace, 0);
            }
        }

        private void WriteLog(string aMSG, int aLogLevel)
        {
            if (OnWriteLog != null)
                OnWriteLog("(LizObject): " + aMSG , aLogLevel);
        }
    }
}
