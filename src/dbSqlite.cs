using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace EasyInvoice
{
    /// <summary>
    /// The one SQLite connection of the program, to the file named by the DBFile setting. It is
    /// opened on first use and opened again when that setting has changed.
    /// </summary>
    public static class dbSqlite
    {
        static SQLiteConnection connection;
        static string connectedFile;

        static SQLiteConnection Connection()
        {
            string file = Properties.Settings.Default.DBFile;
            if (connection == null || connectedFile != file)
            {
                CloseConnection();
                connection = new SQLiteConnection($"Data Source={file};Version=3");
                connection.Open();
                connectedFile = file;
            }
            return connection;
        }

        static SQLiteCommand Command(string sql, IDictionary<string, object> parameters)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection());
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
            }
            return cmd;
        }

        /// <summary>
        /// Runs the SQL and returns its rows as a writable DataTable, columns in SELECT order.
        /// </summary>
        public static DataTable ExecuteReader(string sql, IDictionary<string, object> parameters = null)
        {
            DataTable dt = new DataTable();
            using (SQLiteCommand cmd = Command(sql, parameters))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Runs the SQL and returns the count of rows it changed.
        /// </summary>
        public static int ExecuteNonQuery(string sql, IDictionary<string, object> parameters = null)
        {
            using (SQLiteCommand cmd = Command(sql, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row converted to T, or default(T) for NULL or no row.
        /// </summary>
        public static T ExecuteScalar<T>(string sql, IDictionary<string, object> parameters = null)
        {
            using (SQLiteCommand cmd = Command(sql, parameters))
            {
                object value = cmd.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return default(T);
                }
                return (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public static void CloseConnection()
        {
            connection?.Dispose();
            connection = null;
            connectedFile = null;
        }

        /// <summary>
        /// Creates a new database file holding the schema and the seed rows of Schema.sql.
        /// </summary>
        public static void CreateDatabase(string file)
        {
            string schema;
            using (Stream stream = typeof(dbSqlite).Assembly.GetManifestResourceStream("EasyInvoice.Schema.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                schema = reader.ReadToEnd();
            }
            SQLiteConnection.CreateFile(file);
            using (SQLiteConnection cn = new SQLiteConnection($"Data Source={file};Version=3"))
            using (SQLiteCommand cmd = new SQLiteCommand(schema, cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
