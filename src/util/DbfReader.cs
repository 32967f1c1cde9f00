/*
 * Reads and writes one dBASE table through the Jet OLE DB provider, opening the table's directory
 * as the data source and using the full file path as the table name in SQL. load caches every row
 * as a dictionary keyed by upper-cased column names and, through calcSizes, records each column's
 * size, type and name in the same column order. getStrings, getData and getSizeByColumnIndex read
 * those caches, so load has to run first, while getHeader and insert trigger it themselves when
 * the column list is missing. insert and update open their own connections and write straight to
 * the file without refreshing the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace CommonLib.util
{
    public class DbfReader
    {
        private string filename;

        private List<Dictionary<string, object>> list;

        private List<ColProps> listSizes;

        /// <summary>
        /// One cell as text plus the simple name of its column's .NET type, as produced by getData.
        /// </summary>
        public class ValAndType
        {
            public string Val { get; set; }

            public string Type { get; set; }
        }

        private class ColProps
        {
            public int Size { get; set; }

            public Type Type { get; set; }

            public string Name { get; set; }

            public override string ToString()
            {
                return Size.ToString() + ", " + Type.Name;
            }
        }

        /// <summary>
        /// Separator between values on each line built by getStrings.
        /// </summary>
        public const char DIVIDER = ';';

        public DbfReader(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Replaces both caches on every call and returns the row list. Null cells become null, and
        /// a repeated upper-cased column name makes map.Add throw.
        /// </summary>
        public List<Dictionary<string, object>> load()
        {
            using (OleDbConnection con = getConnection())
            using (OleDbCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = "select * from " + filename;

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    list = new List<Dictionary<string, object>>();

                    //Calc sizes of fields
                    calcSizes(reader);

                    while (reader.Read())
                    {
                        Dictionary<string, object> map = new Dictionary<string, object>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string key = reader.GetName(i).ToUpper();
                            object value = null;
                            if (!reader.IsDBNull(i)) value = reader.GetValue(i);
                            map.Add(key, value);
                        }

                        list.Add(map);
                    }
                }
            }

            return list;
        }

        public int Count
        {
            get
            {
                // Zero until load has run.
                return list == null ? 0 : list.Count;
            }
        }

        /// <summary>
        /// Returns the upper-cased column names in table order, loading the whole table first when
        /// the column list is still empty.
        /// </summary>
        public string[] getHeader()
        {
            if (listSizes == null) load();
            return listSizes.Select(c => c.Name).ToArray();
        }

        /// <summary>
        /// Needs load to have run. Each row becomes one line of values joined by ';' with null
        /// written as NULL, e.g. a row with ID = 1 and NAME = null gives "1;NULL".
        /// </summary>
        public string[] getStrings()
        {
            List<string> result = new List<string>();
            string stringLine;
            foreach (Dictionary<string, object> map in list)
            {
                stringLine = getFields(map, false);
                result.Add(stringLine);
            }

            return result.ToArray();
        }

        /// <summary>
        /// With isFirst set it joins the column names instead of the values, in the same format.
        /// </summary>
        private string getFields(Dictionary<string, object> map, bool isFirst)
        {
            List<string> resultList = new List<string>();
            object obj;
            string objAsStr;
            foreach (KeyValuePair<string, object> kvp in map)
            {
                obj = isFirst ? kvp.Key : kvp.Value;
                objAsStr = obj == null ? "NULL" : obj.ToString();

                resultList.Add(objAsStr);
            }

            string result = String.Join(DIVIDER.ToString(), resultList.ToArray());
            return result;
        }

        /// <summary>
        /// Pairs the i-th value of row ind with the i-th column's metadata, so it relies on the row
        /// dictionary yielding its values in column order.
        /// </summary>
        public List<ValAndType> getData(int ind)
        {
            Dictionary<string, object> map = list[ind];

            string[] sarr = map.Values.Select(obj => obj == null ? "NULL" : obj.ToString()).ToArray();

            List<ValAndType> results = new List<ValAndType>();
            for (int i = 0; i < sarr.Length; i++)
            {
                ValAndType vt = new ValAndType();
                vt.Val = sarr[i];
                vt.Type = listSizes[i].Type.Name;
                results.Add(vt);
            }

            return results;
        }

        /// <summary>
        /// Returns an already opened connection, and the caller is responsible for closing or
        /// disposing it.
        /// </summary>
        private OleDbConnection getConnection()
        {
            // Создаем подключение
            OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.GetDirectoryName(filename) + ";Extended Properties=dBASE IV;User ID=;Password=;");

            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            return con;
        }

        public void insert(string[] varr)
        {
            // Создаем подключение
            OleDbConnection con = getConnection();

            OleDbCommand cmd = con.CreateCommand();
            string[] sarrHeader = getHeader();
            string header = String.Join(",", sarrHeader);
            string all = String.Join(",", varr.Select(v => "?").ToArray());
            cmd.CommandText = String.Format("insert into {0} ({1}) values ({2})", filename, header, all);
            foreach (string v in varr) cmd.Parameters.AddWithValue("?", v);
            
            cmd.ExecuteNonQuery();

            con.Close();
        }

        /// <summary>
        /// Both arguments are placed into the SQL text as given, so they must be complete SQL
        /// fragments, e.g. "NAME='x'" and "ID=5".
        /// </summary>
        public void update(string setValues, string where)
        {
            OleDbConnection con = getConnection();

            OleDbCommand cmd = con.CreateCommand();
            cmd.CommandText = String.Format("update {0} set {1} where {2}", filename, setValues, where);
            
            cmd.ExecuteNonQuery();

            con.Close();
        }

        /// <summary>
        /// Builds one ColProps per result column in schema order. Size comes from ColumnSize, the
        /// name is upper-cased to match the row keys, and the type is the schema row's value at
        /// index 5, which stays null when that value is not a Type.
        /// </summary>
        private void calcSizes(OleDbDataReader reader)
        {
            listSizes = new List<ColProps>();

            DataTable table = reader.GetSchemaTable();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];              

                Type tp = row[5] as Type;

                int num = Convert.ToInt32(row["ColumnSize"]);

                ColProps props = new ColProps() { Size = num, Type = tp, Name = row["ColumnName"].ToString().ToUpper() };

                listSizes.Add(props);
            }
        }

        /// <summary>
        /// Needs load to have run; i follows table column order.
        /// </summary>
        public int getSizeByColumnIndex(int i)
        {
            return listSizes[i].Size;
        }

    }
}
