// Заглушка (stand-in) движка SQL Server Compact (System.Data.SqlServerCe), которого нет вне Windows.
// Только то, что вызывает CommonLib: SqlCeProviderFactory.Instance, SqlCeEngine (Repair, Verify,
// Upgrade, Dispose), RepairOption, VerifyOption. SQL уходит в Mono.Data.Sqlite (из mono-complete);
// диалект SQL CE, который встречается в библиотеке, переводится: @@identity -> last_insert_rowid()
// (последняя вставка на этом соединении), GETDATE() -> текущие дата и время.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum RepairOption { RecoverAllOrFail, RecoverAllPossibleRows }

    public enum VerifyOption { Enhanced }

    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() { return new SqliteConnection(); }
        public override DbCommand CreateCommand() { return new SqlCeCommand(); }
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new SqlCeDataAdapter(); }
    }

    /// <summary>
    /// Команда SQL CE поверх SqliteCommand (тот запечатан); переводит текст запроса.
    /// </summary>
    public sealed class SqlCeCommand : DbCommand
    {
        readonly SqliteCommand inner = new SqliteCommand();

        static string translate(string sql)
        {
            if (sql == null) return null;
            sql = Regex.Replace(sql, @"@@identity", "last_insert_rowid()", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
        }

        public override string CommandText { get { return inner.CommandText; } set { inner.CommandText = translate(value); } }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get { return inner.DesignTimeVisible; } set { inner.DesignTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbConnection DbConnection { get { return inner.Connection; } set { inner.Connection = (SqliteConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (SqliteTransaction)value; } }

        public override void Cancel() { inner.Cancel(); }
        public override int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return inner.ExecuteScalar(); }
        public override void Prepare() { inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return inner.ExecuteReader(behavior); }
    }

    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
    }

    /// <summary>
    /// Обслуживание файла базы: проверка целостности и пересборка.
    /// </summary>
    public sealed class SqlCeEngine : IDisposable
    {
        readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        object run(string conn, string sql)
        {
            using (SqliteConnection c = new SqliteConnection(conn))
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
            {
                c.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Пересобирает файл: индексы заново (REINDEX), затем VACUUM. RecoverAllOrFail отказывает,
        /// если и пересобранная база не цела.
        /// </summary>
        public void Repair(string connectionString, RepairOption option)
        {
            string conn = connectionString ?? this.connectionString;
            run(conn, "REINDEX");
            run(conn, "VACUUM");
            if (option == RepairOption.RecoverAllOrFail && !"ok".Equals(run(conn, "PRAGMA integrity_check")))
                throw new SqliteException("База повреждена: " + conn);
        }

        public bool Verify(VerifyOption option)
        {
            return "ok".Equals(run(connectionString, "PRAGMA integrity_check"));
        }

        /// <summary>
        /// У SQLite один формат файла: переводить нечего, файл лишь открывается и пересобирается.
        /// </summary>
        public void Upgrade()
        {
            run(connectionString, "VACUUM");
        }

        /// <summary>
        /// Каждый вызов открывает и закрывает свое подключение: освобождать нечего.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
