/*
 * Supplies Firebird connections for the ConnectionProvider factory. CreateConnection builds an
 * unopened FbConnection from the inherited connection string, and Connect opens it, reporting any
 * failure as a message string instead of throwing. The connection string is read when the
 * connection is created, so SetConnectionString must run before CreateConnection.
 */
using System.Data.Common;
using CYBERO.Delegates;
using FirebirdSql.Data.FirebirdClient;

namespace CYBERO.Utils
{

    /// <summary>
    /// A Firebird Server connection provider
    /// </summary>
    class FDBProvider : ConnectionProvider
    {

        public FDBProvider()
        {
        }

        /// <inheritdoc />
        public override string ParameterChar() { return "?"; }

        /// <inheritdoc />
        public override DbConnection CreateConnection(string aConnectionName)
        {
            // The connection is returned unopened; Connect opens it later.
            var conn = new FbConnection();

            conn.ConnectionString = connectionString;

            return conn;
        }

        /// <inheritdoc />
        public override string? Connect(DbConnection aConnection)
        {

            if (aConnection == null)
                return "Kein Connection Objekt vorhanden!";

            FbConnection? firebirdConnection = (FbConnection)aConnection;

            if (firebirdConnection == null)
                return "Falsches Connection Objekt!";

            try
            {
                // A connection in any state other than Closed or Broken is closed and opened
                // again, so a successful call leaves a freshly opened connection.
                if (aConnection.State == System.Data.ConnectionState.Closed || aConnection.State == System.Data.ConnectionState.Broken)
                {
                    aConnection.Open();
                }
                else
                {
                    aConnection.Close();
                    aConnection.Open();
                }
            }
            catch (Exception ex)
            {
                //Client Library not found
                return "OpenFirebirdSQLConnection :" + ex.Message;
            }
            // null means success; any other return value is an error text built from the exception
            // message.
            return null;
        }

        public override object PrepareData(string aKey, string aValue)
        {
            return aValue;
        }

    }
}
