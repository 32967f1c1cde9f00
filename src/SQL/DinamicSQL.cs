/*
 * Specialises the generic query helper for SQL Server and SQL Server Compact by choosing the
 * provider factory from the connection string or from an explicit database type. It also adds
 * static maintenance helpers for Compact database files: repair, verification and an in-place
 * upgrade. The upgrade reads a four-byte value from the file header and upgrades only when the
 * lookup table maps that value to the 3.5 format.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using CommonLib.util;
using System.IO;

namespace CommonLib.SQL
{
    public class DinamicSQL:DinamicSQLGeneric
    {

        public DinamicSQL(string connStr)
            : base(connStr)
        {           
        }
        /// <summary>
        /// The base constructor calls this method. A connection string containing ".sdf" selects
        /// the Compact provider, and anything else selects the SQL Server client.
        /// </summary>
        protected override void setFactory()
        {
            if (ConnectionString.ToLower().Contains(".sdf"))
                dbFactory = SqlCeProviderFactory.Instance;
            else
                dbFactory = SqlClientFactory.Instance;
        }

        /// <summary>
        /// The chained constructor has already run setFactory, so this replaces that guess with the
        /// caller's explicit type.
        /// </summary>
        public DinamicSQL(string connStr, MyDBType myDBtype)
            : this(connStr)
        {
            if (myDBtype == MyDBType.SQLCompact)
                dbFactory = SqlCeProviderFactory.Instance;
            else
                dbFactory = SqlClientFactory.Instance;
        }

        /// <summary>
        /// This repair fails outright if any row cannot be recovered, whereas repairExt keeps every
        /// row it can.
        /// </summary>
        public static void repair(string conn)
        {
            using (SqlCeEngine engine = new SqlCeEngine(conn))
            {
                engine.Repair(conn, RepairOption.RecoverAllOrFail);
            }
        }
        public static void repairExt(string conn)
        {
            using (SqlCeEngine engine = new SqlCeEngine(conn))
            {
                engine.Repair(conn, RepairOption.RecoverAllPossibleRows);
            }
        }
        /// <summary>
        /// Runs the enhanced verification and returns whether it passed.
        /// </summary>
        public static bool verify(string conn)
        {
            using (SqlCeEngine engine = new SqlCeEngine(conn))
            {
                return engine.Verify(VerifyOption.Enhanced);
            }
        }
        /// <summary>
        /// Конвертирует версию SQLCE в v4.0
        /// </summary>
        /// <param name="DbName">текущая версия в sqlconn НЕВЕРНА, поэтому для "разведки" используется ФАЙЛ</param>
        public static void UpgradeTo40IfNecessary(string sqlconn, string DbName)
        {
            // The format is taken from the file at DbName, not from sqlconn. Recognised formats
            // other than 3.5 are left unchanged, and an unrecognised file throws inside
            // DetermineVersion.
            SQLCEVersion ver = DetermineVersion(DbName);
            if (ver == SQLCEVersion.SQLCE35)
            {
                // конвертируем ее в 4.0
                using (SqlCeEngine ceEngine = new SqlCeEngine(sqlconn))
                {
                    // идем вперед во времени (35 -> 40)
                    ceEngine.Upgrade();
                }
            }
        }

        private enum SQLCEVersion
        {
            SQLCE20, SQLCE30, SQLCE35, SQLCE40
        }

        /// <summary>
        /// Reads the 32-bit little-endian integer at byte offset 16 and looks it up in the table of
        /// four known header values.
        /// </summary>
        private static SQLCEVersion DetermineVersion(string filename)
        {
            // словарь с известными версиями 
            Dictionary<int, SQLCEVersion> lcidToSqlCEVersionMap = new Dictionary<int, SQLCEVersion>
            {
                {0x73616261, SQLCEVersion.SQLCE20},
                {0x002DD714, SQLCEVersion.SQLCE30},
                {0x00357B9D, SQLCEVersion.SQLCE35},
                {0x003D0900, SQLCEVersion.SQLCE40}
            };

            int lcid = 0;

            // прочитаем данные из файла
            try
            {
                // FileShare.ReadWrite lets the header be read even while another handle has the
                // database open for writing.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // LCID находится на 17 байте (16 + 1) 
                    fs.Seek(16, SeekOrigin.Begin);

                    // используем BinaryReader для конвертирования 4-х байт в int
                    using (BinaryReader reader = new BinaryReader(fs))
                    {
                        lcid = reader.ReadInt32();
                    }
                }
            }
            catch
            {
                throw;
            }

            // A value missing from the table is reported as a file that is probably not a
            // database.
            if (lcidToSqlCEVersionMap.ContainsKey(lcid))
            {
                return lcidToSqlCEVersionMap[lcid];
            }
            else
            {
                throw new ApplicationException("Не удалось определить версию БД SQLCE, возможно, это не файл БД!");
            }
        }
    }

}
