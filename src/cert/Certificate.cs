/*
 * Holds one signature certificate record of the ABONENT_SIGN table and moves it between the
 * database, memory and an X.509 certificate. read copies a data reader row into the dbFields map
 * and then into typed properties. insert builds a positional INSERT and binds the getParams values
 * in the same column order. getCert fills the properties from a certificate given as Base64/PEM
 * text or as raw bytes. The constructor creates dbFields through init, and it must exist before
 * read. The static dbFactory must be set before createCommand, and a non-null static insertQuery
 * or updateQuery replaces the generated SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using CommonLib.util;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using CommonLib.cert;

namespace CommonLib.cert
{


    /// <summary>
    /// Сертификат в базе данных
    /// </summary>
    public class Certificate
    {

        /// <summary>
        /// Table and column names. The map lookups in read use these upper-case names, which match
        /// the keys recordToHashMap produces.
        /// </summary>
        public const string TABLE_NAME = "ABONENT_SIGN";
        public const string PK = "ASG_ID";
        public const string ASG_ABN_ID = "ASG_ABN_ID";
        public const string ASG_SIGN_NO = "ASG_SIGN_NO";
        public const string ASG_SIGN_STAMP = "ASG_SIGN_STAMP";
        public const string ASG_CRYPT_FLAG = "ASG_CRYPT_FLAG";
        public const string ASG_SIGN_TYPE = "ASG_SIGN_TYPE";
        public const string ASG_SIGN_FIO = "ASG_SIGN_FIO";
        public const string ASG_START_DATE = "ASG_START_DATE";
        public const string ASG_END_DATE = "ASG_END_DATE";
        public const string ASG_COMPANY = "ASG_COMPANY";
        public const string ASG_EMAIL = "ASG_EMAIL";
        public const string ASG_POSITION = "ASG_POSITION";
        public const string ASG_FILE = "ASG_FILE";
        public const string ASG_REVOKE_DATE = "ASG_REVOKE_DATE";
        public const string ASG_ION = "ASG_ION";


        private const string beginCert = "-----BEGIN CERTIFICATE-----";
        private const string endCert = "-----END CERTIFICATE-----";
        /// <summary>
        /// Set by read to ID cast to int.
        /// </summary>
        protected int id;
        private long _id;
        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private long? _abonentId;
        public long? AbonentId
        {
            get { return _abonentId; }
            set { _abonentId = value; }
        }
        private int? _signNo;
        public int? SignNo
        {
            get { return _signNo; }
            set { _signNo = value; }
        }
        private string _thumbprint;
        public string Thumbprint
        {
            get { return _thumbprint; }
            set { _thumbprint = value; }
        }
        private int? _cryptFlag;
        public int? CryptFlag
        {
            get { return _cryptFlag; }
            set { _cryptFlag = value; }
        }
        private int? _signType;
        public int? SignType
        {
            get { return _signType; }
            set { _signType = value; }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private DateTime? _startDate;
        public DateTime? StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }
        private string _company;
        public string Company
        {
            get { return _company; }
            set { _company = value; }
        }
        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        private string _position;
        public string Position
        {
            get { return _position; }
            set { _position = value; }
        }
        private byte[] _file;
        public byte[] File
        {
            get { return _file; }
            set { _file = value; }
        }
        private DateTime? _revokeDate;
        public DateTime? RevokeDate
        {
            get { return _revokeDate; }
            set { _revokeDate = value; }
        }
        private bool _ion;
        public bool ION
        {
            get { return _ion; }
            set { _ion = value; }
        }

        public Certificate()
        {
            init();
        }




        /// <summary>
        /// Генерация запроса
        /// </summary>


        public int insert()
        {

            // The SQL names its parameters @par1 to @par14 by position, so the values from
            // getParams must stay in the column order given to generateInsertStatement.
            string query = getInsertQuery();
            object[] parameters = getParams();


            // Returns whatever count SQLUtil.ExecuteNonQuery reports for the statement.
            int count = SQLUtil.ExecuteNonQuery(query, parameters);


            return count;
        }

        private object[] getParams()
        {
            // The values follow the column list of getInsertQuery one for one. Adding or moving a
            // column means changing both lists the same way.
            List<object> result = new List<object>();
            result.Add(AbonentId);
            result.Add(SignNo);
            result.Add(Thumbprint);
            result.Add(CryptFlag);
            result.Add(SignType);
            // Text columns are cut to 50 characters; for example, a 60-character name keeps its
            // first 50.
            result.Add(truncate( Name, 50));
            result.Add(StartDate);
            result.Add(EndDate);
            result.Add(truncate(Company, 50));
            result.Add(truncate(Email, 50));
            result.Add(truncate(Position, 50));
            result.Add(File);
            // A missing revoke date is bound as DBNull.Value, while the other nullable values are
            // added as they are.
            if (RevokeDate.HasValue) result.Add(RevokeDate); else result.Add(DBNull.Value);
            result.Add(ION);

            return result.ToArray();
        }






        protected void init()
        {
            // read needs this map, because recordToHashMap clears and fills it in place.
            dbFields = new Dictionary<string, object>();
        }

        public override string ToString()
        {
            return Thumbprint + " " + Name;
        }

        public String getTableName()
        {
            return TABLE_NAME;
        }

        public String getPKName()
        {
            return PK;
        }

        protected virtual String generateInsertStatement(String fields)
        {
            // Builds the column list and numbered placeholders from a comma-separated string:
            // "A,B,C" gives INSERT INTO ABONENT_SIGN (A,B,C) VALUES (@par1,@par2,@par3). Names are
            // not trimmed, so spaces after commas stay in the SQL.
            string[] flds = fields.Split(new char[] { ',' });
            string left = "";
            string right = "";

            for (int i = 0; i < flds.Length; i++)
            {
                left = left + flds[i] + ",";
                right = right + "@par" + (i + 1).ToString() + ",";
            }
            left = left.Substring(0, left.Length - 1);
            right = right.Substring(0, right.Length - 1);

            String query = "INSERT INTO " + getTableName()
                + " (" + left + ") VALUES (" + right + ")";

            return query;
        }

        protected virtual String generateInsertStatement_old(String fields)
        {
            // Same shape, but each placeholder repeats its column name, such as @ASG_ABN_ID, to go
            // with the names fillInsertParameters passes to SQLUtil.addWithValue.
            string[] flds = fields.Split(new char[] { ',' });
            string left = "";
            string right = "";

            for (int i = 0; i < flds.Length; i++)
            {
                left = left + flds[i] + ",";
                right = right + "@" + flds[i] + ",";
            }
            left = left.Substring(0, left.Length - 1);
            right = right.Substring(0, right.Length - 1);

            String query = "INSERT INTO " + getTableName()
                + " (" + left + ") VALUES (" + right + ")";

            return query;
        }

        protected virtual String generateUpdateStatement(String fields)
        {
            string[] flds = fields.Split(new char[] { ',' });
            string res = "";

            for (int i = 0; i < flds.Length; i++)
            {
                // Each column is set from a parameter of the same name, and @id picks the row by
                // ASG_ID: "A,B" gives UPDATE ABONENT_SIGN SET A=@A,B=@B WHERE ASG_ID=@id.
                res = res + flds[i] + "=@" + flds[i] + ",";
            }
            res = res.Substring(0, res.Length - 1);

            String query = "UPDATE " + getTableName() + " SET " + res + " WHERE " + getPKName() + "=@id";

            return query;
        }



        public string getInsertQuery()
        {

            // A non-null static insertQuery is returned as it is and replaces the generated text
            // for every instance.
            return insertQuery != null ? insertQuery : generateInsertStatement(
            ASG_ABN_ID + "," +
            ASG_SIGN_NO + "," +
            ASG_SIGN_STAMP + "," +
            ASG_CRYPT_FLAG + "," +
            ASG_SIGN_TYPE + "," +
            ASG_SIGN_FIO + "," +
            ASG_START_DATE + "," +
            ASG_END_DATE + "," +
            ASG_COMPANY + "," +
            ASG_EMAIL + "," +
            ASG_POSITION + "," +
            ASG_FILE + "," +
            ASG_REVOKE_DATE + "," +
            ASG_ION);
        }

        public string getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement(
            ASG_ABN_ID + "," +
            ASG_SIGN_NO + "," +
            ASG_SIGN_STAMP + "," +
            ASG_CRYPT_FLAG + "," +
            ASG_SIGN_TYPE + "," +
            ASG_SIGN_FIO + "," +
            ASG_START_DATE + "," +
            ASG_END_DATE + "," +
            ASG_COMPANY + "," +
            ASG_EMAIL + "," +
            ASG_POSITION + "," +
            ASG_FILE + "," +
            ASG_REVOKE_DATE + "," +
            ASG_ION);
        }





        public void read(DbDataReader reader)
        {
            // Uses the reader's own column names, upper-cased, as the map keys.
            read(reader, null);
        }

        protected virtual void recordToHashMap(
            DbDataReader reader,
            Dictionary<string, object> map)
        {
            map.Clear();
            int nFields = reader.FieldCount;
            for (int i = 0; i < nFields; i++)
            {
                // Keys are upper-cased so lookups by the column constants work whatever case the
                // provider reports. Two columns with the same name make Dictionary.Add throw.
                map.Add(reader.GetName(i).ToUpper(),
                    reader.GetValue(i));
            }
        }
        public long? getNullableInt64Value(Dictionary<string, object> map, string fieldName)
        {
            object ret = null;
            map.TryGetValue(fieldName, out ret);
            // DBNull gives null. A boxed value of any type other than long, such as an int, also
            // gives null through the as cast, and so does a missing key.
            if (ret is DBNull) return null;
            else return ret as long?;
        }

        public string getNullableStrValue(DbDataReader reader, string fieldName)
        {
            object ret = reader[fieldName];
            // NULL in the database becomes "", while a value that is not a string becomes null
            // through the as cast.
            if (ret == null || ret is DBNull) return "";
            else return ret as string;
        }

        public string getNullableStrValue(Dictionary<string, object> map, string fieldName)
        {
            object ret = null;
            map.TryGetValue(fieldName, out ret);
            if (ret == null || ret is DBNull) return "";
            else return ret as string;
        }

        public bool getNullableBoolValue(Dictionary<string, object> map, string fieldName)
        {
            object ret = null;
            map.TryGetValue(fieldName, out ret);
            // NULL or a missing key becomes false, and any value that is not a bool makes the cast
            // throw.
            if (ret == null || ret is DBNull) return false;
            else return (bool)ret;
        }

        /// <summary>
        /// The parameter is named by its place, @par1, @par2 and so on, as the queries here bind them.
        /// </summary>
        public void addNullableDateTimeValue(DbCommand cmd, DateTime? value)
        {
            DbParameter par = cmd.CreateParameter();
            // The name comes from the current parameter count, so calls must be made in
            // placeholder order; the third call on an empty command binds @par3.
            par.ParameterName = "@par" + (cmd.Parameters.Count + 1);
            if (!value.HasValue)
            {
                par.Value = DBNull.Value;
            }
            else
            {
                par.Value = value.Value;
            }
            cmd.Parameters.Add(par);
        }

        public void addNullableIntValue(DbCommand cmd, int? value)
        {
            DbParameter par = cmd.CreateParameter();
            par.ParameterName = "@par" + (cmd.Parameters.Count + 1);
            // Zero is stored as NULL, the same as a missing value.
            if (!value.HasValue || value == 0)
            {
                par.Value = DBNull.Value;
            }
            else
            {
                par.Value = value.Value;
            }
            cmd.Parameters.Add(par);
        }

        public int? getNullableIntValue(Dictionary<string, object> map, string fieldName)
        {
            object ret = null;
            map.TryGetValue(fieldName, out ret);
            // As in the long version, a stored value of another type, such as a long, comes back
            // null instead of failing.
            if (ret is DBNull) return null;
            else return ret as int?;
        }

        public DateTime? getNullableDateTimeValue(Dictionary<string, object> map, string fieldName)
        {
            object ret = null;
            map.TryGetValue(fieldName, out ret);
            if (ret is DBNull) return null;
            else return ret as DateTime?;
        }

        public DateTime? getNullableDateTimeValue(DbDataReader reader, string fieldName)
        {
            object ret = reader[fieldName];
            if (ret == null || ret is DBNull) return null;
            else return (DateTime?)ret;
        }

        protected virtual void recordToHashMap(
            DbDataReader reader,
            Dictionary<string, object> map,
            string[] columnNames)
        {
            // Keys are taken from columnNames as given, not upper-cased, so they must match the
            // column constants used in read. The array needs at least FieldCount entries.
            map.Clear();
            int nFields = reader.FieldCount;
            for (int i = 0; i < nFields; i++)
            {
                map.Add(columnNames[i],
                    reader.GetValue(i));
            }
        }

        Dictionary<string, object> _dbFields;
        public Dictionary<string, object> dbFields
        {
            get { return _dbFields; }
            set { _dbFields = value; }
        }
        public void read(DbDataReader reader, string[] columnNames)
        {
            if (columnNames == null) recordToHashMap(reader, dbFields);
            else recordToHashMap(reader, dbFields, columnNames);
            // The primary key is read from the reader, not from the map, and must be a long; NULL
            // or another type makes the cast throw.
            ID = (long)reader[PK];
            id = (int)ID;
            AbonentId = getNullableInt64Value(dbFields, ASG_ABN_ID);
            SignNo = getNullableIntValue(dbFields, ASG_SIGN_NO);
            Thumbprint = getNullableStrValue(dbFields, ASG_SIGN_STAMP);
            CryptFlag = getNullableIntValue(dbFields, ASG_CRYPT_FLAG);
            SignType = getNullableIntValue(dbFields, ASG_SIGN_TYPE);
            Name = getNullableStrValue(dbFields, ASG_SIGN_FIO);
            StartDate = getNullableDateTimeValue(dbFields, ASG_START_DATE);
            EndDate = getNullableDateTimeValue(dbFields, ASG_END_DATE);
            Company = getNullableStrValue(dbFields, ASG_COMPANY);
            Email = getNullableStrValue(dbFields, ASG_EMAIL);
            Position = getNullableStrValue(dbFields, ASG_POSITION);
            ION = getNullableBoolValue(dbFields, ASG_ION);

            // The blob is read in one GetBytes call from offset 0 into a 16384-byte buffer, so at
            // most 16384 bytes reach File. For example, a 1200-byte value gives a 1200-byte array.
            byte[] blobData = new byte[16384];
            int readed = -1;
            try
            {
                // GetOrdinal throws when the column is not in the result. The exception is
                // swallowed and File stays null.
                readed = reader.GetOrdinal(ASG_FILE);
            }
            catch
            {
                // ignore
            }
            File = null;
            if (readed >= 0)
            {
                long fieldOffset = 0;

                long len = reader.GetBytes(readed, fieldOffset, blobData, 0, 16384);
                File = new byte[len];
                Array.Copy(blobData, File, len);
            }
            // Read by name from the reader, not from the map, so this column must be present in
            // the result set.
            RevokeDate = getNullableDateTimeValue(reader, ASG_REVOKE_DATE);
        }

        protected string truncate(string s, int maxLen)
        {
            // Null, and strings of at most maxLen characters, come back unchanged.
            if (s == null || s.Length <= maxLen) return s;
            return s.Substring(0, maxLen);
        }

        static DbProviderFactory _dbFactory = null;

        public static DbProviderFactory dbFactory
        {
            get { return Certificate._dbFactory; }
            set { Certificate._dbFactory = value; }
        }
        public static DbCommand createCommand(string query, DbConnection conn)
        {
            // dbFactory must be set beforehand; this static factory is shared by all instances.
            DbCommand cmd = dbFactory.CreateCommand();
            cmd.Connection = conn;
            cmd.CommandText = query;
            cmd.CommandType = CommandType.Text;
            return cmd;
        }
        protected void fillInsertParameters(DbCommand cmd)
        {
            // Binds each value by its column name through SQLUtil, for the statement shape whose
            // placeholders carry column names instead of @parN.
            SQLUtil.addWithValue(cmd, ASG_ABN_ID, AbonentId);
            SQLUtil.addWithValue(cmd, ASG_SIGN_NO, SignNo);
            SQLUtil.addWithValue(cmd, ASG_SIGN_STAMP, Thumbprint);
            SQLUtil.addWithValue(cmd, ASG_CRYPT_FLAG, CryptFlag);
            SQLUtil.addWithValue(cmd, ASG_SIGN_TYPE, SignType);
            SQLUtil.addWithValue(cmd, ASG_SIGN_FIO, truncate(Name, 50));
            SQLUtil.addWithValue(cmd, ASG_START_DATE, StartDate);
            SQLUtil.addWithValue(cmd, ASG_END_DATE, EndDate);
            SQLUtil.addWithValue(cmd, ASG_COMPANY, truncate(Company, 50));
            SQLUtil.addWithValue(cmd, ASG_EMAIL, truncate(Email, 50));
            SQLUtil.addWithValue(cmd, ASG_POSITION, truncate(Position, 50));
            SQLUtil.addWithValue(cmd, ASG_FILE, File);
            if (RevokeDate.HasValue) SQLUtil.addWithValue(cmd, ASG_REVOKE_DATE, RevokeDate);
            else SQLUtil.addWithValue(cmd, ASG_REVOKE_DATE, DBNull.Value);
            SQLUtil.addWithValue(cmd, ASG_ION, ION);
        }

        public string getDocContentXML()
        {
            // Always returns an empty string.
            return "";
        }

        public void getCert(byte[] certByte)
        {
            // The bytes are turned into text with the system default code page before parsing.
            getCert(Encoding.Default.GetString(certByte));
        }
        public void getCert(string certStr)
        {
            // Removing the PEM markers leaves only the Base64 body and its line breaks, and
            // Convert.FromBase64String skips that whitespace.
            certStr = certStr.Replace(beginCert, "").Replace(endCert, "");
            byte[] certByte = null;
            // A leading "M" is treated as Base64 text, optionally after line breaks. Any other
            // text is passed as raw bytes in the system default code page.
            if (certStr.TrimStart().StartsWith("M")) certByte = Convert.FromBase64String(certStr);
            else certByte = Encoding.Default.GetBytes(certStr);


            X509Certificate2 cert = new X509Certificate2(certByte);

            // File takes the certificate's DER bytes from RawData, whichever input form was given.
            File = cert.RawData;

            EndDate = DateTime.Parse(cert.GetExpirationDateString());


            Dictionary<string, string> certProps = util.ASN1Parser.parse(cert.Subject);

            Name = util.ASN1Parser.getName(certProps);
            // A missing O or E leaves Company or Email as "" through getSafeValue.
            Company = getSafeValue(certProps, "O", "");
            Email = getSafeValue(certProps, "E", "");

            // T is preferred for Position, and OU is used only when T is missing or empty.
            string val = getSafeValue(certProps, "T", "");
            if (String.IsNullOrEmpty(val)) val = getSafeValue(certProps, "OU", "");
            Position = val;
            RevokeDate = null;
            // Both dates are parsed from strings written in local time with the current culture,
            // so they hold local times.
            StartDate = DateTime.Parse(cert.GetEffectiveDateString());
            EndDate = DateTime.Parse(cert.GetExpirationDateString());
            Thumbprint = cert.Thumbprint;
        }

        protected string getSafeValue(Dictionary<string, string> map, string key, string defVal)
        {
            string val;
            // defVal is returned only when the key is absent; a key that is present with a null
            // value still gives null.
            return map.TryGetValue(key, out val) ? val : defVal;
        }

        /// <summary>
        /// Shared by all instances. While these are null, getInsertQuery and getUpdateQuery build
        /// the SQL on each call.
        /// </summary>
        protected static string insertQuery = null;
        protected static string updateQuery = null;
    }
}
