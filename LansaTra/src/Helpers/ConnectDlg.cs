/*
 * Shows a modal dialog that collects SQL Server credentials, tests them by opening a connection,
 * and hands the results back through its public properties. The caller sets ServerName, LoginID,
 * LoginPW, DatabaseName, RecentServers and EncryptedPassword before showing it, and
 * ConnectDlg_Shown copies them into the controls. A successful btnConnect_Click copies the control
 * values back, updates the JSON recent-server list and the encrypted password, and sets
 * DialogResult to OK. When RequireAccpacDatabase or RequireAccpacCompany is set, both the connect
 * button and the database drop-down filter through the Datadict checks. The static
 * BuildConnectionString and GetDatabaseNames keep no dialog state, so they work without an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using LansaTra.DBToolsLib;
using Newtonsoft.Json;

namespace LansaTra.Helpers
{
    /// <summary>
    /// Connect to a SQL server database.
    /// </summary>
    public class ConnectDlg : Form
    {
        /// <summary>
        /// Display text of the last server combo item. InitServerNameComboBox appends it after the
        /// recent servers, and the selection and Delete handlers treat the last index as this
        /// entry.
        /// </summary>
        private const string BROWSE_FOR_MORE = "<Browse for more...>";
        /// <summary>
        /// Cap on the recent list. When a new server is connected and 10 entries are already
        /// stored, the last (oldest) entry is dropped before the new one goes in front.
        /// </summary>
        private const int MAX_RECENT_SERVERS = 10;

        /// <summary>
        /// Signature matching MessageBoxShow, so cbDatabaseName_DropDown can post its error box
        /// through BeginInvoke.
        /// </summary>
        private delegate void ShowMessageDelegate(IWin32Window owner, string message);

        /// <summary>
        /// Working copy of the recent servers, most recent first. It is filled from the
        /// RecentServers JSON on Shown and written back to that property only by a successful
        /// connect.
        /// </summary>
        List<string> _RecentServers = new List<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the name (or IP address) of the SQL server in the server\instance format.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the login ID.
        /// </summary>
        public string LoginID { get; set; }

        /// <summary>
        /// Gets or sets the login password.
        /// </summary>
        public string LoginPW { get; set; }

        /// <summary>
        /// Gets or sets the name of the database to connect to.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets whether to keep the database connection open after closing the window.
        /// </summary>
        public bool KeepConnectionOpen { get; set; }

        /// <summary>
        /// Gets the connection to the database.
        /// </summary>
        public SqlConnection DatabaseConnection { get; private set; }

        /// <summary>
        /// Gets or sets whether the selected database is required to be an Accpac database.
        /// </summary>
        public bool RequireAccpacDatabase { get; set; }

        /// <summary>
        /// Gets or sets whether the selected database is required to be an Accpac company.
        /// </summary>
        public bool RequireAccpacCompany { get; set; }

        
        /// <summary>
        /// Gets or sets whether to remember the encrypted password
        /// </summary>
        public bool RememberPassword { get; set; }

        /// <summary>
        /// Get or set the encrypted password to be remembered.
        /// </summary>
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// The list of recent servers
        /// </summary>
        public string RecentServers { get; set; }

        /// <summary>
        /// Validates the entered values by opening a real connection. On a failure it shows an
        /// error and returns with the dialog still open and the public properties unchanged.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            string connectionString = BuildConnectionString(cbServerName.Text, textLoginID.Text, textPassword.Text, cbDatabaseName.Text);
            // Cleared first so a failed attempt never leaves a connection from an earlier attempt
            // in the property.
            DatabaseConnection = null;
            SqlConnection databaseConnection;

            try
            {
                databaseConnection = new SqlConnection(connectionString);
                Cursor.Current = Cursors.WaitCursor;
                databaseConnection.Open();
            }
            catch (Exception ex)
            {
                // Open failures from a bad server, login or database land here, and the return
                // keeps the dialog open so the user can retry.
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // The finally block restores the cursor on both the success path and the failure
                // path.
                Cursor.Current = Cursors.Default;
            }

            if (RequireAccpacDatabase || RequireAccpacCompany)
            {
                string errMessage = null;

                // RequireAccpacCompany is the stricter check: it needs both IsAccpacDatabase and
                // an OrgType of COMPANY, so it decides the outcome when both flags are set.
                if (RequireAccpacCompany)
                {
                    if (!Datadict.IsAccpacDatabase(databaseConnection) || Datadict.GetOrgType(databaseConnection) != OrgType.COMPANY)
                    {
                        errMessage = cbDatabaseName.Text + " is not a Sage 300 company.";
                    }
                }
                else
                {
                    if (!Datadict.IsAccpacDatabase(databaseConnection))
                    {
                        errMessage = cbDatabaseName.Text + " is not a Sage 300 database.";
                    }
                }

                if (errMessage != null)
                {
                    // Closes the connection and clears its pool, so a rejected database leaves no
                    // pooled connection behind.
                    databaseConnection.Close();
                    SqlConnection.ClearPool(databaseConnection);
                    MessageBox.Show(errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // The properties are updated only after every check has passed.
            ServerName = cbServerName.Text;
            LoginID = textLoginID.Text;
            LoginPW = textPassword.Text;
            DatabaseName = cbDatabaseName.Text;

            // When KeepConnectionOpen is set, the caller takes ownership of the open connection
            // through DatabaseConnection. Otherwise the connection is closed and its pool cleared
            // here.
            if (this.KeepConnectionOpen)
            {
                this.DatabaseConnection = databaseConnection;
            }
            else
            {
                databaseConnection.Close();
                SqlConnection.ClearPool(databaseConnection);
            }

            DialogResult = DialogResult.OK;

            // set recent servers list
            int i = _RecentServers.IndexOf(this.ServerName);
            // Moves the server to the front. For example, [A,B,C] connecting to B gives i=1, so B
            // is removed and reinserted, giving [B,A,C]. A new D gives i=-1 and is inserted first.
            // When i is 0, the server is already first and nothing changes. IndexOf compares
            // exactly, so a name that differs only in case becomes a separate entry.
            if (i != 0)
            {
                if (i != -1)
                    _RecentServers.RemoveAt(i);
                else if (_RecentServers.Count >= MAX_RECENT_SERVERS)
                    _RecentServers.RemoveAt(_RecentServers.Count - 1);

                _RecentServers.Insert(0, this.ServerName);
            }

            // Serialized as a JSON array of strings, the same format ConnectDlg_Shown parses.
            RecentServers = JsonConvert.SerializeObject(_RecentServers);

            // save the password
            this.RememberPassword = this.chkRememberPassword.Checked;
            // An unchecked box stores an empty string, which ConnectDlg_Shown treats as no saved
            // password.
            this.EncryptedPassword = RememberPassword ? TripleDES.Encrypt(textPassword.Text) : string.Empty;

            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void MessageBoxShow(IWin32Window owner, string message)
        {
            MessageBox.Show(owner, message);
        }

        /// <summary>
        /// Reloads the database list from the server each time the drop-down opens, using the
        /// current server, login and password boxes. The old items are replaced only when the
        /// lookup succeeds.
        /// </summary>
        private void cbDatabaseName_DropDown(object sender, EventArgs e)
        {
            try
            {
                List<string> dbNames = GetDatabaseNames(cbServerName.Text, textLoginID.Text, textPassword.Text, this.RequireAccpacDatabase, this.RequireAccpacCompany);
                cbDatabaseName.Items.Clear();

                foreach (string s in dbNames)
                {
                    cbDatabaseName.Items.Add(s);
                }
            }
            catch (Exception ex)
            {
                // workaround for bug in .Net, reset the page
                this.cbDatabaseName.IntegralHeight = !this.cbDatabaseName.IntegralHeight;
                this.cbDatabaseName.IntegralHeight = !this.cbDatabaseName.IntegralHeight;
                // BeginInvoke defers the message box until the DropDown event has finished, rather
                // than showing it from inside the handler.
                this.BeginInvoke(new ShowMessageDelegate(MessageBoxShow), this.ParentForm, ex.Message);
            }
        }

        /// <summary>
        /// Builds a connection string for a SQL Server login with user ID and password. A null
        /// databaseName leaves Initial Catalog unset, so the login's default database is used;
        /// GetDatabaseNames relies on this. MultipleActiveResultSets is on, and the connect timeout
        /// is 15 seconds.
        /// </summary>
        internal static string BuildConnectionString(string serverName, string loginID, string loginPW, string databaseName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = serverName;
            builder.UserID = loginID;
            builder.Password = loginPW;
            if (databaseName != null)
                builder.InitialCatalog = databaseName;
            builder.MultipleActiveResultSets = true;
            builder.ConnectTimeout = 15;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Lists the user databases on a server, skipping master, model, msdb and tempdb in any
        /// letter case. With either Require flag set, it switches the single connection into each
        /// database in turn and keeps only those that pass the Datadict checks. Failures to open
        /// the connection propagate to the caller.
        /// </summary>
        internal static List<string> GetDatabaseNames(string serverName, string loginID, string loginPW
            , bool RequireAccpacDatabase = false, bool RequireAccpacCompany = false)
        {
            List<string> dbNames = new List<string>();

            using (SqlConnection connection = new SqlConnection(BuildConnectionString(serverName, loginID, loginPW, null)))
            {
                connection.Open();
                // The wait cursor is set after Open, so it covers only the schema query.
                Cursor.Current = Cursors.WaitCursor;
                DataTable dt = connection.GetSchema(SqlClientMetaDataCollectionNames.Databases);
                Cursor.Current = Cursors.Default;

                foreach (DataRow dr in dt.Rows)
                {
                    // The first column of the Databases schema table holds the database name.
                    string value = dr[0].ToString();
                    string lower = value.ToLower();
                    if (lower == "master" || lower == "model" || lower == "msdb" || lower == "tempdb")
                        continue;

                    // check for Accpac databases
                    if (RequireAccpacDatabase || RequireAccpacCompany)
                    {
                        try
                        {
                            connection.ChangeDatabase(value);
                        }
                        catch 
                        {
                            // A database the login cannot switch into is skipped instead of
                            // aborting the whole list.
                            continue;
                        }

                        // A database is kept when IsAccpacDatabase holds and, if
                        // RequireAccpacCompany is also set, its OrgType is COMPANY. With only
                        // RequireAccpacDatabase set, a database whose OrgType is not COMPANY still
                        // passes.
                        if (Datadict.IsAccpacDatabase(connection)
                            && !(RequireAccpacCompany && Datadict.GetOrgType(connection) != OrgType.COMPANY))
                        {
                            dbNames.Add(value);
                        }
                    }
                    else
                    {
                        dbNames.Add(value);
                    }
                }

                // Clears the pool for this connection string before the using block closes the
                // connection.
                SqlConnection.ClearPool(connection);
            }

            return dbNames;
        }

        /// <summary>
        /// Runs when the form first appears, after the caller has set the public properties. The
        /// recent list must be parsed before InitServerNameComboBox reads it. Blank properties
        /// leave the matching controls as they are.
        /// </summary>
        private void ConnectDlg_Shown(object sender, EventArgs e)
        {
            // parse recent servers list
            _RecentServers = string.IsNullOrWhiteSpace(RecentServers) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(RecentServers);

            // initialize the server name combobox
            InitServerNameComboBox();

            // set the checkbox
            this.chkRememberPassword.Checked = this.RememberPassword;

            // assign the server name
            if (!String.IsNullOrWhiteSpace(ServerName))
                cbServerName.Text = ServerName;

            // assign the login ID
            if (!String.IsNullOrWhiteSpace(LoginID))
                textLoginID.Text = LoginID;

            // assign the login PW - first from the parameters, then from the encrypted password
            if (!String.IsNullOrWhiteSpace(LoginPW))
                textPassword.Text = LoginPW;
            else
                textPassword.Text = string.IsNullOrWhiteSpace(EncryptedPassword) ? string.Empty : TripleDES.Decrypt(this.EncryptedPassword);

            // assign the db name
            if (!String.IsNullOrWhiteSpace(DatabaseName))
                cbDatabaseName.Text = DatabaseName;

            // set the focus
            if (!string.IsNullOrWhiteSpace(this.ServerName) && !string.IsNullOrWhiteSpace(this.LoginID))
                this.textPassword.Select();
        }

        /// <summary>
        /// Rebuilds the server items as the recent list followed by the browse entry. Turning
        /// Sorted off keeps that order, which the handlers depend on because they treat the last
        /// index as the browse entry.
        /// </summary>
        private void InitServerNameComboBox()
        {
            // unsort the items
            cbServerName.Sorted = false;

            // add the recent servers
            cbServerName.Items.Clear();
            foreach (string serv in this._RecentServers)
            {
                this.cbServerName.Items.Add(serv);
            }

            // add the browse option
            cbServerName.Items.Add(BROWSE_FOR_MORE);
        }

        /// <summary>
        /// Fires only when the user commits a selection. Picking the last item opens
        /// BrowseForServers; any other item is left as chosen.
        /// </summary>
        private void cbServerName_SelectionChangeCommitted(object sender, EventArgs e)
        {
            string prev = cbServerName.Text;
            
            // get servers
            if (cbServerName.SelectedIndex == (cbServerName.Items.Count - 1))
            {
                string s;
                using (BrowseForServers dlg = new BrowseForServers())
                {
                    if (dlg.ShowDialog(this) == DialogResult.Cancel)
                    {
                        // Cancel restores the text that was shown before the browse entry was
                        // picked.
                        cbServerName.Text = prev;
                        return;
                    }

                    s = dlg.ServerName;
                }

                // see if the server name is already in the list
                int ind = -1;
                for (int i = 0; i < cbServerName.Items.Count; i++)
                {
                    // The match ignores case, so a browsed name already listed in another case
                    // selects the existing item instead of adding a duplicate.
                    if (((string)cbServerName.Items[i]).ToLower() == s.ToLower())
                    {
                        ind = i;
                        break;
                    }
                }

                if (ind != -1)
                {
                    cbServerName.SelectedIndex = ind;
                }
                else
                {
                    // Inserted at the front, which keeps the browse entry last. The name joins
                    // _RecentServers only when a connect using it succeeds.
                    cbServerName.Items.Insert(0, s);
                    cbServerName.SelectedIndex = 0;
                    cbServerName.Text = s; // Mono leaves the index on the inserted item, so the line above may not set the text
                }
            }
        }

        /// <summary>
        /// Delete removes the selected server from both the combo and _RecentServers, but the
        /// browse entry cannot be removed. The change reaches RecentServers only if a later connect
        /// succeeds, because that is the only place the list is serialized.
        /// </summary>
        private void cbServerName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Delete && cbServerName.SelectedIndex != -1  // a server is selected
                && cbServerName.SelectedIndex != cbServerName.Items.Count - 1)  // that is nor the browse for more
            {
                string v = cbServerName.GetItemText(cbServerName.SelectedItem);

                // remove from the cbServerName.Items
                cbServerName.Items.Remove(cbServerName.SelectedItem);

                // remove from the list
                if (this._RecentServers.Contains(v))
                    this._RecentServers.Remove(v);

                // Marking the key handled keeps the Delete key from also acting on the combo's
                // text.
                e.Handled = true;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Container for designer components, disposed in Dispose.
        /// </summary>
        private IContainer components = null;

        private GroupBox grpDatabase;
        private ComboBox cbDatabaseName;
        private ComboBox cbServerName;
        private Label lblDatabase;
        private TextBox textPassword;
        private TextBox textLoginID;
        private Label lbPassword;
        private Label lbTargetlLoginID;
        private Label lblTargetServer;
        private Button btnConnect;
        private Button btnCancel;
        private CheckBox chkRememberPassword;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout and event wiring. Enter and Escape map to the Connect and Cancel buttons
        /// through AcceptButton and CancelButton. The server combo's Sorted = true is overridden by
        /// InitServerNameComboBox at Shown, while the database list stays sorted.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConnectDlg));
            this.grpDatabase = new GroupBox();
            this.chkRememberPassword = new CheckBox();
            this.cbDatabaseName = new ComboBox();
            this.cbServerName = new ComboBox();
            this.lblDatabase = new Label();
            this.textPassword = new TextBox();
            this.textLoginID = new TextBox();
            this.lbPassword = new Label();
            this.lbTargetlLoginID = new Label();
            this.lblTargetServer = new Label();
            this.btnConnect = new Button();
            this.btnCancel = new Button();
            this.grpDatabase.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDatabase
            // 
            this.grpDatabase.Controls.Add(this.chkRememberPassword);
            this.grpDatabase.Controls.Add(this.cbDatabaseName);
            this.grpDatabase.Controls.Add(this.cbServerName);
            this.grpDatabase.Controls.Add(this.lblDatabase);
            this.grpDatabase.Controls.Add(this.textPassword);
            this.grpDatabase.Controls.Add(this.textLoginID);
            this.grpDatabase.Controls.Add(this.lbPassword);
            this.grpDatabase.Controls.Add(this.lbTargetlLoginID);
            this.grpDatabase.Controls.Add(this.lblTargetServer);
            this.grpDatabase.Location = new Point(10, 15);
            this.grpDatabase.Name = "grpDatabase";
            this.grpDatabase.Size = new Size(490, 130);
            this.grpDatabase.TabIndex = 0;
            this.grpDatabase.TabStop = false;
            this.grpDatabase.Text = "SQL Server Database";
            // 
            // chkRememberPassword
            // 
            this.chkRememberPassword.AutoSize = true;
            this.chkRememberPassword.Location = new Point(227, 75);
            this.chkRememberPassword.Name = "chkRememberPassword";
            this.chkRememberPassword.Size = new Size(125, 17);
            this.chkRememberPassword.TabIndex = 7;
            this.chkRememberPassword.Text = "Remember password";
            this.chkRememberPassword.UseVisualStyleBackColor = true;
            // 
            // cbDatabaseName
            // 
            this.cbDatabaseName.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.cbDatabaseName.FormattingEnabled = true;
            this.cbDatabaseName.ItemHeight = 13;
            this.cbDatabaseName.Location = new Point(110, 98);
            this.cbDatabaseName.Name = "cbDatabaseName";
            this.cbDatabaseName.Size = new Size(168, 21);
            this.cbDatabaseName.Sorted = true;
            this.cbDatabaseName.TabIndex = 9;
            this.cbDatabaseName.DropDown += new EventHandler(this.cbDatabaseName_DropDown);
            // 
            // cbServerName
            // 
            this.cbServerName.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.cbServerName.FormattingEnabled = true;
            this.cbServerName.Location = new Point(110, 20);
            this.cbServerName.Name = "cbServerName";
            this.cbServerName.Size = new Size(343, 21);
            this.cbServerName.Sorted = true;
            this.cbServerName.TabIndex = 2;
            this.cbServerName.SelectionChangeCommitted += new EventHandler(this.cbServerName_SelectionChangeCommitted);
            this.cbServerName.KeyDown += new KeyEventHandler(this.cbServerName_KeyDown);
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Location = new Point(4, 101);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new Size(84, 13);
            this.lblDatabase.TabIndex = 8;
            this.lblDatabase.Text = "Database Name";
            this.lblDatabase.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textPassword
            // 
            this.textPassword.Location = new Point(110, 72);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new Size(100, 20);
            this.textPassword.TabIndex = 6;
            // 
            // textLoginID
            // 
            this.textLoginID.Location = new Point(110, 46);
            this.textLoginID.Name = "textLoginID";
            this.textLoginID.Size = new Size(100, 20);
            this.textLoginID.TabIndex = 4;
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new Point(4, 75);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new Size(53, 13);
            this.lbPassword.TabIndex = 5;
            this.lbPassword.Text = "Password";
            this.lbPassword.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lbTargetlLoginID
            // 
            this.lbTargetlLoginID.AutoSize = true;
            this.lbTargetlLoginID.Location = new Point(4, 49);
            this.lbTargetlLoginID.Name = "lbTargetlLoginID";
            this.lbTargetlLoginID.Size = new Size(47, 13);
            this.lbTargetlLoginID.TabIndex = 3;
            this.lbTargetlLoginID.Text = "Login ID";
            this.lbTargetlLoginID.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblTargetServer
            // 
            this.lblTargetServer.AutoSize = true;
            this.lblTargetServer.Location = new Point(4, 23);
            this.lblTargetServer.Name = "lblTargetServer";
            this.lblTargetServer.Size = new Size(93, 13);
            this.lblTargetServer.TabIndex = 1;
            this.lblTargetServer.Text = "Server [\\Instance]";
            this.lblTargetServer.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new Point(343, 158);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(75, 23);
            this.btnConnect.TabIndex = 10;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(424, 158);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // ConnectDlg
            // 
            this.AcceptButton = this.btnConnect;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(511, 193);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.grpDatabase);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Connect";
            this.Shown += new EventHandler(this.ConnectDlg_Shown);
            this.grpDatabase.ResumeLayout(false);
            this.grpDatabase.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
