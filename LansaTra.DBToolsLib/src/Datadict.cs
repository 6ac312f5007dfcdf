using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;

namespace LansaTra.DBToolsLib
{
    public partial class Datadict
    {
        /// <summary>
        /// The TABLENAME/TABLEDATA header occupies the first 4 bytes: a header length word and a
        /// total length word.
        /// </summary>
        const int OFFSET_TABLE_INFO = 4;		// offset to the TABLEINFO structure in the DataDict TABLEDATA row
        /// <summary>
        /// This follows a 22-byte table header and room for 15 keys of 24 bytes each.
        /// </summary>
        const int OFFSET_FIELD_INFO = 386;  // offset to the list of field definitions in the DataDict TABLEDATA row

        /// <summary>
        /// table definition
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        //	typedef struct _DDTABLE
        //	{
        //		CHAR		sName[8];						/* Table name								*/
        //		unsigned short	wRecordLength;					/* Table record length						*/
        //		unsigned short	wNoOfFields;					/* No of fields in the table				*/
        //		unsigned short	wNoOfKeys;						/* No of keys in the table					*/
        //		unsigned short	wFlags;							/* Table flags								*/
        //		unsigned short	wFirstAuditField;				/* Ordinal of first audit trail field		*/
        //		unsigned short	wAuditStampOffset;				/* Offset to audit trail stamp				*/
        //		unsigned short  wTotalKeySegments;				/* Total no of segments in all the keys		*/
        //
        //	} DDTABLE, * LPDDTABLE;


        private struct DDTable
        {
            /// <summary>
            /// This is fixed at 8 bytes so the marshalled struct is 22 bytes with Pack = 1.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] sName;
            public ushort wRecordLength;
            public ushort wNoOfFields;
            public ushort wNoOfKeys;
            public ushort wFlags;
            public ushort wFirstAuditField;
            public ushort wAuditStampOffset;
            public ushort wTotalKeySegments;
        }


        //	typedef struct _DDFIELD
        //	{
        //		CHAR		sName[10];						/* Field name								*/
        //		unsigned short	wOffset;						/* Offset from the beginning of the record	*/
        //		unsigned short	wLength;						/* Field length								*/
        //		unsigned short	wType;							/* Field type: A, N, B, D etc				*/
        //		unsigned short	wDecimals;						/* Decimal length for number fields			*/
        //
        //	} DDFIELD, * LPDDFIELD;
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DDField
        {
            /// <summary>
            /// This is fixed at 10 bytes so each marshalled field entry is 18 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] sName;
            public ushort wOffset;
            public ushort wLength;
            public ushort wType;
            public ushort wDecimals;
        }


        //	typedef struct _DDKEY
        //	{
        //		unsigned short	wFlags;
        //		unsigned short  wNoOfSegments;					/* No of segments for this key				*/
        //		unsigned short	wSegments[MAX_SEGS_PER_KEY];	/* Ordinals of each segment in the key */
        //		
        //	} DDKEY, * LPDDKEY;
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DDKey
        {
            public ushort wFlags;
            public ushort wNoOfSegments;
            /// <summary>
            /// There are always 10 slots, making each key 24 bytes whatever wNoOfSegments is.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ushort[] Segments;
        }


        /// <summary>
        /// constructor
        /// </summary>
        public Datadict()
        {
        }


        /// <summary>
        /// create a table
        /// </summary>
        /// <param name="conn">open database connection</param>
        /// <param name="dcttbl">DCT table definition</param>
        public static void CreateTable(SqlConnection conn, DCTTABLE dcttbl)
        {
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = 0;
            // The command must carry the connection's transaction. SqlClient refuses to run
            // commands on a connection with a pending transaction otherwise. The table, its
            // indexes and its dictionary row are committed or rolled back together.
            cmd.Transaction = conn.BeginTransaction();
            try
            {
                // create the table
                cmd.CommandText = BuildCreateTableSQL(dcttbl);
                cmd.ExecuteNonQuery();

                // create the indices
                for (int i = 1; i < dcttbl.numKeys; i++)
                {
                    cmd.CommandText = BuildCreateIndexSQL(dcttbl, i);
                    cmd.ExecuteNonQuery();
                }

                // serialize the table data
                byte[] ddtableData = BuildDDTableData(dcttbl);

                // add the table's definition to the data dictionary
                cmd.CommandText = "INSERT INTO [dbo].[DATADICT] ([TABLENAME], [TABLEDATA]) VALUES (@TABLENAME, @TABLEDATA)";
                // DATADICT.TABLENAME is char(8), so the name is padded to 8. Longer names would
                // not fit.
                cmd.Parameters.Add("@TABLENAME", SqlDbType.Char, 8);
                // The binary parameter size is fixed to the serialized length so the whole buffer
                // is sent.
                cmd.Parameters.Add("@TABLEDATA", SqlDbType.Binary, ddtableData.Length);
                cmd.Parameters["@TABLENAME"].Value = dcttbl.tableName.PadRight(8);
                cmd.Parameters["@TABLEDATA"].Value = ddtableData;
                cmd.ExecuteNonQuery();

                cmd.Transaction.Commit();

            }
            catch (System.Exception ex)
            {
                if (cmd.Transaction != null)
                {
                    cmd.Transaction.Rollback();
                }

                // The transaction is rolled back before the error is passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// drop a table
        /// </summary>
        /// <param name="conn">open database connection</param>
        /// <param name="tableName">table name</param>
        public static void DropTable(SqlConnection conn, string tableName)
        {
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = 0;
            cmd.Transaction = conn.BeginTransaction();
            try
            {
                // Doubling ']' keeps the name inside the bracketed identifier. A null name becomes
                // empty.
                string quotedName = (tableName ?? "").Replace("]", "]]");

                // drop the table
                cmd.CommandText = string.Format("IF OBJECT_ID(@OBJECTNAME, 'U') IS NOT NULL DROP TABLE [dbo].[{0}]", quotedName);
                cmd.Parameters.AddWithValue("@OBJECTNAME", "[dbo].[" + quotedName + "]");
                cmd.ExecuteNonQuery();
                // remove it from the data dictionary
                cmd.CommandText = "DELETE FROM [dbo].[DATADICT] WHERE [TABLENAME] = @TABLENAME";
                cmd.Parameters.AddWithValue("@TABLENAME", (object)tableName ?? DBNull.Value);
                cmd.ExecuteNonQuery();

                cmd.Transaction.Commit();
            }
            catch (System.Exception ex)
            {
                if (cmd.Transaction != null)
                {
                    cmd.Transaction.Rollback();
                }

                throw ex;
            }

        }


        /// <summary>
        /// build the CREATE TABLE command
        /// </summary>
        /// <param name="dcttbl">DCT table definition</param>
        /// <returns>CREATE TABLE command</returns>
        private static string BuildCreateTableSQL(DCTTABLE dcttbl)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("CREATE TABLE [dbo].[{0}] (", dcttbl.tableName);

            for (int i = 0; i < dcttbl.numFields; i++)
            {
                DCTFIELD fld = dcttbl.fields[i];

                switch (fld.type)
                {
                    case DCTFIELD.FIELD_TYPE_CHAR:
                        sb.AppendFormat("[{0}] [char]({1}) NOT NULL, ", fld.fieldName, fld.length);
                        break;

                    case DCTFIELD.FIELD_TYPE_BINARY:
                        sb.AppendFormat("[{0}] [binary]({1}) NOT NULL, ", fld.fieldName, fld.length);
                        break;

                    case DCTFIELD.FIELD_TYPE_DATE:
                    case DCTFIELD.FIELD_TYPE_TIME:
                    case DCTFIELD.FIELD_TYPE_DECIMAL:
                        // Precision is twice the stored byte length minus one. For example,
                        // AUDTDATE with length 5 becomes decimal(9,0).
                        sb.AppendFormat("[{0}] [decimal]({1},{2}) NOT NULL, ", fld.fieldName, fld.length * 2 - 1, fld.numDecimals);
                        break;

                    case DCTFIELD.FIELD_TYPE_INT16:
                    case DCTFIELD.FIELD_TYPE_UINT16:
                        sb.AppendFormat("[{0}] [smallint] NOT NULL, ", fld.fieldName);
                        break;

                    case DCTFIELD.FIELD_TYPE_INT32:
                        sb.AppendFormat("[{0}] [int] NOT NULL, ", fld.fieldName);
                        break;

                    case DCTFIELD.FIELD_TYPE_DOUBLE:
                        // float(53) is SQL Server's 8-byte double precision.
                        sb.AppendFormat("[{0}] [float]({1}) NOT NULL, ", fld.fieldName, 53);
                        break;

                    case DCTFIELD.FIELD_TYPE_INT64:
                        sb.AppendFormat("[{0}] [bigint] NOT NULL, ", fld.fieldName);
                        break;

                    default:
                        throw new System.Exception("table contains unknown data type");
                }
            }

            // is there already a clustering key
            // if there is no index with clustered, we'll use the primary key anyway
            bool hasClustered = false;
            for (int i = 0; i < dcttbl.numKeys; i++)
            {
                // Flag bit 4 marks a clustered key. Only one index per table may be clustered.
                if ((dcttbl.keys[i].flgs & 4) != 0)
                {
                    hasClustered = true;
                    break;
                }
            }

            DCTKEY key = dcttbl.keys[0];
            // The primary key is clustered unless a different key claims the clustered slot.
            // Otherwise creating that key's index would fail because the table would already have
            // a clustered index.
            if (!hasClustered || (key.flgs & 4) != 0)
            {
                sb.AppendFormat("CONSTRAINT [{0}_KEY_0] PRIMARY KEY CLUSTERED (", dcttbl.tableName);
            }
            else
            {
                sb.AppendFormat("CONSTRAINT [{0}_KEY_0] PRIMARY KEY NONCLUSTERED (", dcttbl.tableName);
            }

            for (int i = 0; i < key.numSegments; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                // Segment values are ordinals into fields, so each must be below numFields.
                sb.AppendFormat("[{0}] ASC", dcttbl.fields[key.segments[i]].fieldName);
            }
            sb.Append("))");

            return sb.ToString();
        }


        /// <summary>
        /// build the CREATE INDEX command
        /// </summary>
        /// <param name="dcttbl">DCT table definition</param>
        /// <param name="keyNo">key number</param>
        /// <returns>CREATE INDEX command</returns>
        private static string BuildCreateIndexSQL(DCTTABLE dcttbl, int keyNo)
        {
            if (keyNo < 0 || keyNo >= dcttbl.numKeys)
            {
                throw new System.ApplicationException("invalid value for keyNo");
            }
            if (keyNo == 0)
            {
                throw new System.ApplicationException("method not valid for primary key");
            }

            StringBuilder sb = new StringBuilder();
            DCTKEY key = dcttbl.keys[keyNo];

            string duplicates;
            string clustered;

            // Flag bit 1 allows duplicate values. Without it the index is UNIQUE.
            if ((key.flgs & 1) == 0)
            {
                duplicates = "UNIQUE";
            }
            else
            {
                duplicates = "";
            }

            if ((key.flgs & 4) != 0)
            {
                clustered = "CLUSTERED";
            }
            else
            {
                clustered = "NONCLUSTERED";
            }

            // Index names are KEY_n without the table name. The primary key constraint carries the
            // table name because constraint names must be unique across the schema.
            sb.AppendFormat("CREATE {0} {1} INDEX [KEY_{2}] ON [dbo].[{3}] (", duplicates, clustered, keyNo, dcttbl.tableName);

            for (int i = 0; i < key.numSegments; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.AppendFormat("[{0}] ASC", dcttbl.fields[key.segments[i]].fieldName);
            }
            sb.Append(")");

            return sb.ToString();
        }


        /// <summary>
        /// create the DATADICT table
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        public static void CreateDATADICT(SqlConnection conn)
        {
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = 0;
            // TABLENAME is the clustered primary key, so each table has at most one dictionary
            // row.
            cmd.CommandText = "CREATE TABLE [dbo].[DATADICT] ([TABLENAME] [char](8) NOT NULL, [TABLEDATA] [image] NOT NULL, PRIMARY KEY CLUSTERED ([TABLENAME] ASC))";
            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// create the CSAPP table
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        public static void CreateCSAPP(SqlConnection conn)
        {
            DCTTABLE dcttbl = new DCTTABLE()
            {
                tableName = "CSAPP",
                flgs = 0x0003,
                firstAuditFld = 2,
            };

            DCTFIELD[] fields = new DCTFIELD[] {
                new DCTFIELD() { fieldName = "SELECTOR", type = DCTFIELD.FIELD_TYPE_CHAR, length = 2, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "SEQUENCE", type = DCTFIELD.FIELD_TYPE_CHAR, length = 2, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "AUDTDATE", type = DCTFIELD.FIELD_TYPE_DATE, length = 5, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "AUDTTIME", type = DCTFIELD.FIELD_TYPE_TIME, length = 5, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "AUDTUSER", type = DCTFIELD.FIELD_TYPE_CHAR, length = 8, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "AUDTORG", type = DCTFIELD.FIELD_TYPE_CHAR, length = 6, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "PGMID", type = DCTFIELD.FIELD_TYPE_CHAR, length = 2, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "PGMVER", type = DCTFIELD.FIELD_TYPE_CHAR, length = 3, numDecimals = 0, offset = 0 },
                new DCTFIELD() { fieldName = "DATALEVEL", type = DCTFIELD.FIELD_TYPE_INT16, length = 2, numDecimals = 0, offset = 0 },
            };

            // Fields are laid out back to back. The offsets come out as 0, 2, 4, 9, 14, 22, 28,
            // 30, 33 and the record length as 35.
            ushort offset = 0;
            ushort reclen = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                reclen += fields[i].length;
                fields[i].offset = offset;
                offset += fields[i].length;
            }
            dcttbl.reclen = reclen;

            dcttbl.numFields = (ushort)fields.Length;
            dcttbl.fields = fields;

            DCTKEY[] keys = new DCTKEY[] {
                new DCTKEY() {
                    // The single key is the primary key and is clustered, on SELECTOR and
                    // SEQUENCE.
                    flgs = 4,
                    numSegments = 2,
                    segments = new ushort[] {0, 1},
                }
            };
            dcttbl.numKeys = (ushort)keys.Length;
            dcttbl.keys = keys;

            CreateTable(conn, dcttbl);
        }

        /// <summary>
        /// determine total number of key segments in all keys
        /// </summary>
        /// <param name="dcttbl">DCT table record</param>
        /// <returns>total number of keys in all key segments</returns>
        private static ushort getTotalNumberOfKeySegments(DCTTABLE dcttbl)
        {
            ushort numKeySegs = 0;

            foreach (DCTKEY key in dcttbl.keys)
            {
                // The ushort sum wraps silently past 65535.
                numKeySegs += key.numSegments;
            }

            return numKeySegs;
        }


        /// <summary>
        /// get list of tables
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <returns>List of table names</returns>
        public static List<string> GetTableNames(SqlConnection conn)
        {
            List<string> tableList = new List<string>();

            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = 0;
            cmd.CommandText = "select [TABLENAME] from [DATADICT] order by [TABLENAME]";

            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // TABLENAME is char(8), so the trailing padding is trimmed.
                        tableList.Add(dr.GetString(0).Trim());
                    }
                }
            }
            finally
            {
                if (dr != null) { dr.Close(); }
            }

            return tableList;
        }


        /// <summary>
        /// get list of table definitions
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <returns>List of DCT table definitions</returns>
        public static List<DCTTABLE> GetTableDefinitions(SqlConnection conn)
        {
            List<DCTTABLE> tableList = new List<DCTTABLE>();

            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = 0;
            cmd.CommandText = "select [TABLEDATA] from [DATADICT] order by [TABLENAME]";

            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // get the table record length
                        byte[] hdr = new byte[OFFSET_TABLE_INFO];
                        dr.GetBytes(0, 0, hdr, 0, OFFSET_TABLE_INFO);
                        // Bytes 2-3 of TABLEDATA hold the total length of the serialized row. A
                        // second read then fetches exactly that many bytes.
                        ushort reclen = BitConverter.ToUInt16(hdr, 2);

                        // get the entire DATADICT.TABLEDATA
                        byte[] tblrec = new byte[reclen];
                        // The row is read again from offset 0, so the parser sees the whole
                        // record, header included.
                        dr.GetBytes(0, 0, tblrec, 0, reclen);

                        // convert the raw data from the database into a DCTTABLE structure
                        DCTTABLE dcttbl = ParseDDTableData(tblrec);
                        tableList.Add(dcttbl);
                    }
                }
            }
            finally
            {
                if (dr != null) { dr.Close(); }
            }

            return tableList;
        }


        /// <summary>
        /// convert serialized table info into a DCTTABLE structure
        /// </summary>
        /// <param name="tblrec">table data</param>
        /// <returns>DCT table record</returns>
        private static DCTTABLE ParseDDTableData(byte[] tblrec)
        {
            DCTTABLE dcttbl = new DCTTABLE();

            int ndx = 0;

            ushort wHeaderLength = BitConverter.ToUInt16(tblrec, ndx);ndx += 2;
            ushort wRecordLength = BitConverter.ToUInt16(tblrec, ndx);ndx += 2;

            // The header at offset 4 is 22 bytes: an 8-byte name followed by seven ushorts. Key
            // entries start at offset 26.
            ndx = OFFSET_TABLE_INFO; // skip the record length and some byte array with zeroes

            string tableName = Utility.BytesToString(tblrec, ndx, 8);
            dcttbl.tableName = tableName.Trim();
            ndx += 8;
            dcttbl.reclen = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
            dcttbl.numFields = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
            dcttbl.numKeys = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
            dcttbl.flgs = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
            dcttbl.firstAuditFld = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
            ndx += 4; // skip audit off and total keyed fields

            // read the list of keys
            dcttbl.keys = new DCTKEY[dcttbl.numKeys];
            for (int k = 0; k < dcttbl.numKeys; k++)
            {
                DCTKEY key = new DCTKEY();
                key.flgs = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
                key.numSegments = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
                key.segments = new ushort[key.numSegments];
                for (int i = 0; i < key.numSegments; i++)
                {
                    key.segments[i] = BitConverter.ToUInt16(tblrec, ndx);
                    ndx += 2;
                }
                // Each key slot always holds 10 segment ordinals (24 bytes per key), so unused
                // ordinals are skipped. With 3 segments, 14 bytes are skipped. This assumes a key
                // never has more than 10 segments.
                ndx += (10 - key.numSegments) * 2;  // may be fewer than 10
                dcttbl.keys[k] = key;  // add the structure to the array
            }

            // skip to the list of field definitions
            ndx = OFFSET_FIELD_INFO;

            // read the list of fields
            dcttbl.fields = new DCTFIELD[dcttbl.numFields];
            for (int i = 0; i < dcttbl.numFields; i++)
            {
                DCTFIELD fld = new DCTFIELD();
                string fieldName = Utility.BytesToString(tblrec, ndx, 10);
                fld.fieldName = fieldName.Trim();
                ndx += 10;
                fld.offset = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
                fld.length = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
                fld.type = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
                fld.numDecimals = BitConverter.ToUInt16(tblrec, ndx); ndx += 2;
                dcttbl.fields[i] = fld;  // add the structure to the array
            }

            // skip the last x-many bytes before the end of the array
            ndx += 18;

            // The header's length word must match the array size. A mismatch means the layout
            // above no longer describes the stored row.
            if (ndx != tblrec.Length)
            {
                throw new System.ApplicationException("error parsing DATADICT.TABLEDATA");
            }


            return dcttbl;
        }


        /// <summary>
        /// serialize a DCTTABLE structure into the DATADICT.TABLEDATA layout that
        /// ParseDDTableData reads
        /// </summary>
        /// <param name="dcttbl">DCT table record</param>
        /// <returns>table data</returns>
        private static byte[] BuildDDTableData(DCTTABLE dcttbl)
        {
            int len = OFFSET_FIELD_INFO + (dcttbl.numFields + 1) * 18;
            byte[] tblrec = new byte[len];
            BitConverter.GetBytes((ushort)OFFSET_TABLE_INFO).CopyTo(tblrec, 0);
            BitConverter.GetBytes((ushort)len).CopyTo(tblrec, 2);

            DDTable ddtable = new DDTable()
            {
                sName = Utility.StringToBytes(dcttbl.tableName.PadRight(8)),
                wRecordLength = dcttbl.reclen,
                wNoOfFields = dcttbl.numFields,
                wNoOfKeys = dcttbl.numKeys,
                wFlags = dcttbl.flgs,
                wFirstAuditField = dcttbl.firstAuditFld,
                wAuditStampOffset = (dcttbl.flgs & DCTTABLE.AUDIT_STAMP_FLAG) != 0 ? dcttbl.fields[dcttbl.firstAuditFld].offset : (ushort)0,
                wTotalKeySegments = getTotalNumberOfKeySegments(dcttbl),
            };
            int ndx = OFFSET_TABLE_INFO;
            StructureToByteArray(ddtable).CopyTo(tblrec, ndx);
            ndx += Marshal.SizeOf(typeof(DDTable));

            for (int k = 0; k < dcttbl.numKeys; k++)
            {
                DDKey ddkey = new DDKey()
                {
                    wFlags = dcttbl.keys[k].flgs,
                    wNoOfSegments = dcttbl.keys[k].numSegments,
                    Segments = new ushort[10],
                };
                Array.Copy(dcttbl.keys[k].segments, ddkey.Segments, dcttbl.keys[k].numSegments);
                StructureToByteArray(ddkey).CopyTo(tblrec, ndx);
                ndx += Marshal.SizeOf(typeof(DDKey));
            }

            ndx = OFFSET_FIELD_INFO;
            foreach (DCTFIELD fld in dcttbl.fields)
            {
                DDField ddfield = new DDField()
                {
                    sName = Utility.StringToBytes(fld.fieldName.PadRight(10)),
                    wOffset = fld.offset,
                    wLength = fld.length,
                    wType = fld.type,
                    wDecimals = fld.numDecimals,
                };
                StructureToByteArray(ddfield).CopyTo(tblrec, ndx);
                ndx += Marshal.SizeOf(typeof(DDField));
            }

            return tblrec;
        }


        /// <summary>
        /// serialize struct object into a binary format
        /// </summary>
        /// <param name="obj">struct object</param>
        /// <returns>serialized binary data</returns>
		private static byte[] StructureToByteArray(object obj)
		{
			int len = Marshal.SizeOf(obj);
			
			byte[] arr = new byte[len];

			// The unmanaged buffer is only used as a staging copy. Its size comes from
			// Marshal.SizeOf, so Pack = 1 applies.
			IntPtr ptr = Marshal.AllocHGlobal(len);

			// false: the buffer is freshly allocated and holds no prior structure to free.
			Marshal.StructureToPtr(obj, ptr, false);

			Marshal.Copy(ptr, arr, 0, len);

			Marshal.FreeHGlobal(ptr);

			return arr;
		}

        /// <summary>
        /// build a basic SELECT query for a table
        /// </summary>
        /// <param name="dcttbl">table definition</param>
        /// <returns>select query string</returns>
        public static string BuildSelectSQL(DCTTABLE dcttbl)
        {
            // "nolock" reads without shared locks, so rows from uncommitted transactions may
            // appear.
            string selectFormat = "select {0} from [{1}] with (nolock) order by {2}";

            string fieldlist = "";
            string keylist = "";

            for (int i = 0; i < dcttbl.numFields; i++)
            {
                if (i > 0)
                {
                    fieldlist += ", ";
                }

                fieldlist += "[" + dcttbl.fields[i].fieldName.Trim().ToUpper() + "]";
            }

            // Rows are ordered by the primary key (key 0) segments, which gives a stable order.
            DCTKEY key = dcttbl.keys[0];
            for (int i = 0; i < key.numSegments; i++)
            {
                if (i > 0)
                {
                    keylist += ", ";
                }

                keylist += "[" + dcttbl.fields[key.segments[i]].fieldName.Trim().ToUpper() + "]";

            }
            
            return String.Format(selectFormat, fieldlist, dcttbl.tableName.ToUpper(), keylist);
        }


        /// <summary>
        /// check if a table exists in SQL Server
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <param name="tableName">Table name</param>
        /// <returns>true if the table exists, false otherwise</returns>
        public static bool TableExists(SqlConnection conn, string tableName)
        {
            // The count is not filtered by schema, so a same-named table in any schema counts.
            string sqlText = "select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_TYPE='BASE TABLE' and TABLE_NAME = @TABLENAME";

            SqlCommand cmd = new SqlCommand(sqlText, conn);
            cmd.CommandTimeout = 0;
            cmd.Parameters.AddWithValue("@TABLENAME", (object)tableName ?? DBNull.Value);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }


        /// <summary>
        /// check if the associated SQL Server is an Accpac database
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <returns>true is an Accpac database, false otherwise</returns>
        public static bool IsAccpacDatabase(SqlConnection conn)
        {
            // A database is treated as one of the system's databases only when DATADICT exists.
            if (TableExists(conn, "DATADICT") == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// determine whether the Accpac database contains CSCOM or CSSEC
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <returns>OrgType</returns>
        public static OrgType GetOrgType(SqlConnection conn)
        {
            if (IsAccpacDatabase(conn) == false)
            {
                throw new System.Exception("Not an Accpac database");
            }

            // CSCOM is checked first, so a database with both tables counts as a company.
            if (TableExists(conn, "CSCOM"))
            {
                return OrgType.COMPANY;
            }

            if (TableExists(conn, "CSSEC"))
            {
                return OrgType.SYSTEM;
            }

            return OrgType.UNKNOWN;
        }

        /// <summary>
        /// get default collation for database
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <returns>collation</returns>
        public static string GetCollation(SqlConnection conn)
        {
            string result = null;
            string sql = "select DATABASEPROPERTYEX(@DATABASE, 'Collation')";
            try
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@DATABASE", (object)conn.Database ?? DBNull.Value);
                result = (string)cmd.ExecuteScalar();
                cmd.Dispose();
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// get code page for current database collation
        /// </summary>
        /// <param name="conn">SQL Connection</param>
        /// <returns>code page</returns>
        public static int GetCodePage(SqlConnection conn)
        {
            int result;
            try
            {
                // get collation
                SqlCommand cmd1 = new SqlCommand("select DATABASEPROPERTYEX(DB_NAME(), 'Collation')", conn);
                cmd1.CommandTimeout = 0;
                string collationName = (string)cmd1.ExecuteScalar();

                // get code page 
                SqlCommand cmd2 = new SqlCommand("select COLLATIONPROPERTY(@COLLATION,'CodePage')", conn);
                cmd2.CommandTimeout = 0;
                cmd2.Parameters.AddWithValue("@COLLATION", (object)collationName ?? DBNull.Value);
                // The cast requires COLLATIONPROPERTY to return an int. A null or missing
                // collation throws here and falls back to 1252.
                result = (int)cmd2.ExecuteScalar();

                cmd2.Dispose();
            }
            catch
            {
                // Any failure returns code page 1252 instead of throwing.
                result = 1252;
            }

            return result;
        }
    }
}
