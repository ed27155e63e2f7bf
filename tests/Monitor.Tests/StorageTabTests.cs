/*
 * Tests the storage tab on a fresh SQLite database holding the fiscal files of the test data
 * folder. Open builds the tab through clsTabManager and shows its page in a window, and Get finds
 * controls anywhere under that page by name. StartVendor runs a local vendor server, points the
 * four API settings at it, syncs the installation and sets the storage balance, and StopVendor
 * clears them again. Answer clicks or runs an action and answers the first modal dialog from a
 * timer, because the action blocks inside that dialog. Column layouts and register values the
 * tests change are reset at the end of each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using BrightIdeasSoftware;
using data.fiscal.io;
using screen.fiscal.io.SalesManager;
using Stubs.VendorApi;
using Xunit;
using Row = data.fiscal.io.clsAbsEngineer.clsDbaCategorySizeModel;

namespace Monitor.Tests
{
    /// <summary>
    /// The storage tab, opened as the main form opens it, on the fiscal files of Data/Fiscal
    /// imported into a new SQLite database; the plan and its storage balance come from the
    /// vendor's stand-in.
    /// </summary>
    public class StorageTabTests
    {
        private const string Feat = clsFeatureService.consFeatReleaseDbaStorage;
        /// <summary>
        /// These register settings name the vendor endpoints; all four point at the local server
        /// while it runs and are emptied afterwards.
        /// </summary>
        private static readonly string[] ApiSettings = { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" };

        /// <summary>
        /// Result is read only after IsCompleted, so it never blocks; a faulted task rethrows
        /// wrapped in an AggregateException.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        private static void Prepare()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            Filial varFilial = TestCompany.Create(false);
            // Only files whose names start with 0 or 1 are imported.
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "0*.xml").Concat(Directory.GetFiles(TestCompany.DataFolder, "1*.xml")))
            {
                XmlDocument varXml = clsXmlHandler.funcGetFile(varFile);
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
        }

        /// <summary>The vendor, whose catalogue holds the release feature in a paid plan; the balance 100 MB, 40 used.</summary>
        private static VendorApiServer StartVendor(bool pPaid)
        {
            var varServer = new VendorApiServer();
            varServer.Start();
            // The settings must point at the server before funcSync below, which is the call that
            // talks to it.
            foreach (string varSetting in ApiSettings) { clsFunction.funcSetRegisterValue(varSetting, varServer.BaseUrl); }
            // The catalogue puts the release feature Feat in the paid product MON-PRO through the
            // F1–P2 link; a plan is paid only when SetPaidPlan names that product.
            varServer.AddSoftware(new CatalogueSoftware
            {
                SoftId = "S1", SoftDesc = "Monitor", SoftExtId = "MON-DFE",
                Products = { new CatalogueProduct { ProdId = "P2", ProdExtId = "MON-PRO", ProdType = "PAYED" } },
                Features = { new CatalogueFeature { FeatId = "F1", FeatExtId = Feat, FeatType = "PAYED" } },
                FeatureProduct = { new CatalogueLink { FeatId = "F1", ProdId = "P2" } },
            });
            // The sync must succeed, because it stores the InstallId that the balance and plan are
            // keyed on.
            Assert.False(new clsInstallationService().funcSync().HasError);
            string varInsId = new clsDataConfig().funcGetItemByKey().InstallId;
            // A plan of 100 MB with 40 used, which the tab shows as 60 MB available.
            varServer.SetBalance(varInsId, srv.fiscal.io.clsBalanceService.consMetStorageOpen, 100, 40);
            if (pPaid) { varServer.SetPaidPlan(varInsId, "MON-PRO"); }
            return varServer;
        }

        private static void StopVendor(VendorApiServer pServer)
        {
            pServer.Dispose();
            foreach (string varSetting in ApiSettings) { clsFunction.funcSetRegisterValue(varSetting, string.Empty); }
        }

        /// <summary>Opens the tab through the manager and shows its page in a window, as the main form's tabContent does.</summary>
        private static (intDocTabData Tab, Form Host) Open()
        {
            var varManager = new clsTabManager();
            // t.Wait() inside the continuation rethrows a failure of AddAsync, so the outer Wait
            // surfaces it through Result.
            Wait(varManager.AddAsync("TabStorage").ContinueWith(t => { t.Wait(); return true; }));
            intDocTabData varTab = varManager.Get("TabStorage");
            var varHost = new Form { Size = new Size(820, 560) };
            var varTabs = new TabControl { Dock = DockStyle.Fill };
            varHost.Controls.Add(varTabs);
            varTabs.TabPages.Add(varTab.funcGetTabPage());
            Get<Button>(varTab, "btRelease").Visible = false; // until the tab, once shown, decides: a test can wait for it
            varHost.Show();
            return (varTab, varHost);
        }

        /// <summary>
        /// Single throws if no control or more than one control under the page has this name.
        /// </summary>
        private static T Get<T>(intDocTabData pTab, string pName) where T : Control => (T)All(pTab.funcGetTabPage()).Single(r => r.Name == pName);

        /// <summary>
        /// Depth-first: each control comes before its children, at any depth.
        /// </summary>
        private static IEnumerable<Control> All(Control pControl) => pControl.Controls.Cast<Control>().SelectMany(r => new[] { r }.Concat(All(r)));

        /// <summary>
        /// FilteredObjects gives the rows as they stand after any search.
        /// </summary>
        private static Row[] Rows(intDocTabData pTab) => Get<ObjectListView>(pTab, "lsvData").FilteredObjects.Cast<Row>().ToArray();

        private static decimal Size(intDocTabData pTab, string pCatIdent) => Rows(pTab).Single(r => r.CatIdent == pCatIdent).CateSize;

        /// <summary>Clicks the button and answers the first modal window that opens; the window answered.</summary>
        private static Form Answer(Button pButton, Action<Form> pAnswer) => Answer(pButton.PerformClick, pAnswer);

        /// <summary>
        /// A 100 ms timer looks for the first visible modal form. Its ticks run on the UI thread
        /// even while pAction sits inside that dialog's modal loop. The varDialog check makes the
        /// answer run only once. After pAction returns, the method waits until the dialog is hidden
        /// and returns it.
        /// </summary>
        private static Form Answer(Action pAction, Action<Form> pAnswer)
        {
            Form varDialog = null;
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    Form varModal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                    if (varModal == null || varDialog != null) { return; }
                    varTimer.Stop();
                    pAnswer(varDialog = varModal);
                };
                varTimer.Start();
                pAction();
                UiThread.Until(() => varDialog != null && !varDialog.Visible);
            }
            return varDialog;
        }

        [Fact]
        public void StorageTabListsTheSpaceOfEachCategoryAgainstThePlansBalance() => UiThread.Run(() =>
        {
            Prepare();
            var (varTab, varHost) = Open();
            Assert.Equal("TabStorage", varTab.funcGetTabPage().Name);
            Assert.Equal("Armazenamento", varTab.funcGetTabPage().Text);
            Panel varPlan = Get<Panel>(varTab, "pnDbaSizePlan"), varReal = Get<Panel>(varTab, "pnDbaSizeReal");

            // No answer from the vendor: an empty balance, the bar full and red; the rows all the same
            Assert.False(Wait(varTab.funcLoadDataAsync(null)).HasError);
            // The load succeeds even though no vendor answers.
            Assert.True(varTab.IsLoaded());
            Assert.Equal("0 MB", Get<Label>(varTab, "lbStoragePlan").Text);
            // With no balance the used bar fills the plan panel less 4 pixels, in red.
            Assert.Equal(varPlan.Width - 4, varReal.Width);
            Assert.Equal(Color.Red, varReal.BackColor);

            // The categories: each file and table counted once, together the database file
            Row[] varRows = Rows(varTab);
            // Eight categories; the four fiscal ones must each use some space.
            Assert.Equal(8, varRows.Length);
            Assert.All(new[] { "DOCUMENT", "XML-DOC", "EVENT", "XML-EVENT" }, c => Assert.True(Size(varTab, c) > 0, c));
            decimal varFileMega = new FileInfo(new clsFileManager().funcGetDataBaseName()).Length / 1024m / 1024m;
            // The category sizes together must match the database file's size in MB within 0.05
            // MB, and the percentages must add up to about 100.
            Assert.InRange(varRows.Sum(r => r.CateSize), varFileMega - 0.05m, varFileMega + 0.05m);
            Assert.InRange(varRows.Sum(r => r.CatePerc), 99.5m, 100.5m);
            // Rows are listed by size, largest first.
            Assert.Equal(varRows.OrderByDescending(r => r.CateSize).Select(r => r.CatIdent), varRows.Select(r => r.CatIdent));
            // The locker shows on the fiscal data the law keeps
            OLVColumn varLock = Get<ObjectListView>(varTab, "lsvData").AllColumns.Single(c => c.ImageGetter != null);
            // The column with an ImageGetter is the lock column; image 0 must appear on exactly
            // these four categories.
            Assert.Equal(new[] { "DOCUMENT", "EVENT", "XML-DOC", "XML-EVENT" }, varRows.Where(r => Equals(varLock.GetImage(r), 0)).Select(r => r.CatIdent).OrderBy(r => r));

            // The vendor's balance: 40 of 100 MB, the bar 40% of the panel, also after a resize
            VendorApiServer varServer = StartVendor(false);
            try
            {
                Wait(varTab.funcLoadDataAsync(null));
                // The patterns accept "100" or "100,0", since the amount may be formatted with a
                // decimal comma.
                Assert.Matches(@"^100(,0)? MB$", Get<Label>(varTab, "lbStoragePlan").Text);
                Assert.Matches(@"^40(,0)? MB utilizados$", Get<Label>(varTab, "lbStorageReal").Text);
                Assert.Matches(@"^60(,0)? MB disponíveis$", Get<Label>(varTab, "lbStorageBalc").Text);
                // The bar is 40% of the plan panel less 4 pixels: a 500-pixel panel gives 200 - 4
                // = 196.
                Assert.Equal(Convert.ToInt32(varPlan.Width * 0.4m) - 4, varReal.Width);
                Assert.Equal(Color.SeaGreen, varReal.BackColor);
                varHost.Width += 200;
                // After the window grows, the bar must be recomputed to the same share of the
                // wider panel.
                UiThread.Until(() => varReal.Width == Convert.ToInt32(varPlan.Width * 0.4m) - 4);
            }
            finally { StopVendor(varServer); }

            // The search keeps the rows that hold the text; the columns' width and visibility are kept for the next tab
            varTab.funcSearchText("eventos", false);
            // The search keeps only the two event categories; an empty search text restores all
            // rows.
            Assert.Equal(new[] { "EVENT", "XML-EVENT" }, Rows(varTab).Select(r => r.CatIdent).OrderBy(r => r));
            varTab.funcSearchText("", false);
            ObjectListView varList = Get<ObjectListView>(varTab, "lsvData");
            // Hiding the description column and widening "Categoria" changes settings the tab
            // keeps, which the tab opened next must reuse.
            varList.AllColumns.Single(c => c.AspectName == "CateDesc").IsVisible = false;
            varList.RebuildColumns();
            varList.Columns.Cast<ColumnHeader>().Single(c => c.Text == "Categoria").Width = 222;
            varHost.Close();
            var (varTab2, varHost2) = Open();
            Wait(varTab2.funcLoadDataAsync(null));
            ObjectListView varList2 = Get<ObjectListView>(varTab2, "lsvData");
            Assert.DoesNotContain(varList2.Columns.Cast<ColumnHeader>(), c => c.Text == "Descrição");
            // The reopened tab applies the kept width and hidden column.
            Assert.Equal(222, varList2.Columns.Cast<ColumnHeader>().Single(c => c.Text == "Categoria").Width);
            varHost2.Close();
            // Four columns times three suffixes gives the twelve register keys cleared so that
            // later tests start from the default layout.
            foreach (string varKey in new[] { "CateSize", "CatePerc", "Category", "CateDesc" }.SelectMany(c => new[] { c + "-Width", c + "-Hidden", c + "-Order" }))
            {
                clsFunction.funcSetRegisterValue("frmTabStorage-lsvData-" + varKey, string.Empty);
            }
        });

        [Fact]
        public void ReleaseIsOfferedByThePaidPlanOnTheFiscalServerAndExportWritesTheRows() => UiThread.Run(() =>
        {
            Prepare();
            // Deleted data leaves free space behind that the release gives back
            new clsDataParameter().funcSet("STORAGE-TEST", new string('x', 3000000));
            new clsDataParameter().funcSet("STORAGE-TEST", string.Empty);
            VendorApiServer varServer = StartVendor(true);
            try
            {
                var (varTab, varHost) = Open();
                Wait(varTab.funcLoadDataAsync(null));
                Button varRelease = Get<Button>(varTab, "btRelease");
                // Open hid the button, so this waits until the tab itself shows it for the paid
                // plan.
                UiThread.Until(() => varRelease.Visible);
                Assert.True(Size(varTab, "FREE") > 2);

                // The export asks where to write the rows, without asking for documents first
                string varCsv = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N") + ".csv");
                // The tab implements intSkipDocCheck, which the export relies on to go straight to
                // the save dialog.
                Assert.IsAssignableFrom<intSkipDocCheck>(varTab);
                Task<clsReturn> varExport = null;
                Answer(() => varExport = varTab.funcExportToExcelAsync(null), f =>
                {
                    // The save dialog offers "documentos.csv"; its name box is replaced by a
                    // temporary path before Save is clicked.
                    All(f).OfType<ComboBox>().Single(r => r.Text == "documentos.csv").Text = varCsv;
                    All(f).OfType<Button>().Single(r => r.Text == "Save").PerformClick();
                });
                Assert.False(Wait(varExport).HasError);
                // Nine lines: the header and the eight category rows.
                Assert.Equal(9, File.ReadAllLines(varCsv).Length);
                Assert.Contains("\"XML dos documentos\"", File.ReadAllText(varCsv));
                File.Delete(varCsv);

                // The release compacts the database and the tab shows the space given back
                Form varDialog = Answer(varRelease, f =>
                {
                    ((Button)f.Controls["btRelease"]).PerformClick();
                    // The dialog's own release button compacts the database; the test waits for
                    // the done status before closing the dialog.
                    UiThread.Until(() => f.Controls["lbStatus"].Text == "Espaço liberado.");
                    f.Close();
                });
                Assert.IsType<manager.fiscal.io.frmStorageRelease>(varDialog);
                // After compaction the tab reloads and the free space drops to zero.
                UiThread.Until(() => Size(varTab, "FREE") == 0);
                varHost.Close();

                // Another machine is the fiscal server: no release here
                Wait(new srv.fiscal.io.clsWorkProcService().funcSetFiscalServerAsync("OTHER-MACHINE"));
                (varTab, varHost) = Open();
                UiThread.Until(() => Get<Label>(varTab, "lbStorageTitle04").Text.StartsWith("Fale com um consultor"));
                Assert.False(Get<Button>(varTab, "btRelease").Visible);
                varHost.Close();
            }
            finally { StopVendor(varServer); }
        });

        [Fact]
        public void AnUnpaidPlanHidesTheReleaseEvenFromTheSupportProfileAndOffersTheSales() => UiThread.Run(() =>
        {
            Prepare();
            // "IsAdmin" set to "X" marks the support profile, which still must not see the release
            // under an unpaid plan.
            clsFunction.funcSetRegisterValue("IsAdmin", "X");
            VendorApiServer varServer = StartVendor(false);
            try
            {
                var (varTab, varHost) = Open();
                UiThread.Until(() => Get<Label>(varTab, "lbStorageTitle04").Text.StartsWith("Fale com um consultor"));
                Assert.False(Get<Button>(varTab, "btRelease").Visible);
                // Without a paid plan the feature type reads "LOCKED".
                Assert.Equal("LOCKED", Wait(new clsFeatureService().funcGetFeatTypeAsync(Feat)));

                // The purchase button opens frmSalesPayed02, which the test closes at once.
                Assert.IsType<frmSalesPayed02>(Answer(Get<Button>(varTab, "btPurchase"), f => f.Close()));
                // The click is counted in the feature's "-CLICKS" parameter.
                Assert.Equal("1", new clsDataParameter().funcGet(Feat + "-CLICKS"));
                varHost.Close();
            }
            finally
            {
                StopVendor(varServer);
                // The profile flag is cleared even if an assertion failed, so later tests run
                // without it.
                clsFunction.funcSetRegisterValue("IsAdmin", string.Empty);
            }
        });
    }
}
