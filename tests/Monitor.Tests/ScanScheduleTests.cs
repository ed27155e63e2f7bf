/*
 * Checks clsSrvGeral's scan-timing decisions against timestamps built relative to the current
 * clock, first on in-memory Configuration and Filial objects, then through the test database.
 */
using System;
using System.Linq;
using srv.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// When the SEFAZ is scanned: the timer's interval (Configuration.DocScanType since
    /// LastDocScan), the interval per company and scan key, and the hour a 656 refusal holds back.
    /// </summary>
    public class ScanScheduleTests
    {
        /// <summary>
        /// Returns the moment pMinutes before now, as an ISO string with offset or, with pIso
        /// false, in the current culture's default format.
        /// </summary>
        private static string Ago(int pMinutes, bool pIso = true)
        {
            DateTime varDate = DateTime.Now.AddMinutes(-pMinutes);
            return pIso ? varDate.ToString("yyyy-MM-ddTHH:mm:sszzz") : varDate.ToString();
        }

        [Fact]
        public void TimerAndCompanyIntervals()
        {
            Assert.True(clsSrvGeral.funcIsTimeToScan(new Configuration { DocScanType = "EACH_1HOUR" }));
            // With no DocScanType, a last scan 61 minutes ago already counts as due.
            Assert.True(clsSrvGeral.funcIsTimeToScan(new Configuration { LastDocScan = Ago(61) }));
            // Two-hour interval: 90 minutes since the last scan is too soon, 121 is due.
            Assert.False(clsSrvGeral.funcIsTimeToScan(new Configuration { DocScanType = "EACH_2HOUR", LastDocScan = Ago(90) }));
            Assert.True(clsSrvGeral.funcIsTimeToScan(new Configuration { DocScanType = "EACH_2HOUR", LastDocScan = Ago(121) }));
            Assert.False(clsSrvGeral.funcIsTimeToScan(new Configuration { DocScanType = "SCAN_DISAB" }));

            // Per company: the last scan of the key as the scans keep it; a 656 refusal holds the type for one hour
            var varConfig = new Configuration { DocScanType = "EACH_1HOUR" };
            var varFilial = new Filial { CNPJ = TestCompany.Cnpj, LastScanCTe = Ago(30, false), LastScanMDFe = Ago(70, false) };
            // Hourly interval: CTe scanned 30 minutes ago is not due, MDFe scanned 70 minutes ago
            // is, and NFe with no last scan is.
            Assert.False(clsSrvGeral.funcIsTimeToScan(varConfig, varFilial, "CTeIN"));
            Assert.True(clsSrvGeral.funcIsTimeToScan(varConfig, varFilial, "MDFeIN"));
            Assert.True(clsSrvGeral.funcIsTimeToScan(varConfig, varFilial, "NFeIN"));
            // A refusal 10 minutes ago blocks NFe; one 61 minutes ago no longer does.
            varFilial.ScanNFeFault = Ago(10);
            Assert.False(clsSrvGeral.funcIsTimeToScan(varConfig, varFilial, "NFeIN"));
            varFilial.ScanNFeFault = Ago(61);
            Assert.True(clsSrvGeral.funcIsTimeToScan(varConfig, varFilial, "NFeIN"));

            // A fiscal server must scan: no "disabled" choice
            Assert.Equal("SCAN_DISAB", clsSrvGeral.funcGetTimeList(false, true).Last().Value);
            Assert.DoesNotContain(clsSrvGeral.funcGetTimeList(true, true), r => r.Value == "SCAN_DISAB");
        }

        [Fact]
        public void ForcedScanWaitsForTheRefusalHour()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            // A fresh company with no refusals is on interval for the empty type.
            Assert.True(clsSrvGeral.funcIsOnIntervalToScanAsync(varFilial, "").Result.ActionDone);

            varFilial.ScanMDFeFault = Ago(20);
            new clsDataFilial().funcUpdate(varFilial);
            // Only the CNPJ is given, so the MDFe refusal must come from the stored row; with an
            // empty type it blocks, returning a single message numbered 656.
            clsReturn varReturn = clsSrvGeral.funcIsOnIntervalToScanAsync(new Filial { CNPJ = TestCompany.Cnpj }, "").Result;
            Assert.False(varReturn.ActionDone);
            Assert.Equal("656", varReturn.Messages.Single().Number);
            // Naming NFe, the MDFe refusal does not hold the scan back.
            Assert.True(clsSrvGeral.funcIsOnIntervalToScanAsync(varFilial, "NFe").Result.ActionDone);
        }
    }
}
