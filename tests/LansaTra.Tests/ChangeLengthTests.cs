/*
 * Drives the Change Optional Field Length dialog against a fresh sample company, then checks both
 * the messages it shows and the data it leaves. Change selects the field in the combo and submits
 * a length. V and Others read single values back through the sample; Others adds up, across the
 * optional-field tables, the REGION rows whose LENGTH differs from a given one. One test lengthens
 * REGION and then shortens it, checking that stored values are cut. The other submits refused
 * lengths and checks that nothing changed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LansaTra.Tests
{
    // Change Optional Field Length, opened as Main's Tools menu opens it on a fresh sample company.
    public class ChangeLengthTests
    {
        // Picks the field, types the new length and presses Process.
        static void Change(Form d, string field, string length)
        {
            var cb = Ui.Get<ComboBox>(d, "cbOptFld");
            // First throws if no listed field has that name, so a missing field fails the test
            // here rather than at a later assertion.
            cb.SelectedItem = cb.Items.Cast<OptFld>().First(f => f.name == field);
            Ui.Get<TextBox>(d, "txtValue").Text = length;
            Ui.Click(d, "btnProcess");
        }

        /// <summary>
        /// Char columns come back padded with trailing blanks, which TrimEnd removes before
        /// comparing.
        /// </summary>
        static string V(Sample s, string sql) { return Convert.ToString(s.Scalar(sql)).TrimEnd(); }

        // REGION's rows in the sample's optional-field tables whose LENGTH is not the given one.
        static string Others(Sample s, int length)
        {
            // Builds one SELECT that adds twelve subquery counts, e.g. (select count(*) from
            // [CSOPTFH] where [OPTFIELD]='REGION' and [LENGTH]<>8) + ...; a result of "0" means
            // every listed table holds REGION at that length.
            return V(s, "select " + string.Join(" + ", new[] { "CSOPTFH", "CSOPTFD", "AROFD", "GLOFD", "PMOFD", "XQOFD", "ARCUSO", "GLAMFTO", "GLPOSTO", "PMCONO", "PMPROJSO", "XQDOCO" }
                .Select(t => $"(select count(*) from [{t}] where [OPTFIELD]='REGION' and [LENGTH]<>{length})")));
        }

        [Fact]
        public void ChangeLengthSetsTheLengthEverywhereAndCutsValuesWhenShortening()
        {
            using (var s = new Sample())
            {
                var dlg = new ChangeOptionalFieldLengthDlg(s.Conn, s.Company);
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    // Lengthens REGION from 10 to 12 first, then shortens it to 8, so the second
                    // change must cut stored values.
                    Change(d, "REGION", "12");
                    Change(d, "REGION", "8");
                    return DialogResult.Cancel;
                }, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok);
                // The dialog title comes first, then a Confirm and a count of 19 changed records
                // for each of the two changes.
                Assert.Equal(new[] { "Change Optional Field Length (Text fields only)", "Confirm", "19 records were changed.", "Confirm", "19 records were changed." }, seen);
                Assert.Equal("0", Others(s, 8));
                // ARSELOF is not an optional-field table, because its OPTFIELD is char(16), so its
                // length stays at 10.
                Assert.Equal("10", V(s, "select [LENGTH] from [ARSELOF]"));
                // NORTHEAST is cut to its first 8 characters.
                Assert.Equal("NORTHEAS", V(s, "select [VALUE] from [PMPROJSO] where [OPTFIELD]='REGION'"));
                // The sorted value held for the list entry in CSOPTFD is cut to 8 characters as
                // well.
                Assert.Equal("NORTHWES", V(s, "select [SORTEDVAL] from [CSOPTFD] where [VDESC]='North-western region'"));
            }
        }

        [Fact]
        public void ChangeLengthRefusesBadLengthsAndDuplicateListValues()
        {
            using (var s = new Sample())
            {
                var dlg = new ChangeOptionalFieldLengthDlg(s.Conn, s.Company);
                var seen = Ui.Run(() => dlg.ShowDialog(), d =>
                {
                    // In order: blank, not a number, zero, one above the maximum of 60, the
                    // current length 10, and 5, which would make list values duplicate.
                    foreach (string length in new[] { " ", "ab", "0", "61", "10", "5" })
                        Change(d, "REGION", length);
                    return DialogResult.Cancel;
                }, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok, Ui.Ok);
                // Skip(1) drops the dialog title; each refused entry yields exactly one message
                // and no Confirm.
                Assert.Equal(new[] {
                    "You have not entered a value for the new length.",
                    "You must enter a valid number for the new length.",
                    "The new length cannot be 0 and cannot be greater than 60.",
                    "The new length cannot be 0 and cannot be greater than 60.",
                    "The new length cannot be the same as the current length.",
                    "Shortening the length of the optional field to 5 characters would result in duplicate values in the list of values defined for the optional field in Common Services. Before shortening the length of the optional field, you must ensure that the shortened values will be unique." }, seen.Skip(1));
                // No refused entry touched the data: every REGION row still has length 10, and the
                // value is uncut.
                Assert.Equal("0", Others(s, 10));
                Assert.Equal("NORTHEAST", V(s, "select [VALUE] from [PMPROJSO] where [OPTFIELD]='REGION'"));
            }
        }
    }
}
