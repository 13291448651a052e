/*
 * SQLite access layer built on the EvreTix connection string. Each call opens its own connection,
 * binds the arguments by position, runs one statement and then closes the connection, so no state
 * or transaction carries from one call to the next. Model builds on Query to map the first
 * returned row into an object.
 */
using System;
using System.Configuration;
using System.Data;
using System.Reflection;
using Mono.Data.Sqlite;

namespace EvreTix.SQLDAL
{
    // SQLite 访问，参数依次为 @p0、@p1…
    public static class SqlHelper
    {
        private static SqliteCommand Command(string sql, object[] args)
        {
            SqliteConnection conn = new SqliteConnection(ConfigurationManager.ConnectionStrings["EvreTix"].ConnectionString);
            conn.Open();
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                // Argument i is always bound as @p followed by i, so values must be listed in the
                // same order as the placeholders.
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            }
            return cmd;
        }
        public static DataTable Query(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            using (cmd.Connection)
            {
                DataTable dt = new DataTable();
                // Load reads the whole reader before the using blocks dispose the command and
                // close the connection.
                dt.Load(cmd.ExecuteReader());
                return dt;
            }
        }
        public static int Execute(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            using (cmd.Connection)
            {
                return cmd.ExecuteNonQuery();
            }
        }
        // 按列名填充第一行，无行时返回 null
        public static T Model<T>(string sql, params object[] args) where T : class, new()
        {
            DataTable dt = Query(sql, args);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            T model = new T();
            foreach (DataColumn col in dt.Columns)
            {
                // A column named PAYPLATID still fills PayPlatID; columns with no matching
                // property are skipped.
                PropertyInfo p = typeof(T).GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                object v = dt.Rows[0][col];
                if (p != null && v != DBNull.Value)
                {
                    // ChangeType converts, for example, SQLite's Int64 to int or date text to
                    // DateTime, and throws when the value cannot convert.
                    p.SetValue(model, Convert.ChangeType(v, p.PropertyType), null);
                }
            }
            return model;
        }
    }
}
