using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using CommonLib.SQL;
using CommonLib.util;
using Xunit;

namespace CommonLib.Tests
{
    public class DbTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own folder and never
        /// sees another test's tables.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only the path is fixed here; the tests reach the file only through the helpers.
        /// </summary>
        readonly string sdf;

        public DbTests()
        {
            Directory.CreateDirectory(dir);
            sdf = Path.Combine(dir, "x.sdf");
        }

        public void Dispose()
        {
            // DBUtils keeps a static connection that may still point at a file in dir, so it is
            // closed before the recursive delete.
            DBUtils.KillConnection();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DinamicSqlRunsOnCompact()
        {
            var sql = new DinamicSQL("Data Source=" + sdf);
            sql.ExecuteNonQuery("create table t (id integer primary key autoincrement, name nvarchar(50), v int)");
            // Positional arguments fill @par1 and @par2 in order. The value "а" is a Cyrillic
            // letter, which checks that non-ASCII text round-trips through nvarchar.
            sql.ExecuteNonQuery("insert into t (name, v) values (@par1, @par2)", "а", 1);
            // Identity gives the last generated key: 1 after the first insert, 2 after the second.
            Assert.Equal(1L, Convert.ToInt64(sql.Identity));
            // A null argument is stored as SQL NULL and is read back later as null, not DBNull.
            sql.ExecuteNonQuery("insert into t (name, v) values (@par1, @par2)", "б", null);
            Assert.Equal(2L, Convert.ToInt64(sql.Identity));
            var rows = sql.ExecuteQuery("select name, v from t where id >= @par1 order by id", new object[] { 1 });
            Assert.Equal(2, rows.Count);
            // Result rows are keyed by upper-cased column names: the query selects name, but the
            // key is NAME.
            Assert.Equal("а", rows[0]["NAME"]);
            Assert.Null(rows[1]["V"]);
            // The generic executeScalar also binds @param1-style names from an ArrayList. A
            // dictionary item in the list binds by key instead, so key v fills @v.
            Assert.Equal("б", sql.executeScalar<object>(null, null, "select name from t where id = @param1", new ArrayList { 2 }));
            Assert.Equal("а", sql.executeScalar<object>(null, null, "select name from t where v = @v",
                new ArrayList { new Dictionary<string, object> { { "v", 1 } } }));
            // executeSelectToList collects the named column from every row, in query order.
            Assert.Equal(new List<string> { "а", "б" }, sql.executeSelectToList("name", "select name from t order by id"));
            sql.testConnection();
            // After a failing query the connection must end up Closed, so the next command can
            // open it again.
            Assert.ThrowsAny<Exception>(() => sql.ExecuteQuery("select x from nowhere"));
            Assert.Equal(System.Data.ConnectionState.Closed, sql.getConnection().State);

            // By default executeScalar catches the error, returns null and keeps the message in
            // LastError. With raiseExceptionOnErrors set, the same call throws exactly
            // System.Exception.
            Assert.Null(sql.executeScalar("select x from nowhere"));
            Assert.Contains("nowhere", sql.LastError);
            sql.raiseExceptionOnErrors = true;
            Assert.Throws<Exception>(() => sql.executeScalar("select x from nowhere"));

            // The constructor with an explicit MyDBType.SQLCompact accepts a file of any
            // extension, and IsMSSQL reports false for it.
            var typed = new DinamicSQL("Data Source=" + Path.Combine(dir, "y.db"), MyDBType.SQLCompact);
            typed.ExecuteNonQuery("create table q (a int)");
            Assert.False(typed.IsMSSQL);
        }

        /// <summary>
        /// Subclass whose only change is setFactory, so it shows a caller plugging its own
        /// DbProviderFactory into DinamicSQLGeneric.
        /// </summary>
        class OwnProvider : DinamicSQLGeneric
        {
            public OwnProvider(string cs) : base(cs) { }
            protected override void setFactory() { dbFactory = SqlCeProviderFactory.Instance; }
        }

        [Fact]
        public void CallerProviderAndConnectionErrors()
        {
            var own = new OwnProvider("Data Source=" + sdf);
            own.ExecuteNonQuery("create table t (a int)");
            // ExecuteNonQuery returns the affected row count, which is 1 for one insert.
            Assert.Equal(1, own.ExecuteNonQuery("insert into t values (@par1)", 5));
            Assert.Equal(5L, Convert.ToInt64(own.executeScalar("select a from t")));

            // A failing createConnection is reported as itself, not as a NullReferenceException
            Exception e = Record.Exception(() => new DinamicSQLGeneric("not a connection string").testConnection());
            // IsType demands exactly ArgumentException, so a wrapped exception or a
            // NullReferenceException fails here.
            Assert.IsType<ArgumentException>(e);
        }

        [Fact]
        public void CompactMaintenanceAndUpgrade()
        {
            string cs = "Data Source=" + sdf;
            new DinamicSQL(cs).ExecuteNonQuery("create table t (a int)");
            // verify returns true for a healthy file, and both repair and repairExt must leave
            // such a file valid.
            Assert.True(DinamicSQL.verify(cs));
            DinamicSQL.repair(cs);
            DinamicSQL.repairExt(cs);
            Assert.True(DinamicSQL.verify(cs));

            // a damaged index: rows stay, the index entries are wrong
            var sql = new DinamicSQL(cs);
            sql.ExecuteNonQuery("create table d (a int, b int)");
            for (int i = 0; i < 20; i++)
                sql.ExecuteNonQuery("insert into d values (@par1, @par2)", i, 100 - i);
            sql.ExecuteNonQuery("create index di on d (a)");
            foreach (Action<string> mend in new Action<string>[] { DinamicSQL.repair, DinamicSQL.repairExt })
            {
                // Rewrites the stored definition of index di without rebuilding the index. The
                // case expression swaps whichever column the definition names, so each pass makes
                // a fresh mismatch whatever the previous repair left.
                sql.ExecuteNonQuery("pragma writable_schema = on; update sqlite_master set sql = 'CREATE INDEX di ON d (' || " +
                    "case when sql like '%(a)' then 'b' else 'a' end || ')' where name = 'di'");
                Assert.False(DinamicSQL.verify(cs));
                mend(cs);
                Assert.True(DinamicSQL.verify(cs));
                // All 20 rows must survive the repair. Column a runs from 0 to 19 and b from 100
                // down to 81, so both filters keep every row.
                Assert.Equal(20L, Convert.ToInt64(sql.executeScalar("select count(*) from d where a >= 0 and b > 0")));
            }

            string f = Path.Combine(dir, "h.sdf");
            // Writes a 64-byte file that holds only v at byte offset 16, in the machine's byte
            // order; this header value is all the following calls vary.
            Action<int> header = v => { var b = new byte[64]; BitConverter.GetBytes(v).CopyTo(b, 16); File.WriteAllBytes(f, b); };
            // With this header value UpgradeTo40IfNecessary returns without an exception.
            header(0x003D0900);
            DinamicSQL.UpgradeTo40IfNecessary("Data Source=" + f, f);
            header(0x00357B9D);
            // 3.5 goes to the engine's Upgrade, which the stand-in cannot do on a file that is not its own
            Assert.IsAssignableFrom<System.Data.Common.DbException>(Record.Exception(() => DinamicSQL.UpgradeTo40IfNecessary("Data Source=" + f, f)));
            // An unrecognised value raises ApplicationException, whose message starts with the
            // fixed SQLCE-version text.
            header(0x12345678);
            var ex = Assert.Throws<ApplicationException>(() => DinamicSQL.UpgradeTo40IfNecessary("Data Source=" + f, f));
            Assert.StartsWith("Не удалось определить версию БД SQLCE", ex.Message);
        }

        [Fact]
        public void DbUtilsOnCompact()
        {
            // DBUtils is static, so the factory, Filename and ConnectionString persist across
            // tests; Filename is cleared before ConnectionString is set.
            DBUtils.InitFactory(MyDBType.SQLCompact);
            DBUtils.Filename = null;
            DBUtils.ConnectionString = "Data Source=" + sdf;
            Assert.True(DBUtils.CheckConnection());
            DBUtils.execute("create table t (id integer primary key autoincrement, name text)");
            Assert.Equal(1, DBUtils.ExecuteNonQuery("insert into t (name) values (@par1)", new object[] { "а" }));
            Assert.Equal(1L, Convert.ToInt64(DBUtils.Identity));
            // execute also accepts @param1 naming, with the values passed as trailing arguments.
            DBUtils.execute("insert into t (name) values (@param1)", "б");
            Assert.Equal(2, DBUtils.ExecuteQuery("select * from t").Count);
            Assert.Equal("б", DBUtils.ExecuteQuery("select name from t where id = @par1", new object[] { 2 })[0]["NAME"]);
            Assert.Equal(2, DBUtils.getTable("select * from t").Rows.Count);
            // A failed getTable must not spoil the shared connection: the same good query succeeds
            // right after it.
            Assert.ThrowsAny<Exception>(() => DBUtils.getTable("select * from nowhere"));
            Assert.Equal(2, DBUtils.getTable("select * from t").Rows.Count);

            // A path under folders that do not exist makes CheckConnection return false and leave
            // a non-empty LastCheckConnError instead of throwing.
            DBUtils.ConnectionString = "Data Source=" + Path.Combine(dir, "no", "such", "x.sdf");
            Assert.False(DBUtils.CheckConnection());
            Assert.False(string.IsNullOrEmpty(DBUtils.LastCheckConnError));
        }

        [Fact]
        public void SqlUtilWorksAfterAFailedQuery()
        {
            // SQLUtil's factory is SqlClient's; the SQL CE stand-in's factory runs SQLUtil's own code here
            typeof(SQLUtil).GetField("factory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, SqlCeProviderFactory.Instance);
            // SQLUtil keeps a static factory and connection. The private factory is swapped by
            // reflection and the connection is dropped, so the later calls open the file database.
            SQLUtil.KillConnection();
            SQLUtil.ConnectionString = "Data Source=" + sdf;
            try
            {
                SQLUtil.ExecuteNonQuery("create table t (a int)");
                // Each failing call is followed by a working one, so ExecuteQuery,
                // ExecuteNonQuery, executeScalar and getTable are each shown to leave the
                // connection reusable.
                Assert.ThrowsAny<Exception>(() => SQLUtil.ExecuteQuery("select x from nowhere"));
                Assert.Equal(1, SQLUtil.ExecuteNonQuery("insert into t values (@par1)", new object[] { 5 }));
                Assert.ThrowsAny<Exception>(() => SQLUtil.ExecuteNonQuery("insert into nowhere values (1)"));
                Assert.ThrowsAny<Exception>(() => SQLUtil.executeScalar<object>("select x from nowhere"));
                Assert.Equal(5L, Convert.ToInt64(SQLUtil.executeScalar<object>("select a from t")));
                Assert.ThrowsAny<Exception>(() => SQLUtil.getTable("select x from nowhere"));
                // Reads the private static conn field to check that the last failure left it
                // Closed.
                var conn = (System.Data.Common.DbConnection)typeof(SQLUtil).GetField("conn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Assert.Equal(System.Data.ConnectionState.Closed, conn.State);
            }
            finally
            {
                // Restores SQLUtil's default factory and drops the connection, so later tests do
                // not inherit the swapped provider.
                SQLUtil.InitFactory();
                SQLUtil.KillConnection();
            }
        }

        [Fact]
        public void DataSourceFromConnectionString()
        {
            // DataSource is the value of the Data Source key. The key matches regardless of case
            // and of spaces around '=', and DataSource is null when the key is absent.
            Assert.Equal("srv\\SQL2008", new ConnHelper("Data Source=srv\\SQL2008;Initial Catalog=imns50;User ID=sa").DataSource);
            Assert.Equal("c:\\db\\x.sdf", new ConnHelper("data source = c:\\db\\x.sdf").DataSource);
            Assert.Null(new ConnHelper("Initial Catalog=a").DataSource);
            // getPureDbName returns the Data Source value alone, dropping the other keys and
            // keeping Unix-style paths as they are.
            Assert.Equal("c:\\db\\x.sdf", COHelper.getPureDbName("Persist Security Info=False;Data Source=c:\\db\\x.sdf"));
            Assert.Equal("/var/db/soed.sdf", COHelper.getPureDbName("data source=/var/db/soed.sdf"));
        }

        [Fact]
        public void SoedLetterGoesToMailTable()
        {
            var sql = new DinamicSQL("Data Source=" + sdf);
            // The table mirrors the columns that sendToMail fills; mail_id is generated.
            sql.ExecuteNonQuery("create table mail (mail_id integer primary key autoincrement, mail_from text, mail_fromname text, mail_to text, mail_received datetime, " +
                "mail_subject text, mail_filename text, mail_err_code int, mail_msg_id text, mail_orig_msg_id text, mail_content image, mail_snd_abn_id bigint, " +
                "mail_rcv_abn_id bigint, mail_size bigint, mail_unread bit)");
            // sendToMail returns 1 for the one inserted letter.
            Assert.Equal(1, SoedHelper.sendToMail(sql, "a@b", "Отправитель", "c@d", "Тема", true, "file.zip", "m1", "x1", new byte[] { 1, 2, 3 }, 3, 10, 20));
            var row = sql.ExecuteQuery("select * from mail")[0];
            Assert.Equal("Тема", row["MAIL_SUBJECT"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, row["MAIL_CONTENT"]);
            // No receive time is passed in, so the stored time comes from the current clock and is
            // allowed a five-minute window.
            Assert.True(Math.Abs((Convert.ToDateTime(row["MAIL_RECEIVED"]) - DateTime.Now).TotalMinutes) < 5);
        }
    }
}
