/*
 * Checks the connect dialog against three throwaway databases on the test server: a company, a
 * system database and a plain one, created once for the class by the fixture. One test connects
 * through Main, then reloads the saved settings to see the same entries offered on the next start.
 * Another submits a wrong password and then both non-company databases. The third deletes a recent
 * server and picks the server through the browse dialog. Type fills the four entry boxes, taking
 * the login from TestServer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LansaTra.Helpers;
using LansaTra.Properties;
using LansaTra.Stubs;
using Xunit;

namespace LansaTra.Tests
{
    // A fresh sample: its company, system and plain databases.
    public class SampleDatabasesFixture
    {
        /// <summary>
        /// Names of the three databases; all share the same random suffix.
        /// </summary>
        public readonly string Company, System, Plain;

        public SampleDatabasesFixture()
        {
            // Eight hex digits of a new GUID keep these names apart from those of other runs, e.g.
            // CO_1a2b3c4d.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            Company = "CO_" + id; System = "SYS_" + id; Plain = "PLAIN_" + id;
            // Builds all three databases through the server's master database.
            SampleCompany.Create(TestServer.ConnectionString("master"), Company, System, Plain);
        }
    }

    public class ConnectTests : IClassFixture<SampleDatabasesFixture>
    {
        readonly SampleDatabasesFixture _db;

        public ConnectTests(SampleDatabasesFixture db) { _db = db; }

        static ComboBox Combo(Form dlg, string name) { return Ui.Get<ComboBox>(dlg, name); }

        static void Type(Form dlg, string server, string password, string database)
        {
            Combo(dlg, "cbServerName").Text = server;
            Ui.Get<TextBox>(dlg, "textLoginID").Text = TestServer.Login;
            Ui.Get<TextBox>(dlg, "textPassword").Text = password;
            Combo(dlg, "cbDatabaseName").Text = database;
        }

        [Fact]
        public void ConnectFromMainOpensTheCompanyAndIsRememberedOnTheNextStart()
        {
            // Starts from default settings, so nothing remembered by an earlier run fills the
            // dialog.
            Settings.Default.Reset();
            string[] listed = null, status = null, remembered = null;
            Ui.Run(() =>
            {
                using (var main = new Main())
                {
                    main.Show();
                    // Lets pending window messages run, so the title, status bar and menu reflect
                    // the connection before they are read.
                    Application.DoEvents();
                    status = new[] { main.Text, Ui.Get<ToolStripStatusLabel>(main, "lblStatus").Text, Ui.Get<ToolStripMenuItem>(main, "mnuTools").Enabled.ToString() };
                }
            }, dlg =>
            {
                Type(dlg, TestServer.Server, TestServer.Password, "");
                Ui.Get<CheckBox>(dlg, "chkRememberPassword").Checked = true;
                // Opening the database drop-down fills it from the server; its items are captured
                // before a name is typed.
                Ui.Raise(dlg, "cbDatabaseName_DropDown");
                listed = Combo(dlg, "cbDatabaseName").Items.Cast<string>().ToArray();
                Combo(dlg, "cbDatabaseName").Text = _db.Company;
                Ui.Click(dlg, "btnConnect");
                return DialogResult.None;
            });
            // Only company databases are listed; the system and plain databases are left out.
            Assert.Contains(_db.Company, listed);
            Assert.DoesNotContain(_db.System, listed);
            Assert.DoesNotContain(_db.Plain, listed);
            // The window title, the status text and the enabled Tools menu all show the opened
            // company.
            Assert.Equal(new[] { "LansaTra - SAMINC", $"SAMINC - Sample Company Inc. (database {_db.Company} on {TestServer.Server})", "True" }, status);

            // the next start fills the dialog from the saved settings
            Settings.Default.Reload();
            // Reload reads back what the first run saved, as a new start of the program would.
            Ui.Run(() => { using (var main = new Main()) { main.Show(); Application.DoEvents(); } }, dlg =>
            {
                remembered = new[] { Combo(dlg, "cbServerName").Text, Ui.Get<TextBox>(dlg, "textLoginID").Text,
                    Ui.Get<TextBox>(dlg, "textPassword").Text, Combo(dlg, "cbDatabaseName").Text, Combo(dlg, "cbServerName").Items[0].ToString() };
                return DialogResult.Cancel;
            });
            // Server, login, password and database come back as typed, and the server heads the
            // recent-server list.
            Assert.Equal(new[] { TestServer.Server, TestServer.Login, TestServer.Password, _db.Company, TestServer.Server }, remembered);
        }

        [Fact]
        public void ConnectRefusesAWrongPasswordAndDatabasesThatAreNoCompany()
        {
            // RequireAccpacCompany makes the dialog refuse databases that are not companies.
            var dlg = new ConnectDlg { RequireAccpacCompany = true, KeepConnectionOpen = true };
            var messages = Ui.Run(() => dlg.ShowDialog(), d =>
            {
                Type(d, TestServer.Server, "wrong", _db.Company);
                Ui.Click(d, "btnConnect");
                Type(d, TestServer.Server, TestServer.Password, _db.System);
                Ui.Click(d, "btnConnect");
                Type(d, TestServer.Server, TestServer.Password, _db.Plain);
                Ui.Click(d, "btnConnect");
                return DialogResult.Cancel;
            }, Ui.Ok, Ui.Ok, Ui.Ok);
            // After the three refusals the test cancels, so no connection is handed out.
            Assert.Equal(DialogResult.Cancel, dlg.DialogResult);
            Assert.Null(dlg.DatabaseConnection);
            // The first message after the title carries the server's login error; the two after it
            // name each refused database.
            Assert.Contains($"Login failed for user '{TestServer.Login}'.", messages[1]);
            Assert.Equal(new[] { $"{_db.System} is not a Sage 300 company.", $"{_db.Plain} is not a Sage 300 company." }, messages.Skip(2));
        }

        [Fact]
        public void BrowseFindsTheServerAndDeleteDropsARecentServer()
        {
            // Starts with two recent servers and a remembered password, so the test can see both
            // of them removed.
            var dlg = new ConnectDlg { RequireAccpacCompany = true, RecentServers = "[\"old1\",\"old2\"]", RememberPassword = true, EncryptedPassword = TripleDES.Encrypt("x") };
            string[] browsed = null;
            Ui.Run(() => dlg.ShowDialog(), d =>
            {
                var server = Combo(d, "cbServerName");
                server.SelectedIndex = 0;
                // Delete pressed on the combo removes the selected first entry, old1.
                Ui.Raise(d, "cbServerName_KeyDown", new KeyEventArgs(Keys.Delete));
                // Committing the last entry brings up the browse dialog handled below; the server
                // chosen there becomes the server text passed to Type.
                server.SelectedIndex = server.Items.Count - 1;
                Ui.Raise(d, "cbServerName_SelectionChangeCommitted");
                Type(d, server.Text, TestServer.Password, _db.Company);
                Ui.Get<CheckBox>(d, "chkRememberPassword").Checked = false;
                Ui.Click(d, "btnConnect");
                return DialogResult.None;
            }, browse =>
            {
                var list = Ui.Get<ListBox>(browse, "lbServers");
                // The list can still be empty when the dialog appears, so this waits up to 100
                // rounds of 50 ms, about five seconds, pumping messages between checks.
                for (int i = 0; i < 100 && list.Items.Count == 0; i++) { Application.DoEvents(); Thread.Sleep(50); }
                browsed = list.Items.Cast<string>().ToArray();
                list.SelectedItem = TestServer.Server;
                // If the test server was not listed, the browse dialog is cancelled instead of
                // confirmed, and the Contains assertion below then fails.
                if (list.SelectedIndex == -1) return DialogResult.Cancel;
                Ui.Click(browse, "btnOK");
                return DialogResult.None;
            });
            Assert.Contains(TestServer.Server, browsed);
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            // The recent list now starts with the chosen server, followed by old2; old1 is gone.
            Assert.Equal($"[\"{TestServer.Server}\",\"old2\"]", dlg.RecentServers);
            Assert.False(dlg.RememberPassword);
            // Unticking Remember password clears the stored password as well as the flag.
            Assert.Equal("", dlg.EncryptedPassword);
        }
    }
}
