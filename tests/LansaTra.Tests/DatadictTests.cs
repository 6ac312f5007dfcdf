/*
 * Creates definitions through Datadict in empty test databases and checks what it builds and reads
 * back: the DATADICT and CSAPP tables, a table made from a definition together with its indexes,
 * the database's classification, and its collation. Table builds a DCTTABLE with its fields laid
 * back to back, and Describe flattens one into a string, so a definition read from DATADICT can be
 * compared with the one written. Orders covers every field type and all three kinds of key used
 * here. InsertOrder fills its columns in definition order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using LansaTra.DBToolsLib;
using Xunit;

namespace LansaTra.Tests
{
    public class DatadictTests
    {
        /// <summary>A definition whose fields lie back to back: (name, type, length, decimals); keys: (flags, segments).</summary>
        static DCTTABLE Table(string name, int flgs, int firstAuditFld, (string, int, int, int)[] fields, params (int, int[])[] keys)
        {
            // Each field starts where the previous one ended, so the last offset is the record
            // length; for Orders that is 10+2+12+5+5+10+8+4+2+8+4+5 = 75.
            ushort offset = 0;
            var f = new List<DCTFIELD>();
            foreach (var (fname, type, length, decimals) in fields)
            {
                f.Add(new DCTFIELD { fieldName = fname, type = (ushort)type, length = (ushort)length, numDecimals = (ushort)decimals, offset = offset });
                offset += (ushort)length;
            }
            // numFields and numKeys are taken from the arrays, so they cannot disagree with them.
            return new DCTTABLE
            {
                tableName = name, flgs = (ushort)flgs, firstAuditFld = (ushort)firstAuditFld, reclen = offset,
                numFields = (ushort)f.Count, fields = f.ToArray(), numKeys = (ushort)keys.Length,
                keys = keys.Select(k => new DCTKEY { flgs = (ushort)k.Item1, numSegments = (ushort)k.Item2.Length, segments = k.Item2.Select(s => (ushort)s).ToArray() }).ToArray(),
            };
        }

        /// <summary>
        /// Writes every field as name@offset:type/length.decimals and every key as flags(segments),
        /// so any difference in a definition read back shows up in the string.
        /// </summary>
        static string Describe(DCTTABLE t) =>
            $"{t.tableName} reclen={t.reclen} fields={t.numFields} keys={t.numKeys} flags={t.flgs} audit={t.firstAuditFld}; "
            + string.Join(" ", t.fields.Select(f => $"{f.fieldName}@{f.offset}:{f.type}/{f.length}.{f.numDecimals}")) + "; "
            + string.Join(" ", t.keys.Select(k => $"{k.flgs}({string.Join(",", k.segments)})"));

        // Every field type; key 0 the primary key, key 1 unique and clustered, key 2 with duplicates.
        static readonly DCTTABLE Orders = Table("TSTORD", 3, 11, new[] {
                ("ORDNUM", 1, 10, 0), ("LINE", 7, 2, 0), ("CUSTID", 1, 12, 0), ("ORDDATE", 3, 5, 0), ("ORDTIME", 4, 5, 0), ("AMOUNT", 6, 10, 3),
                ("RATE", 5, 8, 0), ("QTY", 8, 4, 0), ("FLAGS", 9, 2, 0), ("SERIAL", 10, 8, 0), ("HASH", 2, 4, 0), ("AUDTDATE", 3, 5, 0) },
            (0, new[] { 0, 1 }), (4, new[] { 2, 3 }), (1, new[] { 3 }));

        static void Sql(SqlConnection conn, string sql) => new SqlCommand(sql, conn).ExecuteNonQuery();

        /// <summary>
        /// Fields that are not given get a blank string for type 1, a zeroed byte array of the
        /// field's length for type 2, and 0 for every other type.
        /// </summary>
        static void InsertOrder(SqlConnection conn, string ordnum, short line, string custid, decimal orddate)
        {
            var given = new Dictionary<string, object> { { "ORDNUM", ordnum }, { "LINE", line }, { "CUSTID", custid }, { "ORDDATE", orddate } };
            // The INSERT names no columns, so the parameters must follow the table's column order,
            // which is the definition's field order.
            var cmd = new SqlCommand($"INSERT INTO [TSTORD] VALUES ({string.Join(", ", Orders.fields.Select(f => "@" + f.fieldName))})", conn);
            foreach (var f in Orders.fields)
                cmd.Parameters.AddWithValue("@" + f.fieldName, given.TryGetValue(f.fieldName, out var v) ? v : f.type == 1 ? "" : f.type == 2 ? new byte[f.length] : (object)0);
            cmd.ExecuteNonQuery();
        }

        [Fact]
        public void CreatedTablesReadBackWithTheirDefinitions()
        {
            using (var conn = TestServer.NewDatabase())
            {
                Datadict.CreateDATADICT(conn);
                Datadict.CreateCSAPP(conn);
                Datadict.CreateTable(conn, Orders);

                // CSAPP as CreateCSAPP is expected to define it: nine fields, a 35-byte record,
                // and one key on SELECTOR and SEQUENCE.
                var csapp = Table("CSAPP", 3, 2, new[] { ("SELECTOR", 1, 2, 0), ("SEQUENCE", 1, 2, 0), ("AUDTDATE", 3, 5, 0), ("AUDTTIME", 4, 5, 0),
                    ("AUDTUSER", 1, 8, 0), ("AUDTORG", 1, 6, 0), ("PGMID", 1, 2, 0), ("PGMVER", 1, 3, 0), ("DATALEVEL", 7, 2, 0) }, (4, new[] { 0, 1 }));
                // DATADICT itself is not among the definitions; CSAPP and TSTORD must read back
                // identical, field for field and key for key.
                Assert.Equal(new[] { Describe(csapp), Describe(Orders) }, Datadict.GetTableDefinitions(conn).Select(Describe));
                Assert.Equal(new[] { "CSAPP", "TSTORD" }, Datadict.GetTableNames(conn));
                Assert.True(Datadict.TableExists(conn, "TSTORD"));
                Assert.False(Datadict.TableExists(conn, "TSTINV"));
            }
        }

        [Fact]
        public void KeysBecomeUniqueOrDuplicateIndexesAndSelectFollowsThePrimaryKey()
        {
            using (var conn = TestServer.NewDatabase())
            {
                Datadict.CreateDATADICT(conn);
                Datadict.CreateTable(conn, Orders);
                InsertOrder(conn, "ORD2", 1, "C1", 20240101);
                InsertOrder(conn, "ORD1", 2, "C2", 20240101);                                  // key 2 takes duplicates
                // Same CUSTID and ORDDATE as the first row, which key 1 forbids.
                Assert.Throws<SqlException>(() => InsertOrder(conn, "ORD3", 1, "C1", 20240101)); // key 1 is unique
                // Same ORDNUM and LINE as the second row, which key 0 forbids.
                Assert.Throws<SqlException>(() => InsertOrder(conn, "ORD1", 2, "C3", 20240102)); // key 0 is the primary key

                var rows = new List<string>();
                // The generated SELECT returns rows by primary key, so ORD1 comes before ORD2 even
                // though it was inserted later.
                using (var r = new SqlCommand(Datadict.BuildSelectSQL(Orders), conn).ExecuteReader())
                    while (r.Read()) rows.Add(r.GetString(0).TrimEnd() + "/" + r.GetInt16(1));
                Assert.Equal(new[] { "ORD1/2", "ORD2/1" }, rows);
            }
        }

        [Fact]
        public void ClassifiesPlainSystemAndCompanyDatabases()
        {
            using (var conn = TestServer.NewDatabase())
            {
                Assert.False(Datadict.IsAccpacDatabase(conn));
                Assert.ThrowsAny<SqlException>(() => Datadict.GetTableDefinitions(conn)); // no DATADICT: an error, not an empty list
                // Without DATADICT, GetOrgType throws a plain Exception instead of returning a
                // type.
                Assert.Equal("Not an Accpac database", Assert.Throws<Exception>(() => Datadict.GetOrgType(conn)).Message);

                Datadict.CreateDATADICT(conn);
                Assert.True(Datadict.IsAccpacDatabase(conn));
                // With DATADICT but neither CSSEC nor CSCOM present, the type is UNKNOWN.
                Assert.Equal(OrgType.UNKNOWN, Datadict.GetOrgType(conn));

                Datadict.CreateTable(conn, Table("CSSEC", 0, 0, new[] { ("USERID", 1, 8, 0) }, (0, new[] { 0 })));
                Assert.Equal(OrgType.SYSTEM, Datadict.GetOrgType(conn));

                Datadict.CreateTable(conn, Table("CSCOM", 0, 0, new[] { ("ORGID", 1, 6, 0) }, (0, new[] { 0 })));
                Assert.Equal(OrgType.COMPANY, Datadict.GetOrgType(conn)); // CSCOM counts before CSSEC
            }
        }

        [Fact]
        public void DropTableRemovesTheTableAndItsEntry()
        {
            using (var conn = TestServer.NewDatabase())
            {
                Datadict.CreateDATADICT(conn);
                Datadict.CreateCSAPP(conn);
                Datadict.CreateTable(conn, Orders);
                // Removes both the SQL table and its DATADICT entry.
                Datadict.DropTable(conn, "TSTORD");
                Assert.False(Datadict.TableExists(conn, "TSTORD"));
                Assert.Equal(new[] { "CSAPP" }, Datadict.GetTableNames(conn));

                Sql(conn, "DROP TABLE [CSAPP]"); // an entry whose table is gone is removed all the same
                Datadict.DropTable(conn, "CSAPP");
                Assert.Empty(Datadict.GetTableNames(conn));
            }
        }

        [Fact]
        public void FailedCreateTableLeavesNothingBehind()
        {
            using (var conn = TestServer.NewDatabase())
            {
                Datadict.CreateDATADICT(conn);
                // A table of that name already exists, so CreateTable fails, and no DATADICT entry
                // may remain.
                Sql(conn, "CREATE TABLE [TSTORD] ([ORDNUM] [char](10) NOT NULL)");
                Assert.Throws<SqlException>(() => Datadict.CreateTable(conn, Orders));
                Assert.Empty(Datadict.GetTableNames(conn));

                // the entry insert fails after the table was made: the table is rolled back with it
                Sql(conn, "DROP TABLE [TSTORD]");
                Datadict.CreateTable(conn, Orders);
                // Dropping only the SQL table leaves TSTORD's DATADICT entry behind, and that
                // leftover entry is what makes the next entry insert fail.
                Sql(conn, "DROP TABLE [TSTORD]");
                Assert.Throws<SqlException>(() => Datadict.CreateTable(conn, Orders));
                Assert.False(Datadict.TableExists(conn, "TSTORD"));
            }
        }

        [Fact]
        public void ReadsTheDatabaseCollationAndItsCodePage()
        {
            using (var conn = TestServer.NewDatabase())
            {
                // The collation name as the server reports it for the new database, and the
                // Windows code page that this collation uses.
                Assert.Equal("SQL_Latin1_General_CP1_CI_AS", Datadict.GetCollation(conn));
                Assert.Equal(1252, Datadict.GetCodePage(conn));
            }
        }
    }
}
