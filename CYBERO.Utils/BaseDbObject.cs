/*
 * Gives derived classes a database connection that is opened on demand, with progress and errors
 * reported through the inherited logging. A connection already placed in DbConnection is opened if
 * needed. Otherwise a default one is fetched from DbUtils and marked as owned, and the finalizer
 * closes only an owned connection that is still open.
 */
using System.Data;
using CYBERO.Utils;

namespace CYBERO
{
    public class BaseDbObject : BaseObject
    {
        private bool fRequireDbClose = false;

        private IDbConnection? fDbConnection = null;
        public IDbConnection? DbConnection { get => fDbConnection; set { fDbConnection = value; } }

        ~BaseDbObject()
        {
            if (fRequireDbClose)
            {
                if (fDbConnection != null)
                {
                    if (fDbConnection.State == ConnectionState.Open)
                    {
                        fDbConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false, after logging at level 0, if fetching or opening throws.
        /// </summary>
        protected bool InitDbConnection()
        {
            bool lwRes = false;

            WriteLog("Verbose", "BaseDbObject.InitDbConnection", "InitDBConnection", 99);

            try
            {
                if (DbConnection == null)
                {
                    WriteLog("Verbose", "BaseDbObject.InitDbConnection", "GetDefaultDBConnection", 99);

                    DbConnection = DbUtils.GetDefaultDbConnection();
                    DbConnection.Open();
                    // This is set only after Open succeeds. A default connection whose Open throws
                    // stays assigned but unowned, and the next call retries Open through the else
                    // branch.
                    fRequireDbClose = true;
                }
                else
                {
                    WriteLog("Verbose", "BaseDbObject.InitDbConnection", "Open Connection", 99);

                    if (DbConnection.State != ConnectionState.Open)
                    {
                        DbConnection.Open();
                    }
                    else
                    {
                        WriteLog("Verbose", "BaseDbObject.InitDbConnection", "Connection already opened", 99);
                    }
                }
                lwRes = true;
            }
            catch (Exception ex)
            {
                WriteLog("Error", "BaseDbObject.InitDbConnection", ex.Message + Environment.NewLine + ex.StackTrace, 0);
            }
            return lwRes;
        }
    }
}
