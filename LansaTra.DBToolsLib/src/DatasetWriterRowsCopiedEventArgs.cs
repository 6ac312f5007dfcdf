/*
 * Carries a table name and a row count as event data; the constructor sets both once, and
 * read-only properties return them.
 */
using System;

namespace LansaTra.DBToolsLib {
  public class DatasetWriterRowsCopiedEventArgs : EventArgs {
    private string tableName;
    private int rowsCopied;

    public DatasetWriterRowsCopiedEventArgs(string tableName, int rowsCopied) {
      this.tableName = tableName;
      this.rowsCopied = rowsCopied;
    }

    public string TableName { get { return tableName; } }
    public int RowsCopied { get { return rowsCopied; } }
  }
}
