/*
 * Writes dataset definitions and data files into a temporary folder and reads them back through
 * Dataset and DatasetReader. ItemTable gives a table with a char name, a decimal, the four audit
 * stamp fields and an int16. Create writes the definition file and makes the folder that data
 * files go in. Record and B build binary records by hand, so the reader's handling of compression,
 * audit defaults and broken records can be checked; ReadError opens a reader, reads once and
 * returns whatever it threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LansaTra.DBToolsLib;
using Xunit;

namespace LansaTra.Tests
{
    public class DatasetTests : IDisposable
    {
        /// <summary>
        /// Each test instance has a folder of its own, since xUnit builds a new instance for every
        /// test; Dispose deletes the folder with its contents.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "lansatra-ds-" + Guid.NewGuid().ToString("N"));

        public DatasetTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        // ITEM: NAME char(10), AMOUNT decimal 3 bytes/2 dec, the four audit stamp fields, QTY int16.
        static DCTTABLE ItemTable(ushort nameLength = 10)
        {
            var fields = new[] {
                new DCTFIELD { fieldName = "NAME", type = DCTFIELD.FIELD_TYPE_CHAR, length = nameLength },
                new DCTFIELD { fieldName = "AMOUNT", type = DCTFIELD.FIELD_TYPE_DECIMAL, length = 3, numDecimals = 2 },
                new DCTFIELD { fieldName = "AUDTDATE", type = DCTFIELD.FIELD_TYPE_DATE, length = 5 },
                new DCTFIELD { fieldName = "AUDTTIME", type = DCTFIELD.FIELD_TYPE_TIME, length = 5 },
                new DCTFIELD { fieldName = "AUDTUSER", type = DCTFIELD.FIELD_TYPE_CHAR, length = 8 },
                new DCTFIELD { fieldName = "AUDTORG", type = DCTFIELD.FIELD_TYPE_CHAR, length = 6 },
                new DCTFIELD { fieldName = "QTY", type = DCTFIELD.FIELD_TYPE_INT16, length = 2 },
            };
            // Offsets follow the field lengths: NAME 0, AMOUNT 10, AUDTDATE 13, AUDTTIME 18,
            // AUDTUSER 23, AUDTORG 31, QTY 37, giving reclen 39 with the default NAME length.
            ushort offset = 0;
            foreach (var f in fields) { f.offset = offset; offset += f.length; }
            // firstAuditFld 2 is AUDTDATE, the first of the four audit stamp fields.
            return new DCTTABLE {
                tableName = "item", reclen = offset, numFields = (ushort)fields.Length, numKeys = 1,
                flgs = DCTTABLE.AUDIT_STAMP_FLAG, firstAuditFld = 2, fields = fields,
                keys = new[] { new DCTKEY { flgs = 0, numSegments = 1, segments = new ushort[] { 0 } } },
            };
        }

        Dataset Create(Dataset.DataFormat format, params DCTTABLE[] tables)
        {
            var ds = new Dataset(_dir, "sample.dct");
            ds.create(new List<DCTTABLE>(tables), format, OrgType.COMPANY, "Latin1_General", 1252);
            // create does not make the data folder itself, and the tests write data files into it.
            Directory.CreateDirectory(ds.getDataPath());
            return ds;
        }

        [Fact]
        public void CreateLoadLookupSizesAndDrop()
        {
            // Both tables are named item; the second has a 300-byte NAME.
            Create(Dataset.DataFormat.CSV, ItemTable(), ItemTable(300));
            // Five bytes of data for ITEM, the figure getSize reports below.
            File.WriteAllText(Path.Combine(_dir, "SAMPLE", "ITEM.CSV"), "12345");

            // Opened again by its name alone, in another case and without .dct, and it still finds
            // what create wrote.
            var ds = new Dataset(_dir, "Sample");
            Assert.True(ds.exists());
            Assert.Equal(Dataset.DataFormat.CSV, ds.getDataFormat());
            Assert.Equal(Dataset.DctVersion.v2_0, ds.getVersion()); // a field longer than 255
            Assert.Equal("Latin1_General", ds.getCollation());
            Assert.Equal(2, ds.getTableCount());
            // Lookup by name trims blanks and ignores case; a missing name gives null, while an
            // index past the end throws.
            DCTTABLE item = ds.getTable(" item ");
            Assert.Equal(new[] { "NAME", "AMOUNT", "AUDTDATE", "AUDTTIME", "AUDTUSER", "AUDTORG", "QTY" },
                Array.ConvertAll(item.fields, f => f.fieldName));
            Assert.Equal(2, item.fields[1].numDecimals);
            Assert.Equal((ushort)300, ds.getTable(1).fields[0].length);
            Assert.Null(ds.getTable("NOSUCH"));
            Assert.Throws<ArgumentException>(() => ds.getTable(2));
            // Only one data file was written, so the total equals its size.
            Assert.Equal(5UL, ds.getSize("ITEM"));
            Assert.Equal(5UL, ds.getTotalSize());

            // drop removes the definition file and the data folder together.
            ds.drop();
            Assert.False(ds.exists());
            Assert.False(File.Exists(Path.Combine(_dir, "SAMPLE.DCT")));
            Assert.False(Directory.Exists(ds.getDataPath()));
        }

        [Fact]
        public void DropWithoutDataFolder()
        {
            var ds = new Dataset(_dir, "nodata");
            // No field is longer than 255 bytes, so the version is v1_0; no data folder is made
            // for this dataset.
            ds.create(new List<DCTTABLE> { ItemTable() }, Dataset.DataFormat.DBDUMP, OrgType.File);
            Assert.Equal(Dataset.DctVersion.v1_0, ds.getVersion());
            ds.drop();
            Assert.False(ds.exists());
            // A new instance confirms that the definition file itself is gone.
            Assert.False(new Dataset(_dir, "nodata").exists());
        }

        static byte[] Record(params byte[][] parts)
        {
            // Each record is a 2-byte length in machine byte order followed by its parts; rec1's
            // parts total 5+3+5+5+3+6+2 = 29 bytes.
            var ms = new MemoryStream();
            int len = 0;
            foreach (var p in parts) len += p.Length;
            ms.Write(BitConverter.GetBytes((short)len), 0, 2);
            foreach (var p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Shortens byte literals; char arguments such as 'A' convert to their codes before the
        /// cast.
        /// </summary>
        static byte[] B(params int[] v) { return Array.ConvertAll(v, x => (byte)x); }

        // The reader keeps its file open until Close.
        static Exception ReadError(Dataset ds)
        {
            // Close in finally releases the file, so the following step can overwrite it.
            var rdr = new DatasetReader(ds, "ITEM");
            try { rdr.Read(); return null; }
            catch (Exception ex) { return ex; }
            finally { rdr.Close(); }
        }

        [Fact]
        public void ReadsRecWithCompressionAndAuditStamps()
        {
            var ds = Create(Dataset.DataFormat.DBDUMP, ItemTable());
            var spaces5 = B(0x20, 0x20, 0x20, 0x20, 0x20);
            var file = new MemoryStream();
            // "AB" + 8 spaces compressed; -12.50; blank date and time; blank user; org "ORG1"
            var rec1 = Record(B('A', 'B', 0, 0x20, 8), B(0x80, 0x12, 0x50), spaces5, B(0, 0, 0, 0, 0),
                B(0, 0x20, 8), B('O', 'R', 'G', '1', 0x20, 0x20), B(7, 0));
            // full 10 chars; 12.34 with a compressed run of zeros; stored date, time, user
            var rec2 = Record(B('0', '1', '2', '3', '4', '5', '6', '7', '8', '9'), B(0xFE, 0x00, 1, 0x12, 0x34),
                B(0x00, 0x20, 0x24, 0x12, 0x31), B(0x00, 0x13, 0x05, 0x09, 0x00), B('U', 'S', 'E', 'R', 0, 0x20, 4),
                B(0, 0x20, 6), B(0xFF, 0xFF));
            file.Write(rec1, 0, rec1.Length);
            file.Write(rec2, 0, rec2.Length);
            File.WriteAllBytes(ds.getTableDataFile("ITEM"), file.ToArray());

            var rdr = new DatasetReader(ds, "ITEM");
            Assert.True(rdr.Read());
            // The value expanded to 10 characters is returned without its trailing blanks.
            Assert.Equal("AB", rdr.GetValue(0));
            Assert.Equal(-12.50m, rdr.GetValue(1));
            // A blank audit date is read as today's date in yyyyMMdd form, and a blank time as a
            // non-zero time.
            Assert.Equal(int.Parse(DateTime.Now.ToString("yyyyMMdd")), rdr.GetValue(2));
            Assert.NotEqual(0, rdr.GetValue(3));
            // A blank audit user is read as ADMIN.
            Assert.Equal("ADMIN", rdr.GetValue(4));
            Assert.Equal("ORG1", rdr.GetValue(5));
            Assert.Equal((short)7, rdr.GetValue(6));
            // The override replaces the org value read from the record.
            rdr.SetAuditstampOrgID("NEWORG");
            Assert.Equal("NEWORG", rdr.GetValue(5));

            Assert.True(rdr.Read());
            Assert.Equal("0123456789", rdr.GetValue(0));
            Assert.Equal(12.34m, rdr.GetValue(1));
            Assert.Equal(20241231, rdr.GetValue(2));
            Assert.Equal(13050900, rdr.GetValue(3));
            Assert.Equal("USER", rdr.GetValue(4));
            Assert.Equal((short)-1, rdr.GetValue(6));
            Assert.False(rdr.Read());
            // Counts only the reads that returned a record; the final false Read adds none.
            Assert.Equal(2, rdr.RecordsRead());
            rdr.Close();

            // a run past the field's end, and a record cut short
            File.WriteAllBytes(ds.getTableDataFile("ITEM"), Record(B('A', 0, 0x20, 12), B(0x80, 0x12, 0x50)));
            // A run of 12 after one character overflows the 10-character field.
            Assert.Equal("bad compression sequence", ReadError(ds).Message);
            // The record claims a length of 40 but holds only one data byte.
            File.WriteAllBytes(ds.getTableDataFile("ITEM"), B(40, 0, 'A'));
            Assert.StartsWith("Error with formatting of", ReadError(ds).Message);
        }

        [Fact]
        public void ReadsCsvAndReportsMalformedLines()
        {
            var ds = Create(Dataset.DataFormat.CSV, ItemTable());
            // The first field is quoted and holds a comma and doubled quotes; the third line has
            // only six of the seven fields.
            File.WriteAllText(ds.getTableDataFile("ITEM"),
                "NAME,AMOUNT,AUDTDATE,AUDTTIME,AUDTUSER,AUDTORG,QTY\r\n" +
                "\"A,\"\"B\"\"\",-1.5,20240101,0,,ORG,3\r\n" +
                "C,2,20240102,0,U,ORG\r\n");

            var rdr = new DatasetReader(ds, "ITEM");
            Assert.True(rdr.Read());
            Assert.Equal("A,\"B\"", rdr.GetValue(0));
            Assert.Equal(-1.5m, rdr.GetValue(1));
            Assert.Equal(0, rdr.GetValue(3));   // no audit defaulting in CSV
            Assert.Equal("", rdr.GetValue(4));
            Assert.Equal("Line 3: Too few fields on line", Assert.Throws<Exception>(() => rdr.Read()).Message);
            rdr.Dispose(); // as a using block ends: the file is closed
            Assert.True(rdr.IsClosed);

            File.WriteAllText(ds.getTableDataFile("ITEM"), "header\n\"X\"Y,1,1,1,U,O,1\n");
            Assert.Equal("Line 2: Invalid character after end quote", ReadError(ds).Message);
            // Fields are numbered from 1, starting at NAME, whose 10 characters the 11-letter
            // value exceeds.
            File.WriteAllText(ds.getTableDataFile("ITEM"), "header\nABCDEFGHIJK,1,1,1,U,O,1\n");
            Assert.Equal("Line 2: Data too long for field 1", ReadError(ds).Message);
        }
    }
}
