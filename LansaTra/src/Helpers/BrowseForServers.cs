using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace LansaTra.Helpers
{
    /// <summary>
    /// Lists the SQL Server instances that answer the SQL Server Browser protocol (SSRP) at the
    /// address in the BROWSE_SERVERS_ADDRESS app setting (a broadcast address finds the servers
    /// of the network), and lets the user pick one.
    /// </summary>
    public class BrowseForServers : Form
    {
        private const int SSRP_PORT = 1434;
        private const byte CLNT_BCAST_EX = 0x02;
        private const byte SVR_RESP = 0x05;
        private const int WAIT_MS = 2000;

        private ListBox lbServers;
        private Label lblStatus;
        private Button btnOK;
        private Button btnCancel;

        public BrowseForServers()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the chosen server, in a form a connection string's Data Source takes.
        /// </summary>
        public string ServerName { get; private set; }

        /// <summary>
        /// Sends one CLNT_BCAST_EX request and gathers the answers that arrive within timeoutMs.
        /// Each answer names the responder's instances; each becomes one entry:
        /// - the host is the address the answer came from, not the ServerName it gives, since a
        ///   machine name may not resolve to the address the server listens on;
        /// - a named instance is host\instance (the client asks the Browser for its port);
        /// - the default instance (MSSQLSERVER) is host, or host,port when its TCP port is not 1433,
        ///   since a client looks no port up for it.
        /// </summary>
        internal static List<string> FindServers(string address, int timeoutMs)
        {
            List<string> servers = new List<string>();
            using (UdpClient udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                udp.Send(new byte[] { CLNT_BCAST_EX }, 1, address, SSRP_PORT);
                DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
                while (true)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        break;
                    udp.Client.ReceiveTimeout = left;
                    IPEndPoint from = null;
                    byte[] resp;
                    try
                    {
                        resp = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    if (resp.Length < 3 || resp[0] != SVR_RESP)
                        continue;
                    int size = Math.Min(resp[1] | (resp[2] << 8), resp.Length - 3);
                    string data = Encoding.ASCII.GetString(resp, 3, size);
                    foreach (string inst in data.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string[] parts = inst.Split(';');
                        for (int i = 0; i + 1 < parts.Length; i += 2)
                            values[parts[i]] = parts[i + 1];

                        string instance, port, name = from.Address.ToString();
                        values.TryGetValue("InstanceName", out instance);
                        values.TryGetValue("tcp", out port);
                        if (!string.IsNullOrEmpty(instance) && !instance.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
                            name += "\\" + instance;
                        else if (!string.IsNullOrEmpty(port) && port != "1433")
                            name += "," + port;
                        if (!servers.Contains(name))
                            servers.Add(name);
                    }
                }
            }
            return servers;
        }

        private void BrowseForServers_Shown(object sender, EventArgs e)
        {
            string address = ConfigurationManager.AppSettings["BROWSE_SERVERS_ADDRESS"];
            lblStatus.Refresh();
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                lbServers.Items.AddRange(FindServers(address, WAIT_MS).ToArray());
                lblStatus.Text = lbServers.Items.Count == 0 ? $"No SQL Server answered at {address}." : "Select a server:";
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void lbServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = lbServers.SelectedIndex != -1;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ServerName = (string)lbServers.SelectedItem;
            DialogResult = DialogResult.OK;
        }

        private void lbServers_DoubleClick(object sender, EventArgs e)
        {
            if (lbServers.SelectedIndex != -1)
                btnOK_Click(sender, e);
        }

        private void InitializeComponent()
        {
            this.lblStatus = new Label();
            this.lbServers = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new Point(12, 12);
            this.lblStatus.Text = "Searching for SQL Servers...";
            // 
            // lbServers
            // 
            this.lbServers.Location = new Point(12, 32);
            this.lbServers.Size = new Size(310, 160);
            this.lbServers.TabIndex = 0;
            this.lbServers.SelectedIndexChanged += new EventHandler(this.lbServers_SelectedIndexChanged);
            this.lbServers.DoubleClick += new EventHandler(this.lbServers_DoubleClick);
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new Point(166, 202);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(247, 202);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // BrowseForServers
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(334, 237);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lbServers);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Browse for Servers";
            this.Shown += new EventHandler(this.BrowseForServers_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
