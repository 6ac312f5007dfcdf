/*
 * Drives the add optional field values dialog against a Sample database and checks what it wrote.
 * Enter chooses a field, sets its value and ticks tables, btnProcess runs the add, and Ui.Run
 * hands the dialog and then each message box to the given handlers in turn. Ui.Run returns the
 * texts it saw, with the dialog's own entry first, so messages start at index 1. Rows reads tables
 * back as one string for exact comparison. The tests cover a successful add with recounted
 * parents, refused input, and rollback after a cancel or an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LansaTra.Tests
{
    public class AddValuesTests
    {
        // Picks the field, types or picks its value and ticks the tables whose names start as given.
        static void Enter(Form dlg, string field, string value, params string[] tables)
        {
            var fields = Ui.Get<ComboBox>(dlg, "cbOptFld");
            fields.SelectedItem = fields.Items.Cast<OptFld>().Single(f => f.name == field);
            var cb = Ui.Get<ComboBox>(dlg, "cbValue");
            // An enabled cbValue means the field offers a list of values: the matching entry is
            // picked, and when FindIndex gives -1 the value is typed instead.
            if (cb.Enabled)
            {
                cb.SelectedIndex = cb.Items.Cast<OptFldValue>().ToList().FindIndex(v => v.value == value);
                if (cb.SelectedIndex < 0) cb.Text = value;
            }
            else Ui.Get<TextBox>(dlg, "tbValue").Text = value;
            // Requiring a space after the name stops a prefix from ticking other tables, so "GL"
            // would not tick a row described as "GLAMFTO ...".
            foreach (DataGridViewRow row in Ui.Get<DataGridView>(dlg, "dgvTables").Rows)
                row.Cells["selected"].Value = tables.Any(t => row.Cells["tableDescription"].Value.ToString().StartsWith(t + " "));
        }

        static string Rows(Sample s, string sql)
        {
            var rows = new List<string>();
            using (var conn = TestServer.Open(s.Db))
            using (var r = new System.Data.SqlClient.SqlCommand(sql, conn).ExecuteReader())
                while (r.Read()) rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i).ToString().TrimEnd())));
            return string.Join("; ", rows);
        }

        /// <summary>
        /// The seven optional field tables offered in the dialog.
        /// </summary>
        static readonly string[] All = { "ARCUSO", "GLAMFTO", "GLPOSTO", "PMCONO", "PMPROJSO", "PMCATGTO", "XQDOCO" };

        [Fact]
        public void AddsValuesOnlyWhereMissingInEveryTableBranchAndRecountsTheParents()
        {
            using (var s = new Sample())
            {
                var dlg = new AddOptionalFieldValuesDlg(s.Conn, s.Company);
                // Each process raises a confirmation and then a total message, so three runs need
                // the six Ok handlers.
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    // GLAMFTO left out: GLPOSTO only takes the accounts that have REGION in GLAMFTO
                    Enter(d, "REGION", "NORTHWEST", All.Where(t => t != "GLAMFTO").ToArray());
                    Ui.Click(d, "btnProcess");
                    Enter(d, "APPROVED", "1", "GLAMFTO");
                    Ui.Click(d, "btnProcess");
                    Enter(d, "BUDGET", "-12.5", "ARCUSO", "XQDOCO");
                    Ui.Click(d, "btnProcess");
                    return DialogResult.Cancel;
                }, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok);
                // The first run adds 9 REGION rows across six tables, the second adds 3 APPROVED
                // rows (accounts 1000, 4000 and 6000), and the third adds 4 BUDGET rows (C200 and
                // C300 in ARCUSO, D-1 and D-2 in XQDOCO).
                Assert.Equal(new[] { "A total of 9 records were added.", "A total of 3 records were added.", "A total of 4 records were added." },
                    seen.Where(m => m.StartsWith("A total")));

                // C300's stale count is recounted, not increased
                Assert.Equal("C100|REGION|EAST; C100|BUDGET|1500.5; C200|REGION|WEST; C300|REGION|NORTHWEST; C200|BUDGET|-12.5; C300|BUDGET|-12.5",
                    Rows(s, "select IDCUST, OPTFIELD, VALUE from ARCUSO"));
                // Each customer ends with 2 values: C100 already had both, C200 gains BUDGET, and
                // C300 gains BUDGET to reach 2.
                Assert.Equal("C100|2; C200|2; C300|2", Rows(s, "select IDCUST, [VALUES] from ARCUS"));
                Assert.Equal("1000|01|EAST; 1000|02|NORTHWEST", Rows(s, "select ACCTID, FISCALPERD, VALUE from GLPOSTO"));
                // The REGION row already there keeps INITFLAG 1; the added APPROVED rows come with
                // INITFLAG 0 and SWREQUIRED 1.
                Assert.Equal("1000|REGION|1|0; 1000|APPROVED|0|1; 4000|APPROVED|0|1; 6000|APPROVED|0|1",
                    Rows(s, "select ACCTID, OPTFIELD, INITFLAG, SWREQUIRED from GLAMFTO"));
                Assert.Equal("1000|2; 4000|1; 6000|1", Rows(s, "select ACCTID, [VALUES] from GLAMF"));
                Assert.Equal("1|EAST|C-100; 2|NORTHWEST|C-200", Rows(s, "select CTUNIQ, VALUE, CONTRACT from PMCONO"));
                Assert.Equal("1|1|NORTHEAST|C-100|P-SHELVES; 1|2|NORTHWEST|C-100|P-LIGHTING; 2|1|NORTHWEST|C-200|P-PACKING",
                    Rows(s, "select CTUNIQ, PLINENUM, VALUE, CONTRACT, PROJECT from PMPROJSO"));
                Assert.Equal("1|1|1|C-100|P-SHELVES|LABOUR; 1|1|2|C-100|P-SHELVES|MATERIAL; 2|1|1|C-200|P-PACKING|LABOUR",
                    Rows(s, "select CTUNIQ, PLINENUM, CLINENUM, CONTRACT, PROJECT, CATEGORY from PMCATGTO where OPTFIELD='REGION'"));
                Assert.Equal("1|1; 2|1 / 1|1|1; 1|2|1; 2|1|1 / 1|1|1|2; 1|1|2|1; 2|1|1|1", Rows(s, "select CTUNIQ, [VALUES] from PMCONTS") + " / " +
                    Rows(s, "select CTUNIQ, PLINENUM, [VALUES] from PMPROJS") + " / " + Rows(s, "select CTUNIQ, PLINENUM, CLINENUM, [VALUES] from PMCATGT"));
                // SORTEDVAL: text as it is; an amount times 1000 plus the offset, zero-padded to 60
                Assert.Equal("D-1|WEST|WEST; D-2|NORTHWEST|NORTHWEST; D-1|-12.5|" + new string('0', 42) + "999999999999987499; D-2|-12.5|" + new string('0', 42) + "999999999999987499",
                    Rows(s, "select DOCID, VALUE, SORTEDVAL from XQDOCO"));
                Assert.Equal("D-1|2; D-2|2", Rows(s, "select DOCID, [VALUES] from XQDOC"));
            }
        }

        [Fact]
        public void RefusesBadValuesOfEachTypeAndNoTables()
        {
            using (var s = new Sample())
            {
                var cases = new[] {
                    ("PRIORITY", "1.5", "Invalid Integer value."),
                    ("BUDGET", "1.234", "Invalid Number value - too many digits after the decimal point."),
                    ("BUDGET", "12a", "Invalid Amount value - invalid characters."),
                    ("QUANTITY", "4.0", "Invalid Number value - no decimal point permitted."),
                    ("QUANTITY", "x", "Invalid Number value - invalid characters."),
                    ("STARTDATE", "07/03/2024", "Invalid Date value. Enter a value in the format yyyy/mm/dd."),
                    ("STARTTIME", "24:00:00", "Invalid Time value. Enter a value in the format hh:mm:ss."),
                    ("APPROVED", "2", "Invalid Yes/No (YesNo) value."),
                    ("NOTES", new string('n', 31), "The value can be at most 30 characters."),
                    ("LEVEL", "", "You have not selected any tables to add values to."), // validates, with no values to pick
                };
                // LEVEL, used by the last case, is added here as a field that validates but has no
                // list of values.
                s.AddValidatingFieldWithoutValues();
                var dlg = new AddOptionalFieldValuesDlg(s.Conn, s.Company);
                Func<Form, DialogResult> enter = d =>
                {
                    // A process with no tables ticked comes first, so its message leads the
                    // expected list ahead of the messages of the cases.
                    Enter(d, "PRIORITY", "5");
                    Ui.Click(d, "btnProcess");
                    foreach (var (field, value, _) in cases)
                    {
                        Enter(d, field, value, "ARCUSO");
                        Ui.Click(d, "btnProcess");
                    }
                    return DialogResult.Cancel;
                };
                // One handler takes the dialog, then one Ok for each message: the no-tables
                // message plus one for each case.
                var seen = Ui.Run(() => dlg.ShowDialog(), new[] { enter }.Concat(Enumerable.Repeat<Func<Form, DialogResult>>(Ui.Ok, cases.Length + 1)).ToArray());
                Assert.Equal(new[] { "You have not selected any tables to add values to." }.Concat(cases.Select(c => c.Item3)), seen.Skip(1));
                // ARCUSO still has its 3 starting rows, so none of the refused values was written.
                Assert.Equal(3L, Convert.ToInt64(s.Scalar("select count(*) from ARCUSO")));
            }
        }

        [Fact]
        public void ACancelOnTheMeterAndAnErrorRollBackEveryTable()
        {
            using (var s = new Sample())
            {
                const string counts = "select (select count(*) from ARCUSO), (select count(*) from GLAMFTO), (select count(*) from PMCATGTO), (select [VALUES] from ARCUS where IDCUST='C300')";
                string before = Rows(s, counts);
                // cancels once ARCUSO is done, as the meter moves on to a later table
                Func<Form, DialogResult> confirmThenCancel = f =>
                {
                    // The Windows Forms timer ticks on the UI thread while the meter runs, so it
                    // can read the label and cancel from there.
                    var timer = new Timer { Interval = 1 };
                    timer.Tick += (o, e) =>
                    {
                        var meter = Application.OpenForms.OfType<Meter>().FirstOrDefault();
                        string text = meter == null ? "" : Ui.Get<Label>(meter, "lblMessage").Text;
                        // The timer waits until the meter shows "Adding" for a table other than
                        // ARCUSO, so the cancel comes after at least one table was written.
                        if (!text.StartsWith("Adding") || text.Contains("ARCUSO")) return;
                        timer.Dispose();
                        meter.TestCancel();
                    };
                    timer.Start();
                    // Confirms the prompt so the add starts while the timer watches.
                    return Ui.Ok(f);
                };
                var dlg = new AddOptionalFieldValuesDlg(s.Conn, s.Company);
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    Enter(d, "REGION", "NORTHWEST", All);
                    Ui.Click(d, "btnProcess");
                    // a table the dictionary lists but the database lacks fails after the others are done
                    new System.Data.SqlClient.SqlCommand("DROP TABLE [XQDOCO]", s.Conn).ExecuteNonQuery();
                    Ui.Click(d, "btnProcess");
                    return DialogResult.Cancel;
                }, confirmThenCancel, Ui.Ok, Ui.Ok, Ui.Ok);
                // seen[1] and seen[3] are the two confirmations, seen[2] answers the cancel, and
                // seen[4] answers the failure.
                Assert.Equal("Add Optional Field Values canceled.", seen[2]);
                Assert.StartsWith("The following error occured:", seen[4]);
                Assert.Contains("XQDOCO", seen[4]);
                Assert.EndsWith("No records have been added.", seen[4]);
                // The counts are the same after both runs, so the cancel and the error left every
                // table unchanged, including C300's value count.
                Assert.Equal("3|1|1|1", before);
                Assert.Equal(before, Rows(s, counts));
            }
        }
    }
}
