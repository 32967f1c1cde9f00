/*
 * Static database access built on a DbProviderFactory and one shared static connection.
 * InitFactory must run before anything creates connections, commands or parameters, and
 * ConnectionString must be set before a connection is opened. The Execute methods and getTable
 * create the shared connection if needed, open it, run the command and close it again, so the
 * connection object is reused but not left open between calls. All state is static and shared by
 * every caller, and parameters given as an object array are bound by position to @par1, @par2 and
 * onward.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

namespace CommonLib.util
{
    public class SQLUtil
    {

        /// <summary>
        /// Created on first use; KillConnection drops it, so the next call builds a new one with
        /// the current ConnectionString.
        /// </summary>
        private static DbConnection conn = null;
        static string connectionString;

        public static bool CheckConnection()
        {

            try
            {
                // Replaces the shared connection with a fresh one. Any exception, including the
                // one thrown while the factory is still null, yields false.
                conn = createConnection();
                if (conn.State != ConnectionState.Open) conn.Open();
                // A successful check leaves the connection closed.
                if (conn.State == ConnectionState.Open) conn.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void KillConnection()
        {
            conn = null;
        }



        public static string ConnectionString { get => connectionString; set => connectionString = value; }
        /// <summary>
        /// Private wrapper over the factory field declared further down.
        /// </summary>
        private static DbProviderFactory dbFactory { get => factory; set => factory = value; }

        public static void InitFactory()
        {
            // Until this runs dbFactory is null, and every create call throws.
            dbFactory = System.Data.SqlClient.SqlClientFactory.Instance;
        }

        public static DbConnection createConnection()
        {
            DbConnection conn = dbFactory.CreateConnection();
            conn.ConnectionString = ConnectionString;
            return conn;
        }

        public static void addWithValue(DbCommand cmd, string paramName, object paramValue)
        {
            DbParameter param = dbFactory.CreateParameter();
            param.ParameterName = paramName;
            // OleDb parameters get explicit Date and Binary types for DateTime and byte[] values;
            // in every other case the provider infers the type from Value.
            if (dbFactory is System.Data.OleDb.OleDbFactory)
            {
                if (paramValue is DateTime)
                    ((System.Data.OleDb.OleDbParameter)param).OleDbType = System.Data.OleDb.OleDbType.Date;
                else if (paramValue is byte[])
                    ((System.Data.OleDb.OleDbParameter)param).OleDbType = System.Data.OleDb.OleDbType.Binary;
            }
            // A null Value would leave the parameter unset instead of sending SQL NULL, so null
            // becomes DBNull.Value.
            param.Value = paramValue == null ? DBNull.Value : paramValue;
            cmd.Parameters.Add(param);
        }


        public static DbCommand createCommand(string query, DbConnection conn)
        {
            DbCommand command = dbFactory.CreateCommand();
            command.Connection = conn;
            command.CommandText = query;
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }


        /// <summary>
        /// Uses the shared connection without opening it; the caller must open it before executing.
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

        static DbProviderFactory factory;

        public static Dictionary<string, object> readRecordToHashMap(DbDataReader reader)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();

            int fNum = reader.FieldCount;
            for (int i = 0; i < fNum; i++)
            {
                // Column names are upper-cased, so a column named id becomes the key ID. Two
                // columns whose names differ only by case, or repeat exactly, make Add throw.
                string fieldName = reader.GetName(i).ToUpper();
                object val = null;
                // Database NULL becomes a C# null in the map.
                if (!reader.IsDBNull(i))
                    val = reader.GetValue(i);

                map.Add(fieldName, val);
            }

            return map;
        }

        public static List<Dictionary<string, object>> ExecuteQuery(string query)
        {
            return ExecuteQuery(query, null);
        }

        public static List<Dictionary<string, object>> ExecuteQuery(string query, object[] paramsChain)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }
                // Opened here and closed again below, whether the query succeeds or fails.
                if (conn.State != ConnectionState.Open) conn.Open();


                DbCommand command = createCommand(query, conn);
                if (paramsChain != null) addParameters(command, paramsChain);

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // One dictionary per row, in reader order; a query with no rows gives an
                        // empty list.
                        list.Add(readRecordToHashMap(reader));
                    }
                    reader.Close();
                }

                if (conn.State == ConnectionState.Open) conn.Close();
                return list;
            }
            catch (Exception ex)
            {
                // Logs, closes the connection, then rethrows the original exception.
                RennefenLogger.error(ex.ToString());
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
                throw;
            }
        }

        public static T executeScalar<T>(string query)
        {
            return executeScalar<T>(query, null);
        }
        public static T executeScalar<T>(string query, object[] paramsChain)
        {
            object obj = null;
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }
                if (conn.State != ConnectionState.Open) conn.Open();


                DbCommand command = createCommand(query, conn);
                if (paramsChain != null) addParameters(command, paramsChain);
                obj = command.ExecuteScalar();                

                if (conn.State == ConnectionState.Open) conn.Close();
                // This is an unboxing cast, so T must be the exact returned type: count(*) on SQL
                // Server returns int, so executeScalar<int> works while executeScalar<long>
                // throws. No row returns null and a NULL value returns DBNull, and neither casts
                // to a value type.
                return (T)obj;
            }
            catch (Exception ex)
            {
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
                // The original exception becomes a plain Exception carrying its type name and
                // message; the inner exception and stack trace are not attached.
                throw new Exception(ex.GetType().ToString() + "\n" + ex.Message);
            }
        }

        private static void addParameters(DbCommand command, object[] paramsChain)
        {
            for (int i = 0; i < paramsChain.Length; i++)
            {
                DbParameter param = dbFactory.CreateParameter();
                // Positional naming: for an array {a, b}, a binds to @par1 and b binds to @par2.
                param.ParameterName = "@par" + (i + 1);
                if (dbFactory is System.Data.OleDb.OleDbFactory)
                {
                    if (paramsChain[i] is DateTime)
                        ((System.Data.OleDb.OleDbParameter)param).OleDbType = System.Data.OleDb.OleDbType.Date;
                    else if (paramsChain[i] is byte[])
                        ((System.Data.OleDb.OleDbParameter)param).OleDbType = System.Data.OleDb.OleDbType.Binary;
                }
                param.Value = paramsChain[i] == null ? DBNull.Value : paramsChain[i];
                command.Parameters.Add(param);
            }
        }

        public static int ExecuteNonQuery(string query)
        {
            return ExecuteNonQuery(query, null);
        }
        public static int ExecuteNonQuery(string query, object[] paramsChain)
        {
            int ret = 0;
            try
            {
                if (conn == null)
                {
                    conn = createConnection();
                }
                if (conn.State != ConnectionState.Open) conn.Open();

                DbCommand command = createCommand(query, conn);
                if (paramsChain != null) addParameters(command, paramsChain);
                ret = command.ExecuteNonQuery();

                // Runs on the same still-open connection, because @@identity is per session; it
                // must come before the Close below.
                command = createCommand("select @@identity", conn);

                using (DbDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    // Identity holds DBNull.Value when the statement generated no identity value.
                    Identity = reader.GetValue(0);
                    reader.Close();
                }

                if (conn.State == ConnectionState.Open) conn.Close();
                // Returns the affected-row count of the first statement, not of the identity
                // query.
                return ret;
            }
            catch (Exception)
            {
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
                throw;
            }
        }

        static object ident;
        public static object Identity { get => ident; set => ident = value; }

        /// <summary>
        /// Takes no parameters; the finally block closes the connection whether Fill succeeds or
        /// throws.
        /// </summary>
        public static DataTable getTable(string query)
        {
            if (conn == null)
            {
                conn = createConnection();
            }
            if (conn.State != ConnectionState.Open) conn.Open();

            using (DbCommand command = createCommand(query, conn))
            {                
                using (var da = dbFactory.CreateDataAdapter())
                {
                    da.SelectCommand = command;

                    using (DataTable dataTable = new DataTable())
                    {
                        try
                        {
                            da.Fill(dataTable);
                        }
                        finally
                        {
                            if (conn.State == ConnectionState.Open) conn.Close();
                        }
                        return dataTable;

                    }
                }
            }
        }

    }
}
