/*
 * Reads a shared sample company through Company and checks its active applications, organisation
 * details, table lookups and table dictionary, plus the rule that picks out optional-field tables.
 * The fixture is built once for the class and passed into the constructor, so every test reads the
 * same company and none of them changes it.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace LansaTra.Tests
{
    public class CompanyTests : IClassFixture<Sample>
    {
        readonly Company _company;

        public CompanyTests(Sample fixture) { _company = fixture.Company; }

        [Fact]
        public void ReadsActiveAppsCompanyAndDictionary()
        {
            // Only SEQUENCE '00' rows whose SELECTOR is their PGMID: AR's older '01' row is left out.
            Assert.Equal(new[] { "AR", "CS", "GL", "PM", "XQ" }, _company.ActiveApps.Select(a => a.Id));
            Assert.Equal("71A", _company.ActiveApps[0].Version);
            Assert.True(_company.IsAppActive("GL"));
            // Application ids are matched case-sensitively.
            Assert.False(_company.IsAppActive("gl"));
            Assert.Equal("SAMINC", _company.OrgID);
            Assert.Equal("Sample Company Inc.", _company.CompanyName);
            Assert.Equal("USD", _company.FunctionalCurrency);
            // Table names, unlike application ids, are trimmed and matched regardless of case.
            Assert.True(_company.TableExists("arcuso "));
            Assert.False(_company.TableExists("ARCUSX"));
            var glposto = _company.TableDictionary("GLPOSTO");
            // Key 0 of GLPOSTO is made of its first five fields, whose names are checked next.
            Assert.Equal(new ushort[] { 0, 1, 2, 3, 4 }, glposto.keys[0].segments);
            Assert.Equal(new[] { "ACCTID", "FISCALYR", "FISCALPERD", "JRNLSEQ", "OPTFIELD" }, glposto.fields.Take(5).Select(f => f.fieldName));
        }

        [Theory]
        [InlineData("ARCUSO", true)]
        [InlineData("CSOPTFH", true)]
        [InlineData("GLOFD", true)]
        [InlineData("ARCUS", false)]    // a parent: no OPTFIELD
        [InlineData("ARSELOF", false)]  // OPTFIELD is char(16), not char(12)
        [InlineData("CSCOM", false)]
        public void IsOptionalFieldTable(string table, bool expected)
        {
            // A table counts only if it has an OPTFIELD of char(12); a parent without OPTFIELD, or
            // one whose OPTFIELD has another length, is refused.
            Assert.Equal(expected, Company.IsOptionalFieldTable(_company.TableDictionary(table)));
        }
    }
}
