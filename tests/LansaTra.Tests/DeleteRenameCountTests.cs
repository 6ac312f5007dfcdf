/*
 * Drives three optional-field maintenance dialogs on a fresh sample company per test and checks
 * the rows left behind. Delete and Rename open their dialog, fill it in and press its action
 * button, with the given answer handlers following for the dialogs that come up next. N and Rows
 * count rows through the sample. OkThenCancelMeter installs a message filter that cancels the
 * progress Meter partway, so the delete must be rolled back. The counts test ticks only AR and
 * shows that only AR's parent counts are recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LansaTra.Tests
{
    // Delete Optional Fields, Rename Optional Field and Update Optional Field Counts, each opened as
    // Main's Tools menu opens it on a fresh sample company.
    public class DeleteRenameCountTests
    {
        // Every optional-field table of the sample (definitions, setups and values).
        static readonly string[] OptTables = { "CSOPTFH", "CSOPTFD", "AROFD", "GLOFD", "PMOFD", "XQOFD",
            "ARCUSO", "GLAMFTO", "GLPOSTO", "PMCONO", "PMPROJSO", "PMCATGTO", "XQDOCO" };

        /// <summary>
        /// Reads a single count or value as an int.
        /// </summary>
        static int N(Sample s, string sql) { return Convert.ToInt32(s.Scalar(sql)); }

        // Rows naming the field, in the given tables.
        static int Rows(Sample s, string field, params string[] tables)
        {
            // Adds one count per table in a single SELECT, e.g. Rows(s, "X", "AROFD", "GLOFD")
            // returns the AROFD and GLOFD counts added together.
            return N(s, "select " + string.Join(" + ", tables.Select(t => $"(select count(*) from [{t}] where [OPTFIELD]='{field}')")));
        }

        /// <summary>
        /// The first handler ticks exactly the grid rows whose name is in fields, sets whether
        /// definitions go too, presses Delete and returns Cancel; answers are appended after it for
        /// the dialogs that follow.
        /// </summary>
        static List<string> Delete(Sample s, bool definitions, string[] fields, params Func<Form, DialogResult>[] answers)
        {
            var dlg = new DeleteOptionalFieldsDlg(s.Conn, s.Company);
            return Ui.Run(() => dlg.ShowDialog(), new Func<Form, DialogResult>[] { d =>
            {
                foreach (DataGridViewRow r in Ui.Get<DataGridView>(d, "dgvOptFlds").Rows)
                    r.Cells["selected"].Value = fields.Contains((string)r.Cells["name"].Value);
                Ui.Get<CheckBox>(d, "chkDeleteDefn").Checked = definitions;
                Ui.Click(d, "btnDelete");
                return DialogResult.Cancel;
            } }.Concat(answers).ToArray());
        }

        // Presses OK on the Confirm dialog; the Meter that comes up next is cancelled when it shows the
        // second table, so what was done to the first must be rolled back.
        static DialogResult OkThenCancelMeter(Form confirm)
        {
            Application.AddMessageFilter(new MeterCanceller());
            return Ui.Ok(confirm);
        }

        class MeterCanceller : IMessageFilter
        {
            /// <summary>
            /// Set once a Meter has been hooked, so the TextChanged handler is attached only once.
            /// </summary>
            bool _hooked;

            public bool PreFilterMessage(ref Message m)
            {
                // Every message is checked until a Meter is open; after that the filter does
                // nothing.
                Meter meter = _hooked ? null : Application.OpenForms.OfType<Meter>().FirstOrDefault();
                if (meter == null) return false;
                _hooked = true;
                Label label = Ui.Get<Label>(meter, "lblMessage");
                // The Meter's message names the table being worked on, and once it names GLAMFTO
                // the Meter is told to cancel.
                label.TextChanged += (o, e) => { if (label.Text.Contains("GLAMFTO")) meter.TestCancel(); };
                // Returning false lets each message go on to its window.
                return false;
            }
        }

        [Fact]
        public void DeleteRemovesValuesSetupsAndParentCountsAndTheDefinitionOnlyWhenTicked()
        {
            using (var s = new Sample())
            {
                // Definitions are kept here because the definitions box is left unticked.
                Assert.Equal(new[] { "Delete Optional Fields", "Confirm", "7 records deleted." }, Delete(s, false, new[] { "REGION" }, Ui.Ok, Ui.Ok));
                // Skip(2) leaves out CSOPTFH and CSOPTFD, the definition tables, which are checked
                // separately.
                Assert.Equal(0, Rows(s, "REGION", OptTables.Skip(2).ToArray()));
                // GL's location 2 held only REGION: its header is gone; location 1 counts APPROVED
                Assert.Equal("1:1", $"{N(s, "select count(*) from GLOFH")}:{N(s, "select [VALUES] from GLOFH where [LOCATION]=1")}");
                Assert.Equal(7, N(s, "select [VALUES] from AROFH"));
                // C100 counted 2 fields before the delete, as the rollback test reads it; removing
                // REGION leaves 1.
                Assert.Equal(1, N(s, "select [VALUES] from ARCUS where [IDCUST]='C100'"));
                Assert.Equal(0, N(s, "select [VALUES] from PMPROJS where [CTUNIQ]=1 and [PLINENUM]=1"));
                Assert.Equal(5, Rows(s, "REGION", "CSOPTFH", "CSOPTFD"));

                // This time the definition rows go as well, yet the message reports 0 records
                // deleted.
                Assert.Equal("0 records deleted.", Delete(s, true, new[] { "REGION" }, Ui.Ok, Ui.Ok)[2]);
                Assert.Equal(0, Rows(s, "REGION", "CSOPTFH", "CSOPTFD"));
            }
        }

        [Fact]
        public void DeleteNeedsAFieldAndACancelOnTheMeterRollsEverythingBack()
        {
            using (var s = new Sample())
            {
                // With nothing ticked, the entry after the title is the refusal message, and no
                // Confirm follows.
                Assert.Equal("You have not selected any optional fields to delete.", Delete(s, true, new string[0], Ui.Ok)[1]);
                Assert.Equal(new[] { "Delete Optional Fields", "Confirm", "Delete Optional Fields canceled." },
                    Delete(s, true, new[] { "REGION" }, OkThenCancelMeter, Ui.Ok));
                // All 19 REGION rows, C100's count of 2 and both GL headers are back as they were.
                Assert.Equal(19, Rows(s, "REGION", OptTables));
                Assert.Equal(2, N(s, "select [VALUES] from ARCUS where [IDCUST]='C100'"));
                Assert.Equal(2, N(s, "select count(*) from GLOFH"));
            }
        }

        /// <summary>
        /// Picks the field, types the description, then tries each new name in turn; each try
        /// brings up one dialog for the answers to handle.
        /// </summary>
        static List<string> Rename(Sample s, string field, string[] newNames, string description, params Func<Form, DialogResult>[] answers)
        {
            var dlg = new RenameOptionalFieldsDlg(s.Conn, s.Company);
            return Ui.Run(() => dlg.ShowDialog(), new Func<Form, DialogResult>[] { d =>
            {
                var combo = Ui.Get<ComboBox>(d, "cbOptFld");
                combo.SelectedItem = combo.Items.Cast<OptFld>().First(o => o.name == field);
                Ui.Get<TextBox>(d, "txtDescription").Text = description;
                foreach (string name in newNames)
                {
                    Ui.Get<TextBox>(d, "txtValue").Text = name;
                    Ui.Click(d, "btnProcess");
                }
                return DialogResult.Cancel;
            } }.Concat(answers).ToArray());
        }

        [Fact]
        public void RenameChangesTheCodeInEveryOptionalFieldTableAndTheDescription()
        {
            using (var s = new Sample())
            {
                // Five rows carry BUDGET across the optional-field tables, and all of them are
                // renamed to PLAN.
                Assert.Equal(new[] { "Rename Optional Field", "Confirm", "5 records were renamed." },
                    Rename(s, "BUDGET", new[] { "PLAN" }, "Planned amount", Ui.Ok, Ui.Ok));
                Assert.Equal("0:5", $"{Rows(s, "BUDGET", OptTables)}:{Rows(s, "PLAN", OptTables)}");
                Assert.Equal("Planned amount", ((string)s.Scalar("select [FDESC] from [CSOPTFH] where [OPTFIELD]='PLAN'")).TrimEnd());
            }
        }

        [Fact]
        public void RenameRefusesBadNewNamesWithTheirMessages()
        {
            using (var s = new Sample())
            {
                // In order: blank, a leading blank, an inner blank, a hyphen, the field's own
                // name, and the name of another existing field.
                var seen = Rename(s, "BUDGET", new[] { " ", " PLAN", "PL AN", "PL-AN", "BUDGET", "NOTES" }, "Planned amount",
                    Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok);
                Assert.Equal(new[] {
                    "New Optional Field Name cannot be blank.",
                    "New Optional Field Name cannot contain leading or trailing blanks.",
                    "New Optional Field Name cannot contain any blanks.",
                    "New Optional Field Name must be alphanumeric.",
                    "New Optional Field Name cannot be the same as Optional Field to Rename.",
                    "There already is an optional field named NOTES." }, seen.Skip(1));
                // No refused name changed anything: BUDGET keeps its rows and its description.
                Assert.Equal(5, Rows(s, "BUDGET", OptTables));
                Assert.Equal("Budget", ((string)s.Scalar("select [FDESC] from [CSOPTFH] where [OPTFIELD]='BUDGET'")).TrimEnd());
            }
        }

        [Fact]
        public void UpdateCountsRecountsTheTickedModulesOnly()
        {
            using (var s = new Sample())
            {
                // A wrong GL count is planted to show that a module left unticked is not
                // recounted.
                s.Scalar("update [GLAMF] set [VALUES]=5 where [ACCTID]='4000'");
                var dlg = new UpdateOptionalFieldCountsDlg(s.Conn, s.Company);
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    foreach (DataGridViewRow r in Ui.Get<DataGridView>(d, "dgvOptFlds").Rows)
                        r.Cells["selected"].Value = (string)r.Cells["name"].Value == "AR";
                    Ui.Click(d, "btnUpdate");
                    return DialogResult.Cancel;
                }, Ui.Ok, Ui.Ok);
                Assert.Equal("Optional field counts have been updated for the selected Applications.", seen[2]);
                // C300's stale count of 1 is recounted; GL was not ticked
                Assert.Equal("2 1 0", string.Join(" ", new[] { "C100", "C200", "C300" }.Select(c => N(s, $"select [VALUES] from ARCUS where [IDCUST]='{c}'"))));
                Assert.Equal(5, N(s, "select [VALUES] from GLAMF where [ACCTID]='4000'"));
            }
        }
    }
}
