using System;
using System.Data.SqlClient;
using LansaTra.Stubs;

namespace LansaTra.Tests
{
    /// <summary>
    /// A fresh copy of the sample company, opened as Main opens it: a kept connection and the Company
    /// read from it.
    /// </summary>
    public sealed class Sample : IDisposable
    {
        public readonly string Db = "SAMINC_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly SqlConnection Conn;
        public readonly Company Company;

        public Sample()
        {
            SampleCompany.Create(TestServer.ConnectionString("master"), Db, null, null);
            Conn = TestServer.Open(Db);
            Company = new Company(Conn, Db);
        }

        /// <summary>Adds LEVEL, a copy of PRIORITY that validates and has no values to pick from.</summary>
        public void AddValidatingFieldWithoutValues()
        {
            Scalar("insert into [CSOPTFH] select 'LEVEL', [AUDTDATE], [AUDTTIME], [AUDTUSER], [AUDTORG], 'Level', [TYPE], [LENGTH], [DECIMALS], [ALLOWNULL], 1, [VALUES] from [CSOPTFH] where [OPTFIELD]='PRIORITY'");
        }

        /// <summary>The first column of the first row of a query, read on a connection of its own.</summary>
        public object Scalar(string sql)
        {
            using (var conn = TestServer.Open(Db))
                return new SqlCommand(sql, conn).ExecuteScalar();
        }

        public void Dispose() { Conn.Dispose(); }
    }
}
