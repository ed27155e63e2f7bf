/*
 * Drives the channel manager and channel item forms on the UI thread the way a user would. The
 * tests read and write the forms' private controls through reflection, then check the stored
 * channel rows. A click that opens a modal dialog blocks inside PerformClick, so OnItemDialog and
 * ClickAndRead start a WinForms timer before the click. The timer's ticks run inside the dialog's
 * message loop, find the dialog among the open forms, and work it or read and close it. One test
 * takes a channel of each type through create, edit and delete; the other runs the item's
 * connection test with a wrong and then a right password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The channel screens as a user works them: frmChannelManager opens frmChannelItem to create,
    /// edit and delete channels, and the item's connection tests reach the loopback servers of
    /// tests/servers.sh (login monitor/monitor).
    /// </summary>
    public class ChannelScreenTests
    {
        /// <summary>A control of the form, also one on a tab page the form has taken off screen.</summary>
        internal static T Find<T>(Form pForm, string pName) where T : Control =>
            (T)(pForm.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(pForm) ?? pForm.Controls.Find(pName, true)[0]);

        /// <summary>
        /// Ready only when the private varLoaded flag is set and the company list has at least one
        /// row. A form flagged as loaded with an empty list still waits, because the tests tick the
        /// first company.
        /// </summary>
        internal static bool Loaded(frmChannelItem pForm) =>
            (bool)typeof(frmChannelItem).GetField("varLoaded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm) && Find<ListView>(pForm, "lstCompanies").Items.Count > 0;

        /// <summary>Clicks a button that opens a modal frmChannelItem, and works that dialog once it has loaded.</summary>
        private static void OnItemDialog(Form pOwner, string pButton, Action<frmChannelItem> pWork)
        {
            // Set once pWork has run, so later ticks return at once. This keeps the work from
            // running twice while the timer goes on firing during pWork's own clicks and nested
            // dialogs.
            bool varDone = false;
            // Sixty seconds from the start. Past it, a dialog that never loads is closed, so
            // PerformClick returns and the assertion below fails instead of the test hanging.
            DateTime varLimit = DateTime.Now.AddSeconds(60);
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    frmChannelItem varItem = Application.OpenForms.OfType<frmChannelItem>().FirstOrDefault(f => f.Visible);
                    if (varItem != null && !varDone && DateTime.Now > varLimit)
                        varItem.Close();
                    // Ticks keep coming while the dialog loads its data; each tick before Loaded
                    // is true just waits for the next.
                    if (varDone || varItem == null || !Loaded(varItem))
                        return;
                    varDone = true;
                    pWork(varItem);
                };
                varTimer.Start();
                // Returns only when the modal dialog closes, normally through pWork's save; all
                // the work happens in the tick handler meanwhile.
                Find<Button>(pOwner, pButton).PerformClick();
            }
            // Fails when the time limit closed the dialog, or when the click returned without any
            // item dialog loading.
            Assert.True(varDone);
        }

        /// <summary>Clicks a button and gathers what the dialogs it opens say (caption, lines, details), closing each.</summary>
        private static string ClickAndRead(Form pForm, string pButton, bool pAnswerYes = false)
        {
            var varShown = new List<string>();
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // ToList takes a copy because closing a dialog changes OpenForms. The item
                    // form is excluded so it can be the form whose button is clicked.
                    foreach (Form varDialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !(f is frmChannelItem)).ToList())
                    {
                        varShown.Add(varDialog.Text);
                        // Each row of a dialog's list views adds one line: the text of its third
                        // column, then the exception message of the clsMessage in its Tag, or
                        // nothing after the space when there is none.
                        varShown.AddRange(varDialog.Controls.OfType<ListView>().SelectMany(l => l.Items.Cast<ListViewItem>())
                            .Select(i => i.SubItems[2].Text + " " + (i.Tag as clsMessage)?.TExpection?.Message));
                        // A confirmation answered this way reads Yes, which is how the delete
                        // below agrees to remove the channel.
                        if (pAnswerYes)
                            varDialog.DialogResult = DialogResult.Yes;
                        varDialog.Close();
                    }
                };
                varTimer.Start();
                Find<Button>(pForm, pButton).PerformClick();
                // The connection test may show its result after the click has returned, so the UI
                // is pumped until at least one dialog has been read.
                UiThread.Until(() => varShown.Count > 0);
            }
            return string.Join("\n", varShown);
        }

        [Theory]
        [InlineData("FOLDER")]
        [InlineData("FTP")]
        [InlineData("EMAIL")]
        public void ManagerCreatesEditsAndDeletesAChannelWithItsCompanies(string pType)
        {
            // Forms, timers and message loops all run on the one UiThread.
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                TestCompany.Create(false);
                using (var varManager = new frmChannelManager())
                {
                    varManager.Show();
                    OnItemDialog(varManager, "btNew", pItem =>
                    {
                        // The fields of every type are filled whatever pType is, so the same body
                        // serves FOLDER, FTP and EMAIL; the assertions below check values from
                        // several types.
                        Find<CheckBox>(pItem, "ckForAllCompanies").Checked = false;
                        Find<ComboBox>(pItem, "cbProposal").SelectedValue = "SENDER";
                        Find<ComboBox>(pItem, "cbTypeInt").SelectedValue = pType;
                        Find<TextBox>(pItem, "txFolder_FolderOut").Text = "/tmp/saida";
                        Find<TextBox>(pItem, "txFtp_Server").Text = "127.0.0.1";
                        Find<TextBox>(pItem, "txFtp_UserId").Text = "monitor";
                        Find<TextBox>(pItem, "txFtp_FolderOut").Text = "saida";
                        Find<TextBox>(pItem, "txEmail_ServerOut").Text = "127.0.0.1";
                        Find<TextBox>(pItem, "txEmail_UserId").Text = "monitor@localhost";
                        // With ckForAllCompanies cleared, ticking the only company in the list is
                        // what links the channel to it.
                        Find<ListView>(pItem, "lstCompanies").Items[0].Checked = true;
                        Find<Button>(pItem, "btSalvar").PerformClick();
                    });

                    Channel varSaved = new clsDataChannel().funcGetList().Single();
                    // An unchecked ForAllCompanies may come back as null, so it is compared as an
                    // empty string.
                    Assert.Equal(new[] { "SENDER", pType, "/tmp/saida", "saida", "monitor@localhost", "" },
                        new[] { varSaved.Proposal, varSaved.TypeInt, varSaved.Folder_FolderOut, varSaved.Ftp_FolderOut, varSaved.Email_UserId, varSaved.ForAllCompanies ?? "" });
                    Assert.Equal(TestCompany.Cnpj, new clsDataChannelFilial().funcGetListByChannel(varSaved.ID).Single().FilialId);
                    ListView varList = Find<ListView>(varManager, "lvChannels");
                    // The manager's list has refreshed after the save; the fifth column of its
                    // only row names the linked CNPJ.
                    Assert.Equal(TestCompany.Cnpj, varList.Items.Cast<ListViewItem>().Single().SubItems[4].Text);

                    // Edit: the stored values come back on screen, and a change is written over them
                    varList.Items[0].Selected = true;
                    OnItemDialog(varManager, "btEdit", pItem =>
                    {
                        Assert.Equal("/tmp/saida", Find<TextBox>(pItem, "txFolder_FolderOut").Text);
                        Assert.True(Find<ListView>(pItem, "lstCompanies").Items[0].Checked);
                        Find<TextBox>(pItem, "txFolder_FolderOut").Text = "/tmp/outra";
                        Find<CheckBox>(pItem, "ckForAllCompanies").Checked = true;
                        Find<Button>(pItem, "btSalvar").PerformClick();
                    });
                    varSaved = new clsDataChannel().funcGetItemByKey(varSaved.ID);
                    Assert.Equal(new[] { "/tmp/outra", "X" }, new[] { varSaved.Folder_FolderOut, varSaved.ForAllCompanies });
                    // With all companies chosen, the same column shows Todas in place of a CNPJ.
                    Assert.Equal("Todas", varList.Items[0].SubItems[4].Text);

                    varList.Items[0].Selected = true;
                    ClickAndRead(varManager, "btDelete", true);
                    Assert.Empty(new clsDataChannel().funcGetList());
                    Assert.Empty(new clsDataChannelFilial().funcGetListByChannel(varSaved.ID));
                    Assert.Empty(varList.Items);
                }
            });
        }

        [Theory]
        [InlineData("FTP", "FTP", "21", "Login incorrect")]
        [InlineData("FTP", "SSH", "22", "Permission denied")]
        [InlineData("EMAIL", "IMAP", "143", "Authentication failed")]
        public void ConnectionTestShowsTheServersAnswer(string pType, string pProtocol, string pPort, string pServerError)
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                TestCompany.Create(false);
                // Shown without the manager and not as a modal dialog, so the test can wait on
                // Loaded directly.
                using (var varItem = new frmChannelItem(new Channel { Proposal = "RECEIV", TypeInt = pType }))
                {
                    varItem.Show();
                    UiThread.Until(() => Loaded(varItem));
                    // The FTP combo is set by value and the email combo by text. Both combos and
                    // both sets of credentials are filled, so pType only decides which test button
                    // is clicked.
                    Find<ComboBox>(varItem, "cbFtp_Protocol").SelectedValue = pProtocol;
                    Find<ComboBox>(varItem, "cbEmail_Protocol").Text = pProtocol;
                    foreach (string varPrefix in new[] { "txFtp_", "txEmail_" })
                    {
                        Find<TextBox>(varItem, varPrefix + "UserId").Text = "monitor";
                        Find<TextBox>(varItem, varPrefix + "Password").Text = "errada";
                    }
                    Find<TextBox>(varItem, "txFtp_Server").Text = Find<TextBox>(varItem, "txEmail_ServerIn").Text = "127.0.0.1";
                    Find<TextBox>(varItem, "txFtp_Port").Text = Find<TextBox>(varItem, "txEmail_PortIn").Text = pPort;
                    Find<TextBox>(varItem, "txEmail_MailBox").Text = "INBOX";
                    string varButton = pType == "FTP" ? "btFtp_Test" : "btEmail_Test";

                    // A wrong password must bring back the server's own refusal text, compared
                    // without regard to case.
                    Assert.Contains(pServerError, ClickAndRead(varItem, varButton), StringComparison.OrdinalIgnoreCase);

                    // With the right password the first caption read is the result dialog's title.
                    Find<TextBox>(varItem, "txFtp_Password").Text = Find<TextBox>(varItem, "txEmail_Password").Text = "monitor";
                    Assert.StartsWith("Resultado do Teste de Conexão", ClickAndRead(varItem, varButton));
                }
            });
        }
    }
}
