/*
 * Wraps provider-neutral ADO.NET access around a DbProviderFactory that setFactory chooses in the
 * constructor, so subclasses can switch providers. ExecuteQuery, both ExecuteNonQuery forms and
 * testConnection share one cached connection field: they create it on first use, open it, run the
 * command and close it again before returning, including on failure before rethrowing.
 * executeScalar<T> instead accepts an optional caller connection and transaction and opens its own
 * connection only when needed. By default it logs errors, stores them in LastError and returns
 * default(T). Rows come back as dictionaries keyed by upper-cased column names, and non-queries
 * record the session identity afterwards.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace CommonLib.SQL
{
    public class DinamicSQLGeneric
    {
        /// <summary>
        /// Builds a single image-typed SQL Server parameter. A null array becomes DBNull, so the
        /// column is written as NULL.
        /// </summary>
        public static List<DbParameter> getListImageNullParameters(string s, byte[] barr)
        {

            SqlParameter ps1 = new SqlParameter(s, System.Data.SqlDbType.Image);
            if (barr == null)
                ps1.Value = System.DBNull.Value;
            else
                ps1.Value = barr;

            return new List<System.Data.Common.DbParameter>() { ps1 };

        }
        /// <summary>
        /// Runs with a fresh connection, no transaction and no parameters, so errors follow the
        /// executeScalar&lt;T&gt; rules.
        /// </summary>
        public object executeScalar(string query)
        {
            return executeScalar<object>(null, null, query, new ArrayList());
        }
        /// <summary>
        /// Replaces a missing, closed or broken connection with a new open one and sets the flag
        /// telling the caller to close it. A connection in any other state is reused and left as it
        /// is.
        /// </summary>
        private void checkDBConnection(ref DbConnection conn, ref bool closeConnection)
        {
            if (conn == null || conn.State == System.Data.ConnectionState.Closed || conn.State == System.Data.ConnectionState.Broken)
            {
                conn = createConnection();
                conn.Open();
                closeConnection = true;
            }
        }
        /// <summary>
        /// For OLE DB, DateTime and byte[] values get explicit Date and Binary types, while other
        /// providers infer the type from the value. A null value becomes DBNull.
        /// </summary>
        public void addWithValue(DbCommand cmd, string paramName, object paramValue)
        {
            DbParameter par = dbFactory.CreateParameter();
            par.ParameterName = paramName;

            if (dbFactory is OleDbFactory)
            {
                if (paramValue is DateTime) ((OleDbParameter)(object)par).OleDbType = OleDbType.Date;
                else
                    if (paramValue is byte[]) ((OleDbParameter)(object)par).OleDbType = OleDbType.Binary;
            }

            par.Value = (paramValue == null ? System.DBNull.Value : paramValue);
            cmd.Parameters.Add(par);
        }
        /// <summary>
        /// The scalar result is cast directly to T, so T must match the type the provider returns.
        /// A failing cast is handled in the catch like any other error.
        /// </summary>
        public T executeScalar<T>(DbConnection conn, DbTransaction transaction, string query, ArrayList parameters)
        {
            // Cleared first so that LastError describes only this call.
            lastError = "";

            bool closeConnection = false;
            try
            {
                checkDBConnection(ref conn, ref closeConnection);
                DbCommand cmd = createCommand(query, conn);
                if (this.CommandTimeout > 0)
                    cmd.CommandTimeout = this.CommandTimeout; // в секундах
                if (transaction != null)
                {
                    cmd.Transaction = transaction;
                }
                // A single Dictionary argument supplies named parameters. Anything else is bound
                // by position, so two values become param1 and param2.
                if (parameters.Count == 1 && parameters[0] is Dictionary<string, object>)
                {
                    Dictionary<string, object> map = parameters[0] as Dictionary<string, object>;
                    foreach (string k in map.Keys)
                    {
                        addWithValue(cmd, k, map[k]);
                    }
                }
                else
                {
                    for (int j = 0; j < parameters.Count; j++)
                    {
                        addWithValue(cmd, "param" + (j + 1), parameters[j]);
                    }
                }
                DateTime dtNow = DateTime.Now;
                object res = cmd.ExecuteScalar();
                // Only a connection that this call opened is closed here. A connection passed in
                // by the caller stays open.
                if (closeConnection)
                {
                    try
                    {
                        conn.Close();
                    }
                    catch (Exception) { }
                }
                return (T)res;
            }
            catch (Exception e)
            {
                lastError = e.Message;
                RennefenLogger.warn("Ошибка исполнения запроса " + query + ": " + e.Message);
                if (closeConnection)
                {
                    try
                    {
                        conn.Close();
                    }
                    catch (Exception) { }
                }
                // With the flag off, the caller sees only default(T) plus the message in
                // LastError.
                if (raiseExceptionOnErrors)
                    throw new Exception("Ошибка исполнения запроса: " +
                        e.Message + "\r\nЗапрос: " + query);
                return default(T);
            }
        }
        public string getConnStr()
        {
            return ConnectionString;
        }
        private string connectionString;
        public void setConnectionString(string s)
        {
            this.ConnectionString = s;
        }
        /// <summary>
        /// Also closes and drops the cached connection, so the next query builds one from the new
        /// string. setConnectionString alone keeps an existing cached connection, which still
        /// carries its old string.
        /// </summary>
        public void setConnectionStringAndCloseConn(string s)
        {
            this.ConnectionString = s;
            if (conn != null)
            {
                if (conn.State != System.Data.ConnectionState.Closed) conn.Close();
                conn = null;
            }
        }
        /// <summary>
        /// Opens the cached connection, creating it if needed, just to prove the connection works.
        /// It closes the connection afterwards whenever one was created, and open failures
        /// propagate to the caller.
        /// </summary>
        public void testConnection()
        {
            try
            {

                if (conn == null)
                {
                    conn = createConnection();
                }
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();

            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
        protected string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
        protected DbProviderFactory dbFactory
        {
            get { return factory; }
            set { factory = value; }
        }
        public bool raiseExceptionOnErrors = false;
        /// <summary>
        /// Shared by the non-scalar query methods and InitialCatalog. It is created lazily and left
        /// closed between calls.
        /// </summary>
        DbConnection conn = null;
        private string lastError;
        /// <summary>
        /// Текст последней ошибки executeScalar, "" после удачного запроса
        /// </summary>
        public string LastError { get { return lastError; } }
        private DbProviderFactory factory;
        /// <summary>
        /// setFactory is a virtual call made from this constructor, so an override runs before the
        /// subclass constructor body. The override in DinamicSQL reads only ConnectionString, which
        /// is already set at that point.
        /// </summary>
        public DinamicSQLGeneric(string connStr)
        {
            ConnectionString = connStr;

            setFactory();
        }
        protected virtual void setFactory()
        {
            dbFactory = SqlClientFactory.Instance;
        }
        /// <summary>
        /// Compact and OLE DB factories report false.
        /// </summary>
        public bool IsMSSQL
        {
            get
            {
                return dbFactory is System.Data.SqlClient.SqlClientFactory;
            }
        }
        /// <summary>
        /// Creates the cached connection if needed but does not open it, so the name is whatever
        /// the unopened connection reports from its configuration.
        /// </summary>
        public string InitialCatalog
        {
            get
            {
                if (conn == null) conn = createConnection();
                return conn.Database;
            }
        }
        /// <summary>
        /// Each call returns a new, unopened connection that the caller owns.
        /// </summary>
        public DbConnection createConnection()
        {
            DbConnection conn = dbFactory.CreateConnection();
            conn.ConnectionString = ConnectionString;

            return conn;
        }
        public DbCommand createCommand(string query, DbConnection conn)
        {
            DbCommand com = dbFactory.CreateCommand();

            com.Connection = conn;
            com.CommandText = query;
            com.CommandType = CommandType.Text;
            if (CommandTimeout > 0)
                com.CommandTimeout=CommandTimeout;

            return com;
        }
        private void addParameters(DbCommand command, Object[] paramsChain)
        {
            for (int i = 0; i < paramsChain.Length; i++)
            {
                DbParameter param = dbFactory.CreateParameter();
                param.ParameterName = "@par" + (i + 1);
                if (dbFactory is OleDbFactory)
                {
                    if (paramsChain[i] is DateTime) ((OleDbParameter)(object)param).OleDbType = OleDbType.Date;
                    else
                        if (paramsChain[i] is byte[]) ((OleDbParameter)(object)param).OleDbType = OleDbType.Binary;
                }

                if (paramsChain[i] == null)
                    param.Value = DBNull.Value;
                else
                    param.Value = paramsChain[i];
                command.Parameters.Add(param);
            }

        }
        /// <summary>
        /// DBNull values are stored as null, so callers test map values against null rather than
        /// DBNull.
        /// </summary>
        public Dictionary<string, object> readRecordToHashMap(DbDataReader reader)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            for (int nFields = reader.FieldCount, i = 0; i < nFields; i++)
            {
                // Column names are upper-cased, so keys must be looked up in upper case; of two
                // columns with the same name the last one is kept.
                string key = reader.GetName(i).ToUpper();

                object returnValue = null;

                if (!reader.IsDBNull(i)) returnValue = reader.GetValue(i);

                map[key] = returnValue;
            }
            return map;
        }
        private int commandTimeout;
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }
        /// <summary>
        /// Adds the caller's prebuilt parameter objects as they are, runs the statement and returns
        /// the number of affected rows.
        /// </summary>
        public int ExecuteNonQueryWithParams(string query, List<DbParameter> lp)
        {
            int result = 0;
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                DbCommand com = createCommand(query, conn);

                if (lp != null && lp.Count > 0)
                {
                    foreach (DbParameter par1 in lp)
                    {
                        DbParameter par = par1;

                        com.Parameters.Add(par);
                    }

                }
                if (com.Parameters.Count > 0)
                {
                    DbParameter firstParam = com.Parameters[0];
                }

                result = com.ExecuteNonQuery();


                // @@IDENTITY is per session, so it must be read on this same connection before it
                // closes.
                com = createCommand("select @@identity", conn);
                using (DbDataReader rdr = com.ExecuteReader())
                {
                    rdr.Read();
                    Identity = rdr.GetValue(0);
                    rdr.Close();
                }
                if (conn.State == ConnectionState.Open) conn.Close();
                return result;
            }
            catch (Exception e)
            {
                if (conn != null) conn.Close();
                throw;
            }

        }
        public int ExecuteNonQuery(string query, params object[] paramsChain)
        {
            int result = 0;
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                DbCommand com = createCommand(query, conn);

                int commandTimeout = com.CommandTimeout;
                if (paramsChain != null)
                    addParameters(com, paramsChain);


                if (com.Parameters.Count > 0)
                {
                    DbParameter firstParam = com.Parameters[0];
                }

                result = com.ExecuteNonQuery();


                // Read on the same open connection, because @@IDENTITY belongs to the session that
                // ran the statement.
                com = createCommand("select @@identity", conn);
                using (DbDataReader rdr = com.ExecuteReader())
                {
                    rdr.Read();
                    Identity = rdr.GetValue(0);
                    rdr.Close();
                }
                if (conn.State == ConnectionState.Open) conn.Close();
                return result;
            }
            catch (Exception e)
            {
                if (conn != null) conn.Close();
                throw;
            }

        }
        public int ExecuteNonQuery(string query)
        {
            // The null literal binds as a null array, not as one NULL argument, so no parameters
            // are added.
            return ExecuteNonQuery(query, null);
        }

        public List<Dictionary<string, object>> ExecuteQuery(string query)
        {
            return ExecuteQuery(query, null);
        }
        /// <summary>
        /// After each non-query, holds the session's last identity value. It is DBNull when no
        /// identity has been generated.
        /// </summary>
        private object identity;
        public object Identity
        {
            get { return identity; }
            set { identity = value; }
        }
        /// <summary>
        /// Reads every row into a dictionary through readRecordToHashMap. An empty result gives an
        /// empty list.
        /// </summary>
        public List<Dictionary<string, object>> ExecuteQuery(string query, Object[] paramsChain)
        {

            List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }

                if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                DbCommand com = createCommand(query, conn);

                if (paramsChain != null)
                    addParameters(com, paramsChain);


                using (DbDataReader rdr = com.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        lst.Add(readRecordToHashMap(rdr));
                    }
                    rdr.Close();
                }

                if (conn.State == ConnectionState.Open) conn.Close();
                return lst;
            }
            catch (Exception e)
            {
                if (conn != null) conn.Close();
                throw;
            }
        }
        public int getServerVersion()
        {
            // Integer division by 0x01000000 keeps only the highest byte, which LoginsKeeper
            // compares with 8. The value is read back as VERR because the keys are upper-cased.
            List<Dictionary<string, object>> lst = ExecuteQuery("select (@@microsoftversion / 0x01000000) as verr");
            int a = (int)lst[0]["VERR"];
            return a;
        }
        /// <summary>
        /// Builds a CONVERT expression with style 120, zero-padding month through second. For
        /// example, month 3, day 5 at 9:07:03 are written as 03, 05 and 09:07:03. Milliseconds are
        /// dropped, and the year is written as is.
        /// </summary>
        public static string getDateStringForSql(DateTime dt)
        {
            string ms = string.Format("convert(datetime, '{0}-{1}-{2} {3}:{4}:{5}', 120)",
                        dt.Year, dt.Month.ToString().PadLeft(2, '0'), dt.Day.ToString().PadLeft(2, '0'),
                        dt.Hour.ToString().PadLeft(2, '0'), dt.Minute.ToString().PadLeft(2, '0'),
                        dt.Second.ToString().PadLeft(2, '0'));
            return ms;
        }
        /// <summary>
        /// Returns the named column of each row as text, upper-casing field to match the keys. That
        /// column must be non-NULL in every row, because ToString is called on each value.
        /// </summary>
        public List<string> executeSelectToList(string field, string sql)
        {
            List<Dictionary<string, object>> lst = ExecuteQuery(sql);
            List<string> rr = new List<string>();
            if (lst.Count == 0) return rr;
            foreach (Dictionary<string, object> map in lst)
            {
                rr.Add(map[field.ToUpper()].ToString());
            }
            return rr;
        }

        /// <summary>
        /// Returns the cached connection. It is null until a query, testConnection or
        /// InitialCatalog creates it, and it is normally closed between calls.
        /// </summary>
        public System.Data.Common.DbConnection getConnection()
        {
            return conn;
        }
    }
}
