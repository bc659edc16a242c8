/*
 * Creates throwaway Firebird databases for tests: CreateDatabase makes a new, uniquely named file
 * in the temp directory, runs the given SQL through Execute and returns the connection string,
 * which callers reuse with Execute or Scalar. Each call opens and disposes its own connection.
 */
using System;
using System.IO;
using FirebirdSql.Data.FirebirdClient;

namespace CYBERO.Tests
{
    /// <summary>
    /// Datenbanken auf dem Firebird-Server dieses Rechners (.ci/run legt den Benutzer CYBERO an)
    /// </summary>
    public static class Firebird
    {
        public static string CreateDatabase(params string[] aSql)
        {
            string cnStr = "Server=localhost;Database=" + Path.Combine(Path.GetTempPath(), "cybero-" + Guid.NewGuid().ToString("N") + ".fdb")
                           + ";User=CYBERO;Password=cybero;Dialect=3";
            FbConnection.CreateDatabase(cnStr);
            Execute(cnStr, aSql);
            return cnStr;
        }

        public static void Execute(string aCnStr, params string[] aSql)
        {
            using (var con = new FbConnection(aCnStr))
            {
                con.Open();
                foreach (string sql in aSql)
                {
                    // Statements run in array order; one that throws leaves the rest unrun.
                    new FbCommand(sql, con).ExecuteNonQuery();
                }
            }
        }

        public static object Scalar(string aCnStr, string aSql)
        {
            using (var con = new FbConnection(aCnStr))
            {
                con.Open();
                // Returns the first column of the first row.
                return new FbCommand(aSql, con).ExecuteScalar();
            }
        }
    }
}
