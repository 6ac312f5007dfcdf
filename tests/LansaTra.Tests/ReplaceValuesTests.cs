/*
 * Drives the Replace Optional Field Values dialog on a fresh Sample database through Ui, then
 * checks both the texts of the dialogs it raised and the rows left in the tables. Replace picks a
 * field, sets its current and new values through Set, ticks tables in the grid and presses
 * Process, and each press opens message boxes that later Ui.Ok answers take in turn. One test
 * replaces three fields and reads back VALUE and SORTEDVAL columns; the other feeds invalid
 * inputs, expects one message each, and checks that BUDGET is unchanged.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LansaTra.Tests
{
    // Replace Optional Field Values, opened as Main's Tools menu opens it on a fresh sample company.
    public class ReplaceValuesTests
    {
        // Picks the field, fills both values (a list value by its stored value, else the typed text)
        // and ticks the given number of tables (-1: all), then presses Process.
        static void Replace(Form d, string field, string current, string next, int tables = -1)
        {
            var cb = Ui.Get<ComboBox>(d, "cbOptFld");
            // First throws if no listed field has this name, which fails the run.
            cb.SelectedItem = cb.Items.Cast<OptFld>().First(f => f.name == field);
            Set(d, "Value", current);
            Set(d, "NewValue", next);
            foreach (DataGridViewRow r in Ui.Get<DataGridView>(d, "dgvTables").Rows)
                r.Cells["selected"].Value = tables < 0 || r.Index < tables;
            Ui.Click(d, "btnProcess");
        }

        static void Set(Form d, string name, string value)
        {
            var cb = Ui.Get<ComboBox>(d, "cb" + name);
            // A value that no list entry stores makes FirstOrDefault give null.
            if (cb.Enabled) cb.SelectedItem = cb.Items.Cast<OptFldValue>().FirstOrDefault(v => v.value == value);
            else Ui.Get<TextBox>(d, "tb" + name).Text = value;
        }

        /// <summary>
        /// TrimEnd removes trailing spaces from the returned string before the exact comparisons.
        /// </summary>
        static string V(Sample s, string sql) { return ((string)s.Scalar(sql)).TrimEnd(); }

        [Fact]
        public void ReplaceChangesTheValueInTheTickedTablesAndTheSortedValueInXQTables()
        {
            using (var s = new Sample())
            {
                // ARCUSO only; then a negative Amount, whose offset, padded sorted value goes to the XQ table;
                // then a negative Integer
                object[] row = { "D-2", "BUDGET", 20240115, 12000000, "ADMIN", "SAMINC", "1500.5", (short)100, (short)10, (short)2, (short)0, (short)0, (short)1, "1500.5" };
                // Builds @p0 to @p13, one positional parameter per row value, so the values must
                // follow the table's column order.
                var insert = new SqlCommand("INSERT INTO [XQDOCO] VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + i)) + ")", s.Conn);
                for (int i = 0; i < row.Length; i++) insert.Parameters.AddWithValue("@p" + i, row[i]);
                insert.ExecuteNonQuery();
                var dlg = new ReplaceOptionalFieldValuesDlg(s.Conn, s.Company);
                // The first answer takes the dialog itself. It runs the three replacements, each
                // of which raises a Confirm box and a count message answered by the six Ui.Ok
                // entries, and then Cancel closes the dialog.
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    Replace(d, "REGION", "WEST", "NORTHWEST", 1);
                    Replace(d, "BUDGET", "1500.5", "-12.75");
                    Replace(d, "PRIORITY", "2", "-3");
                    return DialogResult.Cancel;
                }, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok);
                // The first text is the dialog's own title. Each replacement then adds a Confirm
                // box and its count message.
                Assert.Equal(new[] { "Replace Optional Field Values", "Confirm", "A total of 1 record was changed.", "Confirm", "A total of 2 records were changed.",
                    "Confirm", "A total of 1 record was changed." }, seen);
                Assert.Equal("-3", V(s, "select [VALUE] from [PMCATGTO] where [OPTFIELD]='PRIORITY'"));
                Assert.Equal("NORTHWEST", V(s, "select [VALUE] from [ARCUSO] where [IDCUST]='C200'"));
                // REGION was replaced with only the first table ticked, so the XQDOCO row keeps
                // WEST.
                Assert.Equal("WEST", V(s, "select [SORTEDVAL] from [XQDOCO] where [OPTFIELD]='REGION'"));
                Assert.Equal("-12.75", V(s, "select [VALUE] from [ARCUSO] where [OPTFIELD]='BUDGET'"));
                // The expected value is 42 zeros followed by 999999999999999999 minus 12750, which
                // is 999999999999987249.
                Assert.Equal(new string('0', 42) + "999999999999987249", V(s, "select [SORTEDVAL] from [XQDOCO] where [VALUE]='-12.75'"));
            }
        }

        [Fact]
        public void ReplaceRefusesBadValuesAndNeedsATable()
        {
            using (var s = new Sample())
            {
                s.AddValidatingFieldWithoutValues();
                var dlg = new ReplaceOptionalFieldValuesDlg(s.Conn, s.Company);
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    // No table is ticked, so this press gives the "not selected any tables"
                    // message.
                    Replace(d, "REGION", "WEST", "EAST", 0);
                    // 31 characters is one more than the 30 allowed.
                    Replace(d, "NOTES", new string('x', 31), "a");
                    Replace(d, "PRIORITY", "1x", "2");
                    // "007" and "7" are expected to count as the same integer, which gives the
                    // same-value refusal.
                    Replace(d, "PRIORITY", "007", "7");
                    Replace(d, "BUDGET", "abc", "1");
                    Replace(d, "BUDGET", "1500.5", "1.234");
                    Replace(d, "QUANTITY", "1.5", "2");
                    Replace(d, "QUANTITY", "?", "2");
                    Replace(d, "STARTDATE", "2024/13/01", "");
                    Replace(d, "STARTTIME", "25:00:00", "");
                    Replace(d, "LEVEL", "", ""); // validates, with no values to pick
                    return DialogResult.Cancel;
                }, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok);
                Assert.Equal(new[] {
                    "You have not selected any tables to replace values in.",
                    "The value can be at most 30 characters.",
                    "Invalid Integer value.",
                    "The New Value cannot be the same as the Current Value.",
                    "Invalid Amount value - invalid characters.",
                    "Invalid Number value - too many digits after the decimal point.",
                    "Invalid Number value - no decimal point permitted.",
                    "Invalid Number value - invalid characters.",
                    "Invalid Date value. Enter a value in the format yyyy/mm/dd.",
                    "Invalid Time value. Enter a value in the format hh:mm:ss.",
                    "You have not selected any tables to replace values in." }, seen.Skip(1));
                // None of the refused replacements changed the stored BUDGET value.
                Assert.Equal("1500.5", V(s, "select [VALUE] from [ARCUSO] where [OPTFIELD]='BUDGET'"));
            }
        }
    }
}
