/*
 * Drives the process manager window as a user would, reaching its private controls and handlers
 * through reflection. Menu selects a tree node, invokes the right-click handler and clicks the
 * offered menu item. While that click blocks, a WinForms timer works each modal program dialog
 * once through a callback and answers every message box, recording its caption. After each action
 * the helpers wait until the tree is rebuilt, and Tree renders the tree as one string that the
 * assertions compare. One test creates, edits and deletes a process with its companies and steps.
 * The other shows that deleting anything a sub-process uses is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using data.fiscal.io;
using manager.fiscal.io;
using monitor;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The process manager as a user works it: the tree's menu opens frmProcessItem,
    /// frmFilialMultiSelect and frmStepItem; what a registration (SubProc, SubProcStep) uses is
    /// not deleted.
    /// </summary>
    public class ProcessManagerTests
    {
        private const string CnpjB = "11222333000181";

        /// <summary>
        /// Reads a private instance field by name, such as the tree or a menu item, and casts it to
        /// the expected type.
        /// </summary>
        private static T Field<T>(object pForm, string pName) =>
            (T)pForm.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);

        /// <summary>Every node's text, depth first; empty while the tree is being built again.</summary>
        private static string Tree(frmProcess pForm)
        {
            // A local recursive function lists each node before its children. After the edit below
            // this gives "Cadastro de Processos|Expedição|Filiais vinculadas|Etapas Vinculadas".
            IEnumerable<TreeNode> All(TreeNodeCollection pNodes) => pNodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
            return string.Join("|", All(Field<TreeView>(pForm, "trvObjects").Nodes).Select(n => n.Text));
        }

        /// <summary>The node by its indexes from the root (0: companies, 1: steps under a process).</summary>
        private static TreeNode Node(frmProcess pForm, params int[] pPath) =>
            pPath.Aggregate(Field<TreeView>(pForm, "trvObjects").Nodes[0], (n, i) => n.Nodes[i]);

        /// <summary>
        /// Clicks the node and the menu item it offers, as a user does. A dialog of the program is
        /// worked by pWork (and cancelled if still open after a message); a message box is answered
        /// with pAnswer. Gives the message boxes' captions once pDone (by default: a message) holds.
        /// </summary>
        private static List<string> Menu(frmProcess pForm, TreeNode pNode, string pItem, Action<Form> pWork = null, Func<bool> pDone = null, DialogResult pAnswer = DialogResult.Yes)
        {
            var varCaptions = new List<string>();
            var varSeen = new HashSet<Form>();
            Field<TreeView>(pForm, "trvObjects").SelectedNode = pNode;
            // The handler is called with a null sender and a right-click on the node, as the mouse
            // would trigger it. The menu item must then be available for that node.
            pForm.GetType().GetMethod("trvObjects_NodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pForm, new object[] { null, new TreeNodeMouseClickEventArgs(pNode, MouseButtons.Right, 1, 0, 0) });
            ToolStripMenuItem varItem = Field<ToolStripMenuItem>(pForm, pItem);
            Assert.True(varItem.Available, pItem + " offered");
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    foreach (Form varDialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                    {
                        // Message boxes are recognised by their form type name, answered with
                        // pAnswer and closed. The caption is kept for the caller.
                        if (varDialog.GetType().Name == "MessageBoxForm")
                        {
                            varCaptions.Add(varDialog.Text);
                            varDialog.DialogResult = pAnswer;
                            varDialog.Close();
                        }
                        else if (varSeen.Add(varDialog)) // posted, so that the timer answers the messages the work brings
                            varDialog.BeginInvoke(new Action(() => pWork(varDialog)));
                        else if (varCaptions.Count > 0)
                            varDialog.Close();
                    }
                };
                varTimer.Start();
                varItem.PerformClick();
                // With no pDone, the click counts as finished once any message box has been
                // answered.
                UiThread.Until(pDone ?? (() => varCaptions.Count > 0));
            }
            // The tree reads as empty while it is being rebuilt, so the next Menu call must not
            // look up nodes before this.
            UiThread.Until(() => Tree(pForm) != "");
            return varCaptions;
        }

        /// <summary>
        /// Searches all nested controls by name and uses the first match.
        /// </summary>
        private static void Set<T>(Form pForm, string pName, Action<T> pSet) where T : Control => pSet((T)pForm.Controls.Find(pName, true)[0]);

        /// <summary>The step dialog once its tags are listed: the name and "driver required" are set, then saved.</summary>
        private static Action<Form> Step(string pName) => f =>
        {
            // Waits until the dialog has loaded its tag list, so the fields are set only after
            // that.
            UiThread.Until(() => ((ComboBox)f.Controls.Find("dropdownTag", true)[0]).Items.Count > 0);
            Set<TextBox>(f, "txtName", c => c.Text = pName);
            Set<CheckBox>(f, "checkReqDriver", c => c.Checked = true);
            Set<Button>(f, "btSalvar", c => c.PerformClick());
        };

        private static frmProcess Open()
        {
            // Each test starts from the SQLite test database. It holds the test company, company B
            // and the placeholder company from funcGetFilialDummnyIdnt.
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            new clsDataFilial().funcInsert(new Filial { CNPJ = CnpjB, Nome = "FILIAL B" });
            new clsDataFilial().funcInsert(new Filial { CNPJ = clsDataGeral.funcGetFilialDummnyIdnt(), Nome = "DEPOSITO" });
            var varForm = new frmProcess();
            varForm.Show();
            // The window is ready once its tree shows only the root.
            UiThread.Until(() => Tree(varForm) == "Cadastro de Processos");
            return varForm;
        }

        [Fact]
        public void ProcessItsCompaniesAndStepsAreCreatedEditedAndDeleted()
        {
            UiThread.Run(() =>
            {
                using (frmProcess varForm = Open())
                {
                    Menu(varForm, Node(varForm), "tsmProcessNew", f =>
                    {
                        Set<TextBox>(f, "txtName", c => c.Text = "Recebimento");
                        Set<ComboBox>(f, "cbInOut", c => c.SelectedIndex = 1);
                        Set<Button>(f, "btSalvar", c => c.PerformClick());
                    }, () => Tree(varForm).Contains("Recebimento"));
                    Processes varProcess = new clsDataProcesses().funcGetListAsync().Result.Single();
                    Assert.Equal("OUT", varProcess.ProcInOut);

                    Menu(varForm, Node(varForm, 0), "tsmProcessEdit", f =>
                    {
                        Set<TextBox>(f, "txtName", c => { Assert.Equal("Recebimento", c.Text); c.Text = "Expedição"; });
                        Set<Button>(f, "btSalvar", c => c.PerformClick());
                    }, () => Tree(varForm).Contains("Expedição"));
                    Assert.Equal("Cadastro de Processos|Expedição|Filiais vinculadas|Etapas Vinculadas", Tree(varForm));

                    // Companies: the placeholder company is not offered; editing replaces the links
                    foreach (string varPick in new[] { TestCompany.Cnpj, CnpjB })
                        Menu(varForm, Node(varForm, 0, 0), varPick == CnpjB ? "tsmFilialEdit" : "tsmFilialAdd", f =>
                        {
                            ListView varList = (ListView)f.Controls.Find("lstFiliais", true)[0];
                            Assert.Equal(2, varList.Items.Count);
                            varList.Items.Cast<ListViewItem>().Single(i => ((FilialView)i.Tag).CNPJ == varPick).Checked = true;
                            Set<Button>(f, "btSalvar", c => c.PerformClick());
                        }, () => Tree(varForm).Contains("CNPJ: " + varPick));
                    Assert.Equal(CnpjB, new clsDataProcFilial().funcGetListByProcAsync(varProcess.ProcID).Result.Single().pFilial);
                    Menu(varForm, Node(varForm, 0, 0, 0), "tsmFilialDel", pDone: () => !Tree(varForm).Contains("CNPJ:"));
                    Assert.Empty(new clsDataProcFilial().funcGetListByProcAsync(varProcess.ProcID).Result);

                    // Steps: a second step of the same name (trimmed, any case) is refused
                    Assert.Equal(new[] { "Operação Concluída" }, Menu(varForm, Node(varForm, 0, 1), "tsmStepNew", Step("Pesagem"), () => Tree(varForm).EndsWith("|Pesagem")));
                    Assert.Equal(new[] { "Operação Cancelada" }, Menu(varForm, Node(varForm, 0, 1), "tsmStepNew", Step(" pesagem ")));
                    // Only one step exists, and its driver flag is stored as the string "true".
                    Assert.Equal("true", new clsDataProcStep().funcGetListByProcIDAsync(varProcess.ProcID).Result.Single().stepReqDriver);
                    Menu(varForm, Node(varForm, 0, 1, 0), "tsmStepEdit", Step("Pesagem final"), () => Tree(varForm).EndsWith("|Pesagem final"));
                    Menu(varForm, Node(varForm, 0, 1, 0), "tsmStepDel", pDone: () => Tree(varForm).EndsWith("Etapas Vinculadas"));

                    Menu(varForm, Node(varForm, 0), "tsmProcessDel", pDone: () => Tree(varForm) == "Cadastro de Processos");
                    Assert.Empty(new clsDataProcesses().funcGetListAsync().Result);
                }
            });
        }

        [Fact]
        public void WhatARegistrationUsesIsNotDeleted()
        {
            UiThread.Run(() =>
            {
                using (frmProcess varForm = Open())
                {
                    // Process, company link, step, sub-process and sub-process step are inserted
                    // straight through the data classes. The refresh button then reloads the tree
                    // with them.
                    var varProcess = new Processes { ProcName = "Recebimento", ProcInOut = "IN" };
                    new clsDataProcesses().funcInsertAsync(varProcess).Wait();
                    new clsDataProcFilial().funcInsertAsync(new ProcFilial { ProcID = varProcess.ProcID, pFilial = CnpjB }).Wait();
                    ProcStep varStep = new clsDataProcStep().funcInsertAsync(new ProcStep { ProcID = varProcess.ProcID, stepName = "Pesagem" }).Result;
                    var varSubProc = new SubProc { procID = varProcess.ProcID, Filial = CnpjB };
                    new clsDataSubProc().funcInsertAsync(varSubProc).Wait();
                    new clsDataSubProcStep().funcInsertAsync(new SubProcStep { SubProcID = varSubProc.SubProcID, stepID = varStep.stepID }).Wait();
                    Field<ToolStripButton>(varForm, "tsbRefresh").PerformClick();
                    UiThread.Until(() => Tree(varForm).EndsWith("|Pesagem"));

                    foreach (int[] varPath in new[] { new[] { 0 }, new[] { 0, 0, 0 }, new[] { 0, 1, 0 } })
                    {
                        // Path [0] is the process, [0, 0, 0] the linked company and [0, 1, 0] the
                        // step. Each delete must end with the single message "Operação Cancelada".
                        string varItem = varPath.Length == 1 ? "tsmProcessDel" : varPath[1] == 0 ? "tsmFilialDel" : "tsmStepDel";
                        Assert.Equal(new[] { "Operação Cancelada" }, Menu(varForm, Node(varForm, varPath), varItem));
                    }
                    // After the three refused deletes the process, its company link and its step
                    // are all still stored.
                    Assert.Single(new clsDataProcesses().funcGetListAsync().Result);
                    Assert.Single(new clsDataProcFilial().funcGetListByProcAsync(varProcess.ProcID).Result);
                    Assert.Single(new clsDataProcStep().funcGetListByProcIDAsync(varProcess.ProcID).Result);
                }
            });
        }
    }
}
