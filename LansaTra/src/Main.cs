/*
 * The main window opens a connection to a company through ConnectDlg, using the previous login
 * kept in the user settings. It holds that connection and the Company built on it, and passes both
 * to each optional-field tool that the Tools menu opens. The connection stays open until the next
 * connect or until the window closes. The title, status bar and Tools menu show whether a company
 * is loaded.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using LansaTra.Helpers;
using LansaTra.Properties;

namespace LansaTra
{
    /// <summary>
    /// The main window: connects to a company (on start and from File > Connect) and opens the
    /// optional field tools on it.
    /// </summary>
    public class Main : Form
    {
        /// <summary>
        /// Owned by this form. It is replaced only in Connect and closed only in CloseConnection,
        /// which also clears _company.
        /// </summary>
        private SqlConnection _conn;
        private Company _company;

        private MenuStrip menuStrip;
        private ToolStripMenuItem mnuTools;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblStatus;

        public Main()
        {
            // A new version starts with default user settings: take over the previous version's.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            InitializeComponent();
            // This runs after InitializeComponent because it uses mnuTools and lblStatus. The
            // window starts as "Not connected" with Tools disabled.
            ShowCompany();
        }

        /// <summary>
        /// Connecting from Shown rather than the constructor lets the connect dialog open over a
        /// visible owner window.
        /// </summary>
        private void Main_Shown(object sender, EventArgs e)
        {
            Connect();
        }

        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            CloseConnection();
        }

        private void Connect()
        {
            Settings settings = Settings.Default;
            ConnectDlg dlg = new ConnectDlg();
            dlg.ServerName = settings.LAST_SERVER_NAME;
            dlg.LoginID = settings.LAST_LOGIN_ID;
            dlg.DatabaseName = settings.LAST_DATABASE_NAME;
            dlg.RecentServers = settings.RECENT_SERVERS;
            dlg.RememberPassword = settings.REMEMBER_PASSWORD;
            dlg.EncryptedPassword = settings.LAST_PASSWORD;
            dlg.KeepConnectionOpen = true;
            dlg.RequireAccpacCompany = true;
            // On Cancel, neither the settings nor any open connection change.
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;

            settings.LAST_SERVER_NAME = dlg.ServerName;
            settings.LAST_LOGIN_ID = dlg.LoginID;
            settings.LAST_DATABASE_NAME = dlg.DatabaseName;
            settings.RECENT_SERVERS = dlg.RecentServers;
            settings.REMEMBER_PASSWORD = dlg.RememberPassword;
            settings.LAST_PASSWORD = dlg.EncryptedPassword;
            settings.Save();

            // The old connection is closed before the dialog's new one takes its place. Otherwise
            // it would be left open without an owner.
            CloseConnection();
            _conn = dlg.DatabaseConnection;
            try
            {
                // If the Company constructor throws, the new connection is closed and _company
                // stays null, so ShowCompany reports "Not connected".
                _company = new Company(_conn, dlg.DatabaseName);
            }
            catch
            {
                // Company has already shown why.
                CloseConnection();
            }
            ShowCompany();
        }

        private void CloseConnection()
        {
            if (_conn != null)
            {
                _conn.Close();
                // ClearPool discards the pooled physical connections for this connection string,
                // so the server session ends now and is not left idle in the pool.
                SqlConnection.ClearPool(_conn);
            }
            _conn = null;
            _company = null;
        }

        private void ShowCompany()
        {
            // The tools take _conn and _company as they are, so they can be opened only while a
            // company is loaded.
            mnuTools.Enabled = _company != null;
            Text = Helper.AssemblyProduct;
            if (_company == null)
            {
                lblStatus.Text = "Not connected";
            }
            else
            {
                Text += $" - {_company.OrgID}";
                lblStatus.Text = $"{_company.OrgID} - {_company.CompanyName} (database {_company.DatabaseName} on {_conn.DataSource})";
            }
        }

        /// <summary>
        /// The tool's form is built from the shared connection and company. Exceptions from
        /// building it or during ShowDialog appear in a message box. The form is disposed when it
        /// closes.
        /// </summary>
        private void OpenTool(Func<SqlConnection, Company, Form> create)
        {
            try
            {
                using (Form dlg = create(_conn, _company))
                {
                    dlg.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private ToolStripMenuItem Item(string text, EventHandler click)
        {
            return new ToolStripMenuItem(text, null, click);
        }

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.statusStrip = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();
            this.mnuTools = new ToolStripMenuItem("&Tools");
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            ToolStripMenuItem mnuFile = new ToolStripMenuItem("&File");
            mnuFile.DropDownItems.Add(Item("&Connect...", (s, e) => Connect()));
            mnuFile.DropDownItems.Add(new ToolStripSeparator());
            mnuFile.DropDownItems.Add(Item("E&xit", (s, e) => Close()));
            this.mnuTools.DropDownItems.Add(Item("&Add Optional Field Values...", (s, e) => OpenTool((c, co) => new AddOptionalFieldValuesDlg(c, co))));
            this.mnuTools.DropDownItems.Add(Item("&Replace Optional Field Values...", (s, e) => OpenTool((c, co) => new ReplaceOptionalFieldValuesDlg(c, co))));
            this.mnuTools.DropDownItems.Add(Item("&Delete Optional Fields...", (s, e) => OpenTool((c, co) => new DeleteOptionalFieldsDlg(c, co))));
            this.mnuTools.DropDownItems.Add(Item("Re&name Optional Field...", (s, e) => OpenTool((c, co) => new RenameOptionalFieldsDlg(c, co))));
            this.mnuTools.DropDownItems.Add(Item("Change Optional Field &Length...", (s, e) => OpenTool((c, co) => new ChangeOptionalFieldLengthDlg(c, co))));
            this.mnuTools.DropDownItems.Add(Item("&Update Optional Field Counts...", (s, e) => OpenTool((c, co) => new UpdateOptionalFieldCountsDlg(c, co))));
            ToolStripMenuItem mnuHelp = new ToolStripMenuItem("&Help");
            mnuHelp.DropDownItems.Add(Item("&About...", (s, e) => { using (AboutBox dlg = new AboutBox()) dlg.ShowDialog(this); }));
            this.menuStrip.Items.AddRange(new ToolStripItem[] { mnuFile, this.mnuTools, mnuHelp });
            // 
            // statusStrip
            // 
            this.statusStrip.Items.Add(this.lblStatus);
            // 
            // Main
            // 
            this.ClientSize = new Size(640, 400);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Shown += new EventHandler(this.Main_Shown);
            this.FormClosed += new FormClosedEventHandler(this.Main_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
