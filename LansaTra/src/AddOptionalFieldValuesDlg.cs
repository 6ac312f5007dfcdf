/*
 * Adds one chosen optional field, with a single value, to every parent record that lacks it in
 * each detail table the user ticks. The constructor loads the descriptor, the optional fields and
 * each active application's setup. Picking a field rebuilds the table grid and switches between
 * the free-text box and the value combo. Process checks the input through IsValidValue, which
 * leaves the normalized string in _validatedTextValue, and asks for confirmation. It then runs one
 * transaction over the ticked rows: for each table it collects the missing parent keys in a temp
 * table, inserts the new rows and, where the descriptor names one, refreshes the parent's count
 * column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using LansaTra.DBToolsLib;

namespace LansaTra {
    public partial class AddOptionalFieldValuesDlg : Form {
        SqlConnection _conn;
        Company _company;
        OptFldDescriptor _optFldDescriptor;
        /// <summary>
        /// Keyed by application id. It holds only applications that have a descriptor setup, an
        /// existing header table and at least one setup entry.
        /// </summary>
        Dictionary<string, List<OptFldSetup>> _allOptFldsSetup;
        /// <summary>
        /// Field currently chosen in cbOptFld. IsValidValue reads its type and rules.
        /// </summary>
        OptFld _optfld;
        /// <summary>
        /// Normalized value written by IsValidValue and cbValue_Validating, and reset to null when
        /// the field changes. btnProcess_Click passes this to the insert, not the raw control text.
        /// </summary>
        string _validatedTextValue;
        private Meter _meter;

        /// <summary>
        /// One grid row per candidate table. The grid columns bind to the properties, while
        /// moduleId, table and recsAdded are plain fields the grid does not show. recsAdded holds
        /// the insert count for the last run.
        /// </summary>
        [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = true)]
        class DgvTablesRow {
            public bool Selected { get; set; }
            public string moduleId;
            public TableElement table;
            public string TableDescription { get; set; }
            public string LocationDescription { get; set; }
            public int recsAdded;
        }

        List<DgvTablesRow> _dgvTablesDataSource;

        public AddOptionalFieldValuesDlg(SqlConnection conn, Company company) {
            if (conn == null) {
                throw new ArgumentNullException("conn");
            }
            if (company == null) {
                throw new ArgumentNullException("company");
            }

            _conn = conn;
            _company = company;

            InitializeComponent();

            // The dialog can't be shrunk below its designed size.
            MinimumSize = Size;

            // Only the three designer columns appear. Without this the grid would add columns for
            // the row's other public properties.
            dgvTables.AutoGenerateColumns = false;
            // The combo sits exactly over the text box. The field-change handler makes only one of
            // them visible at a time.
            cbValue.Location = tbValue.Location;
            cbValue.Size = tbValue.Size;

            _optFldDescriptor = OptFldDescriptor.LoadDescriptor();

            Dictionary<string, OptFld> allOptFields = OptFld.GetOptFlds(conn);

            // This must run before SelectedIndex is set below. Setting it raises
            // SelectedIndexChanged, and ShowOptFldLocations reads _allOptFldsSetup and
            // _optFldDescriptor.
            GetAllOptFldsSetup();

            foreach (OptFld optFld in allOptFields.Values) {
                cbOptFld.Items.Add(optFld);
            }
            // With no optional fields nothing is selected, so the grid stays empty and _optfld
            // stays null.
            if (allOptFields.Count > 0) {
                cbOptFld.SelectedIndex = 0;
            }
        }

        private void cbOptFld_Format(object sender, ListControlConvertEventArgs e) {
            OptFld optFld = (OptFld)e.ListItem;
            e.Value = optFld.name + " - " + optFld.description;
        }

        private void cbOptFld_SelectedIndexChanged(object sender, EventArgs e) {
            // Each change resets the value controls and rebuilds the grid, which also clears every
            // tick.
            _optfld = (OptFld)cbOptFld.SelectedItem;
            ShowOptFldLocations(_optfld);

            tbType.Text = _optfld.type.ToString();
            _validatedTextValue = null;
            if (_optfld.type == OptFld.Type.Text) {
                lblLenOrDec.Visible = true;
                lblLenOrDec.Text = "Length";
                tbLenOrDec.Visible = true;
                tbLenOrDec.Text = _optfld.length.ToString();
            } else if (_optfld.type == OptFld.Type.Amount) {
                lblLenOrDec.Visible = true;
                lblLenOrDec.Text = "Decimals";
                tbLenOrDec.Visible = true;
                tbLenOrDec.Text = _optfld.decimals.ToString();
            } else {
                lblLenOrDec.Visible = false;
                tbLenOrDec.Visible = false;
            }

            // The combo is used when the field validates or has a value list. Otherwise the plain
            // text box is used.
            cbValue.Enabled = (_optfld.validate || (_optfld.valueList != null && _optfld.valueList.Count > 0));
            cbValue.Visible = cbValue.Enabled;
            tbValue.Enabled = !cbValue.Enabled;
            tbValue.Visible = tbValue.Enabled;
            tbValue.Text = "";
            cbValue.Items.Clear();

            // A validated Text or Date field that allows null gets a leading blank entry with an
            // empty value, shown as "<blank>".
            if (_optfld.type == OptFld.Type.Text || _optfld.type == OptFld.Type.Date) {
                if (_optfld.validate && _optfld.allownull) {
                    OptFldValue optFldValue = new OptFldValue();
                    optFldValue.value = "";
                    optFldValue.vdesc = "<blank>";
                    optFldValue.sortedval = "";
                    cbValue.Items.Add(optFldValue);
                }
            }
            if (_optfld.valueList != null && _optfld.valueList.Count > 0) {
                foreach (OptFldValue optFldValue in _optfld.valueList) {
                    cbValue.Items.Add(optFldValue);
                }
            }

            // A validating field limits input to the list. Otherwise the combo accepts typed text
            // as well as list picks.
            if (_optfld.validate) {
                cbValue.DropDownStyle = ComboBoxStyle.DropDownList;
                // A field with no value list and no blank entry leaves the list empty.
                if (cbValue.Items.Count > 0) {
                    cbValue.SelectedIndex = 0;
                }
            } else {
                cbValue.DropDownStyle = ComboBoxStyle.DropDown;
            }

            // Only Date and Time show a format hint, matching the patterns IsValidValue parses.
            lblFormat.Visible = (_optfld.type == OptFld.Type.Date || _optfld.type == OptFld.Type.Time);
            if (_optfld.type == OptFld.Type.Date) {
                lblFormat.Text = "Format: yyyy/mm/dd";
            } else if (_optfld.type == OptFld.Type.Time) {
                lblFormat.Text = "Format: hh:mm:ss";
            }
        }

        private void cbValue_Format(object sender, ListControlConvertEventArgs e) {
            OptFldValue optFldValue = (OptFldValue)e.ListItem;
            // Entries without a description show their raw value instead.
            if (!String.IsNullOrWhiteSpace(optFldValue.vdesc)) { 
                e.Value = optFldValue.vdesc;
            } else {
                e.Value = optFldValue.value;
            }
        }



        private void GetAllOptFldsSetup() {
            _allOptFldsSetup = new Dictionary<string, List<OptFldSetup>>();
            foreach (AccpacApp app in _company.ActiveApps) {
                // check for descriptor
                OptionalFieldsSetupElement setup = _optFldDescriptor.GetSetup(app.Id);
                // Applications are skipped when the descriptor has no setup for them or the
                // company lacks the setup header table.
                if (setup != null && _company.TableExists(setup.HeaderName)) {
                    List<OptFldSetup> dict = OptFldSetup.GetOptFlds(_conn, app.Id);
                    if (dict != null && dict.Count > 0) {
                        _allOptFldsSetup.Add(app.Id, dict);
                    }
                }
            }
        }

        private void ShowOptFldLocations(OptFld optfld) {
            // The data source is detached before the new list is built and then reattached.
            dgvTables.DataSource = null;
            _dgvTablesDataSource = new List<DgvTablesRow>();

            foreach (string moduleId in _allOptFldsSetup.Keys) {
                foreach (OptFldSetup setup in _allOptFldsSetup[moduleId]) {
                    // Each setup entry of any module that names this field adds the tables
                    // registered for that entry's location.
                    if (setup.name == optfld.name) {
                        List<string> tables = GetTables(moduleId, setup.location);
                        if (tables != null && tables.Count > 0) {
                            foreach (string tableName in tables) {
                                TableElement tElem = _optFldDescriptor.GetTable(moduleId, tableName);
                                // TableDescription starts as the table name, and " - description"
                                // is appended when one exists.
                                DgvTablesRow row = new DgvTablesRow() { Selected = false, moduleId = moduleId, TableDescription = tElem.Name, LocationDescription = GetLocationDescription(moduleId, tElem.Location) };
                                if (!String.IsNullOrWhiteSpace(tElem.Description)) { 
                                    row.TableDescription += " - " + tElem.Description;
                                }
                                row.table = tElem;
                                _dgvTablesDataSource.Add(row);
                            }
                        }
                    }
                }
            }

            dgvTables.DataSource = _dgvTablesDataSource;
        }

        /// <summary>
        /// Returns the names of tables in the module that allow adding and whose Location is
        /// exactly this one number. For example, "3" matches location 3, but "3,4" never matches.
        /// It returns null, not an empty list, when the module is unknown or nothing matches.
        /// </summary>
        private List<string> GetTables(string moduleId, int locationId) {
            ModuleElement moduleElem = _optFldDescriptor.Modules.FirstOrDefault(x => x.Id == moduleId);
            if (moduleElem == null) {
                return null;
            }
            List<string> result = null;
            foreach (TableElement table in moduleElem.Tables) {
                if (table.AllowAdd == 0 || String.IsNullOrWhiteSpace(table.Location)) {
                    continue;
                }
                string[] locations = table.Location.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (locations.Length == 1 && locations[0] == locationId.ToString()) {
                    if (result == null) {
                        result = new List<string>();
                    }
                    result.Add(table.Name);
                }
            }
            return result;
        }

        private string GetLocationDescription(string moduleId, string location) {
            // Turns a comma list such as "1,2" into "Desc1, Desc2". Entries that are not numbers,
            // have no descriptor entry or have a blank description are dropped. A blank location
            // gives an empty string.
            string[] locationNums = location.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string description = string.Empty;
            if (string.IsNullOrWhiteSpace(location)) {
                return string.Empty;
            }
            foreach (string loc in locationNums) {
                try {
                    LocationElement locElem = _optFldDescriptor.GetLocation(moduleId, Convert.ToInt32(loc));
                    if (locElem == null) {
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(locElem.Description)) {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(description)) {
                        description += ", ";
                    }
                    description += locElem.Description;
                } catch { }
            }
            return description;
        }

        /// <summary>
        /// Runs a statement on the transaction's own connection and returns the affected-row count.
        /// The SQL text is also echoed to the console.
        /// </summary>
        private int ExecuteCommand(SqlTransaction sqlTran, string command, params SqlParameter[] parameters) {
            using (SqlCommand cmd = sqlTran.Connection.CreateCommand()) {
                cmd.CommandText = command;
                cmd.Transaction = sqlTran;
                cmd.Parameters.AddRange(parameters);
                System.Console.WriteLine(cmd.CommandText);
                return cmd.ExecuteNonQuery();
            }
        }

        private void btnProcess_Click(object sender, EventArgs e) {
            // At least one ticked row is needed. _dgvTablesDataSource is null only if no field was
            // ever selected.
            DgvTablesRow anyRowSelected = _dgvTablesDataSource?.FirstOrDefault(r => r.Selected == true);
            if (anyRowSelected == null) {
                MessageBox.Show("You have not selected any tables to add values to.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            OptFld optfld = (OptFld)cbOptFld.SelectedItem;
            string value;
            // A picked list entry contributes its stored value, not its display text. Typed combo
            // text or the text box is used otherwise.
            if (cbValue.Enabled) {
                if (cbValue.SelectedIndex != -1) {
                    value = ((OptFldValue)cbValue.SelectedItem).value;
                } else {
                    value = cbValue.Text;
                }
            } else {
                value = tbValue.Text;
            }
            // IsValidValue shows its own error message. On success it refreshes
            // _validatedTextValue, which is what gets inserted below.
            if (!IsValidValue(value)) {
                return;
            }

            ConfirmAddDlg dlg = new ConfirmAddDlg();
            if (dlg.ShowDialog() != DialogResult.OK) {
                return;
            }

            AddOptionalFieldValues(optfld, _validatedTextValue);
        }

        /// <summary>
        /// The sorted value is computed after the meter opens but before the transaction begins. If
        /// parsing throws, the catch reports it and the finally only closes the meter, because
        /// sqlTran is still null.
        /// </summary>
        private void AddOptionalFieldValues(OptFld optfld, string value) {
            SqlTransaction sqlTran = null;
            int totalRecsAdded = 0;
            try {
                MeterOpen();
                string sortedVal = GetSortedValue(optfld, value);
                sqlTran = _conn.BeginTransaction();

                foreach (DgvTablesRow row in _dgvTablesDataSource) {
                    // Cancel is only checked between tables. A table already being processed
                    // finishes, and the whole transaction is then rolled back.
                    if (_meter.IsCancelled) {
                        break;
                    }
                    // totalRecsAdded sums the inserted rows of ticked tables only.
                    if (row.Selected) {
                        AddOptionalFieldValuesToTable(sqlTran, optfld, row, value, sortedVal);
                        totalRecsAdded += row.recsAdded;
                    }
                }
                if (!_meter.IsCancelled) {
                    MeterComplete();
                    sqlTran.Commit();
                    // sqlTran is set to null after commit or rollback so the finally block does
                    // not roll it back again. The second MeterClose call does nothing because
                    // _meter is already null.
                    sqlTran.Dispose();
                    sqlTran = null;
                    MeterClose();

                    MessageBox.Show(totalRecsAdded == 1 ? "A total of 1 record was added." : string.Format("A total of {0} records were added.", totalRecsAdded), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    MeterCancel();
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                    sqlTran = null;
                    MeterClose();

                    MessageBox.Show(string.Format("{0} canceled.", Text), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch (Exception ex) {
                // Any exception leaves sqlTran set, so the finally block cancels the meter and
                // rolls back every table's inserts together.
                MessageBox.Show("The following error occured:" + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine + "No records have been added.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if (sqlTran != null) {
                    MeterCancel();
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                }
                MeterClose();
            }
        }

        private void MeterOpen() {
            _meter = new Meter(true, false, Text);
            _meter.SetMessage(string.Empty);
            _meter.Show();
        }

        /// <summary>
        /// Reports whether the user cancelled before closing. It clears _meter so the
        /// null-conditional helpers below become no-ops.
        /// </summary>
        private bool MeterClose() {
            bool cancelled = false;
            if (_meter != null) {
                cancelled = _meter.IsCancelled;
                _meter.Close();
            }
            _meter = null;
            return cancelled;
        }

        private void MeterSetMessage(string message) {
            _meter?.SetMessage(message);
        }

        private void MeterComplete() {
            _meter?.Complete();
        }

        private void MeterCancel() {
            _meter?.Cancel();
        }

        private void AddOptionalFieldValuesToTable(SqlTransaction sqlTran, OptFld optfld, DgvTablesRow item, string value, string sortedValue) {
            // The parent's first key drives the join. The detail table's field at the same segment
            // index is taken as the matching column. For example, segments [1,2] with key fields A
            // and B give keyFields "h.[A], h.[B]" and whereClause "d.[A]=h.[A] and d.[B]=h.[B]".
            DCTTABLE dictHdr = _company.TableDictionary(item.table.Parent);
            DCTTABLE dict = _company.TableDictionary(item.table.Name);
            MeterSetMessage(string.Format("Adding optional field to table {0}...", item.table.Name));
            string keyFields = "", whereClause = "";
            foreach (int segNum in dictHdr.keys[0].segments) {
                if (keyFields.Length > 0) {
                    keyFields += ", ";
                }
                keyFields += $"h.[{dictHdr.fields[segNum].fieldName}]";
                if (whereClause.Length > 0) {
                    whereClause += " and ";
                }
                whereClause += $"d.[{dict.fields[segNum].fieldName}]=h.[{dictHdr.fields[segNum].fieldName}]";
            }
            // The outer select reads from the derived table dt, so the h. prefixes become dt.
            // there.
            string dtKeyFields = keyFields.Replace("h.", "dt.");
            // The field name sits in the ON clause of the left join. That way "d.OPTFIELD is NULL"
            // keeps exactly the parent keys that have no row for this field, even when other
            // optional fields exist for that key.
            string findMissing = $"select {dtKeyFields} into [#tMISSING] from (select {keyFields}, d.[OPTFIELD] from [{item.table.Parent}] h left outer join [{item.table.Name}] d on {whereClause} and d.[OPTFIELD]='{optfld.name}' where d.[OPTFIELD] is NULL) dt";
            string dropMissing = GetDropTempTableStatement("#tMISSING");
            // The temp table is dropped first because each ticked table reuses the name #tMISSING
            // on the same connection.
            ExecuteCommand(sqlTran, dropMissing);
            // SELECT INTO reports the copied-row count. Zero means every parent already has the
            // field, so nothing is inserted and no count is updated.
            if (ExecuteCommand(sqlTran, findMissing) == 0) {
                item.recsAdded = 0;
                return;
            }

            // Audit date and time are stamped once per table, in decimal date and time form, and
            // are formatted invariantly so the SQL literal is culture-proof.
            DateTime now = DateTime.Now;
            string ymd = AccpacDateTime.DateTimeToDecimalDate(now).ToString(System.Globalization.CultureInfo.InvariantCulture);
            string hms = AccpacDateTime.DateTimeToDecimalTime(now).ToString(System.Globalization.CultureInfo.InvariantCulture);
            const string opUserId = "ADMIN";
            string orgID = _company.OrgID;
            // #tMISSING's columns carry the header's key field names, so the insert selects them
            // without a prefix.
            string keyFieldsWithoutH = keyFields.Replace("h.", "");
            int allowNull = optfld.allownull ? 1 : 0;
            int valid = optfld.type == OptFld.Type.YesNo ? 0 : (optfld.validate ? 1 : 0); // valid==0 when type is YesNo to guarantee "AllowNull":false, "AllowSpaceAsNull":false, "ValidValuesOnly":false, "ValidValueList":""
            string insert;

            // The column list depends on the table. XQ tables end with the sorted value. Other
            // tables end with a literal 1 after any table-specific columns. The positional select
            // must match each table's column order.
            if (item.table.Name.StartsWith("XQ")) {
                insert = $"insert into [{item.table.Name}] select " +
                    $"{keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                    $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid}, 1, " +
                    $"@sortedValue from [#tMISSING]";
            } else {
                switch (item.table.Name) {
                    case "PMPROJSO":
                        // The PM tables copy contract, project and category from the matching rows
                        // of their own parent tables, looked up by the key columns in #tMISSING.
                        string conExp = $"(select [PMPROJS].[CONTRACT] from [PMPROJS] where [PMPROJS].[CTUNIQ]=[#tMISSING].[CTUNIQ] and [PMPROJS].[PLINENUM]=[#tMISSING].[PLINENUM])";
                        string proExp = $"(select [PMPROJS].[PROJECT] from [PMPROJS] where [PMPROJS].[CTUNIQ]=[#tMISSING].[CTUNIQ] and [PMPROJS].[PLINENUM]=[#tMISSING].[PLINENUM])";
                        insert = $"insert into [{item.table.Name}] select {keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                            $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid}, {conExp}, {proExp}, 1 from [#tMISSING]";
                        break;

                    case "PMCONO":
                        conExp = $"(select [PMCONTS].[CONTRACT] from [PMCONTS] where [PMCONTS].[CTUNIQ]=[#tMISSING].[CTUNIQ])";
                        insert = $"insert into [{item.table.Name}] select {keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                            $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid}, {conExp}, 1 from [#tMISSING]";
                        break;

                    case "PMCATGTO":
                        conExp = $"(select [PMCATGT].[CONTRACT] from [PMCATGT] where [PMCATGT].[CTUNIQ]=[#tMISSING].[CTUNIQ] and [PMCATGT].[PLINENUM]=[#tMISSING].[PLINENUM] and [PMCATGT].[CLINENUM]=[#tMISSING].[CLINENUM])";
                        proExp = $"(select [PMCATGT].[PROJECT] from [PMCATGT] where [PMCATGT].[CTUNIQ]=[#tMISSING].[CTUNIQ] and [PMCATGT].[PLINENUM]=[#tMISSING].[PLINENUM] and [PMCATGT].[CLINENUM]=[#tMISSING].[CLINENUM])";
                        string catExp = $"(select [PMCATGT].[CATEGORY] from [PMCATGT] where [PMCATGT].[CTUNIQ]=[#tMISSING].[CTUNIQ] and [PMCATGT].[PLINENUM]=[#tMISSING].[PLINENUM] and [PMCATGT].[CLINENUM]=[#tMISSING].[CLINENUM])";
                        insert = $"insert into [{item.table.Name}] select {keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                            $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid}, {conExp}, {proExp}, {catExp}, 1 from [#tMISSING]";
                        break;

                    case "GLAMFTO":
                        // Auto-insert and required flags come from the setup entry for this field
                        // at this table's location.
                        OptFldSetup gl = _allOptFldsSetup[item.moduleId].FirstOrDefault(of => of.location.ToString() == item.table.Location && of.name == optfld.name);
                        insert = $"insert into [{item.table.Name}] select {keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                            $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid}, " +
                            $"{(gl.autoInsert ? 1 : 0)}, {(gl.required ? 1 : 0)}, 1 from [#tMISSING]";
                        break;

                    case "GLPOSTO":
                        // Only accounts that already have this field in GLAMFTO keep their keys.
                        // That includes GLAMFTO rows inserted earlier in this same transaction.
                        ExecuteCommand(sqlTran, $"delete from #tMISSING where not exists (select [ACCTID] from [GLAMFTO] where [ACCTID]=#tMISSING.[ACCTID] and [OPTFIELD]='{optfld.name}')");
                        insert = $"insert into [{item.table.Name}] select {keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                            $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid} from [#tMISSING]";
                        break;

                    default:
                        insert = $"insert into [{item.table.Name}] select {keyFieldsWithoutH}, '{optfld.name}', {ymd}, {hms}, '{opUserId}', '{orgID}', " +
                            $"@value, {(int)optfld.type}, {optfld.length}, {optfld.decimals}, {allowNull}, {valid}, 1 from [#tMISSING]";
                        break;
                }
            }
            // The value and sorted value go in as parameters. A null becomes an empty string.
            item.recsAdded = ExecuteCommand(sqlTran, insert, new SqlParameter("@value", value ?? ""), new SqlParameter("@sortedValue", sortedValue ?? ""));

            // A ParentCountField of "NULL" means the parent keeps no count. Otherwise every parent
            // row's count is recomputed as all its detail rows, not just the ones just added.
            if (!item.table.ParentCountField.Equals("NULL", StringComparison.InvariantCultureIgnoreCase)) {
                // This is rebuilt with full table names because the UPDATE has no h/d aliases.
                whereClause = "";
                foreach (int segNum in dictHdr.keys[0].segments) {
                    if (whereClause.Length > 0) {
                        whereClause += " and ";
                    }
                    whereClause += $"[{item.table.Name}].[{dict.fields[segNum].fieldName}]=[{item.table.Parent}].[{dictHdr.fields[segNum].fieldName}]";
                }
                string updateCount = $"UPDATE [{item.table.Parent}] SET [{item.table.ParentCountField}]" +
                    "=(SELECT COUNT(*) FROM " +
                    $"[{item.table.Name}] WHERE {whereClause})";

                ExecuteCommand(sqlTran, updateCount);
            }
        }

        /// <summary>
        /// Builds the sortable text form of a value from the validated string. The value must
        /// already be normalized by IsValidValue, in the invariant culture. Text is returned
        /// unchanged.
        /// </summary>
        private string GetSortedValue(OptFld optfld, string value) {
            string sortedVal;
            switch (optfld.type) {
            case OptFld.Type.Number:
            case OptFld.Type.Amount:
                // The input here is the invariant string written by IsValidValue.
                decimal dec = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                if (optfld.type == OptFld.Type.Amount) {
                    // Amounts are scaled by 1000 and truncated to Int64. An offset then makes
                    // every result in range non-negative so the text sorts in numeric order. For
                    // example, 12.5 becomes 12500, then 1000000000000012499, padded to 60 digits,
                    // and Number -5 becomes 999999999999999994.
                    dec *= 1000;
                }
                UInt64 ui64 = (UInt64)((Int64)dec + 999999999999999999);
                sortedVal = ui64.ToString();
                sortedVal = sortedVal.PadLeft(60, '0');
                break;
            case OptFld.Type.Date:
            case OptFld.Type.Time:
                // Date is yyyymmdd and Time is hhmmss. Time is scaled by 100 before the offset, so
                // "123045" becomes 12304500 + 999999999 = 1012304499. A blank date "00000000"
                // becomes 999999999.
                ui64 = Convert.ToUInt64(value);
                if (optfld.type == OptFld.Type.Time) {
                    ui64 *= 100;
                }
                ui64 += 999999999;
                sortedVal = ui64.ToString();
                sortedVal = sortedVal.PadLeft(60, '0');
                break;
            case OptFld.Type.Integer:
                // The offset maps int.MinValue to 0, so -1 becomes 2147483647 and 0 becomes
                // 2147483648.
                uint ui32 = (uint)(Convert.ToInt32(value) + 2147483648L);
                sortedVal = ui32.ToString();
                sortedVal = sortedVal.PadLeft(60, '0');
                break;
            case OptFld.Type.Text:
                sortedVal = value;
                break;
            case OptFld.Type.YesNo:
                sortedVal = value.PadLeft(60, '0');
                break;
            default:
                throw new Exception("Unknown optional field type");
            }
            return sortedVal;
        }

        private string GetDropTempTableStatement(string tableName) {
            // Drops the temp table only if it exists, so the first table of a run doesn't fail.
            return string.Format("IF OBJECT_ID('tempdb.dbo.[{0}]', 'U') IS NOT NULL DROP TABLE [{0}]", tableName);
        }

        private int NumDecimalPlaces(decimal dValue) {
            // Counts digits after the invariant decimal point. A decimal keeps its scale, so 1.50m
            // gives 2 and 3m gives 0.
            string s = dValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int intDigits = s.IndexOf('.');
            if (intDigits < 0) {
                return 0;
            }
            return s.Substring(intDigits + 1).Length;
        }

        private bool IsValidValue(string text) {
            // Each branch either shows an error and returns false, or stores the normalized string
            // in _validatedTextValue.
            switch (_optfld.type) {
            case OptFld.Type.Text:
                // Text is stored as entered. A blank is allowed unless the field validates and
                // disallows null. The length limit applies only to non-blank text.
                _validatedTextValue = text;
                if (string.IsNullOrWhiteSpace(text)) {
                    if (_optfld.validate && !_optfld.allownull) {
                        MessageBox.Show("Invalid Text value. Blank string not allowed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                } else {
                    if (text.Length > _optfld.length) {
                        MessageBox.Show("The value can be at most " + _optfld.length + " characters.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                break;

            case OptFld.Type.Integer:
                int num;
                // Integer, Amount and Number parse with the current culture. Amount and Number are
                // written back in invariant form so GetSortedValue can parse them.
                if (!int.TryParse(text, out num)) {
                    MessageBox.Show("Invalid Integer value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                _validatedTextValue = num.ToString();
                break;

            case OptFld.Type.Amount:
                decimal dec;
                if (!decimal.TryParse(text, out dec)) {
                    MessageBox.Show("Invalid Amount value - invalid characters.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (NumDecimalPlaces(dec) > _optfld.decimals) {
                    MessageBox.Show("Invalid Number value - too many digits after the decimal point.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                _validatedTextValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
                break;

            case OptFld.Type.Number:
                if (!decimal.TryParse(text, out dec)) {
                    MessageBox.Show("Invalid Number value - invalid characters.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Number accepts whole values only, so "5.0" is rejected because its scale gives
                // one decimal place.
                if (NumDecimalPlaces(dec) > 0) {
                    MessageBox.Show("Invalid Number value - no decimal point permitted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                _validatedTextValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
                break;

            case OptFld.Type.YesNo:
                int yes;
                if (!int.TryParse(text, out yes) || (yes != 0 && yes != 1)) {
                    MessageBox.Show("Invalid Yes/No (YesNo) value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // YesNo accepts only the integers 0 and 1.
                _validatedTextValue = (yes == 0) ? "0" : "1";
                break;

            case OptFld.Type.Date:
                if (string.IsNullOrWhiteSpace(text)) {
                    if (_optfld.validate && !_optfld.allownull) {
                        MessageBox.Show("Invalid Date value. Null date not valid.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    // A blank date is allowed unless the field validates and disallows null, and
                    // it is stored as eight zeros.
                    _validatedTextValue = "00000000";
                } else {
                    // The "/" in the pattern stands for the current culture's date separator. The
                    // result is the number yyyymmdd.
                    if (!DateTime.TryParseExact(text, "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateTime)) {
                        MessageBox.Show("Invalid Date value. Enter a value in the format yyyy/mm/dd.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    _validatedTextValue = (dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day).ToString();
                }
                break;

            case OptFld.Type.Time:
                if (string.IsNullOrWhiteSpace(text)) {
                    // A blank time is always allowed. A parsed time is stored without leading
                    // zeros, so "07:05:09" becomes "70509".
                    _validatedTextValue = "000000";
                } else {
                    if (!DateTime.TryParseExact(text, "HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateTime)) {
                        MessageBox.Show("Invalid Time value. Enter a value in the format hh:mm:ss.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    _validatedTextValue = (dateTime.Hour * 10000 + dateTime.Minute * 100 + dateTime.Second).ToString();
                }
                break;

            default:
                throw new ApplicationException("unhandled optional field type");
            }
            return true;
        }

        private void tbValue_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            // Trailing spaces are trimmed before checking. Cancelling keeps focus in the box until
            // the value passes.
            string text = tbValue.Text.TrimEnd();
            if (!IsValidValue(text)) {
                e.Cancel = true;
            }
        }

        private void cbValue_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            // Typed text is checked like the text box. A picked list entry is accepted as-is, and
            // its stored value becomes the validated value.
            if (cbValue.SelectedIndex == -1) {
                string text = cbValue.Text.TrimEnd();
                if (!IsValidValue(text)) {
                    e.Cancel = true;
                }
            } else {
                OptFldValue ofv = (OptFldValue)cbValue.SelectedItem;
                _validatedTextValue = ofv.value;
            }
        }
    };
}
