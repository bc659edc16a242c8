/*
 * Loads the license stored in row ID 2 of CC$LIZ and answers rights queries against it. ReadLizKey
 * takes the encrypted license text from the row's binary column at ordinal 5 and the encoded key
 * from column "06", and hands both to a LizObject. That LizObject's log output is forwarded to
 * this class's OnWriteLog. GetRight searches the parsed lines for a type and an optional module,
 * and keeps the match in AktLizLine. ReadLizKey has to run first; before it, or after a failed
 * parse, GetRight always returns false.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using CYBERO.Utils;
using CYBERO.Delegates;
using CYBERO.Utils.Crypt;


namespace CYBERO.Base.Liz
{
    public class LizParser
    {
        private LizObject LizObj = null;
        /// <summary>
        /// The line found by the latest GetRight call, or null when that call found nothing.
        /// </summary>
        public LizLine AktLizLine
        {
            get { return aktLizLine; }
        }

        public bool Liz_OK
        {
            get
            {
                if (LizObj != null)
                    return LizObj.Liz_OK;
                return false;
            }
        }

        public string Lizkey
        {
            get
            {
                // The key is exposed only after a successful parse, by which time ParseStream has
                // replaced it with its decoded form.
                if (Liz_OK && LizObj != null)
                    return LizObj.LizKey;
                return "";
            }
        }

        private LizLine aktLizLine = null;
        private string ConStr = null;
        public LoggingDelegate OnWriteLog = null;

        public LizParser(string aDBConStr)
        {
            this.ConStr = aDBConStr;
            LizObj = new LizObject();
            LizObj.OnWriteLog = new LoggingDelegate(WriteLog);
        }

        public void ReadLizKey()
        {
            IDbConnection cn = null;
            try
            {
                WriteLog("Start ReadLizKey", 0);
                // Errors while connecting, reading or parsing are caught and logged at level 0 and
                // never reach the caller, who has to check Liz_OK instead.
                cn = DbUtils.GetDbConnection(2, ConStr);
                cn.Open();
                StringBuilder selectString = new StringBuilder();
                selectString.Append("Select * from CC$LIZ where ID = ");
                selectString.Append(2);
                selectString.Append(";");
                WriteLog("ReadLizKey SQL: " + selectString.ToString(), 5);
                IDbCommand cmd = DbUtils.GetDbCommand(selectString.ToString(), cn);
                IDataReader dr = cmd.ExecuteReader();

                // No row with ID 2, or a NULL or empty license column, skips parsing entirely.
                // Liz_OK then stays false and neither a success nor a failure message is logged.
                if (dr.Read())
                {
                    string lizStr = "";
                    if (!DBNull.Value.Equals(dr["05"]))
                    {
                        // GetBytes with a null buffer returns the field length, which sizes the
                        // array for the second call that copies the bytes.
                        byte[] b = new byte[dr.GetBytes(5, 0, null, 0, int.MaxValue)];
                        dr.GetBytes(5, 0, b, 0, b.Length);
                        lizStr = Encoding.UTF8.GetString(b);
                    }
                    if (lizStr != "")
                    {
                        LizObj.LizKey = dr["06"].ToString();
                        LizObj.ParseStream(lizStr);
                        if (LizObj.Liz_OK)
                            WriteLog("Lizenz Objekt einlesen ERFOLGREICH!", 0);
                        else
                            WriteLog("Lizenz Objekt einlesen FEHLGESCHLAGEN!", 0);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e.Message + System.Environment.NewLine + e.StackTrace, 0);
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Compares each line's Typ with aType in upper case, so only lines whose Typ is stored in
        /// upper case can match. An aModulID of 0 accepts any module; otherwise ModulID must be
        /// equal. The first match ends the loop. Example: GetRight("abc", 0) returns true on the
        /// first line with Typ "ABC", whatever its ModulID.
        /// </summary>
        public bool GetRight(string aType, int aModulID)
        {
            bool ret = false;
            // Cleared up front so that a failed query never leaves the previous match visible.
            aktLizLine = null;
            if (LizObj.Liz_OK)
            {
                for (int i = 0; (i < LizObj.LizLineCount) && (!ret); i++)
                {
                    if (LizObj.LizLines[i].Typ == aType.ToUpper())
                    {
                        if (aModulID != 0)
                        {
                            if (LizObj.LizLines[i].ModulID == aModulID)
                            {
                                ret = true;
                                aktLizLine = LizObj.LizLines[i];
                            }
                        }
                        else
                        {
                            ret = true;
                            aktLizLine = LizObj.LizLines[i];
                        }
                    }
                }
            }
            return ret;
        }

        private void WriteLog(string aMSG, int aLogLevel)
        {
            if (OnWriteLog != null)
                OnWriteLog(aMSG, aLogLevel);
        }
    }
}
