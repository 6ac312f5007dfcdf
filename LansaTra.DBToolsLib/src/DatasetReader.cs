/*
 * Reads the rows of one table of a Dataset and exposes them through IDataReader. The source is
 * either a binary dump of length-prefixed records, whose character and decimal fields are
 * run-length compressed, or a CSV file with a header row. The constructor picks the format from
 * the dataset, opens the table's data file if it exists, and notes where the four audit stamp
 * fields sit. Each Read call parses one record into the shared _fieldValues array, which GetValue,
 * GetString and the indexers then serve until the next Read. Close or Dispose releases the stream,
 * after which Read, RecordsRead, NextResult and RecordsAffected throw.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections.Generic;

namespace LansaTra.DBToolsLib {
  // implements a wrapper around streams for binary dctfile format and CSV for reading data
  //
  // for dctfile format, it uses the following fields:
  // - filestrInput
  // for CSV format, it uses the following fields:
  // - reader
  public class DatasetReader : IDataReader {
    /// <summary>
    /// Kept to supply the code page used when decoding character fields from the binary format.
    /// </summary>
    private Dataset        _dataset;
    private Dataset.DataFormat _format;
    /// <summary>
    /// Table definition with the field list, types, lengths, record length and audit stamp
    /// settings; every parse step and every field metadata method reads it.
    /// </summary>
    private DCTTABLE       _dcttbl;
    /// <summary>
    /// Count of records read successfully; also used to number CSV lines in error messages.
    /// </summary>
    private int            _currentPosition;
    /// <summary>
    /// Set once input is exhausted or when no data file exists; from then on Read returns false
    /// without touching any stream.
    /// </summary>
    private bool           _eof;
    private bool           _open;
    private string         _filename;

    /// <summary>
    /// Holds the current record's values, one slot per field, overwritten in place by each Read and
    /// set to null by Close.
    /// </summary>
    private object[]       _fieldValues;

    /// <summary>
    /// Optional override that GetValue returns for the audit org ID field; null means the stored
    /// value is used.
    /// </summary>
    private string         _auditStampOrgID;

    /// <summary>
    /// Indexes of the four audit stamp fields, -1 when the table has no audit stamp.
    /// </summary>
    private int            _auditstampDateField = -1;
    private int            _auditstampTimeField = -1;
    private int            _auditstampUserIDField = -1;
    private int            _auditstampOrgIDField = -1;

    /// <summary>
    /// Captured once when the file is opened, so every record in this reader that needs a fill-in
    /// stamp gets the same date and time.
    /// </summary>
    private int            _currentDate;
    private int            _currentTime;

    // for .REC format
    private FileStream     _filestrInput;
    /// <summary>
    /// Holds one binary record; its size is also the largest record length accepted.
    /// </summary>
    private byte[]         _encodedRecord = new byte[8192];
    /// <summary>
    /// The two-byte length prefix read before each binary record.
    /// </summary>
    private byte[]         _reclenbuf = new byte[2];

    // for .CSV format
    private StreamReader   _reader;

    /// <summary>
    /// Upper bound on one field: characters for a CSV field, bytes for a decompressed binary field.
    /// </summary>
    private const int SIZEOF_FIELD_BUFFER = 10000;
    private char[] _fieldBuffer = new char[SIZEOF_FIELD_BUFFER];

    // support for parsing CSV for reading
    private const char CH_QUOTE = '"';
    private const char CH_COMMA = ',';
    private const char CH_CR    = '\r';
    private const char CH_LF    = '\n';


    /// <summary>
    /// If the data file is missing, the reader stays open with _eof set, so Read just returns false
    /// and no stream is ever opened.
    /// </summary>
    public DatasetReader(Dataset dataset, string tableName) {
      _dataset       = dataset;
      _format        = dataset.getDataFormat();
      _dcttbl        = dataset.getTable(tableName);
      _currentPosition = 0;
      _reader        = null;
      _filestrInput  = null;
      _eof           = true;
      _open          = true;
      _filename      = dataset.getTableDataFile(tableName);        
      _fieldValues   = new object[_dcttbl.numFields];

      if (File.Exists(_filename)) {                
        // Encodes today's date as a yyyymmdd integer and the time as hhmmss followed by two zero
        // hundredths digits, the layouts getFormattedDate and getFormattedTime split apart;
        // 13:05:09 becomes ((13*100+5)*100+9)*100 = 13050900.
        _currentDate = (DateTime.Now.Year * 100 + DateTime.Now.Month) * 100 + DateTime.Now.Day;
        _currentTime = ((DateTime.Now.Hour * 100 + DateTime.Now.Minute) * 100 + DateTime.Now.Second) * 100;

        // The audit stamp fields are four consecutive fields starting at firstAuditFld, in the
        // order date, time, user ID, org ID.
        if ((_dcttbl.flgs & DCTTABLE.AUDIT_STAMP_FLAG) != 0) {
          _auditstampDateField = _dcttbl.firstAuditFld;
          _auditstampTimeField = _dcttbl.firstAuditFld + 1;
          _auditstampUserIDField = _dcttbl.firstAuditFld + 2;
          _auditstampOrgIDField = _dcttbl.firstAuditFld + 3;
        } else {
          _auditstampDateField = -1;
          _auditstampTimeField = -1;
          _auditstampUserIDField = -1;
          _auditstampOrgIDField = -1;
        }

        if (_format == Dataset.DataFormat.DBDUMP) {
          _filestrInput = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.Read);
          // An empty dump file has no records, so the first Read returns false at once.
          _eof = (_filestrInput.Length == 0);
        } else if (_format == Dataset.DataFormat.CSV) {
          // Opened as UTF-8 with byte-order-mark detection off and a 20480 buffer size; the header
          // row is skipped so that the first Read returns the first data row.
          _reader = new StreamReader(_filename, Encoding.UTF8, false, 20480);
          _reader.ReadLine();     // read/throw header row
          _eof = _reader.EndOfStream;
        } else {
          throw new ApplicationException("unknown data format");
        }
      }
    }

    /// <summary>
    /// The finalizer only calls Close, which releases the stream if the caller never closed or
    /// disposed the reader.
    /// </summary>
    ~DatasetReader() {
      Close();
    }

    /// <summary>
    /// Limits the org ID to 6 characters; null is accepted and turns the override off.
    /// </summary>
    public void SetAuditstampOrgID(string orgID) {
      if (orgID != null && orgID.Length > 6)
        throw new ApplicationException("orgID too long");
      _auditStampOrgID = orgID;
    }

    // IDataReader implementation    
    public int RecordsAffected {
      // Returns -1 while open, the interface's value for readers that do not change data.
      get {
        if (_open == false)
          throw new ApplicationException("DatasetReader has been closed");
        return -1;
      }
    }

    public bool IsClosed {
      get { return (_open == false); }
    }

    /// <summary>
    /// A reader covers one table, so there is never a further result set.
    /// </summary>
    public bool NextResult() {
      if (_open == false)
        throw new ApplicationException("DatasetReader has been closed");
      return false;
    }

    /// <summary>
    /// A second call returns at once because of the _open check, which Dispose and the finalizer
    /// rely on.
    /// </summary>
    public void Close() {
      if (_open == false)        
        return;

      if (_format == Dataset.DataFormat.DBDUMP) {
        if (_filestrInput != null) {
          _filestrInput.Close();
          _filestrInput = null;
        }
      } else {
        if (_reader != null) {
          _reader.Close();
          _reader = null;
        }
      }
      _fieldValues = null;
      _open = false;
    }

    /// <summary>
    /// Dispatches to the format's parser; _currentPosition advances only after a whole record
    /// parsed, so a record that throws is not counted.
    /// </summary>
    public bool Read() {
      if (_open == false)
        throw new ApplicationException("DatasetReader has been closed");
      if (_eof)
        return false;

      if (_format == Dataset.DataFormat.DBDUMP) {
        if (Read_DBDump() == false) {
          _eof = true;
          return false;
        }
      } else {
        if (Read_CSV() == false) {
          _eof = true;
          return false;
        }      
      }
      _currentPosition++;
      return true;
    }

    /// <summary>
    /// Reads one record as a 2-byte length, decoded by BitConverter in the machine's byte order,
    /// followed by that many bytes, which extractFields splits into fields. Zero bytes at the
    /// prefix is a clean end of file; a single prefix byte or a short body throws as a badly
    /// formatted file.
    /// </summary>
    private bool Read_DBDump() {
      // read the record length
      //      
      int bytesRead = _filestrInput.Read(_reclenbuf, 0, 2);
      if (bytesRead != 2) {
        if (bytesRead == 0) {
          _eof = true;
          return false;
        } else {
          throw new ApplicationException("Error with formatting of " + _filename);
        }
      }

      // grab the record
      //
      short inbuflen = BitConverter.ToInt16(_reclenbuf, 0);
      // Negative lengths, and lengths above the 8192-byte buffer, are rejected before the body is
      // read.
      if (inbuflen < 0 || inbuflen > _encodedRecord.Length)
        throw new ApplicationException("Error with formatting of " + _filename);
      bytesRead = _filestrInput.Read(_encodedRecord, 0, inbuflen);
      if (bytesRead != inbuflen)
        throw new ApplicationException("Error with formatting of " + _filename);

      extractFields(_encodedRecord, inbuflen);

      return true;
    }

    /// <summary>
    /// Walks the table's fields in order, consuming bytes from inbuf: CHAR and DECIMAL fields are
    /// expanded by decompressField, and other types are copied raw at their declared length. Each
    /// field's bytes land at the start of outbuf and are then converted into _fieldValues.
    /// </summary>
    private void extractFields(byte[] inbuf, short inbuflen) {
      int inbufOffset = 0;
      int tot_fieldlen = 0;
      // Scratch buffer shared by all fields of this record; its contents hold only the field being
      // converted.
      byte[] outbuf = new byte[SIZEOF_FIELD_BUFFER];

      char[] padding = { ' ' };
      for (int fieldNo=0; fieldNo < _dcttbl.numFields; fieldNo++) {
        DCTFIELD dctfld = _dcttbl.fields[fieldNo];

        if (dctfld.type == DCTFIELD.FIELD_TYPE_CHAR) {
          if (decompressField(dctfld, inbuf, ref inbufOffset, outbuf) != dctfld.length)
            throw new ApplicationException("bad compression sequence");
        } else if (dctfld.type == DCTFIELD.FIELD_TYPE_DECIMAL) {
          if (decompressField(dctfld, inbuf, ref inbufOffset, outbuf) != dctfld.length)
            throw new ApplicationException("bad compression sequence");
        }
        else {
          // Uncompressed types take up exactly their declared length in the record.
          Buffer.BlockCopy(inbuf, inbufOffset, outbuf, 0, dctfld.length);
          inbufOffset += dctfld.length;
        }
        // Sums the declared lengths so the total can be checked against the table's record length
        // at the end.
        tot_fieldlen += dctfld.length;
        switch (dctfld.type) {
          case DCTFIELD.FIELD_TYPE_CHAR: {
            // Decodes with the dataset's code page and drops trailing spaces, so a field of all
            // spaces becomes an empty string.
            string strVal = Encoding.GetEncoding(_dataset.getCodePage()).GetString(outbuf, 0, dctfld.length).TrimEnd(padding);
            // An empty audit user ID is replaced by a fixed default name.
            if (fieldNo == _auditstampUserIDField && strVal.Length == 0)
              strVal = "ADMIN";
            _fieldValues[fieldNo] = strVal;
             break;
           }

          case DCTFIELD.FIELD_TYPE_DECIMAL: {
            decimal decVal = Utility.bcdToDecimal(outbuf, 0, dctfld.length, dctfld.numDecimals);
            _fieldValues[fieldNo] = decVal;
            break;
          }

          case DCTFIELD.FIELD_TYPE_DATE: {
            int intVal = 0;
            // Only the audit date field gets a fill-in: a leading space byte, or a value that
            // decodes to zero, counts as no stamp, and the reader's open date is used instead.
            if (fieldNo == _auditstampDateField) {
              if (outbuf[0] == 0x20) 
                intVal = _currentDate;              
              else {
                intVal = Utility.bcdToInt32(outbuf, 0, dctfld.length);
                if (intVal == 0)                
                  intVal = _currentDate;                            
              }
            }
            else
              intVal = Utility.bcdToInt32(outbuf, 0, dctfld.length);
            _fieldValues[fieldNo] = intVal;
            break;
          }

          case DCTFIELD.FIELD_TYPE_TIME: {
            int intVal = 0;
            // Same fill-in rule as the date field, using the time captured when the reader was
            // opened.
            if (fieldNo == _auditstampTimeField) {
              if (outbuf[0] == 0x20) 
                intVal = _currentTime;
              else {
                intVal = Utility.bcdToInt32(outbuf, 0, dctfld.length);
                if (intVal == 0)               
                  intVal = _currentTime;                
              }
            }
            else
              intVal = Utility.bcdToInt32(outbuf, 0, dctfld.length);
            _fieldValues[fieldNo] = intVal;
            break;
          }

          case DCTFIELD.FIELD_TYPE_BINARY: {
            // Copied out because outbuf is overwritten by the next field.
            byte[] newbuf = new byte[dctfld.length];                
            Buffer.BlockCopy(outbuf, 0, newbuf, 0, dctfld.length);
            _fieldValues[fieldNo] = newbuf;
            break;
          }

        case DCTFIELD.FIELD_TYPE_INT16:
        case DCTFIELD.FIELD_TYPE_UINT16: {
            // Read from the start of outbuf in the machine's byte order; UINT16 fields also come
            // back as a signed short.
            short shortVal = BitConverter.ToInt16(outbuf, 0);                
            _fieldValues[fieldNo] = shortVal;                
            break;
          }

        case DCTFIELD.FIELD_TYPE_INT32: {
            int intVal = BitConverter.ToInt32(outbuf, 0);
            _fieldValues[fieldNo] = intVal;
            break;
          }

          case DCTFIELD.FIELD_TYPE_DOUBLE: {
            double doubVal = BitConverter.ToDouble(outbuf, 0);
            _fieldValues[fieldNo] = doubVal;
            break;
          }

        case DCTFIELD.FIELD_TYPE_INT64: {
            long longVal = BitConverter.ToInt64(outbuf, 0);
            _fieldValues[fieldNo] = longVal;
            break;
          }

          default: {
            throw new ApplicationException("unknown field type");
          }
        }
      }

      // Both checks must pass: every byte of the record is consumed, and the declared field
      // lengths add up to the table's record length.
      if (inbufOffset != inbuflen)
        throw new ApplicationException("bad record length in .REC file");
      if (tot_fieldlen != _dcttbl.reclen)
        throw new ApplicationException("data in .REC file does not match .DCT file");
    }

    /// <summary>
    /// Expands one field into outbuf until its declared length is reached and returns the count
    /// written, advancing inbufOffset past all bytes consumed. A byte equal to the marker (0x00 for
    /// CHAR, 0xFE otherwise) starts a three-byte run of marker, value byte and repeat count; any
    /// other byte is copied as is. For example, input 0x41, 0x00, 0x20, 0x03 writes 0x41 and then
    /// three 0x20 bytes, filling four output bytes from four input bytes.
    /// </summary>
    private int decompressField(DCTFIELD dctfld, byte[] inbuf, ref int inbufOffset, byte[] outbuf) {
      byte zeroChar;
      if (dctfld.type == DCTFIELD.FIELD_TYPE_CHAR)
        zeroChar = 0x00;
      else
        zeroChar = 0xFE;

      // Keeps every write inside outbuf.
      if (dctfld.length > outbuf.Length)
        throw new ApplicationException("bad compression sequence");

      int outlen = 0;
      while (outlen < dctfld.length) {
        if (inbufOffset >= inbuf.Length)
          throw new ApplicationException("bad compression sequence");
        if (inbuf[inbufOffset] != zeroChar) {
          outbuf[outlen++] = inbuf[inbufOffset++];
        }
        else {
          // A run needs the marker plus two more bytes inside the buffer.
          if (inbufOffset + 2 >= inbuf.Length)
            throw new ApplicationException("bad compression sequence");
          inbufOffset++;
          byte ch = inbuf[inbufOffset++];
          byte occurrences = inbuf[inbufOffset++];
          // A run may not overshoot the field's length; a count of zero writes nothing and just
          // consumes the three bytes.
          if (outlen + occurrences > dctfld.length)
            throw new ApplicationException("bad compression sequence");
          for (int i = 0; i < occurrences; i++) {
            outbuf[outlen++] = ch;
          }
        }
      }
      return outlen;
    }

    /// <summary>
    /// These helpers test the same offsets from firstAuditFld that the constructor stores, but they
    /// check the table's audit flag on every call.
    /// </summary>
    private bool IsAuditstampDate(int fldNo) {
      return (_dcttbl.flgs & DCTTABLE.AUDIT_STAMP_FLAG) != 0 && fldNo == _dcttbl.firstAuditFld;
    }

    private bool IsAuditstampTime(int fldNo) {
      return (_dcttbl.flgs & DCTTABLE.AUDIT_STAMP_FLAG) != 0 && fldNo == _dcttbl.firstAuditFld + 1;
    }

    private bool IsAuditstampUserID(int fldNo) {
      return (_dcttbl.flgs & DCTTABLE.AUDIT_STAMP_FLAG) != 0 && fldNo == _dcttbl.firstAuditFld + 2;
    }

    private bool IsAuditstampOrgID(int fldNo) {
      return (_dcttbl.flgs & DCTTABLE.AUDIT_STAMP_FLAG) != 0 && fldNo == _dcttbl.firstAuditFld + 3;
    }

    private bool Read_CSV() {
      if (_reader.EndOfStream) {
        return false;
      }
      // A blank line comes back as one empty field, so it fails the count check unless the table
      // has exactly one field.
      List<string> values = ReadCsvLine();

      int lineNo = _currentPosition + 2;
      if (values.Count != _dcttbl.numFields) {
        if (values.Count > _dcttbl.numFields) {
          throw new Exception("Line " + lineNo.ToString() + ": Too many fields on line");
        } else {
          throw new Exception("Line " + lineNo.ToString() + ": Too few fields on line");
        }
      }

      for (int fieldNum = 0; fieldNum < _dcttbl.numFields; fieldNum++) {
        DCTFIELD dctfld = _dcttbl.fields[fieldNum];
        string value = values[fieldNum];

        switch (dctfld.type) {
          case DCTFIELD.FIELD_TYPE_CHAR: {
            // Length is checked in characters, not encoded bytes; shorter values are kept as they
            // are, with no padding.
            if (value.Length > dctfld.length) {
              throw new Exception("Line " + lineNo.ToString() + ": Data too long for field " + (fieldNum + 1).ToString());
            }
            _fieldValues[fieldNum] = value;
            break;
          }
          case DCTFIELD.FIELD_TYPE_BINARY: {
            // Expects two leading characters plus two hex digits per byte, so a 4-byte field needs
            // 10 characters; the first two characters are dropped before hex decoding, matching
            // the 0x form GetString produces.
            if (value.Length != dctfld.length * 2 + 2) {
              throw new Exception("Line " + lineNo.ToString() + ": Length of binary data incorrect for field " + (fieldNum + 1).ToString());
            }
            byte[] decVal = Utility.HexStringToBytes(value.Substring(2));
            _fieldValues[fieldNum] = decVal;
            break;
          }
          case DCTFIELD.FIELD_TYPE_DECIMAL: {
            // These Parse calls use the current culture's number format and throw on malformed or
            // out-of-range text; the CSV path applies no audit stamp fill-ins.
            decimal decVal = Decimal.Parse(value);
            _fieldValues[fieldNum] = decVal;
            break;
          }
          case DCTFIELD.FIELD_TYPE_DATE:
          case DCTFIELD.FIELD_TYPE_TIME: {
            int intVal = Int32.Parse(value);
            _fieldValues[fieldNum] = intVal;
            break;
          }
          case DCTFIELD.FIELD_TYPE_INT16:
          case DCTFIELD.FIELD_TYPE_UINT16: {
            short shortVal = Int16.Parse(value);
            _fieldValues[fieldNum] = shortVal;
            break;
          }
          case DCTFIELD.FIELD_TYPE_INT32: {
            int intVal = Int32.Parse(value);
            _fieldValues[fieldNum] = intVal;
            break;
          }
          case DCTFIELD.FIELD_TYPE_DOUBLE: {
            double doubVal = Double.Parse(value);
            _fieldValues[fieldNum] = doubVal;
            break;
          }
          case DCTFIELD.FIELD_TYPE_INT64: {
            long longVal = Int64.Parse(value);
            _fieldValues[fieldNum] = longVal;
            break;
          }
          default: {
            throw new ApplicationException("unknown field type");
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Collects fields until ReadCsvField signals the end of the line or of the input; the capacity
    /// is the expected field count.
    /// </summary>
    private List<string> ReadCsvLine() {      
      List<string> currLine = new List<string>(_dcttbl.numFields);

      bool endLine = false;
      while (!endLine) {
        currLine.Add(ReadCsvField(ref endLine));
      }
      return currLine;
    }

    /// <summary>
    /// Reads one field and leaves the reader after its terminating comma or line break. It sets
    /// eol at a line end or at end of input. In quoted fields, a doubled quote stands for one
    /// quote, and commas or line breaks inside the quotes are kept. After a closing quote, only a
    /// comma, a line break or end of input may follow.
    /// </summary>
    private string ReadCsvField(ref bool eol) {
      int posn = 0;
      int val = _reader.Peek();
      // At end of input the field is empty and the line ends.
      if (val == -1) {
        eol = true;
        return String.Empty;
      }
      char ch = (char)val;
      // A leading quote makes the whole field quoted, and the quote itself is not kept.
      if (ch == CH_QUOTE) {
        _reader.Read();         // ch == CH_QUOTE, consume it
        for (;;) {
          val = _reader.Read();
          if (val == -1) {
            eol = true;
            return new string(_fieldBuffer, 0, posn);
          }
          ch = (char)val;
          if (ch == CH_QUOTE) {
            val = _reader.Read();
            if (val == -1) {
              eol = true;
              return new string(_fieldBuffer, 0, posn);
            }
            ch = (char)val;
            if (ch == CH_QUOTE) {
              // A doubled quote inside a quoted field yields one quote character.
              AddChToFieldBuffer(ch, posn++);
            } else if (ch == CH_COMMA) {
              return new string(_fieldBuffer, 0, posn);
            } else if (ch == CH_CR || ch == CH_LF) {
              eol = true;
              // CR LF counts as one line end; a lone CR or a lone LF also ends the line.
              if (ch == CH_CR && _reader.Peek() == CH_LF) {
                _reader.Read(); // ch == CH_LF, consume it
              }
              return new string(_fieldBuffer, 0, posn);
            } else {
              throw new Exception("Line " + (_currentPosition + 2).ToString() + ": Invalid character after end quote");
            }
          } else {
            AddChToFieldBuffer(ch, posn++);
          }
        }
      } else {
        // Unquoted fields run to the next comma or line break; quote characters inside them are
        // kept literally.
        for (;;) {
          val = _reader.Read();
          if (val == -1) {
            eol = true;
            return new string(_fieldBuffer, 0, posn);
          }
          ch = (char)val;
          if (ch == CH_COMMA)
            return new string(_fieldBuffer, 0, posn);
          if (ch == CH_CR || ch == CH_LF) {
            eol = true;
            if (ch == CH_CR && _reader.Peek() == CH_LF) {
              _reader.Read(); // ch == CH_LF, consume it
            }
            return new string(_fieldBuffer, 0, posn);
          }
          AddChToFieldBuffer(ch, posn++);
        }
      }
    }

    /// <summary>
    /// posn is the index being written, so a field longer than 10000 characters throws with its
    /// line number.
    /// </summary>
    private void AddChToFieldBuffer(char ch, int posn) {
      if (posn >= SIZEOF_FIELD_BUFFER) {
        throw new Exception("Line " + (_currentPosition + 2).ToString() + ": Field value too large for buffer.");
      }
      _fieldBuffer[posn] = ch;
    }

    /// <summary>
    /// Returns how many records Read has returned so far.
    /// </summary>
    public int RecordsRead() {
      if (_open == false)
        throw new ApplicationException("DatasetReader has been closed");
      return _currentPosition;
    }

    public int Depth {
      get { return 0; }
    }

    /// <summary>
    /// XML schema for the standard schema table columns. GetSchemaTable loads it into a DataSet so
    /// the returned table has the usual column names and types.
    /// </summary>
    private const string schemaTableSchema = @"<?xml version=""1.0"" standalone=""yes""?>
                                        <xs:schema id=""NewDataSet"" xmlns="""" xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:msdata=""urn:schemas-microsoft-com:xml-msdata"">
                                          <xs:element name=""NewDataSet"" msdata:IsDataSet=""true"" msdata:MainDataTable=""SchemaTable"" msdata:Locale="""">
                                            <xs:complexType>
                                              <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
                                                <xs:element name=""SchemaTable"" msdata:Locale="""" msdata:MinimumCapacity=""1"">
                                                  <xs:complexType>
                                                    <xs:sequence>
                                                      <xs:element name=""ColumnName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""ColumnOrdinal"" msdata:ReadOnly=""true"" type=""xs:int"" default=""0"" minOccurs=""0"" />
                                                      <xs:element name=""ColumnSize"" msdata:ReadOnly=""true"" type=""xs:int"" minOccurs=""0"" />
                                                      <xs:element name=""NumericPrecision"" msdata:ReadOnly=""true"" type=""xs:short"" minOccurs=""0"" />
                                                      <xs:element name=""NumericScale"" msdata:ReadOnly=""true"" type=""xs:short"" minOccurs=""0"" />
                                                      <xs:element name=""IsUnique"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsKey"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""BaseServerName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""BaseCatalogName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""BaseColumnName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""BaseSchemaName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""BaseTableName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""DataType"" msdata:DataType=""System.Type, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""AllowDBNull"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""ProviderType"" msdata:ReadOnly=""true"" type=""xs:int"" minOccurs=""0"" />
                                                      <xs:element name=""IsAliased"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsExpression"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsIdentity"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsAutoIncrement"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsRowVersion"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsHidden"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""IsLong"" msdata:ReadOnly=""true"" type=""xs:boolean"" default=""false"" minOccurs=""0"" />
                                                      <xs:element name=""IsReadOnly"" msdata:ReadOnly=""true"" type=""xs:boolean"" minOccurs=""0"" />
                                                      <xs:element name=""ProviderSpecificDataType"" msdata:DataType=""System.Type, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""DataTypeName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""XmlSchemaCollectionDatabase"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""XmlSchemaCollectionOwningSchema"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""XmlSchemaCollectionName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""UdtAssemblyQualifiedName"" msdata:ReadOnly=""true"" type=""xs:string"" minOccurs=""0"" />
                                                      <xs:element name=""NonVersionedProviderType"" msdata:ReadOnly=""true"" type=""xs:int"" minOccurs=""0"" />
                                                    </xs:sequence>
                                                  </xs:complexType>
                                                </xs:element>
                                              </xs:choice>
                                            </xs:complexType>
                                          </xs:element>
                                        </xs:schema>";

    /// <summary>
    /// Builds one row per field and fills only name, ordinal, type and type name; ColumnSize is -1
    /// and the other columns keep their schema defaults or stay empty.
    /// </summary>
    public DataTable GetSchemaTable() {
      DataSet ds = new DataSet();
      ds.ReadXmlSchema(new StringReader(schemaTableSchema));

      DataTable schemaTable = ds.Tables[0];

      // fill out schemaTable based on info from: .dctfile, .datafile
      for (int i = 0; i < this.FieldCount; i++) {
        DataRow row = schemaTable.NewRow();
        row["ColumnName"] = this.GetName(i);
        row["ColumnOrdinal"] = i;
        row["DataType"] = this.GetFieldType(i);
        row["DataTypeName"] = this.GetDataTypeName(i);
        row["ColumnSize"] = -1;
        schemaTable.Rows.Add(row);
      }

      return schemaTable;
    }

    // IDataRecord implementation
    public void Dispose() {
      Close();
    }

    /// <summary>
    /// The typed getters throw, so values are read through GetValue, GetValues or GetString and
    /// then cast.
    /// </summary>
    public int GetInt32(int i) {
      throw new NotSupportedException();
    }

    public object this[String name] {
      get { return GetValue(GetOrdinal(name)); }
    }

    public object this[int i] {
      get { return GetValue(i); }
    }

    /// <summary>
    /// The org ID override takes precedence over whatever the record holds for that field, in both
    /// formats.
    /// </summary>
    public object GetValue(int i) {
      if (_auditStampOrgID != null && i == _auditstampOrgIDField)
        return _auditStampOrgID;
      return _fieldValues[i];
    }
    /// <summary>
    /// No value is ever reported as null.
    /// </summary>
    public bool IsDBNull(int i) {
      return false;
    }

    public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) {
      throw new NotSupportedException();
    }

    public byte GetByte(int i) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Maps declared types to CLR types; DATE and TIME come back as ints in yyyymmdd and hhmmsshh
    /// layout, and UINT16 as short.
    /// </summary>
    public Type GetFieldType(int i) {
      switch (_dcttbl.fields[i].type) {
        case DCTFIELD.FIELD_TYPE_DECIMAL: return typeof(decimal);
        case DCTFIELD.FIELD_TYPE_DATE     : return typeof(int);
        case DCTFIELD.FIELD_TYPE_CHAR     : return typeof(string);
        case DCTFIELD.FIELD_TYPE_BINARY   : return typeof(byte[]);
        case DCTFIELD.FIELD_TYPE_INT16    : return typeof(short);
        case DCTFIELD.FIELD_TYPE_INT32    : return typeof(int);
        case DCTFIELD.FIELD_TYPE_DOUBLE   : return typeof(double);
        case DCTFIELD.FIELD_TYPE_INT64    : return typeof(long);
        case DCTFIELD.FIELD_TYPE_UINT16   : return typeof(short);
        case DCTFIELD.FIELD_TYPE_TIME     : return typeof(int);
        default: {
          throw new ApplicationException("unknown field type");
        }
      }
    }

    public decimal GetDecimal(int i) {
      throw new NotSupportedException();
    }
    /// <summary>
    /// Fills at most FieldCount slots and returns how many were filled.
    /// </summary>
    public int GetValues(object[] values) {
      // An array shorter than the field count is filled only up to its own length.
      int count = Math.Min(values.Length, FieldCount);
      for (int i = 0; i < count; i++) {
        values[i] = GetValue(i);
      }
      return count;
    }
    public string GetName(int i) {
      return _dcttbl.fields[i].fieldName;
    }
    public int FieldCount {
      get { return _dcttbl.numFields; }
    }

    public long GetInt64(int i) {
      throw new NotSupportedException();
    }
    public double GetDouble(int i) {
      throw new NotSupportedException();
    }
    public bool GetBoolean(int i) {
      throw new NotSupportedException();
    }
    public Guid GetGuid(int i) {
      throw new NotSupportedException();
    }
    public DateTime GetDateTime(int i) {
      throw new NotSupportedException();
    }
    /// <summary>
    /// A linear, case-sensitive exact match on field names that returns -1 when nothing matches.
    /// </summary>
    public int GetOrdinal(string name) {
      for (int i = 0; i < _dcttbl.numFields; i++) {
        if (_dcttbl.fields[i].fieldName.Equals(name))
          return i;
      }
      return -1;
    }
    /// <summary>
    /// Uses Type.ToString, which gives full names such as System.Int32.
    /// </summary>
    public string GetDataTypeName(int i) {        
      return GetFieldType(i).ToString();
    }
    public float GetFloat(int i) {
      throw new NotSupportedException();
    }
    public IDataReader GetData(int i) {
      throw new NotSupportedException();
    }
    public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Formats any field type as text. DATE and TIME go through the helpers below, BINARY becomes a
    /// 0x-prefixed hex string like the CSV input form, and numbers use ToString. Unlike GetValue,
    /// it reads _fieldValues directly and so ignores the org ID override.
    /// </summary>
    public string GetString(int i) {
      switch (_dcttbl.fields[i].type) {
        case DCTFIELD.FIELD_TYPE_CHAR: {
          return (string)_fieldValues[i];
        }

        case DCTFIELD.FIELD_TYPE_DATE:
          int dateVal = (int)_fieldValues[i];
          return getFormattedDate(dateVal);

        case DCTFIELD.FIELD_TYPE_TIME:
          int timeVal = (int)_fieldValues[i];
          return getFormattedTime(timeVal);

        case DCTFIELD.FIELD_TYPE_BINARY: {
            byte[] arr = ((byte[])_fieldValues[i]);
            return "0x" + Utility.BytesToHexString(arr, 0, arr.Length);
          }

      case DCTFIELD.FIELD_TYPE_DOUBLE:
        case DCTFIELD.FIELD_TYPE_DECIMAL:
        case DCTFIELD.FIELD_TYPE_INT16:
        case DCTFIELD.FIELD_TYPE_INT32:
        case DCTFIELD.FIELD_TYPE_INT64:
        case DCTFIELD.FIELD_TYPE_UINT16: {
          return _fieldValues[i].ToString();
        }

        default: {
          throw new ApplicationException("unknown field type");
        }
      }
    }

    // allow for datasets to save time and date fields directly to XML
    private string getFormattedDate(int date) {
      // Splits a yyyymmdd integer into the leading year digits, a two-digit month and a two-digit
      // day, then zero-pads them as yyyy-mm-dd.
      int year = date / 10000;
      int month = (date % 10000) / 100;
      int day = date % 100;

      return String.Format("{0:D4}-{1:D2}-{2:D2}", year, month, day);                          
    }

    private string getFormattedTime(int time) {
      // Splits hhmmsshh: 13050900 gives hour 13, minute 5, second 9 and hundredths 0, formatted as
      // 13:05:09:00.
      int hour = time / 1000000;
      int min = (time % 1000000) / 10000;
      int sec = (time % 10000) / 100;
      int hun = (time % 100);

      return String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", hour, min, sec, hun);
    }

    public char GetChar(int i) {
      throw new NotSupportedException();
    }

    public short GetInt16(int i) {
      throw new NotSupportedException();
    }
  }
}
