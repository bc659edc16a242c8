/*
 * Reads two values from the database reached through CnStr: the most recent entry in CC$VERSION,
 * and the decoded column "06" of row 2 in CC$LIZ. Both reads loop until their query succeeds. Each
 * failure is logged through WriteLog and followed by a one-minute sleep before the next try, so a
 * caller blocks for as long as the database stays unreachable. Every attempt opens the same
 * connection object and closes it again in finally.
 */
using System;
using System.Data;
using System.Threading;
using CYBERO.Utils;
using CYBERO.Utils.Crypt;
using CYBERO.Delegates;

namespace CYBERO.Base
{
    public class Info
    {
        public LoggingDelegate OnLog = null;
        public LoggingDelegateV2 OnLogV2 = null;
        /// <summary>
        /// Connection string for both queries; it must be set before GetVersion or GetKey is
        /// called.
        /// </summary>
        public string CnStr = "";

		/// <summary>
		/// Sends a log entry to at most one handler, and drops it when neither is set. The older
		/// delegate receives only the message and level, not the type or function name.
		/// </summary>
		private void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
		{
			//Neue Variante mit Typ und Funktion -> bevorzugt die Nutzung
			if (OnLogV2 != null)
			{
				OnLogV2(aType, aFunction, aMsg, aLogLevel);
			}
			//Alte Variante für Rückwärtskompabilität
			else if (OnLog != null)
			{
				OnLog(aMsg, aLogLevel);
			}
		}

        public string GetVersion()
        {
            int retVal = 0;
            string erg = "";
            // Sorting by up_datum descending and taking the first row returns the most recently
            // updated version; no row or a NULL value leaves the empty string.
            string sql = "select first 1 version from CC$VERSION order by up_datum desc";
            var cn = DbUtils.GetDbConnection(DbUtils.ctFirebird, CnStr);
            while (retVal != 1)
            {
                try
                {
                    cn.Open();
                    var cmd = DbUtils.GetDbCommand(sql, cn);
                    object version = cmd.ExecuteScalar();
                    if (version != null && !Convert.IsDBNull(version))
                        erg = version.ToString();
                    retVal = 1;
                }
                catch (Exception f)
                {
                    WriteLog("Error", "GetVersion", "Fehler beim Ermitteln der Version: \n" + f.Message + "\n" + f.StackTrace, 0);
                    // Waits sixty seconds between tries; the loop has no attempt limit, so it only
                    // ends on success.
                    Thread.Sleep(60000);
                }
                finally
                {
                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                    }
                }
            }
            return erg;
        }

        public string GetKey()
        {
            int retVal = 0;
            string erg = "";
            string sql = "select \"06\" from CC$LIZ where id=2";
            IDbConnection cn = DbUtils.GetDbConnection(2, CnStr);
            while (retVal != 1)
            {
                try
                {
                    cn.Open();
                    var cmd = DbUtils.GetDbCommand(sql.ToString(), cn);
                    object dummy = cmd.ExecuteScalar();
                    if (!Convert.IsDBNull(dummy))
                        erg = dummy.ToString();
                    Blowfish b = new Blowfish();
                    // Callers get the value after DecodeBL has decoded it, not the raw column
                    // contents.
                    erg = b.DecodeBL(erg);
                    retVal = 1;
                }
                catch (Exception f)
                {
                    WriteLog("Error", "GetKey", "Fehler beim Ermitteln des Lizenzkeys: \n" + f.Message + "\n" + f.StackTrace, 0);
                    Thread.Sleep(60000);
                }
                finally
                {
                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                    }
                }
            }
            return erg;
        }
    }
}
