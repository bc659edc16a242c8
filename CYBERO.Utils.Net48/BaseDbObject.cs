/*
 * Gives database-using objects a shared IDbConnection that InitDbConnection opens on demand. It
 * uses the connection a caller assigned, or fetches one from DbUtils.GetDefaultDbConnection when
 * none is set. A private flag records whether the connection was created here, and only then does
 * the finalizer close it. Progress and errors go through the inherited four-argument WriteLog, so
 * they reach only the V2 logging delegates.
 */
using System;
using System.Data;
using CYBERO.Utils;
using CYBERO.Delegates;



namespace CYBERO
{
    public class BaseDbObject : BaseObject
    {
        /// <summary>
        /// Set only when InitDbConnection fetched the connection itself; a caller-assigned
        /// connection stays the caller's to close.
        /// </summary>
        private bool fRequireDbClose = false;

        #region Properties

        private IDbConnection fDbConnection = null;
        public IDbConnection DbConnection
        {
            get { return this.fDbConnection; }
            set
            {
                this.fDbConnection = value;
            }
        }

        #endregion


        #region Init

        public BaseDbObject() : base()
        {
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread and closes the connection only if this
        /// object fetched it and it is still open.
        /// </summary>
        ~BaseDbObject()
        {
            if (this.fRequireDbClose)
                if (this.fDbConnection != null && this.fDbConnection.State == ConnectionState.Open) this.fDbConnection.Close();
        }

        #endregion


        /// <summary>
        /// Returns true once the connection is open and false if any step throws; the exception is
        /// logged at level 0 and not rethrown. If Open fails after a default connection was
        /// assigned, the flag stays false and the next call takes the else branch, retrying Open on
        /// that same connection.
        /// </summary>
        protected bool InitDbConnection()
        {
            bool lOK = false;

            this.WriteLog("Verbose", "BaseDbObject.InitDbConnection", "InitDBConnection", 99);

            try
            {
                if (this.DbConnection == null)
                {
                    this.WriteLog("Verbose", "BaseDbObject.InitDbConnection", "GetDefaultDBConnection", 99);
                    this.DbConnection = DbUtils.GetDefaultDbConnection();
                    this.DbConnection.Open();
                    fRequireDbClose = true;
                }
                else
                {
                    this.WriteLog("Verbose", "BaseDbObject.InitDbConnection", "Open Connection", 99);
                    if (this.DbConnection.State != ConnectionState.Open) this.DbConnection.Open(); else this.WriteLog("Verbose", "BaseDbObject.InitDbConnection", "Connection already opened", 99);
                }
                lOK = true;
            }
            catch (Exception ex)
            {
                this.WriteLog("Error", "BaseDbObject.InitDbConnection", ex.Message + Environment.NewLine + ex.StackTrace, 0);
            }
            return lOK;
        }
    }
}
