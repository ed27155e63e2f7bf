/*
 * Lets the user queue XML files or compressed archives and import them one at a time, each through
 * clsXmlFactory and the resulting object's funcSaveXmlObj. btnAdd_Click adds rows keyed by full
 * path with the status "Pendente". btnImport_Click takes only those rows, runs funcImportFile on a
 * worker thread for each one, and writes the returned status back into the row. funcImportFile
 * opens archives and passes every XML entry, or the single file, to funcImportXml, which counts
 * each XML as imported or refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using SharpCompress.Archives;

namespace Monitor
{
    /// <summary>
    /// Importa manualmente arquivos XML de documentos e eventos, soltos ou dentro de arquivos
    /// compactados (zip), pela mesma leitura que os canais de entrada usam (clsXmlFactory).
    /// </summary>
    public partial class frmDocUpload : Form
    {
        public frmDocUpload()
        {
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (ofdFiles.ShowDialog(this) != DialogResult.OK)
                return;

            foreach (string varFile in ofdFiles.FileNames)
            {
                // The item's Name holds the full path and its Text only the file name, so the same
                // path is never listed twice, while two files with one name from different folders
                // are both listed.
                if (lsvFiles.Items.Cast<ListViewItem>().Any(r => r.Name == varFile))
                    continue;
                ListViewItem varItem = new ListViewItem(new[] { Path.GetFileName(varFile), "Pendente" }) { Name = varFile };
                lsvFiles.Items.Add(varItem);
            }
            lblStatus.Text = $"{lsvFiles.Items.Count} arquivo(s) na lista.";
        }

        private async void btnImport_Click(object sender, EventArgs e)
        {
            // Only rows still "Pendente" are imported; a finished row shows its result instead, so
            // pressing Importar again processes only the files added since.
            List<ListViewItem> varPending = lsvFiles.Items.Cast<ListViewItem>().Where(r => r.SubItems[1].Text == "Pendente").ToList();
            if (varPending.Count == 0)
            {
                MessageBox.Show(this, "Adicione os arquivos XML ou ZIP a importar.", "Importação de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            btnAdd.Enabled = btnImport.Enabled = false;
            Cursor = Cursors.WaitCursor;
            // Read once, on the UI thread, and shared by every file in this run.
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            int varTotal = 0, varErrors = 0;
            foreach (ListViewItem varItem in varPending)
            {
                lblStatus.Text = "Importando " + varItem.Text + " ...";
                // Slot 0 counts imported XML and slot 1 counts refused ones; the array lets the
                // worker report both alongside the status text it returns.
                int[] varCount = new int[2];
                // Each file is awaited before the next starts, so the status label and each row
                // update between files.
                string varResult = await Task.Run(() => funcImportFile(varItem.Name, varclsConfig, varCount));
                varTotal += varCount[0];
                varErrors += varCount[1];
                varItem.SubItems[1].Text = varResult;
            }
            Cursor = Cursors.Default;
            btnAdd.Enabled = btnImport.Enabled = true;
            lblStatus.Text = $"{varTotal} XML importado(s), {varErrors} com erro.";
        }

        /// <summary>
        /// Importa um arquivo: o XML, ou cada XML do arquivo compactado. pCount recebe os
        /// importados [0] e os recusados [1]; a volta é a situação mostrada na lista.
        /// </summary>
        private string funcImportFile(string pFileName, Configuration pclsConfig, int[] pCount)
        {
            List<string> varErrors = new List<string>();
            try
            {
                if (clsCompress.funcIsCompact(pFileName))
                {
                    using (IArchive varArchive = ArchiveFactory.Open(pFileName))
                    {
                        // Folders are skipped, and entry names are compared with ".XML" after
                        // ToUpper, so "a.xml" and "A.Xml" both qualify.
                        foreach (IArchiveEntry varEntry in varArchive.Entries.Where(r => !r.IsDirectory && r.Key.ToUpper().EndsWith(".XML")))
                        {
                            using (StreamReader varReader = new StreamReader(varEntry.OpenEntryStream()))
                            {
                                funcImportXml(clsXmlHandler.funcGetStr(varReader.ReadToEnd()), varEntry.Key, pclsConfig, pCount, varErrors);
                            }
                        }
                    }
                    // Both counts still at zero after the loop means the archive held no XML
                    // entry.
                    if (pCount[0] + pCount[1] == 0)
                        varErrors.Add("Nenhum XML no arquivo compactado.");
                }
                else
                {
                    funcImportXml(clsXmlHandler.funcGetFile(pFileName), Path.GetFileName(pFileName), pclsConfig, pCount, varErrors);
                }
            }
            catch (Exception ex)
            {
                // An exception counts as one more refusal; any XML already imported from the same
                // archive stays counted in slot 0.
                pCount[1]++;
                varErrors.Add("Arquivo inválido: " + ex.Message);
            }

            if (varErrors.Count == 0)
                return $"Importado ({pCount[0]} XML)";
            // For example, two imported entries and one bad one give "2 importado(s); a.xml:
            // conteúdo inválido.".
            return (pCount[0] > 0 ? $"{pCount[0]} importado(s); " : string.Empty) + string.Join(" ", varErrors);
        }

        private void funcImportXml(XmlDocument pXmlDoc, string pName, Configuration pclsConfig, int[] pCount, List<string> pErrors)
        {
            // A null document, or one for which clsXmlFactory returns no object, is refused
            // without saving.
            intXmlObject varclsXmlObj = pXmlDoc == null ? null : new clsXmlFactory().funcGetClass(null, pclsConfig, pXmlDoc, false);
            if (varclsXmlObj == null)
            {
                pCount[1]++;
                pErrors.Add(pName + ": conteúdo inválido.");
                return;
            }
            clsReturn varclsReturn = varclsXmlObj.funcSaveXmlObj(pXmlDoc, null, string.Empty, true);
            // A warning from the save also counts as a refusal, and its first message is shown.
            if (varclsReturn.HasError || varclsReturn.HasWarning)
            {
                pCount[1]++;
                pErrors.Add(pName + ": " + (varclsReturn.HasError ? varclsReturn.FirstErrorMessage() : varclsReturn.FirstWarningMessage()));
                return;
            }
            pCount[0]++;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
