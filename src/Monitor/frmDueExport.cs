/*
 * Builds its layout in code: a detail list of the DU-E passed in, one row each with eight columns,
 * above a bottom panel holding the export and close buttons. Exportar passes the list view to
 * clsScreenGeral.funcExportToCsvAsync and shows the returned result with funcShowUserMessage;
 * Fechar closes with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using data.fiscal.io;
using screen.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The DU-E chosen in the export remittance report, listed with their key, situation,
    /// channel, destination and dates, which "Exportar" writes to a CSV file that Excel opens.
    /// </summary>
    public class frmDueExport : Form
    {
        private readonly ListView lsvDue = new ListView { Name = "lsvDue", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        private readonly Button btExport = new Button { Name = "btExport", Text = "Exportar", Dock = DockStyle.Right, Width = 110 };
        /// <summary>
        /// Its DialogResult closes the form without a handler, and CancelButton also maps Esc to
        /// it.
        /// </summary>
        private readonly Button btClose = new Button { Name = "btClose", Text = "Fechar", Dock = DockStyle.Right, Width = 110, DialogResult = DialogResult.Cancel };

        public frmDueExport(List<DueHeader> pDueList)
        {
            Text = "DU-E: exportar";
            ClientSize = new Size(760, 320);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            CancelButton = btClose;
            foreach (string varColumn in new[] { "Empresa", "DU-E", "Chave", "Situação", "Canal", "País de destino", "Registro", "Averbação" })
            {
                lsvDue.Columns.Add(varColumn, 100);
            }
            foreach (DueHeader varDue in pDueList)
            {
                string[] varCells = { varDue.Filial, varDue.Num, varDue.Chave, varDue.Status, varDue.Canal, varDue.PaisDestName, varDue.DataDue, varDue.DataAverb };
                // Null fields become empty text, so each of the eight columns gets a cell.
                lsvDue.Items.Add(new ListViewItem(Array.ConvertAll(varCells, r => r ?? string.Empty)));
            }
            var varBottom = new Panel { Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(4) };
            varBottom.Controls.Add(btExport);
            varBottom.Controls.Add(btClose);
            // With no DU-E there is nothing to export, so the button starts disabled.
            btExport.Enabled = pDueList.Count > 0;
            btExport.Click += btExport_Click;
            // The Fill list is added before the bottom panel, so docking places the panel first
            // and the list takes the space left above it.
            Controls.Add(lsvDue);
            Controls.Add(varBottom);
        }

        private async void btExport_Click(object sender, EventArgs e)
        {
            clsReturn varclsReturn = await clsScreenGeral.funcExportToCsvAsync(lsvDue, null);
            clsScreenGeral.funcShowUserMessage(this, varclsReturn);
        }
    }
}

