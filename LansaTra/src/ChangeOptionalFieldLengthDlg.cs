/*
 * Lets the user pick a Text-type optional field and change its stored length in every
 * optional-field table of the company database, inside one SQL transaction. The constructor loads
 * the Text fields into the combo box. Selecting a field fills the read-only type and length boxes
 * and prefills the new length. Process validates the new length, refuses a shortening that would
 * make the field's listed values collide, asks for confirmation, then opens a progress meter and
 * runs one UPDATE per qualifying table. The meter and the running count of changed rows are fields
 * shared by the click handler and the resize methods, so the meter must be opened before
 * ResizeOptionalFields runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using LansaTra.DBToolsLib;
using LansaTra.Properties;

namespace LansaTra
{
    public partial class ChangeOptionalFieldLengthDlg : Form
    {
        private readonly SqlConnection _conn;
        private readonly Company _company;
        /// <summary>
        /// Every optional field read from the database, as returned by OptFld.GetOptFlds; reloaded
        /// after each successful resize.
        /// </summary>
        private Dictionary<string, OptFld> _optflds;
        /// <summary>
        /// Progress meter for one Process run; set by MeterOpen and cleared by MeterClose.
        /// </summary>
        private Meter _meter;
        private OptFld _optfld;
        /// <summary>
        /// Rows affected across all tables in the current run; reset before each run and added to
        /// by ResizeOptionalField.
        /// </summary>
        private int _numRecordsChanged;

        public ChangeOptionalFieldLengthDlg(SqlConnection conn, Company company)
        {
            _conn = conn ?? throw new ArgumentNullException("conn");
            _company = company ?? throw new ArgumentNullException("company");

            InitializeComponent();

            // Null means there is no field to reselect, so the first Text field gets selected.
            LoadOptionalFields(null);
        }

        #region Load optional fields
        /// <summary>
        /// Rebuilds the combo box from the database, keeping only Text fields, and tries to
        /// reselect fieldName case-insensitively. If the name is absent the first item is chosen,
        /// and if the list is empty nothing is selected. Setting SelectedIndex raises
        /// SelectedIndexChanged, which refreshes the other controls.
        /// </summary>
        private void LoadOptionalFields(string fieldName)
        {
            _optflds = OptFld.GetOptFlds(_conn);

            cbOptFld.Items.Clear();
            foreach (var optfld in _optflds.Values)
            {
                if (optfld.type == OptFld.Type.Text)
                    cbOptFld.Items.Add(optfld);
            }

            if (cbOptFld.Items.Count > 0)
            {
                if (fieldName != null)
                {
                    int i;
                    for (i = 0; i < cbOptFld.Items.Count; i++)
                    {
                        if (((OptFld)cbOptFld.Items[i]).name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            cbOptFld.SelectedIndex = i;
                            break;
                        }
                    }

                    // The loop ran to the end without a match, so fall back to the first entry.
                    if (i >= cbOptFld.Items.Count)
                        cbOptFld.SelectedIndex = 0;
                }
                else
                    cbOptFld.SelectedIndex = 0;
            }
        }
        #endregion

        #region Handle optional field combo box events
        private void cbOptFld_Format(object sender, ListControlConvertEventArgs e)
        {
            OptFld fld = (OptFld)e.ListItem;
            // Only the display text changes; the item stays the OptFld object, which later code
            // casts back.
            e.Value = fld.name + Settings.Default.FIELD_NAME_SEPARATOR + fld.description;
        }

        private void cbOptFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Cached in _optfld; btnProcess_Click reads the selected item again instead of using
            // this.
            _optfld = (OptFld)cbOptFld.SelectedItem;

            tbType.Text = _optfld.type.ToString();

            if (_optfld.type == OptFld.Type.Text)
            {
                lblLenOrDec.Visible = true;
                lblLenOrDec.Text = "Length";
                tbLenOrDec.Visible = true;
                tbLenOrDec.Text = _optfld.length.ToString();
            }
            else if (_optfld.type == OptFld.Type.Amount)
            {
                lblLenOrDec.Visible = true;
                lblLenOrDec.Text = "Decimals";
                tbLenOrDec.Visible = true;
                tbLenOrDec.Text = _optfld.decimals.ToString();
            }
            else
            {
                lblLenOrDec.Visible = false;
                tbLenOrDec.Visible = false;
            }

            // Prefills the new length with the current one, so Process is rejected until the user
            // changes it.
            txtValue.Text = _optfld.length.ToString();
        }
        #endregion

        /// <summary>
        /// Checks txtValue in order: not blank, an integer, within 1 to 60, and different from the
        /// selected field's current length. The first failure shows an error and returns false. For
        /// a field of length 10, "10" fails the last check, while "0" fails the range check.
        /// </summary>
        private bool NewLengthValid()
        {
            if (string.IsNullOrWhiteSpace(txtValue.Text))
            {
                MessageBox.Show(this, "You have not entered a value for the new length.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (int.TryParse(txtValue.Text, out int parsedNewLength) == false)
            {
                MessageBox.Show(this, "You must enter a valid number for the new length.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (parsedNewLength < 1 || parsedNewLength > 60)
            {
                MessageBox.Show(this, "The new length cannot be 0 and cannot be greater than 60.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (((OptFld)cbOptFld.Items[cbOptFld.SelectedIndex]).length == parsedNewLength)
            {
                MessageBox.Show(this, "The new length cannot be the same as the current length.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        private void btnProcess_Click(object sender, EventArgs e)
        {
            if (NewLengthValid() == false)
                return;

            OptFld optfld = (OptFld)cbOptFld.SelectedItem;

            // Cannot fail here because NewLengthValid already parsed the same text.
            int.TryParse(txtValue.Text, out int newLength);

            // Only shortening can make listed values collide. Each value is cut to newLength and
            // compared with the values cut before it. With newLength 3, "ABCD" and "ABCX" both
            // become "ABC", so the run stops before any change. Math.Min leaves values that are
            // already short enough whole.
            if (newLength < optfld.length && optfld.valueList != null)
            {
                List<string> shortenedValues = new List<string>();
                foreach (var value in optfld.valueList)
                {
                    string shortened = value.value.Substring(0, Math.Min(value.value.Length, newLength));
                    if (shortenedValues.Contains(shortened))
                    {
                        MessageBox.Show(this, $"Shortening the length of the optional field to {newLength} characters would result in duplicate values in the list of values defined for the optional field in Common Services. Before shortening the length of the optional field, you must ensure that the shortened values will be unique.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    shortenedValues.Add(shortened);
                }
            }


            // Nothing is written unless the confirmation dialog returns OK.
            using (ConfirmChangeDlg confirm = new ConfirmChangeDlg())
            {
                if (confirm.ShowDialog() != DialogResult.OK)
                    return;
            }

            _numRecordsChanged = 0;
            MeterOpen();

            // Returns true both on commit and on meter cancellation. It returns false only when an
            // exception rolled the transaction back and the error was already shown.
            if (ResizeOptionalFields(optfld, newLength))
            {
                // Reloads the fields so the boxes show the new length, reselecting the same field
                // by name.
                LoadOptionalFields(optfld.name);

                // The meter's cancelled flag separates a rolled-back cancel from a commit, so the
                // count is reported only for a committed run.
                bool meterCancelled = MeterClose();
                if (meterCancelled)
                    MessageBox.Show($"{this.Text} canceled.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                {
                    string msg;
                    if (_numRecordsChanged == 1)
                        msg = "1 record was changed.";
                    else
                        msg = $"{_numRecordsChanged} records were changed.";

                    MessageBox.Show(msg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                MeterClose();
            }
        }

        /// <summary>
        /// Runs ResizeOptionalField for every optional-field table inside one transaction on _conn,
        /// checking the meter for cancellation before each table. It commits when it finishes and
        /// rolls back on cancellation, so either all tables change or none do.
        /// </summary>
        private bool ResizeOptionalFields(OptFld optfld, int newLength)
        {
            SqlTransaction sqlTran = null;

            try
            {
                sqlTran = _conn.BeginTransaction();

                foreach (var table in _company.Tables)
                {
                    if (_meter.IsCancelled)
                        break;

                    // only optional field tables are resized
                    if (Company.IsOptionalFieldTable(table))
                    {
                        ResizeOptionalField(sqlTran, optfld, table, newLength);
                    }
                }

                if (_meter.IsCancelled == false)
                {
                    MeterComplete();
                    sqlTran.Commit();
                    sqlTran.Dispose();
                    sqlTran = null;
                }
                else
                {
                    MeterCancel();
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                    sqlTran = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception leaves sqlTran set, so the finally block rolls it back, which is
                // why the message says nothing was changed.
                string msg = "The following error occured:"
                    + Environment.NewLine + Environment.NewLine + ex.Message
                    + Environment.NewLine + Environment.NewLine + ex.StackTrace
                    + Environment.NewLine + Environment.NewLine + "No records have been changed.";

                MessageBox.Show(msg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // sqlTran is nulled after commit or rollback, so this runs only when an exception
                // left the transaction open.
                if (sqlTran != null)
                {
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                }
            }
        }

        private void ResizeOptionalField(SqlTransaction sqlTran, OptFld optfld, DCTTABLE table, int newLength)
        {
            string tablename = table.tableName;
            var ddflds = table.fields.ToDictionary(fld => fld.fieldName);

            bool hasValue = ddflds.ContainsKey("VALUE");
            bool hasSortedVal = ddflds.ContainsKey("SORTEDVAL");

            MeterSetMessage($"Resizing optional field {optfld.name} in table {tablename}...");

            // A table name cannot be a parameter, so it is bracket-quoted with any ']' doubled.
            // newLength is an integer already checked to be 1 to 60.
            string command = $"UPDATE [{tablename.Replace("]", "]]")}] SET [LENGTH]={newLength}";

            if (newLength < optfld.length)
            {
                if (hasValue)
                {
                    command += $", [VALUE] = LEFT([VALUE], {newLength})";
                }

                if (hasSortedVal)
                {
                    command += $", [SORTEDVAL] = LEFT([SORTEDVAL], {newLength})";
                }
            }

            command += " WHERE [OPTFIELD]=@optfield";

            // The field code goes in as a parameter, and the affected row count is added to the
            // run total.
            _numRecordsChanged += ExecuteCommand(sqlTran, command, new SqlParameter("@optfield", optfld.name));
        }

        #region Meter
        /// <summary>
        /// Creates and shows a new meter for each run; MeterClose closes it and clears the
        /// reference.
        /// </summary>
        private void MeterOpen()
        {
            _meter = new Meter(true, false, this.Text);
            _meter.SetMessage(string.Empty);
            _meter.Show();
        }

        /// <summary>
        /// Reads the cancelled flag before closing, because the meter is gone afterwards. It
        /// returns false when no meter is open.
        /// </summary>
        private bool MeterClose()
        {
            bool cancelled = false;

            if (_meter != null)
            {
                cancelled = _meter.IsCancelled;
                _meter.Close();
            }
            _meter = null;

            return cancelled;
        }

        private void MeterSetMessage(string message)
        {
            if (_meter != null)
                _meter.SetMessage(message);
        }

        private void MeterComplete()
        {
            if (_meter != null)
                _meter.Complete();
        }

        private void MeterCancel()
        {
            if (_meter != null)
                _meter.Cancel();
        }
        #endregion

        /// <summary>
        /// Runs a non-query on the transaction's connection and returns the rows affected.
        /// CommandTimeout 0 removes the time limit, so an update of a large table is not cut off.
        /// The command text is echoed to the console.
        /// </summary>
        private int ExecuteCommand(SqlTransaction sqlTran, string command, params SqlParameter[] parameters)
        {
            using (SqlCommand sqlCmd = sqlTran.Connection.CreateCommand())
            {
                sqlCmd.CommandText = command;
                sqlCmd.CommandTimeout = 0;
                sqlCmd.Transaction = sqlTran;
                if (parameters != null)
                    sqlCmd.Parameters.AddRange(parameters);
                Console.WriteLine(sqlCmd.CommandText);
                return sqlCmd.ExecuteNonQuery();
            }
        }
    }
}
