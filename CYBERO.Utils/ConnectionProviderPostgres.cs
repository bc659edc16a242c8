/*
 * Postgres counterpart of the Firebird provider, built on Npgsql. It creates unopened
 * NpgsqlConnection objects from the inherited connection string and opens them in Connect,
 * returning an error text instead of throwing. Its parameter marker is "@" instead of "?".
 */
using System.Data.Common;
using Npgsql;
using CYBERO.Delegates;

namespace CYBERO.Utils
{

    class PSQLProvider : ConnectionProvider
    {

        public PSQLProvider()
        {
        }

        /// <inheritdoc />
        public override string ParameterChar() { return "@"; }

        public override DbConnection CreateConnection(String aConnectionName)
        {
            // The connection string is taken at this point, so later SetConnectionString calls do
            // not affect connections already created.
            var conn = new NpgsqlConnection();

            conn.ConnectionString = connectionString;

            return conn;
        }

        public override string? Connect(DbConnection aConnection)
        {

            if (aConnection == null)
                return "Kein Connection Objekt vorhanden!";

            NpgsqlConnection? psqlconn = (NpgsqlConnection)aConnection;

            if (psqlconn == null)
                return "Falsches Connection Objekt!";

            try
            {
                // Open or connecting connections are closed and reopened rather than reused as
                // they are.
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
                return "OpenPostgresSQLConnection :" + ex.Message;
            }
            // null signals success; a non-null string carries the error.
            return null;
        }

        public override object PrepareData(string aKey, string aValue)
        {
            return aValue;
        }

    }
}
