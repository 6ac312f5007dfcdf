/*
 * Lets the user pick an existing optional field and give it a new name and description, then
 * rewrites that name in each of the company's optional-field tables inside one SQL transaction.
 * The constructor fills the combo box, and each selection change updates the read-only type and
 * length or decimals boxes. Process validates the new name, asks for confirmation, opens a
 * progress meter, runs the renames, then reloads the list and reports a count. The rename code
 * reads _meter directly, so MeterOpen must run first. _numRecordsRenamed is shared across the
 * per-table updates and must be reset before each run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using LansaTra.DBToolsLib;

namespace LansaTra
{
    public partial class RenameOptionalFieldsDlg : Form
    {
        private readonly SqlConnection _conn;
        private readonly Company _company;
        /// <summary>
        /// Keyed set of optional fields as read from the database; it is replaced by every
        /// LoadOptionalFields call and used for duplicate-name checks.
        /// </summary>
        private Dictionary<string, OptFld> _optflds;
        private Meter _meter;
        /// <summary>
        /// Currently selected field, set only by cbOptFld_SelectedIndexChanged.
        /// </summary>
        private OptFld _optfld;
        /// <summary>
        /// Running total of rows changed across all tables in one Process run.
        /// </summary>
        private int _numRecordsRenamed;

        public RenameOptionalFieldsDlg(SqlConnection conn, Company company)
        {
            // Both arguments are checked before InitializeComponent, so a null never reaches the
            // later database calls.
            _conn = conn ?? throw new ArgumentNullException(nameof(conn));
            _company = company ?? throw new ArgumentNullException(nameof(company));
            InitializeComponent();
            LoadOptionalFields(null);
        }

        /// <summary>
        /// Reloads fields from the database and reselects fieldName, compared case-insensitively,
        /// falling back to the first item. Setting SelectedIndex raises SelectedIndexChanged, which
        /// fills _optfld and the detail boxes. If no fields exist, nothing is selected and this
        /// method leaves _optfld unchanged.
        /// </summary>
        private void LoadOptionalFields(string fieldName)
        {
            _optflds = OptFld.GetOptFlds(_conn);
            cbOptFld.Items.Clear();
            foreach (OptFld optfld in _optflds.Values)
            {
                cbOptFld.Items.Add(optfld);
            }

            if (_optflds.Count > 0)
            {
                if (fieldName != null)
                {
                    int i = 0;
                    for (; i < cbOptFld.Items.Count; i++)
                    {
                        if (((OptFld)cbOptFld.Items[i]).name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            cbOptFld.SelectedIndex = i;
                            break;
                        }
                    }

                    // The loop ran to the end without a match. For example, a rolled-back rename
                    // passes a name that no longer exists, so the first item is chosen.
                    if (i >= cbOptFld.Items.Count)
                    {
                        cbOptFld.SelectedIndex = 0;
                    }
                }
                else
                {
                    cbOptFld.SelectedIndex = 0;
                }
            }
            txtValue.Text = string.Empty;
        }

        private void cbOptFld_Format(object sender, ListControlConvertEventArgs e)
        {
            OptFld optfld = (OptFld)e.ListItem;
            // Display text is the name, the configured separator and the description, while the
            // item itself stays the OptFld object.
            e.Value = optfld.name + Properties.Settings.Default.FIELD_NAME_SEPARATOR + optfld.description;
        }

        private void cbOptFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            _optfld = (OptFld)cbOptFld.SelectedItem;
            tbType.Text = _optfld.type.ToString();
            // Only Text and Amount types have a second attribute to show: length for Text,
            // decimals for Amount. Other types hide both controls.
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
            txtDescription.Text = _optfld.description.TrimEnd();
        }

        /// <summary>
        /// True when the string has no character outside ASCII letters and digits. "AB12" passes
        /// and "AB-1" fails, and an empty string also passes, so the blank check must run first.
        /// </summary>
        private static bool IsAlphaNumeric(string strToCheck)
        {
            Regex rg = new Regex(@"[^a-zA-Z0-9]");
            return !rg.IsMatch(strToCheck);
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, showing its message.
        /// </summary>
        private bool NewFieldNameValid()
        {
            if (string.IsNullOrWhiteSpace(txtValue.Text))
            {
                MessageBox.Show(this, $"{lblNewOptionalFieldName.Text} cannot be blank.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!txtValue.Text.Trim().Equals(txtValue.Text))
            {
                MessageBox.Show(this, $"{lblNewOptionalFieldName.Text} cannot contain leading or trailing blanks.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (txtValue.Text.Contains(" "))
            {
                MessageBox.Show(this, $"{lblNewOptionalFieldName.Text} cannot contain any blanks.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!IsAlphaNumeric(txtValue.Text))
            {
                MessageBox.Show(this, $"{lblNewOptionalFieldName.Text} must be alphanumeric.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // This gives a specific message for the selected field, which the loop below would
            // otherwise report as an existing name.
            if (((OptFld)cbOptFld.Items[cbOptFld.SelectedIndex]).name.Equals(txtValue.Text, StringComparison.InvariantCultureIgnoreCase))
            {
                MessageBox.Show(this, $"{lblNewOptionalFieldName.Text} cannot be the same as {lblOptFld.Text}.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            foreach (OptFld optfld in _optflds.Values)
            {
                if (optfld.name.Equals(txtValue.Text, StringComparison.InvariantCultureIgnoreCase))
                {
                    MessageBox.Show(this, $"There already is an optional field named {txtValue.Text}.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        private void btnProcess_Click(object sender, EventArgs e)
        {
            if (!NewFieldNameValid())
            {
                return;
            }

            using (ConfirmRenameDlg dlg = new ConfirmRenameDlg())
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            // The count is reset here because RenameOptionalField only adds to it.
            _numRecordsRenamed = 0;
            MeterOpen();
            // A true result covers both commit and user cancellation. False means an exception was
            // already reported.
            if (RenameOptionalFields((OptFld)cbOptFld.SelectedItem, txtValue.Text))
            {
                LoadOptionalFields(txtValue.Text);
                // MeterClose returns true when the user cancelled, so the count is shown only for
                // a completed run.
                if (!MeterClose())
                {
                    MessageBox.Show(_numRecordsRenamed == 1 ? "1 record was renamed." : $"{_numRecordsRenamed} records were renamed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show($"{Text} canceled.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                MeterClose();
            }
        }

        private bool RenameOptionalFields(OptFld optfld, string value)
        {
            SqlTransaction sqlTran = null;

            try
            {
                sqlTran = _conn.BeginTransaction();
                // Cancellation is checked between tables, so a table already being updated
                // finishes before the loop stops.
                foreach (DCTTABLE table in _company.Tables)
                {
                    if (_meter.IsCancelled)
                    {
                        break;
                    }

                    if (Company.IsOptionalFieldTable(table))
                    {
                        RenameOptionalField(sqlTran, optfld, table.tableName, value);
                    }
                }

                if (!_meter.IsCancelled)
                {
                    // This compares the stored description with the new name text, not with
                    // txtDescription.
                    if (!_optfld.description.Equals(txtValue.Text))
                    {
                        SqlCommand command = sqlTran.Connection.CreateCommand();
                        // The row is matched on the new name, so it only hits rows the loop has
                        // already renamed in this transaction.
                        command.CommandText = "UPDATE [CSOPTFH] set [FDESC]=@description where [OPTFIELD]=@optfield";
                        command.CommandTimeout = 0;
                        command.Transaction = sqlTran;
                        command.Parameters.AddWithValue("@description", txtDescription.Text);
                        command.Parameters.AddWithValue("@optfield", value);
                        Console.WriteLine(command.CommandText);
                        command.ExecuteNonQuery();
                    }
                    MeterComplete();
                    sqlTran.Commit();
                    sqlTran.Dispose();
                    // Clearing the reference after commit or rollback stops the finally block from
                    // rolling back a second time. That block now acts only when an exception left
                    // the transaction open.
                    sqlTran = null;
                }
                else
                {
                    MeterCancel();
                    // All updates made before the cancel are discarded, but _numRecordsRenamed
                    // keeps their counts.
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                    sqlTran = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("The following error occured:" + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine + "No records have been renamed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                if (sqlTran != null)
                {
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                }
            }
        }

        private void RenameOptionalField(SqlTransaction sqlTran, OptFld optfld, string tableName, string value)
        {
            MeterSetMessage($"Renaming optional field {optfld.name} in table {tableName} to {value}...");

            // Values are passed as parameters. The table name is bracketed and comes from the
            // company's table list.
            string command = $"UPDATE [{tableName}] SET [OPTFIELD]=@value WHERE [OPTFIELD]=@name";
            _numRecordsRenamed += ExecuteCommand(sqlTran, command, new SqlParameter("@value", value), new SqlParameter("@name", optfld.name));
        }

        private void MeterOpen()
        {
            _meter = new Meter(true, false, Text);
            _meter.SetMessage(string.Empty);
            _meter.Show();
        }

        /// <summary>
        /// Returns whether the meter was cancelled before closing it, and false if no meter was
        /// open.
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
            _meter?.SetMessage(message);
        }

        private void MeterComplete()
        {
            _meter?.Complete();
        }

        private void MeterCancel()
        {
            _meter?.Cancel();
        }

        /// <summary>
        /// Runs one statement on the transaction's connection and returns the affected-row count. A
        /// CommandTimeout of 0 means no timeout. Only the command text is logged, not parameter
        /// values.
        /// </summary>
        private int ExecuteCommand(SqlTransaction sqlTran, string command, params SqlParameter[] parameters)
        {
            SqlCommand cmd = sqlTran.Connection.CreateCommand();
            cmd.CommandText = command;
            cmd.CommandTimeout = 0;
            cmd.Transaction = sqlTran;
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            Console.WriteLine(cmd.CommandText);
            return cmd.ExecuteNonQuery();
        }
    }
}
