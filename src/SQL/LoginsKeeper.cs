/*
 * Plans and creates a SQL Server login, a database user and, on newer servers, a schema, choosing
 * names that do not collide with existing ones. The constructor reads the server's major version
 * and the upper-cased names of all logins and of the database's users, plus its schemas when the
 * version is above 8. It then picks free names from one common base. createAll or createSimple
 * later issue the DDL through runCmd, which prefixes each batch with USE of the database. Grant
 * statements for every user table come from a caller-supplied function and run as one batch.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLib.SQL
{
    public class LoginsKeeper
    {
        /// <summary>
        /// Any major version of 8 or below takes the path with no schemas and uses sp_addlogin and
        /// sp_adduser.
        /// </summary>
        public bool IsSqlVersion8or7
        {
            get
            {
                return verSql <= 8;
            }
        }
        int verSql;
        public LoginsKeeper(DinamicSQLGeneric sql1, string dbName, string loginBase)
        {
            this.dbName = dbName;
            sql = sql1;
            verSql = sql.getServerVersion();
            listLogins = loadLogins(sql);
            listUsers = load("use [" + escName(dbName) + "]; EXEC sp_helpuser;", "UserName");

            if (verSql > 8)
            {
                listSchemas = load("use [" + escName(dbName) + "]; SELECT name FROM sys.schemas"
                    , "name");
            }


            createFreeEntities(loginBase);
        }
        string dbName;
        DinamicSQLGeneric sql;
        List<string> listLogins, listUsers, listSchemas;
        private List<string> load(string sqlScript, string key)
        {
            return load(sql, sqlScript, key);
        }
        /// <summary>
        /// Collects one column from every row, upper-cased and without duplicates, so later lookups
        /// must compare upper-case text.
        /// </summary>
        private static List<string> load(DinamicSQLGeneric sql1, string sqlScript, string key)
        {
            key = key.ToUpper();
            List<Dictionary<string, object>> l0 = sql1.ExecuteQuery(sqlScript);
            List<string> l = new List<string>();
            string k1;

            foreach (Dictionary<string, object> map in l0)
            {
                k1 = map[key].ToString().ToUpper();

                if (!l.Contains(k1))
                    l.Add(k1);
            }

            return l;

        }
        private static List<string> loadLogins(DinamicSQLGeneric sql1)
        {
            return load(sql1, "select name from master..syslogins", "NAME");
        }

        private void log(string p)
        {

        }

        /// <summary>
        /// Doubles single quotes for use inside a T-SQL string literal. escName does the same for ]
        /// inside a bracketed identifier.
        /// </summary>
        private static string escLiteral(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        private static string escName(string s)
        {
            return s == null ? s : s.Replace("]", "]]");
        }

        /// <summary>
        /// Tries the base name, then base1, base2 and so on, until the upper-case form is not in
        /// the list. For example, with APP and APP1 taken, the base app yields app2.
        /// </summary>
        private string getFreeName(List<string> list, string baseName)
        {
            int n = 1;
            string rr = baseName;
            while (list.Contains(rr.ToUpper()))
            {
                rr = baseName + n.ToString();
                n++;
            }
            return rr;
        }

        private string freeLogin;
        public string FreeLogin
        {
            get { return freeLogin; }
            set { freeLogin = value; }
        }
        private string freeUser;
        public string FreeUser
        {
            get { return freeUser; }
            set { freeUser = value; }
        }

        private string freeSchema;
        public string FreeSchema
        {
            get { return freeSchema; }
            set { freeSchema = value; }
        }
        private void createFreeLogin(string nameBase)
        {
            FreeLogin = getFreeLogin(nameBase);
        }
        private void createFreeUser(string nameBase)
        {
            FreeUser = getFreeUser(nameBase);
        }
        private void createFreeSchema(string nameBase)
        {
            FreeSchema = getFreeSchema(nameBase);
        }
        private string getFreeLogin(string nameBase)
        {
            return getFreeName(listLogins, nameBase);
        }
        /// <summary>
        /// Returns null on servers of version 8 or below, where listSchemas is never loaded.
        /// </summary>
        private string getFreeSchema(string nameBase)
        {
            if (IsSqlVersion8or7)
                return null;
            else
                return getFreeName(listSchemas, nameBase);
        }
        private string getFreeUser(string nameBase)
        {
            return getFreeName(listUsers, nameBase);
        }
        /// <summary>
        /// The command runs after USE of the target database in the same batch, so unqualified
        /// names resolve in that database.
        /// </summary>
        public static void runCmd(string dbName, string cmd, DinamicSQLGeneric sql)
        {
            cmd = string.Format("use [{0}]; ", escName(dbName)) + cmd;
            sql.ExecuteNonQuery(cmd);
        }
        public void createAll(string pass1)
        {
            createAll(dbName, pass1);
        }
        /// <summary>
        /// Works from copies of the planned names. dbNameLocal changes only where the objects are
        /// created, while the names were checked for collisions against the constructor's database.
        /// </summary>
        public void createAll(string dbNameLocal, string pass1)
        {


            string FreeLogin1 = FreeLogin;
            string FreeUser1 = FreeUser;
            string FreeSchema1 = FreeSchema;


            if (IsSqlVersion8or7)
            {
                log("версия MS SQL меньше 2005...");

                // The third sp_addlogin argument sets the login's default database.
                string scr = string.Format("EXEC sp_addlogin '{0}', '{1}', '{2}';"
                    , escLiteral(FreeLogin1), escLiteral(pass1), escLiteral(dbNameLocal));
                runCmd(dbNameLocal, scr, sql);

                // Adds the user for the new login, with db_owner as the third argument.
                scr = string.Format("EXEC sp_adduser '{0}', '{1}', '{2}';"
                    , escLiteral(FreeLogin1), escLiteral(FreeUser1), "db_owner");
                runCmd(dbNameLocal, scr, sql);

                log(string.Format("созданы: логин: {0}, пользователь: {1}"
                    , FreeLogin1, FreeUser1));
            }
            else
            {
                log("версия MS SQL больше или равна 2005...");

                // от 2005
                // от 2005

                runCmd(dbNameLocal, string.Format("CREATE LOGIN [{1}] WITH PASSWORD='{2}', DEFAULT_DATABASE=[{0}],  CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF"
                    , escName(dbNameLocal), escName(FreeLogin1), escLiteral(pass1)), sql);

                // The schema is created only after the user exists, so the user can own it.
                runCmd(dbNameLocal, string.Format("CREATE USER [{1}] FOR LOGIN [{0}] WITH DEFAULT_SCHEMA=[{2}]"
                    , escName(FreeLogin1), escName(FreeUser1), escName(FreeSchema1)), sql);
                // CREATE SCHEMA is run through EXEC with a string. The names are bracket-escaped
                // first and then quote-escaped, because they sit inside that string literal.
                runCmd(dbNameLocal, string.Format("EXEC ('CREATE SCHEMA [{0}] AUTHORIZATION [{1}]')"
                    , escLiteral(escName(FreeSchema1)), escLiteral(escName(FreeUser1))), sql);
            }
            // Runs on both version paths and makes the user a member of db_owner in the target
            // database.
            runCmd(dbNameLocal, string.Format("EXEC sp_addrolemember 'db_owner', '{0}'"
                    , escLiteral(FreeUser1)), sql);
        }

        /// <summary>
        /// getGrant returns the statements for one table name. All statements are joined with line
        /// breaks and sent as one batch in this keeper's database.
        /// </summary>
        public void processGrantsToTables(Func<string, List<string>> getGrant)
        {
            List<string> grants = new List<string>();
            foreach (string s in getTables())
            {
                grants.AddRange(getGrant(s));
            }
            string all = string.Join("\r\n", grants.ToArray());
            runCmd(dbName, all, sql);
        }

        private List<string> getTables()
        {
            // xtype 'U' selects the user tables in sysobjects.
            List<string> ls = this.sql.executeSelectToList("name"
                            , "SELECT name FROM sysobjects WHERE xtype='U'");
            return ls;
        }

        /// <summary>
        /// Creates only the login and user, with no schema or role membership, as one batch.
        /// Servers of version 8 or below are rejected.
        /// </summary>
        public void createSimple(string pass1)
        {
            string dbNameLocal = dbName;
            StringBuilder sb = new StringBuilder();
            if (IsSqlVersion8or7)
            {
                throw new NotSupportedException();
            }
            else
            {
                log("версия MS SQL больше или равна 2005...");
                // от 2005
                // от 2005

                sb.AppendLine(string.Format("CREATE LOGIN [{1}] WITH PASSWORD='{2}', DEFAULT_DATABASE=[{0}],  CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF;"
                    , escName(dbNameLocal), escName(FreeLogin), escLiteral(pass1)));

                sb.AppendLine(string.Format("CREATE USER [{1}] FOR LOGIN [{0}];"
                    , escName(FreeLogin), escName(FreeUser)));
            }
            runCmd(dbNameLocal, sb.ToString(), sql);

        }

        /// <summary>
        /// All three names share the same base, but each is chosen independently against its own
        /// list.
        /// </summary>
        private void createFreeEntities(string loginBase)
        {
            createFreeLogin(loginBase);
            createFreeUser(loginBase);
            createFreeSchema(loginBase);
        }

        /// <summary>
        /// Static, so logins can be listed without building a keeper.
        /// </summary>
        public static List<string> getAllLogins(DinamicSQLGeneric sql2)
        {
            return loadLogins(sql2);
        }
    }


}
