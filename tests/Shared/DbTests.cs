using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYBERO.Utils;
using Xunit;

namespace CYBERO.Tests
{
    /// <summary>
    /// Datenbankzugriff von CYBERO.Utils auf den Firebird- und PostgreSQL-Servern dieses Rechners
    /// </summary>
    public class DbTests
    {
        public class Artikel
        {
            public int id;
            public string name;
            public double preis;
        }

        private static string Database(int aType, string aSql)
        {
#if NET
            if (aType == DbUtils.ctSQLite)
            {
                string file = Path.Combine(Path.GetTempPath(), "cybero-" + Guid.NewGuid().ToString("N") + ".db");
                ProgramRun.Sql(file, aSql);
                return "Data Source=" + file;
            }
#endif
            return aType == DbUtils.ctFirebird ? Firebird.CreateDatabase(aSql) : Postgres.CreateSchema(aSql);
        }

        [Theory]
        [InlineData(DbUtils.ctFirebird)]
        [InlineData(DbUtils.ctPostgres)]
        public void SqlHelper_InsertsSelectsUpdatesAndDeletesRows(int aType)
        {
            var sql = new SQLHelper(Database(aType, "create table artikel (notiz varchar(40), id integer primary key, name varchar(40), preis double precision)"));
            var andere = new SQLHelper(Database(aType, "create table artikel (id integer)"));

            Assert.Equal(1, sql.INSERT(aType, "artikel", "id, name, preis", "1, 'Schraube', 0.5"));
            Assert.Equal(1, sql.INSERT(aType, "artikel", new Artikel { id = 2, name = "O'Ring", preis = 1.25 }));
            Assert.Empty(andere.SELECT(aType, "artikel").Rows);
            DataTable teuer = sql.SELECT(aType, "artikel", "id, name", "preis > 0.1", "id desc", 1);
            Assert.Equal("O'Ring", Assert.Single(teuer.Rows.Cast<DataRow>())[1]);
            Assert.Equal(1.75, Convert.ToDouble(sql.SELECT_AGGREGATE(aType, "artikel", "sum", "preis")));

            Assert.Equal(1, sql.UPDATE(aType, "artikel", new Artikel { id = 2, name = "Mutter", preis = 2 }, "id=2"));
            Assert.True(sql.EXISTS(aType, "artikel", "name='Mutter' and preis=2"));
            Assert.Equal(1, sql.UPDATE(aType, "artikel", new Artikel { id = 2, name = "Mutter", preis = 3 }, typeof(Artikel).GetField("name")));
            var tabelle = new DataTable();
            tabelle.Columns.Add("name", typeof(string));
            tabelle.Columns.Add("preis", typeof(double));
            tabelle.Rows.Add("Mutter", 2.5);
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-AT");
            try
            {
                Assert.Equal(1, sql.UPDATE(aType, "artikel", tabelle, tabelle.Columns["name"]));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.True(sql.EXISTS(aType, "artikel", "id=2 and preis=2.5"));
            Assert.Equal(1, sql.DELETE(aType, "artikel", "id=1"));
            Assert.False(sql.EXISTS(aType, "artikel", "id=1"));
        }

        [Fact]
        public void DbScript_RunsTheSqlScript_AndImportsTheData_InsertingNewRowsAndUpdatingExistingOnes()
        {
            string db = Firebird.CreateDatabase("create table kunde (id integer not null primary key, name varchar(40), seit date, notiz blob sub_type 1)");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cybero-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "paket.xml"), "<Paket><!-- Tabellen, dann Daten --><Script filename=\"tabellen.xml\" /><Import filename=\"daten.xml\" /></Paket>");
            File.WriteAllText(Path.Combine(dir, "tabellen.xml"), "<Script><SQL>create table ort (plz varchar(10))</SQL><SQL>insert into kunde (id, name) values (2, 'Alt')</SQL></Script>");
            File.WriteAllText(Path.Combine(dir, "notiz.txt"), "Grüße aus Wien");
            File.WriteAllText(Path.Combine(dir, "daten.xml"),
                "<Import><Definition><Table name=\"KUNDE\" encoding=\"UTF8\"><Column name=\"ID\" type=\"integer\" /><Column name=\"NAME\" type=\"string\" />" +
                "<Column name=\"SEIT\" type=\"date\" /><Column name=\"NOTIZ\" type=\"memo\" /></Table></Definition>" +
                "<Data><Table name=\"KUNDE\">" +
                "<Row><Column name=\"ID\" value=\"1\" /><Column name=\"NAME\" value=\"Huber &amp; O'Brien\" /><Column name=\"SEIT\" value=\"2020-01-02\" /><Column name=\"NOTIZ\" value=\"notiz.txt\" /></Row>" +
                "<Row><Column name=\"ID\" value=\"2\" /><Column name=\"NAME\" value=\"C:\\Neu\" /></Row>" +
                "</Table></Data></Import>");

            var script = new DBScript(Path.Combine(dir, "paket.xml")) { CnStr = db, DB_Type = DbUtils.ctFirebird };

            Assert.True(script.StartScript());
            Assert.Equal(0, Convert.ToInt32(Firebird.Scalar(db, "select count(*) from ort")));
            Assert.Equal("Huber & O'Brien", Firebird.Scalar(db, "select name from kunde where id = 1"));
            Assert.Equal(new DateTime(2020, 1, 2), Firebird.Scalar(db, "select seit from kunde where id = 1"));
            Assert.Equal("Grüße aus Wien", Firebird.Scalar(db, "select notiz from kunde where id = 1"));
            Assert.Equal("C:\\Neu", Firebird.Scalar(db, "select name from kunde where id = 2"));
            Assert.Equal(DBNull.Value, Firebird.Scalar(db, "select notiz from kunde where id = 2"));
            Assert.Equal(2, Convert.ToInt32(Firebird.Scalar(db, "select count(*) from kunde")));
        }

        [Theory]
        [InlineData(DbUtils.ctFirebird)]
        [InlineData(DbUtils.ctPostgres)]
        public void DbWorker_RunsAPreparedStatement_CommitsEveryCommitCountRows_AndRollsBackTheRest(int aType)
        {
            string cnStr = Database(aType, "create table artikel (id integer primary key, name varchar(40), preis double precision)");
            var worker = new DbWorker(cnStr, (ConnectionType)aType, true, IsolationLevel.ReadCommitted, 2);
            worker.Append("insert into artikel (id, name, preis) values (@id, @name, @preis)");
            worker.AddParameter(typeof(int), "@id");
            worker.AddParameter(typeof(string), "@name");
            worker.AddParameter(typeof(double), "@preis");
            worker.OpenConnection();
            worker.Prepare();
            for (int i = 1; i <= 3; i++)
            {
                worker.SetParameters(i, "Teil " + i, i * 1.5);
                Assert.Equal(1, worker.ExecuteNonQuery());
            }
            worker.Close(false);

            DataTable rows = new SQLHelper(cnStr).SELECT(aType, "artikel", "name, preis", "", "id");
            Assert.Equal(new object[] { "Teil 2", 3.0 }, rows.Rows[1].ItemArray);
            Assert.Equal(2, rows.Rows.Count);

            // ein Fehler in der Transaktion: sie ist zurückgerollt, Close schließt trotzdem
            var fehler = new DbWorker(cnStr, (ConnectionType)aType, true, IsolationLevel.ReadCommitted, 0);
            fehler.Append("insert into artikel (id, name, preis) values (1, 'doppelt', 0)");
            fehler.OpenConnection();
            fehler.Prepare();
            Assert.ThrowsAny<Exception>(() => fehler.ExecuteNonQuery());
            fehler.Close(true);
        }

        [Fact]
        public void DbUtils_ReadsTimeColumnsAsTheirTimeOfDay()
        {
            string db = Firebird.CreateDatabase("create table schicht (beginn time)", "insert into schicht values ('06:30:00')");
            using (IDbConnection con = DbUtils.GetDbConnection(DbUtils.ctFirebird, db))
            {
                con.Open();
                using (IDataReader reader = DbUtils.GetDbCommand("select beginn from schicht", con).ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new TimeSpan(6, 30, 0), DbUtils.GetTimeSpan(reader, "beginn"));
                }
                var table = new DataTable();
                using (IDataReader reader = DbUtils.GetDbCommand("select beginn from schicht", con).ExecuteReader())
                {
                    table.Load(reader);
                }
                Assert.Equal(new TimeSpan(6, 30, 0), DbUtils.GetTimeSpan(table.Rows[0], "beginn"));
            }
        }

        [Fact]
        public void DbPool_DescriptionHidesThePassword_AndAResetEndsWhenTheDatabaseCannotBeOpened()
        {
            var pool = new DbPool(1, DbUtils.ctFirebird, Firebird.CreateDatabase());
            pool.ReleaseConnection(pool.GetDbConnection());
            Assert.DoesNotContain("password=cybero", pool.ToString().ToLower());

            var weg = new DbPool(1, DbUtils.ctFirebird, "Server=localhost;Database=/nicht/da.fdb;User=CYBERO;Password=cybero;Dialect=3");
            Assert.True(Task.Run(() => weg.ResetDbPool()).Wait(30000));
        }

        [Theory]
        [InlineData(DbUtils.ctFirebird, "blob sub_type 0")]
        [InlineData(DbUtils.ctPostgres, "bytea")]
#if NET
        [InlineData(DbUtils.ctSQLite, "blob")]
#endif
        public void DbPool_HandsOutFreeConnections_OpensMoreWhenAllAreBusy_AndBlobsGoInAndOut(int aType, string aBlobType)
        {
            var pool = new DbPool(1, aType, Database(aType, "create table datei (id integer, daten " + aBlobType + ")"));
            IDbConnection first = pool.GetDbConnection();
            IDbConnection second = pool.GetDbConnection();
            Assert.NotSame(first, second);
            Assert.Equal(2, pool.GetConnectionCount());

            byte[] data = { 0, 1, 2, 250, 255 };
            IDbCommand insert = DbUtils.GetDbCommand("insert into datei (id, daten) values (1, @daten)", second);
            DbUtils.SetBlobParameter(insert, "@daten", data);
            insert.ExecuteNonQuery();
            pool.ReleaseConnection(second);
            pool.ReleaseConnection(first);

            IDbConnection again = pool.GetDbConnection();
            Assert.Same(first, again);
            using (IDataReader reader = DbUtils.GetDbCommand("select daten from datei", again).ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal(data, DbUtils.GetByteArray(reader, "daten"));
            }
            pool.ReleaseConnection(again);
            pool.CloseConnections();
        }

        [Fact]
        public void ServiceInstanceLogger_RegistersTheInstance_FindsIt_AndDeletesItOnStop()
        {
            var pool = new DbPool(1, DbUtils.ctPostgres, Postgres.CreateSchema("create table service_instance (id serial primary key, service varchar(256), " +
                "host_adr varchar(256), int_port integer, info_port integer, ext_port varchar(256), start_time timestamp, heartbeat timestamp)"));
            var sil = new ServiceInstanceLogger { DbPool = pool, ServiceName = "Test", HostAddress = "localhost", InternalPort = 13001, ExternalPorts = "{ \"port\": 13000 }" };

            Assert.True(sil.StartLogging());
            ServiceInstance instance = Assert.Single(sil.GetServiceInstances("Test"));
            Assert.Equal(sil.ServiceLogID, instance.ID);
            Assert.Equal(13001, instance.IntPort);
            Assert.Empty(sil.GetServiceInstances("Andere"));

            sil.StopLogging();
            Assert.Empty(sil.GetServiceInstances("Test"));
        }
    }
}
