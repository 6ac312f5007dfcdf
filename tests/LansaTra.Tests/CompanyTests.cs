using System;
using System.Data.SqlClient;
using System.Linq;
using LansaTra.Stubs;
using Xunit;

namespace LansaTra.Tests
{
    // One fresh sample company for the class: these tests only read it.
    public class SampleCompanyFixture : IDisposable
    {
        public readonly string Db = "SAMINC_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly SqlConnection Conn;
        public readonly Company Company;

        public SampleCompanyFixture()
        {
            SampleCompany.Create(TestServer.ConnectionString("master"), Db, null, null);
            Conn = new SqlConnection(TestServer.ConnectionString(Db));
            Conn.Open();
            Company = new Company(Conn, Db);
        }

        public void Dispose() { Conn.Dispose(); }
    }

    public class CompanyTests : IClassFixture<SampleCompanyFixture>
    {
        readonly Company _company;

        public CompanyTests(SampleCompanyFixture fixture) { _company = fixture.Company; }

        [Fact]
        public void ReadsActiveAppsCompanyAndDictionary()
        {
            // Only SEQUENCE '00' rows whose SELECTOR is their PGMID: AR's older '01' row is left out.
            Assert.Equal(new[] { "AR", "CS", "GL", "PM", "XQ" }, _company.ActiveApps.Select(a => a.Id));
            Assert.Equal("71A", _company.ActiveApps[0].Version);
            Assert.True(_company.IsAppActive("GL"));
            Assert.False(_company.IsAppActive("gl"));
            Assert.Equal("SAMINC", _company.OrgID);
            Assert.Equal("Sample Company Inc.", _company.CompanyName);
            Assert.Equal("USD", _company.FunctionalCurrency);
            Assert.True(_company.TableExists("arcuso "));
            Assert.False(_company.TableExists("ARCUSX"));
            var glposto = _company.TableDictionary("GLPOSTO");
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
            Assert.Equal(expected, Company.IsOptionalFieldTable(_company.TableDictionary(table)));
        }
    }
}
