/*
 * Static data-access helper that runs SQL through a DbProviderFactory chosen by InitFactory, which
 * has to run before any other method because commands, connections and parameters are all created
 * from that factory. There are two calling styles. execute and executeScalar take an optional
 * caller connection and transaction, open a temporary connection when none is usable, and on
 * failure record lastError and return 0 or default(T) unless raiseExceptionOnErrors is set.
 * ExecuteQuery, ExecuteNonQuery and getTable instead share one static connection built from
 * ConnectionString, open and close it on every call, and log and rethrow errors. Positional
 * parameters are named param1, param2… in the first style and @par1, @par2… in the second.
 */
using CommonLib.SQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace CommonLib.util
{
    public class DBUtils
    {
        /// <summary>
        /// Applied only by execute and executeScalar, and only when positive; zero or a negative
        /// value leaves the provider's default timeout in place.
        /// </summary>
        public static int CommandTimeout = 0;

        /// <summary>
        /// When true, execute and executeScalar wrap a failure in a new exception whose message
        /// also carries the query text; when false they log it and return 0 or default(T).
        /// </summary>
        public static bool raiseExceptionOnErrors = false;
        /// <summary>
        /// Set to empty at the start of each execute or executeScalar call, so after a call it
        /// holds either nothing or that call's own error message.
        /// </summary>
        public static string lastError;

        public static Dictionary<string, string> mapActions;

        private static string connectionString;

        public static int execute(string query, params object[] parameters)
        {
            return execute(null, null, query, parameters);
        }

        /// <summary>
        /// Runs a non-query and returns the provider's affected-row count. It uses the given
        /// connection and transaction when the connection is usable, and otherwise opens and closes
        /// its own connection. A query starting with "exec " runs as a stored procedure named by
        /// the rest of the text. Returns 0 on failure unless raiseExceptionOnErrors is set.
        /// </summary>
        public static int execute(DbConnection conn, DbTransaction transaction, string query, params object[] parameters)
        {
            lastError = "";
            bool isTemporaryConnArtific = false;
            try
            {
                // A caller's open connection is used as it is and left open. A null, closed or
                // broken one is replaced by a freshly opened connection, and the flag records that
                // this method must close it. Only the local reference changes; the shared static
                // connection is not touched.
                checkDBConnection(ref conn, ref isTemporaryConnArtific);

                bool isProc = false;
                // The prefix is matched case-sensitively and with exactly one space, e.g. "exec
                // dbo.Load" becomes procedure "dbo.Load", while "EXEC dbo.Load" stays plain text.
                if (query.StartsWith("exec "))
                {
                    query = query.Substring(5);
                    isProc = true;
                }

                DbCommand command = createCommand(query, conn);
                if (CommandTimeout > 0) command.CommandTimeout = CommandTimeout;
                command.CommandType = isProc ? CommandType.StoredProcedure : CommandType.Text;

                if (transaction != null) command.Transaction = transaction;

                // A single Dictionary argument supplies named parameters taken from its keys.
                // Anything else is bound by position, so execute(q, 5, "x") binds param1 = 5 and
                // param2 = "x"; the SQL text must use those names.
                if (parameters.Length == 1 && parameters[0] is Dictionary<string, object>)
                {
                    Dictionary<string, object> dic = parameters[0] as Dictionary<string, object>;
                    foreach (string key in dic.Keys)
                    {
                        addWithValue(command, key, dic[key]);
                    }
                }
                else
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        addWithValue(command, "param" + (i + 1), parameters[i]);
                    }
                }

                // The elapsed time is measured around the execution only, so connection opening is
                // not counted toward the slow-query warning.
                DateTime time1 = DateTime.Now;
                int result = command.ExecuteNonQuery();
                logWarningIfLongQuery(time1, query);

                // Only a connection opened by this call is closed; a caller's connection stays
                // open for its transaction or later commands.
                if (isTemporaryConnArtific)
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }

                return result;
            }
            catch (Exception ex)
            {
                // The temporary connection is closed on failure too, so an error never leaves a
                // connection opened by this method hanging open.
                lastError = ex.Message;
                if (isTemporaryConnArtific)
                {
                    try { conn.Close(); } catch (Exception ex1) { }
                }
                RennefenLogger.warn("Ошибка исполнения запроса " + query + ": " + ex.Message);
                if (raiseExceptionOnErrors) throw new Exception("Ошибка исполнения запроса: " + ex.Message + "\r\nЗапрос: " + query);

                return 0;
            }
        }

        /// <summary>
        /// Logs a warning when more than one second has passed since time1, e.g. a start at
        /// 10:00:00.000 checked at 10:00:01.250 gives 1250 ms and logs it, while 1000 ms exactly
        /// does not.
        /// </summary>
        public static void logWarningIfLongQuery(DateTime time1, string query)
        {
            TimeSpan span = new TimeSpan(DateTime.Now.Subtract(time1).Ticks);
            if (span.TotalMilliseconds > 1000) RennefenLogger.warn("Долгое исполнение запроса (" + span.TotalMilliseconds + "мс) - " + query);
        }

        /// <summary>
        /// Adds one parameter built by the current factory. A null value is stored as DBNull.Value
        /// so that the provider sends SQL NULL instead of rejecting the parameter.
        /// </summary>
        public static void addWithValue(DbCommand cmd, string paramName, object paramValue)
        {
            DbParameter par = dbFactory.CreateParameter();
            par.ParameterName = paramName;

            // OLE DB types are set explicitly for dates and byte arrays; this branch applies only
            // when the factory is an OleDbFactory.
            if (dbFactory is OleDbFactory)
            {
                if (paramValue is DateTime) ((OleDbParameter)par).OleDbType = OleDbType.Date;
                else if (paramValue is byte[]) ((OleDbParameter)par).OleDbType = OleDbType.Binary;
            }

            par.Value = paramValue == null ? DBNull.Value : paramValue;

            cmd.Parameters.Add(par);
        }

        /// <summary>
        /// Builds and opens a connection when the given one is missing, closed or broken, and sets
        /// closeConnection so the caller knows to close it afterwards.
        /// </summary>
        private static void checkDBConnection(ref DbConnection conn, ref bool closeConnection)
        {
            if (conn == null || conn.State == ConnectionState.Closed || conn.State == ConnectionState.Broken)
            {
                conn = createConnection();
                conn.Open();
                closeConnection = true;
            }
        }

        public static string Filename { get; set; }
        public static string LastCheckConnError { get; set; }
        public static string LastMSG { get; set; }

        /// <summary>
        /// Probes ConnectionString by opening and closing a connection. It stores that connection
        /// in the shared static field, replacing whatever was there. On failure it keeps the full
        /// exception text and the short message, and returns false instead of throwing.
        /// </summary>
        public static bool CheckConnection()
        {
            LastCheckConnError = "";
            try
            {
                conn = createConnection();
                conn.Open();

                if (conn.State == ConnectionState.Open) conn.Close();

                return true;
            }
            catch (Exception ex)
            {
                LastCheckConnError = ex.ToString();
                LastMSG = ex.Message;
                RennefenLogger.error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Only drops the shared reference; the next method that needs the shared connection builds
        /// a new one from the current ConnectionString.
        /// </summary>
        public static void KillConnection()
        {
            conn = null;
        }

        /// <summary>
        /// Setting a new value discards the shared connection first, so later shared-connection
        /// calls use the new string instead of one built from the old value.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return connS;
            }
            set
            {
                KillConnection();
                connS = value;
            }
        }

        /// <summary>
        /// Shared by CheckConnection, createCommand(query), ExecuteQuery, ExecuteNonQuery, getTable
        /// and getDataSource, and created lazily by whichever of them first finds it null.
        /// </summary>
        static DbConnection conn = null;
        private static string connS;

        /// <summary>
        /// Null until InitFactory runs. Every command, connection, parameter and adapter is built
        /// from it, so calling any helper before InitFactory fails.
        /// </summary>
        private static DbProviderFactory dbFactory { get; set; }

        /// <summary>
        /// SQL and SQLCompact select their matching factories, and any other value falls back to
        /// the SQL client factory.
        /// </summary>
        public static void InitFactory(MyDBType _type)
        {
            switch (_type)
            {
                case MyDBType.SQL:
                    dbFactory = SqlClientFactory.Instance;
                    break;
                case MyDBType.SQLCompact:
                    dbFactory = SqlCeProviderFactory.Instance;
                    break;
                default: dbFactory = SqlClientFactory.Instance;
                    break;
            }
        }

        /// <summary>
        /// The returned connection is not opened; callers open it and own its closing.
        /// </summary>
        public static DbConnection createConnection()
        {
            DbConnection c = dbFactory.CreateConnection();
            c.ConnectionString = ConnectionString;

            return c;
        }

        /// <summary>
        /// Returns null until some call has created the shared connection.
        /// </summary>
        public static string getDataSource()
        {
            if (conn == null) return null;
            return conn.DataSource;
        }

        public static DbCommand createCommand(string query, DbConnection conn)
        {
            DbCommand command = dbFactory.CreateCommand();
            // transaction must be included in the connection!
            command.Connection = conn;
            command.CommandText = query;
            command.CommandType = CommandType.Text;

            return command; 
        }

        /// <summary>
        /// Uses the shared connection, creating it when missing but not opening it, so the caller
        /// must open it before executing.
        /// </summary>
        public static DbCommand createCommand(string query)
        {
            if (conn == null)
            {
                conn = createConnection();
            }

            return createCommand(query, conn);
        }

        public static string getFactory()
        {
            return dbFactory.ToString();
        }

        /// <summary>
        /// Turns the current reader row into a dictionary keyed by upper-cased column names, with
        /// DBNull turned into null. Duplicate names after upper-casing collapse, e.g. columns "Id"
        /// and "ID" leave one key "ID" holding the second column's value.
        /// </summary>
        public static Dictionary<string, object> readRecordToHashMap(DbDataReader reader)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            int cnt = reader.FieldCount;
            for (int i = 0; i < cnt; i++)
            {
                string key = reader.GetName(i).ToUpper();
                object value = null;
                if (!reader.IsDBNull(i)) value = reader.GetValue(i);
                dic[key] = value;
            }

            return dic;
        }

        public static List<Dictionary<string, object>> ExecuteQuery(string query)
        {
            return ExecuteQuery(query, null);
        }

        /// <summary>
        /// Reads every row into a list of dictionaries through the shared connection. It opens the
        /// connection before the query and closes it afterwards. An empty result gives an empty
        /// list; on failure it logs, closes the connection and rethrows.
        /// </summary>
        public static List<Dictionary<string, object>> ExecuteQuery(string query, object[] paramsChain)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }

                // Upgrade the named database file to the 4.0 format if necessary
                if (!string.IsNullOrEmpty(Filename)) DinamicSQL.UpgradeTo40IfNecessary(ConnectionString, Filename);

                // Opened unconditionally, so the shared connection is expected to be closed here,
                // as the other shared-connection methods leave it.
                conn.Open();
                DbCommand command = createCommand(query, conn);

                // Parameters here are named @par1, @par2…, not param1… as in execute, so the SQL
                // text must match this naming.
                if (paramsChain != null) addParameters(command, paramsChain);

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(readRecordToHashMap(reader));
                    }

                    reader.Close();
                }

                if (conn.State == ConnectionState.Open) conn.Close();

                return result;
            }
            catch (Exception ex)
            {
                RennefenLogger.error(ex.ToString());
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
                throw;
            }            
        }

        private static void addParameters(DbCommand command, object[] paramsChain)
        {
            for (int i = 0; i < paramsChain.Length; i++)
            {
                DbParameter par = dbFactory.CreateParameter();
                par.ParameterName = "@par" + (i + 1);

                if (dbFactory is OleDbFactory)
                {
                    if (paramsChain[i] is DateTime) ((OleDbParameter)par).OleDbType = OleDbType.Date;
                    else if (paramsChain[i] is byte[]) ((OleDbParameter)par).OleDbType = OleDbType.Binary;
                }

                par.Value = paramsChain[i] == null ? DBNull.Value : paramsChain[i];

                command.Parameters.Add(par);                
            }
        }

        public static T executeScalar<T>(string query, ArrayList parameters)
        {
            return executeScalar<T>(null, null, query, parameters);
        }

        public static T executeScalar<T>(string query, params object[] parameters)
        {
            return executeScalar<T>(null, null, query, parameters);
        }

        /// <summary>
        /// Same flow as the object[] overload, except that an "exec " prefix is not recognised, so
        /// the command always runs as plain text.
        /// </summary>
        public static T executeScalar<T>(DbConnection conn, DbTransaction transaction, string query,
            ArrayList parameters)
        {
            lastError = "";
            bool isTemporaryConnArtific = false;
            try
            {
                checkDBConnection(ref conn, ref isTemporaryConnArtific);

                DbCommand command = createCommand(query, conn);
                if (CommandTimeout > 0) command.CommandTimeout = CommandTimeout;

                if (transaction != null) command.Transaction = transaction;

                if (parameters.Count == 1 && parameters[0] is Dictionary<string, object>)
                {
                    Dictionary<string, object> dic = parameters[0] as Dictionary<string, object>;
                    foreach (string key in dic.Keys)
                    {
                        addWithValue(command, key, dic[key]);
                    }
                }
                else
                {
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        addWithValue(command, "param" + (i + 1), parameters[i]);
                    }
                }

                DateTime time1 = DateTime.Now;
                object result = command.ExecuteScalar();
                logWarningIfLongQuery(time1, query);

                if (isTemporaryConnArtific)
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }

                // The cast unboxes the provider's value, so T must match its exact type. For
                // example, an int count read as executeScalar<long> fails the cast, and so does a
                // null or DBNull result for a value type. Such failures land in the catch block
                // and yield default(T) unless raiseExceptionOnErrors is set.
                return (T)result;

            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                RennefenLogger.warn("Ошибка исполнения запроса " + query + ": " + ex.Message);
                if (isTemporaryConnArtific)
                {
                    try { conn.Close(); } catch (Exception ex1) { }
                }
                if (raiseExceptionOnErrors) throw new Exception("Ошибка исполнения запроса: " + ex.Message + "\r\nЗапрос: " + query);

                return default(T);
            }
        }

        /// <summary>
        /// Runs a query and returns the first column of its first row cast to T. Connection, "exec
        /// " prefix, parameter and error handling follow execute.
        /// </summary>
        public static T executeScalar<T>(DbConnection conn, DbTransaction transaction, string query, params object[] parameters)
        {
            lastError = "";
            bool isTemporaryConnArtific = false;
            try
            {
                checkDBConnection(ref conn, ref isTemporaryConnArtific);

                bool isProc = false;
                if (query.StartsWith("exec "))
                {
                    query = query.Substring(5);
                    isProc = true;
                }

                DbCommand command = createCommand(query, conn);
                if (CommandTimeout > 0) command.CommandTimeout = CommandTimeout;
                command.CommandType = isProc ? CommandType.StoredProcedure : CommandType.Text;

                if (transaction != null) command.Transaction = transaction;

                if (parameters.Length == 1 && parameters[0] is Dictionary<string, object>)
                {
                    Dictionary<string, object> dic = parameters[0] as Dictionary<string, object>;
                    foreach (string key in dic.Keys)
                    {
                        addWithValue(command, key, dic[key]);
                    }
                }
                else
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        addWithValue(command, "param" + (i + 1), parameters[i]);
                    }
                }

                DateTime time1 = DateTime.Now;
                object result = command.ExecuteScalar();
                logWarningIfLongQuery(time1, query);

                if (isTemporaryConnArtific)
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }


                return (T)result;

            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                if (isTemporaryConnArtific)
                {
                    try { conn.Close(); } catch (Exception ex1) { }
                }
                RennefenLogger.warn("Ошибка исполнения запроса " + query + ": " + ex.Message);
                if (raiseExceptionOnErrors) throw new Exception("Ошибка исполнения запроса: " + ex.Message + "\r\nЗапрос: " + query);

                return default(T);
            }
        }

        public static int ExecuteNonQuery(string query)
        {
            return ExecuteNonQuery(query, null);
        }

        /// <summary>
        /// Runs a non-query on the shared connection and then stores the last generated identity in
        /// Identity. Returns the affected-row count. Errors are logged and rethrown after the
        /// connection is closed.
        /// </summary>
        public static int ExecuteNonQuery(string query, object[] paramsChain)
        {
            int result = 0;

            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }

                if (conn.State != ConnectionState.Open) conn.Open();

                DbCommand command = createCommand(query, conn);

                if (paramsChain != null) addParameters(command, paramsChain);

                result = command.ExecuteNonQuery();

                // Runs on the same still-open connection as the statement, because @@identity
                // reports the last identity inserted in that session.
                command = createCommand("select @@identity", conn);
                using (DbDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    Identity = reader.GetValue(0);
                    reader.Close();
                }

                if (conn.State == ConnectionState.Open) conn.Close();

                return result;
            }
            catch (Exception ex)
            {
                RennefenLogger.error(ex.ToString());
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
                throw;
            }            
        }

        /// <summary>
        /// Holds the value read by the last successful ExecuteNonQuery, which can be DBNull when no
        /// identity was generated.
        /// </summary>
        public static object Identity { get; set; }

        /// <summary>
        /// Fills a DataTable from the query through the shared connection. It takes no parameters,
        /// and the finally block closes the connection whether or not the fill succeeds.
        /// </summary>
        public static DataTable getTable(string query)
        {
            if (conn == null)
            {
                conn = createConnection();
            }

            if (conn.State != ConnectionState.Open) conn.Open();

            try
            {
                using (DbCommand cmd = createCommand(query, conn))
                using (DbDataAdapter adapter = dbFactory.CreateDataAdapter())
                {
                    adapter.SelectCommand = cmd;
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
            finally
            {
                if (conn.State == ConnectionState.Open) conn.Close();
            }
        }
    }
}
