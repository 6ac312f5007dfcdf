/*
 * Represents a named dataset: a binary dictionary file (the name plus .DCT) in a directory, and a
 * subdirectory of the same name that holds one data file per table. The constructor normalizes the
 * name. When the dictionary exists, loadDictionary parses it (header, then table, field and key
 * definitions to end of file) and the data file sizes are totalled. create removes any existing
 * dictionary and data, writes a new dictionary with writeDictionary, then reads it back, so
 * in-memory state always comes from the file. The header text and record layouts in the read and
 * write paths must stay in step.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace LansaTra.DBToolsLib
{
    public class Dataset
    {
        private string _datasetPath;
        private string _datasetName;
        /// <summary>
        /// Subdirectory named after the normalized dataset, holding the per-table .REC or .CSV
        /// files.
        /// </summary>
        private string _dataPath;
        /// <summary>
        /// Decides the data file extension and mask. It is set from the header's Format line when a
        /// dictionary is loaded and defaults to DBDUMP otherwise.
        /// </summary>
        private DataFormat _format;
        private List<DCTTABLE> _tables;
        /// <summary>
        /// Sum of the lengths of data files that match the current format's mask. It is set by
        /// calcTotalSize, which only the constructor calls, and zeroed by drop.
        /// </summary>
        private ulong _totalSize;
        private bool _exists = false;
        /// <summary>
        /// Selects the width of the field length on disk: one byte in 1.0, two bytes in 2.0.
        /// </summary>
        private DctVersion _dctVersion;
        private string _collation;
        private int _codePage;

        public enum DataFormat
        {
            [Description("CSV")]
            CSV,
            [Description("DBDump (REC)")]
            DBDUMP
        }

        public enum DctVersion
        {
            [Description("1.0")]
            v1_0,
            [Description("2.0")]
            v2_0
        }

        /// <summary>
        /// Example: datasetName " cust.dct" has a .dct extension, matched case-insensitively, so it
        /// becomes " cust" and then "CUST". The dictionary is then datasetPath\CUST.DCT and the
        /// data lives in datasetPath\CUST.
        /// </summary>
        public Dataset(string datasetPath, string datasetName)
        {
            _datasetPath = datasetPath;

            // strip ".DCT" extension
            if (Path.GetExtension(datasetName).Equals(".DCT", StringComparison.InvariantCultureIgnoreCase))
            {
                _datasetName = Path.GetFileNameWithoutExtension(datasetName);
            }
            else
            {
                _datasetName = datasetName;
            }

            // normalize the name
            _datasetName = normalizeName(_datasetName);

            _dataPath = Path.Combine(_datasetPath, _datasetName);
            _format = DataFormat.DBDUMP;
            _tables = null;
            _totalSize = 0;
            _exists = false;
            _dctVersion = DctVersion.v1_0;
            _collation = "";
            _codePage = 0;

            // Without a dictionary file the object keeps the defaults above, with _tables null, so
            // getTableCount returns 0 and getTable returns null.
            FileInfo dctFile = new FileInfo(getDctFilename());
            if (dctFile.Exists)
            {
                _exists = true;
                loadDictionary();
                calcTotalSize();
            }
        }

        public bool exists()
        {
            return _exists;
        }

        public DctVersion getVersion()
        {
            return _dctVersion;
        }

        public static string getVersionDesription(DctVersion version)
        {
            return version.GetDescription();
        }

        /// <summary>
        /// Deletes the dictionary first, then the .REC and .CSV files and the data subdirectory.
        /// Tables, size, existence flag and version are reset only after every step succeeds.
        /// </summary>
        public void drop()
        {
            // delete DCT file
            FileInfo fileDCT = new FileInfo(getDctFilename());
            if (fileDCT.Exists)
                fileDCT.Delete();

            // delete all the files in the data subdir if the subdir exists
            DirectoryInfo di = null;
            // If deletion fails, e.g. the data folder is not empty, the method returns early and
            // the in-memory state is kept.
            try
            {
                di = new DirectoryInfo(_dataPath);
                if (di.Exists)
                {
                    DeleteDataFiles(di, "*.REC");
                    DeleteDataFiles(di, "*.CSV");

                    // delete the data subdir
                    Directory.Delete(_dataPath);
                }
            }
            catch
            {
                return;
            }

            _tables = null;
            _totalSize = 0;
            _exists = false;
            _dctVersion = DctVersion.v1_0;
        }

        private void DeleteDataFiles(DirectoryInfo di, string mask)
        {
            foreach (FileInfo fi in di.GetFiles(mask))
                fi.Delete();
        }

        /// <summary>
        /// Starts clean via drop, picks the version from the field lengths, writes the dictionary
        /// and reloads it. Afterwards the format, tables, collation and code page are those parsed
        /// back from the written header. Returns true on every path; I/O failures surface as
        /// exceptions.
        /// </summary>
        public bool create(List<DCTTABLE> tables, DataFormat format, OrgType orgType,
            string collation = null, int codePage = 1252)
        {
            drop();

            if (largeFieldExists(tables))
                _dctVersion = DctVersion.v2_0;
            else
                _dctVersion = DctVersion.v1_0;

            _collation = collation == null ? "" : collation;
            _codePage = codePage;

            writeDictionary(tables, format, orgType);
            loadDictionary();
            _exists = true;

            return true;
        }

        /// <summary>
        /// A length above 255 cannot fit the one-byte length of a 1.0 field record, so any such
        /// field forces 2.0 for the whole dictionary.
        /// </summary>
        private bool largeFieldExists(List<DCTTABLE> tables)
        {
            foreach (DCTTABLE table in tables)
                foreach (DCTFIELD field in table.fields)
                {
                    if (field.length > 255)
                        return true;
                }

            return false;
        }

        public string getDatasetPath()
        {
            return _datasetPath;
        }

        public string getDatasetName()
        {
            return _datasetName;
        }

        public string getDataPath()
        {
            return _dataPath;
        }

        public DataFormat getDataFormat()
        {
            return _format;
        }

        public static string getDataFormatDescription(DataFormat format)
        {
            return format.GetDescription();
        }

        public string getCollation()
        {
            return _collation;
        }

        public int getCodePage()
        {
            return _codePage;
        }

        public void setCodePage(int codePage)
        {
            _codePage = codePage;
        }

        public int getTableCount()
        {
            if (_tables == null)
                return 0;

            return _tables.Count;
        }

        public List<DCTTABLE> getTables()
        {
            return _tables;
        }

        /// <summary>
        /// Returns null before a dictionary is loaded. Once the list is loaded, an out-of-range
        /// index throws ArgumentException instead.
        /// </summary>
        public DCTTABLE getTable(int indx)
        {
            if (_tables == null)
                return null;

            if (indx < 0 || indx >= _tables.Count)
                throw new ArgumentException("invalid value for indx");

            return _tables[indx];
        }

        /// <summary>
        /// The search name gets the same trim and upper-casing applied when loading, so "cust "
        /// finds table CUST; the comparison itself is exact.
        /// </summary>
        public DCTTABLE getTable(string tableName)
        {
            if (_tables == null)
                return null;

            string normName = normalizeName(tableName);

            foreach (DCTTABLE t in _tables)
            {
                if (t.tableName.Equals(normName))
                    return t;
            }

            return null;
        }

        public ulong getTotalSize()
        {
            return _totalSize;
        }

        /// <summary>
        /// Only trims the name, without upper-casing it. The extension follows the current format,
        /// and a missing file counts as size 0.
        /// </summary>
        public ulong getSize(string tableName)
        {
            FileInfo fileData = new FileInfo(Path.Combine(_dataPath,
                tableName.Trim() + getDataFileExt()));

            if (!fileData.Exists)
                return 0;

            return (ulong)fileData.Length;
        }

        public string getTableDataFile(string tableName)
        {
            return Path.Combine(_dataPath, tableName.Trim() + getDataFileExt());
        }

        /// <summary>
        /// An invalid data path or a missing directory leaves the total at 0. Only files that match
        /// the current format's mask are summed.
        /// </summary>
        private void calcTotalSize()
        {
            _totalSize = 0;

            DirectoryInfo di = null;
            try
            {
                di = new DirectoryInfo(_dataPath);
            }
            catch
            {
                return;
            }

            if (!di.Exists)
                return;

            foreach (FileInfo fileData in di.GetFiles(getDataFileMask()))
            {
                _totalSize += (ulong)fileData.Length;
            }
        }

        /// <summary>
        /// Returns the Windows-1252 encoding regardless of the stored code page.
        /// </summary>
        public Encoding getPreferredEncoding()
        {
            return Encoding.GetEncoding(1252);
        }

        private string getDctFilename()
        {
            return Path.Combine(_datasetPath, _datasetName + ".DCT");
        }

        /// <summary>
        /// This extension and the mask below must agree, because getSize builds file names with one
        /// and calcTotalSize lists files with the other.
        /// </summary>
        private string getDataFileExt()
        {
            switch (_format)
            {
                case DataFormat.CSV:
                    return ".CSV";

                case DataFormat.DBDUMP:
                    return ".REC";

                default:
                    throw new Exception("unhandled data format " +
                        _format.ToString());
            }
        }

        private string getDataFileMask()
        {
            switch (_format)
            {
                case DataFormat.CSV:
                    return "*.CSV";

                case DataFormat.DBDUMP:
                    return "*.REC";

                default:
                    throw new Exception("unhandled data format " +
                        _format.ToString());
            }
        }

        // normalization consists of trimming trailing whitespace and converting
        // all to upper case
        private string normalizeName(string s)
        {
            return s.Trim().ToUpper();
        }

        /// <summary>
        /// Replaces _tables with an empty list before opening the file; the reader and stream are
        /// closed even when parsing throws. The header's table count is not used. Table definitions
        /// are read back to back from offset 512 until end of stream, and each readTableDef call
        /// consumes exactly one table with its fields and keys.
        /// </summary>
        private void loadDictionary()
        {
            string fileName = getDctFilename();
            FileStream stm = null;
            BinaryReader rdrDct = null;

            _tables = new List<DCTTABLE>();

            try
            {
                stm = new FileStream(fileName, FileMode.Open, FileAccess.Read,
                    FileShare.Read);
                rdrDct = new BinaryReader(stm);

                // read DCT header
                readHeader(rdrDct);

                // read body and load tables
                while (stm.Position < stm.Length)
                {
                    DCTTABLE table = readTableDef(rdrDct);
                    _tables.Add(table);
                }
            }
            finally
            {
                if (rdrDct != null)
                    rdrDct.Close();

                if (stm != null)
                    stm.Close();
            }
        }

        /// <summary>
        /// Parses the text header from the first 300 bytes, then seeks to 512, where table
        /// definitions start. The first 15 characters must be "DB-Dump v1.0   " or "DB-Dump v2.0
        /// " (the version is padded to seven by writeHeader); anything else throws.
        /// </summary>
        private void readHeader(BinaryReader rdrDct)
        {
            string s = Utility.BytesToString(rdrDct.ReadBytes(300));

            // verify signature
            if (s.Substring(0, "DB-Dump v1.0   ".Length).Equals("DB-Dump v1.0   "))
            {
                _dctVersion = DctVersion.v1_0;
            }
            else if (s.Substring(0, "DB-Dump v2.0   ".Length).Equals("DB-Dump v2.0   "))
            {
                _dctVersion = DctVersion.v2_0;
            }
            else
            {
                throw new Exception("Not a valid DBDump dictionary");
            }

            // Any occurrence of "Format: CSV" selects CSV. Anything else, including a missing
            // line, means DBDUMP.
            if (s.Contains("Format: CSV"))
            {
                _format = DataFormat.CSV;
            }
            else
            {
                _format = DataFormat.DBDUMP;
            }

            // Takes the text between "Collation: " and the next CRLF. An empty value leaves
            // _collation unchanged.
            const string str_collation = "Collation: ";
            int i = s.IndexOf(str_collation);
            if (i >= 0)
            {
                i += str_collation.Length;
                int iEnd = s.IndexOf("\r\n", i);
                if (iEnd > i)
                {
                    _collation = s.Substring(i, iEnd - i);
                }
            }

            // A value that fails to parse sets _codePage to 0, because TryParse writes 0 to its
            // out argument on failure. An empty value leaves it unchanged.
            const string str_codepage = "Code page: ";
            i = s.IndexOf(str_codepage);
            if (i >= 0)
            {
                i += str_codepage.Length;
                int iEnd = s.IndexOf("\r\n", i);
                if (iEnd > i)
                {
                    int.TryParse(s.Substring(i, iEnd - i), out _codePage);
                }
            }

            rdrDct.BaseStream.Position = 512;
        }

        /// <summary>
        /// A table record is an 8-byte name followed by five 16-bit values, then numFields field
        /// records and numKeys key records. The counts must match what writeTableDef wrote.
        /// </summary>
        private DCTTABLE readTableDef(BinaryReader rdrDct)
        {
            DCTTABLE t = new DCTTABLE();

            // load table data
            string tblName = Utility.BytesToString(rdrDct.ReadBytes(8));
            t.tableName = normalizeName(tblName);
            t.reclen = rdrDct.ReadUInt16();
            t.numFields = rdrDct.ReadUInt16();
            t.numKeys = rdrDct.ReadUInt16();
            t.flgs = rdrDct.ReadUInt16();
            t.firstAuditFld = rdrDct.ReadUInt16();

            // load each field of the table
            t.fields = new DCTFIELD[t.numFields];
            for (int i = 0; i < t.numFields; i++)
            {
                t.fields[i] = readFieldDef(rdrDct);
            }

            // load each key of the table
            t.keys = new DCTKEY[t.numKeys];
            for (int i = 0; i < t.numKeys; i++)
            {
                t.keys[i] = readKeyDef(rdrDct);
            }

            return t;
        }

        /// <summary>
        /// Field record layout: 10-byte name, 16-bit offset, length (one byte in 1.0, two in 2.0),
        /// then type and decimals as single bytes. That makes 15 bytes in 1.0 and 16 in 2.0.
        /// </summary>
        private DCTFIELD readFieldDef(BinaryReader rdrDct)
        {
            DCTFIELD f = new DCTFIELD();

            string fldName = Utility.BytesToString(rdrDct.ReadBytes(10));
            f.fieldName = normalizeName(fldName);
            f.offset = rdrDct.ReadUInt16();
            if (_dctVersion == DctVersion.v1_0)
                f.length = rdrDct.ReadByte();
            else if (_dctVersion == DctVersion.v2_0)
                f.length = rdrDct.ReadUInt16();
            else
                throw new Exception("Unknown DCT version");
            f.type = rdrDct.ReadByte();
            f.numDecimals = rdrDct.ReadByte();

            return f;
        }

        /// <summary>
        /// Key record layout: flags, segment count, then segment numbers as single bytes, padded
        /// out to 10 slots. It is 12 bytes whenever numSegments is 10 or fewer.
        /// </summary>
        private DCTKEY readKeyDef(BinaryReader rdrDct)
        {
            DCTKEY k = new DCTKEY();

            k.flgs = rdrDct.ReadByte();
            k.numSegments = rdrDct.ReadByte();
            k.segments = new ushort[k.numSegments];
            for (int i = 0; i < k.segments.Length; i++)
            {
                k.segments[i] = rdrDct.ReadByte();
            }

            // eat padding, don't store
            if (k.numSegments < 10)
                rdrDct.ReadBytes(10 - k.numSegments);

            return k;
        }

        /// <summary>
        /// FileMode.Create truncates any existing dictionary. The writer is flushed and closed even
        /// when writing throws.
        /// </summary>
        private void writeDictionary(List<DCTTABLE> tables, DataFormat format,
            OrgType orgType)
        {
            string fileName = getDctFilename();
            FileStream stm = null;
            BinaryWriter wrtr = null;

            try
            {
                stm = new FileStream(fileName, FileMode.Create);
                wrtr = new BinaryWriter(stm);

                writeHeader(wrtr, tables.Count, format, orgType);

                foreach (DCTTABLE t in tables)
                    writeTableDef(wrtr, t);
            }
            finally
            {
                if (wrtr != null)
                {
                    wrtr.Flush();
                    wrtr.Close();
                }

                if (stm != null)
                    stm.Close();
            }
        }

        /// <summary>
        /// Returns "***" for months outside 1 to 12.
        /// </summary>
        private string getMonthAbbrev(int month)
        {
            string[] sMonthAbbrevs = new string[] { "JAN", "FEB", "MAR", "APR",
                "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

            if (month < 1 || month > 12)
                return "***";

            return sMonthAbbrevs[month-1];
        }

        /// <summary>
        /// The database ID is cut to 6 characters and the name line to 30, so dataset INVENTORYDATA
        /// gives ID INVENT. The version is left-aligned in seven characters, producing the exact
        /// "DB-Dump v1.0   " prefix readHeader checks. The text ends with character 26.
        /// </summary>
        private void writeHeader(BinaryWriter wrtr, int numTables,
            DataFormat format, OrgType orgType)
        {
            string v;
            if (_dctVersion == DctVersion.v1_0)
                v = "v1.0";
            else if (_dctVersion == DctVersion.v2_0)
                v = "v2.0";
            else
                throw new Exception("Unknown DCT version");

            string dbName;
            if (_datasetName.Length <= 6)
                dbName = _datasetName;
            else
                dbName = _datasetName.Substring(0, 6);

            string dbPath;
            if (_datasetName.Length <= 30)
                dbPath = _datasetName;
            else
                dbPath = _datasetName.Substring(0, 30);

            // The date text is the month abbreviation, two-digit day and four-digit year,
            // separated by hyphens.
            string date = getMonthAbbrev(DateTime.Today.Month) + "-" +
                DateTime.Today.ToString("dd-yyyy");
            string time = DateTime.Now.ToString("HH:mm:ss");
            string fmt = format == DataFormat.CSV ? "CSV" : "REC";

            // write each value
            string hdr1 = string.Format("DB-Dump {6,-7}\r\n" +
                "Database ID: {0,-6}\r\n" +
                "Name: {1,-30}\r\n" +
                "Number of tables: {2,-4}\r\n" +
                "Date: {3}\r\n" +
                "Time: {4}\r\n" +
                "Description: \r\n" +
                "Format: {5}\r\n" +
                "Collation: {7}\r\n" +
                "Code page: {8}\r\n" +
                (char)26,
                dbName, dbPath, numTables.ToString(), date, time, fmt,
                v, _collation, _codePage);

            wrtr.Write(Utility.StringToBytes(hdr1));

            // write padding
            byte[] hdr2 = new byte[512 - hdr1.Length];
            // Indexes are offsets into the padding, so subtracting hdr1.Length places these flags
            // at header positions 449 and 451, counting hdr1 characters plus padding bytes. Both
            // lie beyond the 300 bytes readHeader parses, so loading ignores them.
            byte orgTypeValue = (orgType == OrgType.File) ? (byte)0 : (byte)1;
            hdr2[449 - hdr1.Length] = orgTypeValue;
            byte dictLocReplicateValue = 1; // hard-coded
            hdr2[451 - hdr1.Length] = dictLocReplicateValue;
            wrtr.Write(hdr2);
        }

        /// <summary>
        /// The name is space-padded to 8 characters. The loops use numFields and numKeys, so these
        /// counts must not exceed the array lengths.
        /// </summary>
        private void writeTableDef(BinaryWriter wrtr, DCTTABLE dcttbl)
        {
            // write each value
            wrtr.Write(Utility.StringToBytes(dcttbl.tableName.PadRight(8)));
            wrtr.Write(dcttbl.reclen);
            wrtr.Write(dcttbl.numFields);
            wrtr.Write(dcttbl.numKeys);
            wrtr.Write(dcttbl.flgs);
            wrtr.Write(dcttbl.firstAuditFld);

            // write each field
            for (int i = 0; i < dcttbl.numFields; i++)
                writeFieldDef(wrtr, dcttbl.fields[i]);

            // write each key
            for (int i = 0; i < dcttbl.numKeys; i++)
                writeKeyDef(wrtr, dcttbl.keys[i]);
        }

        /// <summary>
        /// Mirrors readFieldDef. In 1.0 the length is cast to a byte, which is why create switches
        /// to 2.0 when any length exceeds 255.
        /// </summary>
        private void writeFieldDef(BinaryWriter wrtr, DCTFIELD dctfld)
        {
            wrtr.Write(Utility.StringToBytes(dctfld.fieldName.PadRight(10)));
            wrtr.Write(dctfld.offset);
            if (_dctVersion == DctVersion.v1_0)
                wrtr.Write((byte)dctfld.length);
            else if (_dctVersion == DctVersion.v2_0)
                wrtr.Write(dctfld.length);
            else
                throw new Exception("Unknown DCT version");
            wrtr.Write((byte)dctfld.type);
            wrtr.Write((byte)dctfld.numDecimals);
        }

        /// <summary>
        /// Always writes exactly 10 segment bytes after the flags and count, zero-filling unused
        /// slots; this matches the padding readKeyDef skips.
        /// </summary>
        private void writeKeyDef(BinaryWriter wrtr, DCTKEY dctkey)
        {
            wrtr.Write((byte)dctkey.flgs);
            wrtr.Write((byte)dctkey.numSegments);
            for (int j = 0; j < 10; j++)
            {
                byte seg = 0;
                if (j < dctkey.segments.Length)
                {
                    wrtr.Write((byte)dctkey.segments[j]);
                }
                else
                {
                    wrtr.Write(seg);
                }
            }
        }
    }
}
