/*
 * Checks the About box against Sage 300 configuration values written to the local machine
 * registry. The test opens the main form, cancels the connect dialog, confirms that the Tools menu
 * is still disabled, and clicks Help, About. Ui.Run takes handlers in order, first the connect
 * dialog and then the About box, which reads five controls into shown. The assertions expect the
 * product name, a build line with today's date, and the three registry values. Writing under
 * LocalMachine needs administrator rights.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace LansaTra.Tests
{
    public class AboutTests
    {
        static ToolStripMenuItem MenuItem(Form main, string menu, string item)
        {
            // Accelerator markers are stripped, so "&Help" matches "Help"; First throws if no menu
            // or item matches.
            var top = Ui.Get<MenuStrip>(main, "menuStrip").Items.Cast<ToolStripMenuItem>().First(m => m.Text.Replace("&", "") == menu);
            return top.DropDownItems.OfType<ToolStripMenuItem>().First(m => m.Text.Replace("&", "").StartsWith(item));
        }

        [Fact]
        public void AboutShowsBuildAndSage300Configuration()
        {
            const string key = @"SOFTWARE\ACCPAC International, Inc.\ACCPAC\Configuration";
            using (var cfg = Registry.LocalMachine.CreateSubKey(key))
            {
                cfg.SetValue("VersionENG", "7.0A");
                cfg.SetValue("ClientName", "Sample Client");
                cfg.SetValue("ClientID", "C-123");
            }
            try
            {
                string[] shown = null;
                Ui.Run(() =>
                {
                    using (var main = new Main())
                    {
                        main.Show();
                        Application.DoEvents();     // Shown: the connect dialog, cancelled
                        Assert.False(Ui.Get<ToolStripMenuItem>(main, "mnuTools").Enabled);
                        MenuItem(main, "Help", "About").PerformClick();
                    }
                }, Ui.Cancel, about =>
                {
                    shown = new[] { "groProduct", "lblBuildNumber", "txtSystemManagerVersion", "txtCompany", "txtClientID" }
                        .Select(name => Ui.Get<Control>(about, name).Text).ToArray();
                    return DialogResult.OK;
                });
                Assert.Equal("LansaTra", shown[0]);
                Assert.Equal($"Build {typeof(Main).Assembly.GetName().Version.Build} created on {DateTime.Today:yyyy/MM/dd}", shown[1]);
                Assert.Equal(new[] { "7.0A", "Sample Client", "C-123" }, shown.Skip(2));
            }
            finally
            {
                // Removes the whole vendor key that CreateSubKey built, not just Configuration,
                // and does so even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ACCPAC International, Inc.");
            }
        }
    }
}
