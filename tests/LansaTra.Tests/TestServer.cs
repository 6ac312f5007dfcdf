using System;
using System.Data.SqlClient;

namespace LansaTra.Tests
{
    /// <summary>
    /// The SQL Server the test command started (the stand-in in stubs/SqlServer), found through
    /// LANSATRA_SQL_SERVER (data source, e.g. "127.0.0.1,14330"), LANSATRA_SQL_LOGIN and LANSATRA_SQL_PASSWORD.
    /// </summary>
    public static class TestServer
    {
        public static string Server => Env("LANSATRA_SQL_SERVER");
        public static string Login => Env("LANSATRA_SQL_LOGIN");
        public static string Password => Env("LANSATRA_SQL_PASSWORD");

        static string Env(string name) =>
            Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run the tests with tests/run");

        public static string ConnectionString(string database) =>
            new SqlConnectionStringBuilder { DataSource = Server, UserID = Login, Password = Password, InitialCatalog = database }.ConnectionString;

        public static SqlConnection Open(string database)
        {
            var conn = new SqlConnection(ConnectionString(database));
            conn.Open();
            return conn;
        }

        /// <summary>Creates an empty database with a new name and returns an open connection to it.</summary>
        public static SqlConnection NewDatabase(string prefix = "T")
        {
            string name = prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            using (var master = Open("master"))
            {
                new SqlCommand("CREATE DATABASE [" + name + "]", master).ExecuteNonQuery();
            }
            return Open(name);
        }
    }
}
