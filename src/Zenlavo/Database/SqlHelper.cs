namespace Zenlavo.Database {
    using System;
    using System.Data.SqlClient;
    using System.Globalization;

    public static class SqlHelper {
        public static T ExecuteScalar<T>(SqlCommand cmd, T defaultValue) {
            object value = cmd.ExecuteScalar();
            // A query with no rows gives null and a NULL column gives DBNull; both return
            // defaultValue.
            if (value == null || value is DBNull) {
                return defaultValue;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void AddWithValue(SqlCommand cmd, string name, object value) {
            // SqlClient treats a null parameter value as not supplied, so null is sent as DBNull.
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        public static bool ExecuteInsert(SqlCommand cmd) {
            return cmd.ExecuteNonQuery() > 0;
        }
    }
}
