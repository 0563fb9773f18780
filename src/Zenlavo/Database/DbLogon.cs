namespace Zenlavo.Database {
    using System.Data;
    using System.Data.SqlClient;

    public static class DbLogon {
        private static string _connectionString = "";
        private static string _openedWith;
        private static SqlConnection _connection;

        public static string ConnectionString { get => _connectionString; set => _connectionString = value; }

        /// <summary>
        /// Reopens the one shared connection when it is missing, not open, or the connection string
        /// changed since opening. Each call hands out a new command on that connection.
        /// </summary>
        public static SqlCommand SqlCommand {
            get {
                if (_connection == null || _connection.State != ConnectionState.Open || _openedWith != _connectionString) {
                    _connection?.Dispose();
                    _connection = new SqlConnection(_connectionString);
                    _openedWith = _connectionString;
                    _connection.Open();
                }
                return _connection.CreateCommand();
            }
        }
    }
}
