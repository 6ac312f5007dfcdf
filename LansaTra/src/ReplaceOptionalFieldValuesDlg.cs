/*
 * Replaces one optional field value with another in the database tables the user checks in a grid.
 * The constructor loads the field descriptor, the list of fields and the setup for each active
 * application, and choosing a field rebuilds the grid and sets up the current and new value inputs
 * for that field's type. Entered values pass through IsValidValue, which writes a normalized form
 * into the shared _validatedTextValue field, so each caller must read that field right after the
 * call. Process asks for confirmation, then runs one UPDATE per checked table inside a single
 * transaction, committing only when the progress meter was not cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LansaTra;
using System.Linq;
using System.Data.SqlClient;
using LansaTra.DBToolsLib;
using System.Globalization;
using System.Reflection;

namespace LansaTra
{
    public partial class ReplaceOptionalFieldValuesDlg : Form
    {
        SqlConnection _conn;
        Company _company;
        OptFldDescriptor _optFldDescriptor;
        /// <summary>
        /// Setup lists keyed by application id; only applications with a setup element, an existing
        /// header table and at least one field get an entry.
        /// </summary>
        Dictionary<string, List<OptFldSetup>> _allOptFldsSetup;
        OptFld _optfld;
        /// <summary>
        /// Normalized form of the last value checked by IsValidValue or picked in a value combo
        /// box; reset whenever a different field is selected.
        /// </summary>
        string _validatedTextValue;
        Meter _meter;
        /// <summary>
        /// One grid row per table that can hold the selected field; recsChanged is filled in with
        /// the row count returned by that table's UPDATE.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        private class DgvTablesRow
        {
            public bool Selected { get; set; }
            public string TableDescription { get; set; }
            public string LocationDescription { get; set; }
            public string moduleId;
            public TableElement table;
            public int recsChanged;
        };
        /// <summary>
        /// Rebuilt on every field selection and bound to dgvTables, so the Selected flags the user
        /// ticks are read back from these objects.
        /// </summary>
        List<DgvTablesRow> _dgvTablesDataSource;

        /// <summary>
        /// Both arguments are required and an ArgumentNullException is thrown for either one being
        /// null; the connection is used for reads here and for the update transaction later.
        /// </summary>
        public ReplaceOptionalFieldValuesDlg(SqlConnection conn, Company company)
        {
            if (conn == null)
            {
                throw new ArgumentNullException("conn");
            }

            if (company == null)
            {
                throw new ArgumentNullException("company");
            }

            _conn = conn;
            _company = company;
            InitializeComponent();
            // Set after InitializeComponent so the dialog cannot be shrunk below its designed
            // size.
            MinimumSize = Size;
            dgvTables.AutoGenerateColumns = false;

            // Each combo box is placed over its matching text box; only one of each pair is
            // enabled and visible for a given field.
            cbValue.Location = tbValue.Location;
            cbValue.Size = tbValue.Size;
            cbNewValue.Location = tbNewValue.Location;
            cbNewValue.Size = tbNewValue.Size;

            _optFldDescriptor = OptFldDescriptor.LoadDescriptor();

            Dictionary<string, OptFld> allOptFlds = OptFld.GetOptFlds(conn);

            // Must run before SelectedIndex is set below, because that assignment raises
            // SelectedIndexChanged, which reads _allOptFldsSetup through ShowOptFldLocations.
            GetAllOptFldsSetup();

            foreach (OptFld optfld in allOptFlds.Values)
            {
                cbOptFld.Items.Add(optfld);
            }

            // With no fields the combo stays empty and no selection handler runs, so _optfld and
            // the grid source stay unset.
            if (allOptFlds.Count > 0)
            {
                cbOptFld.SelectedIndex = 0;
            }
        }

        private void cbOptFld_Format(object sender, ListControlConvertEventArgs e)
        {
            OptFld optFld = (OptFld)e.ListItem;

            // Shows each field in the list as "name - description".
            e.Value = optFld.name + " - " + optFld.description;
        }

        /// <summary>
        /// Reconfigures the whole dialog for the chosen field: the table grid, the type and
        /// length/decimals boxes, both value inputs and the format hints.
        /// </summary>
        private void cbOptFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            _optfld = (OptFld)cbOptFld.SelectedItem;

            ShowOptFldLocations(_optfld);

            tbType.Text = _optfld.type.ToString();
            // Cleared so a normalized value left from the previous field is not reused for this
            // one.
            _validatedTextValue = null;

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

            // A combo box is used when the field is validated or has a value list; otherwise the
            // plain text box takes its place.
            cbValue.Enabled = _optfld.validate || (_optfld.valueList?.Count > 0);
            cbValue.Visible = cbValue.Enabled;
            tbValue.Enabled = !cbValue.Enabled;
            tbValue.Visible = tbValue.Enabled;
            tbValue.Text = "";
            cbValue.Items.Clear();
            if (_optfld.type == OptFld.Type.Text || _optfld.type == OptFld.Type.Date)
            {
                // A validated Text or Date field that allows null gets a "<blank>" entry first,
                // whose stored value is an empty string.
                if (_optfld.validate && _optfld.allownull)
                {
                    cbValue.Items.Add(new OptFldValue { value = "", vdesc = "<blank>", sortedval = "" });
                }
            }

            if (_optfld.valueList != null && _optfld.valueList.Count > 0)
            {
                foreach (OptFldValue value in _optfld.valueList)
                {
                    cbValue.Items.Add(value);
                }
            }

            // Validated fields use DropDownList so only listed values can be picked; otherwise the
            // combo is editable and typed text goes through IsValidValue.
            if (_optfld.validate)
            {
                cbValue.DropDownStyle = ComboBoxStyle.DropDownList;
                if (cbValue.Items.Count > 0)
                {
                    cbValue.SelectedIndex = 0;
                }
            }
            else
            {
                cbValue.DropDownStyle = ComboBoxStyle.DropDown;
            }

            lblFormat.Visible = (_optfld.type == OptFld.Type.Date || _optfld.type == OptFld.Type.Time);

            if (_optfld.type == OptFld.Type.Date)
            {
                lblFormat.Text = "Format: yyyy/mm/dd";
            }
            else if (_optfld.type == OptFld.Type.Time)
            {
                lblFormat.Text = "Format: hh:mm:ss";
            }

            // Same setup as for the current value, repeated for the new value inputs.
            cbNewValue.Enabled = _optfld.validate || (_optfld.valueList?.Count > 0);
            cbNewValue.Visible = cbNewValue.Enabled;
            tbNewValue.Enabled = !cbNewValue.Enabled;
            tbNewValue.Visible = tbNewValue.Enabled;
            tbNewValue.Text = "";
            cbNewValue.Items.Clear();
            if (_optfld.type == OptFld.Type.Text || _optfld.type == OptFld.Type.Date)
            {
                if (_optfld.validate && _optfld.allownull)
                {
                    cbNewValue.Items.Add(new OptFldValue { value = "", vdesc = "<blank>", sortedval = "" });
                }
            }

            if (_optfld.valueList != null && _optfld.valueList.Count > 0)
            {
                foreach (OptFldValue value in _optfld.valueList)
                {
                    cbNewValue.Items.Add(value);
                }
            }

            if (_optfld.validate)
            {
                cbNewValue.DropDownStyle = ComboBoxStyle.DropDownList;
                if (cbNewValue.Items.Count > 0)
                {
                    cbNewValue.SelectedIndex = 0;
                }
            }
            else
            {
                cbNewValue.DropDownStyle = ComboBoxStyle.DropDown;
            }

            lblNewFormat.Visible = (_optfld.type == OptFld.Type.Date || _optfld.type == OptFld.Type.Time);

            if (_optfld.type == OptFld.Type.Date)
            {
                lblNewFormat.Text = "Format: yyyy/mm/dd";
            }
            else if (_optfld.type == OptFld.Type.Time)
            {
                lblNewFormat.Text = "Format: hh:mm:ss";
            }
        }

        /// <summary>
        /// Shows the value's description when it has one that is not blank, else the raw value.
        /// </summary>
        private void cbValue_Format(object sender, ListControlConvertEventArgs e)
        {
            OptFldValue optFldValue = (OptFldValue)e.ListItem;

            if (!string.IsNullOrWhiteSpace(optFldValue.vdesc))
            {
                e.Value = optFldValue.vdesc;
            }
            else
            {
                e.Value = optFldValue.value;
            }
        }

        private void cbNewValue_Format(object sender, ListControlConvertEventArgs e)
        {
            OptFldValue optFldValue = (OptFldValue)e.ListItem;

            if (!string.IsNullOrWhiteSpace(optFldValue.vdesc))
            {
                e.Value = optFldValue.vdesc;
            }
            else
            {
                e.Value = optFldValue.value;
            }
        }

        /// <summary>
        /// Fills _allOptFldsSetup; apps without a setup element, without the header table in the
        /// company database, or with no fields are skipped. A repeated app id would make
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        private void GetAllOptFldsSetup()
        {
            _allOptFldsSetup = new Dictionary<string, List<OptFldSetup>>();

            foreach (AccpacApp app in _company.ActiveApps)
            {
                OptionalFieldsSetupElement optFldsSetupElement = _optFldDescriptor.GetSetup(app.Id);
                if (optFldsSetupElement == null)
                {
                    continue;
                }

                if (!_company.TableExists(optFldsSetupElement.HeaderName))
                {
                    continue;
                }

                List<OptFldSetup> optFlds = OptFldSetup.GetOptFlds(_conn, app.Id);
                if (optFlds == null || optFlds.Count == 0)
                {
                    continue;
                }

                _allOptFldsSetup.Add(app.Id, optFlds);
            }
        }

        /// <summary>
        /// Builds one row per table for every setup entry whose name matches the chosen field,
        /// across all modules; a module with no matching setup adds no rows.
        /// </summary>
        private void ShowOptFldLocations(OptFld optfld)
        {
            // The grid is detached first and then bound to a new list, so rows from the previous
            // field disappear.
            dgvTables.DataSource = null;

            _dgvTablesDataSource = new List<DgvTablesRow>();

            foreach (string moduleId in _allOptFldsSetup.Keys)
            {
                foreach (OptFldSetup setup in _allOptFldsSetup[moduleId])
                {
                    if (setup.name != optfld.name)
                    {
                        continue;
                    }

                    List<string> tables = GetTables(moduleId, setup.location);
                    if (tables == null || tables.Count == 0)
                    {
                        continue;
                    }

                    foreach (string tableName in tables)
                    {
                        TableElement t = _optFldDescriptor.GetTable(moduleId, tableName);
                        // The table text is the table name, with " - description" appended when
                        // the descriptor has a description; the location text lists the
                        // descriptions of the table's locations.
                        DgvTablesRow row = new DgvTablesRow { Selected = false, moduleId = moduleId, TableDescription = t.Name, LocationDescription = GetLocationDescription(moduleId, t.Location) };
                        if (!string.IsNullOrWhiteSpace(t.Description))
                        {
                            row.TableDescription += " - " + t.Description;
                        }

                        row.table = t;

                        _dgvTablesDataSource.Add(row);
                    }
                }
            }

            dgvTables.DataSource = _dgvTablesDataSource;
        }

        /// <summary>
        /// Returns names of tables in the module that allow adds and whose Location lists exactly
        /// one entry equal to locationId. For example, Location "3" matches locationId 3, but "3,4"
        /// does not. Returns null when the module is unknown or nothing matches.
        /// </summary>
        private List<string> GetTables(string moduleId, int locationId)
        {
            ModuleElement module = _optFldDescriptor.Modules.FirstOrDefault(x => x.Id == moduleId);
            if (module == null)
            {
                return null;
            }

            List<string> list = null;

            foreach (TableElement t in module.Tables)
            {
                if (t.AllowAdd == 0)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(t.Location))
                {
                    continue;
                }

                // Empty entries are dropped, so "3," counts as the single location "3".
                string[] locations = t.Location.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (locations.Length != 1 || locations[0] != locationId.ToString())
                {
                    continue;
                }

                if (list == null)
                {
                    list = new List<string>();
                }

                list.Add(t.Name);
            }

            return list;
        }

        /// <summary>
        /// Joins the descriptions of each comma-separated location id with ", ". Ids that fail to
        /// convert, are not found, or have no description are skipped, so the result can be empty.
        /// </summary>
        private string GetLocationDescription(string moduleId, string location)
        {
            string[] locations = location.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string description = string.Empty;

            if (string.IsNullOrWhiteSpace(location))
            {
                return string.Empty;
            }

            foreach (string loc in locations)
            {
                try
                {
                    LocationElement l = _optFldDescriptor.GetLocation(moduleId, Convert.ToInt32(loc));
                    if (l == null)
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(l.Description))
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(description))
                    {
                        description += ", ";
                    }

                    description += l.Description;
                }
                catch
                {
                }
            }

            return description;
        }

        /// <summary>
        /// Runs the command inside the given transaction on its connection and returns the number
        /// of rows affected as reported by ExecuteNonQuery. The command text is also written to the
        /// console.
        /// </summary>
        private int ExecuteCommand(SqlTransaction sqlTran, string command, params SqlParameter[] parameters)
        {
            using (SqlCommand sqlCommand = sqlTran.Connection.CreateCommand())
            {
                sqlCommand.CommandText = command;
                sqlCommand.Transaction = sqlTran;
                sqlCommand.Parameters.AddRange(parameters);

                Console.WriteLine(sqlCommand.CommandText);

                return sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads both values, validates and normalizes each, rejects equal values, asks for
        /// confirmation, then starts the replacement.
        /// </summary>
        private void btnProcess_Click(object sender, EventArgs e)
        {
            // At least one grid row must be checked before anything else is validated.
            if (_dgvTablesDataSource.FirstOrDefault(r => r.Selected) == null)
            {
                MessageBox.Show("You have not selected any tables to replace values in.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            OptFld optfld = (OptFld)cbOptFld.SelectedItem;

            string currentValue;
            // A picked list item supplies its stored value rather than its display text; free text
            // typed into the editable combo is used as is.
            if (cbValue.Enabled)
            {
                if (cbValue.SelectedIndex != -1)
                {
                    currentValue = ((OptFldValue)cbValue.SelectedItem).value;
                }
                else
                {
                    currentValue = cbValue.Text;
                }
            }
            else
            {
                currentValue = tbValue.Text;
            }

            if (!IsValidValue(currentValue))
            {
                return;
            }

            // Captured right away because the next IsValidValue call overwrites
            // _validatedTextValue.
            string validatedCurrentValue = _validatedTextValue;

            string newValue;
            if (cbNewValue.Enabled)
            {
                if (cbNewValue.SelectedIndex != -1)
                {
                    newValue = ((OptFldValue)cbNewValue.SelectedItem).value;
                }
                else
                {
                    newValue = cbNewValue.Text;
                }
            }
            else
            {
                newValue = tbNewValue.Text;
            }

            if (!IsValidValue(newValue))
            {
                return;
            }

            string validatedNewValue = _validatedTextValue;

            // Compared in normalized form, so for an Integer field "05" and "5" both become "5"
            // and count as the same value.
            if (validatedCurrentValue == validatedNewValue)
            {
                MessageBox.Show("The New Value cannot be the same as the Current Value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var confirmChangeDlg = new ConfirmChangeDlg();
            if (confirmChangeDlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            ReplaceOptionalFieldValues(optfld, validatedCurrentValue, validatedNewValue);
        }

        /// <summary>
        /// All selected tables are updated in one transaction, so the changes are committed
        /// together or rolled back together.
        /// </summary>
        private void ReplaceOptionalFieldValues(OptFld optfld, string currentValue, string newValue)
        {
            SqlTransaction sqlTran = null;
            int recsChanged = 0;

            try
            {
                MeterOpen();

                // Computed before the transaction opens; a value that GetSortedValue cannot parse
                // throws into the catch with no transaction to roll back.
                string newSortedValue = GetSortedValue(optfld, newValue);

                sqlTran = _conn.BeginTransaction();

                // process selected rows
                foreach (DgvTablesRow row in _dgvTablesDataSource)
                {
                    // Cancellation is checked only between tables; an UPDATE that has started runs
                    // to completion.
                    if (_meter.IsCancelled)
                    {
                        break;
                    }

                    if (!row.Selected)
                    {
                        continue;
                    }

                    ReplaceOptionalFieldValuesToTable(sqlTran, optfld, row, currentValue, newValue, newSortedValue);
                    recsChanged += row.recsChanged;
                }

                if (!_meter.IsCancelled)
                {
                    MeterComplete();
                    sqlTran.Commit();
                    sqlTran.Dispose();
                    // Cleared after commit or rollback so the finally block does not roll back a
                    // second time.
                    sqlTran = null;
                    MeterClose();

                    string message = recsChanged == 1 ? "A total of 1 record was changed." : string.Format("A total of {0} records were changed.", recsChanged);
                    MessageBox.Show(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MeterCancel();
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                    sqlTran = null;
                    MeterClose();

                    MessageBox.Show(string.Format("{0} canceled.", this.Text), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves sqlTran set, so the finally block below rolls back,
                // matching the "No records have been changed" text.
                MessageBox.Show("The following error occured:" + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine + "No records have been changed.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Only reached with a live transaction when an exception occurred after
                // BeginTransaction.
                if (sqlTran != null)
                {
                    MeterCancel();
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                }

                // MeterClose sets _meter to null, so calling it again here after the success or
                // cancel path does nothing.
                MeterClose();
            }
        }

        private void MeterOpen()
        {
            // A new meter is created for each run; the helpers below check for null so they do
            // nothing once it is closed.
            _meter = new Meter(true, false, this.Text);
            _meter.SetMessage(string.Empty);
            _meter.Show();
        }

        /// <summary>
        /// Returns whether the user cancelled the meter before it was closed, or false when no
        /// meter was open.
        /// </summary>
        private bool MeterClose()
        {
            bool wasCanceled = false;

            if (_meter != null)
            {
                wasCanceled = _meter.IsCancelled;
                _meter.Close();
            }
            _meter = null;

            return wasCanceled;
        }

        private void MeterSetMessage(string message)
        {
            if (_meter != null)
            {
                _meter.SetMessage(message);
            }
        }

        private void MeterComplete()
        {
            if (_meter != null)
            {
                _meter.Complete();
            }
        }

        private void MeterCancel()
        {
            if (_meter != null)
            {
                _meter.Cancel();
            }
        }

        /// <summary>
        /// Replaces currentValue with newValue for this field in one table and stores the row count
        /// in the row's recsChanged. The table name is formatted into the SQL text in brackets; the
        /// field name and both values are passed as parameters, with null replaced by an empty
        /// string.
        /// </summary>
        private void ReplaceOptionalFieldValuesToTable(SqlTransaction sqlTran, OptFld optfld, DgvTablesRow item, string currentValue, string newValue, string newSortedValue)
        {
            MeterSetMessage(string.Format("Replacing optional field value in table {0}...", item.table.Name));

            string updateCommand;

            // Tables whose names start with "XQ" also get their SORTEDVAL column rewritten; other
            // tables get only VALUE changed, though @newSortedValue is still passed.
            if (item.table.Name.StartsWith("XQ"))
            {
                updateCommand = string.Format("UPDATE [{0}] SET [VALUE]=@newValue, [SORTEDVAL]=@newSortedValue WHERE [OPTFIELD]=@optField and [VALUE]=@currentValue", item.table.Name);
            }
            else
            {
                updateCommand = string.Format("UPDATE [{0}] SET [VALUE]=@newValue WHERE [OPTFIELD]=@optField and [VALUE]=@currentValue", item.table.Name);
            }

            item.recsChanged = ExecuteCommand(sqlTran, updateCommand,
                new SqlParameter("@newValue", newValue ?? string.Empty),
                new SqlParameter("@newSortedValue", newSortedValue ?? string.Empty),
                new SqlParameter("@optField", optfld.name ?? string.Empty),
                new SqlParameter("@currentValue", currentValue ?? string.Empty));
        }

        /// <summary>
        /// Builds the SORTEDVAL text for the new value. Numeric kinds are offset so the result is
        /// never negative, then padded with zeros to 60 characters. For example, Integer "5"
        /// becomes 5 + 2147483648 = 2147483653, padded to 60 characters.
        /// </summary>
        private string GetSortedValue(OptFld optfld, string value)
        {
            string sorted;
            ulong v64;
            uint v32;

            switch (optfld.type)
            {
                // Amount "12" becomes 12 * 1000 = 12000, plus 999999999999999999, which gives
                // 1000000000000011999. That is 19 digits, padded to a width of 60.
                case OptFld.Type.Amount:
                case OptFld.Type.Number:
                    decimal dec = decimal.Parse(value, CultureInfo.InvariantCulture);
                    if (optfld.type == OptFld.Type.Amount)
                    {
                        dec *= 1000;
                    }

                    // Number values have no fraction after IsValidValue, so the cast to long only
                    // truncates an Amount's digits beyond the third decimal place.
                    v64 = (ulong)((long)dec + 999999999999999999L);

                    sorted = v64.ToString();
                    sorted = sorted.PadLeft(60, '0');
                    break;

                // Time "123045" becomes 123045 * 100 = 12304500, plus 999999999, which gives
                // 1012304499. That is 10 digits, padded to 60. Date values skip the multiply.
                case OptFld.Type.Date:
                case OptFld.Type.Time:
                    v64 = Convert.ToUInt64(value);
                    if (optfld.type == OptFld.Type.Time)
                    {
                        v64 *= 100UL;
                    }

                    // A blank Date, normalized to "00000000", becomes 0 + 999999999 = 999999999
                    // before padding.
                    v64 += 999999999UL;

                    sorted = v64.ToString();
                    sorted = sorted.PadLeft(60, '0');
                    break;

                case OptFld.Type.Integer:
                    // The offset keeps negative values non-negative, for example -5 becomes
                    // 2147483643.
                    v32 = (uint)(Convert.ToInt32(value) + 2147483648L);

                    sorted = v32.ToString();
                    sorted = sorted.PadLeft(60, '0');
                    break;

                case OptFld.Type.Text:
                    // Text is kept as is, with no padding.
                    sorted = value;
                    break;

                case OptFld.Type.YesNo:
                    // YesNo values are already "0" or "1" after validation, so "1" becomes 59
                    // zeros followed by "1".
                    sorted = value.PadLeft(60, '0');
                    break;

                default:
                    throw new Exception("Unknown optional field type");
            }

            return sorted;
        }

        /// <summary>
        /// Builds a statement that drops the named table only when OBJECT_ID finds it as a user
        /// table in tempdb.
        /// </summary>
        private string GetDropTempTableStatement(string tableName)
        {
            return string.Format("IF OBJECT_ID('tempdb.dbo.[{0}]', 'U') IS NOT NULL DROP TABLE [{0}]", tableName);
        }

        /// <summary>
        /// Counts the characters after the '.' in the invariant-culture string. Because decimal
        /// keeps trailing zeros, 1.250m gives "1.250" and a count of 3.
        /// </summary>
        private int NumDecimalPlaces(decimal dValue)
        {
            string sValue = dValue.ToString(CultureInfo.InvariantCulture);
            int pos = sValue.IndexOf('.');

            if (pos < 0)
            {
                return 0;
            }

            return sValue.Substring(pos + 1).Length;
        }

        /// <summary>
        /// Checks text against the selected field's type and limits, showing an error box and
        /// returning false on failure. On success it writes the normalized form into
        /// _validatedTextValue, which callers read immediately. Requires _optfld to be set and
        /// throws for an unknown type.
        /// </summary>
        private bool IsValidValue(string text)
        {
            switch (_optfld.type)
            {
                case OptFld.Type.Text:
                    {
                        // For Text this is set before the checks, so it keeps the text even when
                        // false is returned.
                        _validatedTextValue = text;

                        if (string.IsNullOrWhiteSpace(text))
                        {
                            // A blank value is rejected only when the field is validated and does
                            // not allow null; otherwise blank passes with no length check.
                            if (_optfld.validate && !_optfld.allownull)
                            {
                                MessageBox.Show("Invalid Text value. Blank string not allowed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                        else if (text.Length > _optfld.length)
                        {
                            MessageBox.Show("The value can be at most " + _optfld.length + " characters.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    break;

                case OptFld.Type.Integer:
                    {
                        if (!int.TryParse(text, out int value))
                        {
                            MessageBox.Show("Invalid Integer value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // Normalized through int formatting, so "007" becomes "7".
                        _validatedTextValue = value.ToString();
                    }
                    break;

                case OptFld.Type.Amount:
                    {
                        // Parsed with the current culture but stored in invariant form, which
                        // matches the invariant parse in GetSortedValue.
                        if (!decimal.TryParse(text, out decimal dvalue))
                        {
                            MessageBox.Show("Invalid Amount value - invalid characters.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // Trailing zeros count, so with 1 decimal allowed "2.50" is rejected even
                        // though it equals 2.5.
                        if (NumDecimalPlaces(dvalue) > _optfld.decimals)
                        {
                            MessageBox.Show("Invalid Number value - too many digits after the decimal point.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        _validatedTextValue = dvalue.ToString(CultureInfo.InvariantCulture);
                    }
                    break;

                case OptFld.Type.Number:
                    {
                        if (!decimal.TryParse(text, out decimal dvalue))
                        {
                            MessageBox.Show("Invalid Number value - invalid characters.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // Rejects any written fraction, including "5.0", because the parsed
                        // decimal keeps its scale.
                        if (NumDecimalPlaces(dvalue) > 0)
                        {
                            MessageBox.Show("Invalid Number value - no decimal point permitted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        _validatedTextValue = dvalue.ToString(CultureInfo.InvariantCulture);
                    }
                    break;

                case OptFld.Type.YesNo:
                    {
                        // Any integer text equal to 0 or 1 is accepted, so "01" normalizes to "1".
                        if (!int.TryParse(text, out int value) || (value != 0 && value != 1))
                        {
                            MessageBox.Show("Invalid Yes/No (YesNo) value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        _validatedTextValue = (value == 0) ? "0" : "1";
                    }
                    break;

                case OptFld.Type.Date:
                    {
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            if (_optfld.validate && !_optfld.allownull)
                            {
                                MessageBox.Show("Invalid Date value. Null date not valid.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                            // A blank date that is allowed is stored as eight zeros.
                            _validatedTextValue = "00000000";
                        }
                        else
                        {
                            if (!DateTime.TryParseExact(text, "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime value))
                            {
                                MessageBox.Show("Invalid Date value. Enter a value in the format yyyy/mm/dd.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                            // Builds a yyyymmdd number as Year*10000 + Month*100 + Day, eight
                            // digits for any four-digit year.
                            _validatedTextValue = ((value.Year * 10000) + (value.Month * 100) + value.Day).ToString();
                        }
                    }
                    break;

                case OptFld.Type.Time:
                    {
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            // A blank time is always accepted and stored as six zeros, with no
                            // null check.
                            _validatedTextValue = "000000";
                        }
                        else
                        {
                            // Uses a 24-hour "HH:mm:ss" pattern, so hours run from 00 to 23.
                            if (!DateTime.TryParseExact(text, "HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime value))
                            {
                                MessageBox.Show("Invalid Time value. Enter a value in the format hh:mm:ss.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                            // Builds hhmmss as a number with no leading zeros, so "09:05:07"
                            // becomes 9*10000 + 5*100 + 7 = 90507.
                            _validatedTextValue = ((value.Hour * 10000) + (value.Minute * 100) + value.Second).ToString();
                        }
                    }
                    break;

                default:
                    throw new ApplicationException("unhandled optional field type");
            }

            return true;
        }

        private void tbValue_Validating(object sender, CancelEventArgs e)
        {
            // Trailing spaces are removed before checking; cancelling the event keeps focus in the
            // box until the value is valid.
            string text = tbValue.Text.TrimEnd();

            if (!IsValidValue(text))
            {
                e.Cancel = true;
            }
        }

        private void cbValue_Validating(object sender, CancelEventArgs e)
        {
            // Typed text that matches no list item is checked as free text; a picked item is taken
            // as already valid and its stored value is used directly.
            if (cbValue.SelectedIndex == -1)
            {
                string text = cbValue.Text.TrimEnd();

                if (!IsValidValue(text))
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                OptFldValue optFldValue = (OptFldValue)cbValue.SelectedItem;
                _validatedTextValue = optFldValue.value;
            }
        }

        private void tbNewValue_Validating(object sender, CancelEventArgs e)
        {
            // Same check as for the current value box, applied to the new value.
            string text = tbNewValue.Text.TrimEnd();

            if (!IsValidValue(text))
            {
                e.Cancel = true;
            }
        }

        private void cbNewValue_Validating(object sender, CancelEventArgs e)
        {
            // Same logic as cbValue_Validating, for the new value combo box.
            if (cbNewValue.SelectedIndex == -1)
            {
                string text = cbNewValue.Text.TrimEnd();

                if (!IsValidValue(text))
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                OptFldValue optFldValue = (OptFldValue)cbNewValue.SelectedItem;
                _validatedTextValue = optFldValue.value;
            }
        }
    }
}
