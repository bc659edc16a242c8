using System;
using Npgsql;

namespace CYBERO.Tests
{
    /// <summary>
    /// Ein eigenes Schema je Test in der Datenbank comcloud des PostgreSQL-Servers dieses Rechners (.ci/run legt Rolle und Datenbank an)
    /// </summary>
    public static class Postgres
    {
        public const string CnStr = "Host=localhost;Username=cybero;Password=cybero;Database=comcloud";

        public static string CreateSchema(params string[] aSql)
        {
            // The "t" prefix keeps the name a valid unquoted identifier, since a GUID in "N"
            // format may start with a digit.
            string schema = "t" + Guid.NewGuid().ToString("N");
            using (var con = new NpgsqlConnection(CnStr))
            {
                con.Open();
                new NpgsqlCommand("create schema " + schema, con).ExecuteNonQuery();
            }
            // With this search path, unqualified table names resolve to the new schema, so tests
            // share the database but not its tables.
            string cnStr = CnStr + ";Search Path=" + schema;
            using (var con = new NpgsqlConnection(cnStr))
            {
                con.Open();
                foreach (string sql in aSql)
                {
                    new NpgsqlCommand(sql, con).ExecuteNonQuery();
                }
            }
            return cnStr;
        }
    }
}
