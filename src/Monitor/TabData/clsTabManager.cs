using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The tabs open in the main form. Each is made for a feature of the feature tree (its
    /// FeatExtId; the tab is named "Tab" + the id) or for a tab name. The open tabs and the
    /// selected one are kept in the parameters "TabManagerList" and "TabManagerSelected", so the
    /// first ListAsync of a new manager opens them again.
    /// </summary>
    public class clsTabManager
    {
        private const string consTabList = "TabManagerList";
        private const string consTabSelected = "TabManagerSelected";

        private readonly List<intDocTabData> _TabList = new List<intDocTabData>();
        private readonly clsDataParameter _clsDataParam = new clsDataParameter();
        private string _SelectedName = string.Empty;
        private bool _IsRestored;

        public event EventTabManagerHandler EventTabManager;

        /// <summary>The tab's name: a tab name as it is, a feature's id with "Tab" before it.</summary>
        public static string funcGetTabName(string pName)
        {
            string varName = clsFunction.funcGetValue(pName, "");
            return varName.StartsWith("Tab") ? varName : "Tab" + varName;
        }

        public intDocTabData Get(string pName)
        {
            string varTabName = funcGetTabName(pName);
            return _TabList.FirstOrDefault(r => clsFunction.IsEqual(r.TabName, varTabName));
        }

        public intDocTabData Selected()
        {
            return Get(_SelectedName);
        }

        public int funcCount()
        {
            return _TabList.Count;
        }

        /// <summary>
        /// Opens the tab for a feature or tab name, unless it is open already; a name no tab is
        /// made for opens nothing, so Get answers null for it.
        /// </summary>
        public async Task AddAsync(string pName)
        {
            if (clsFunction.IsEmpty(pName) || Get(pName) != null) { return; }

            intDocTabData varTabData = await funcCreateAsync(pName);
            if (varTabData == null) { return; }

            varTabData.EventTabManager += (s, e) => EventTabManager?.Invoke(s, e);
            _TabList.Add(varTabData);
            // The first tab is the selected one until the tab control selects another.
            if (Get(_SelectedName) == null) { _SelectedName = varTabData.TabName; }
            await funcSaveAsync();
        }

        public async Task RemoveAsync(string pName)
        {
            intDocTabData varTabData = Get(pName);
            if (varTabData == null) { return; }

            _TabList.Remove(varTabData);
            if (clsFunction.IsEqual(_SelectedName, varTabData.TabName)) { _SelectedName = string.Empty; }
            await funcSaveAsync();
        }

        public async Task SelectAsync(string pName)
        {
            intDocTabData varTabData = Get(pName);
            if (varTabData == null) { return; }

            _SelectedName = varTabData.TabName;
            await funcSaveAsync();
        }

        /// <summary>
        /// The open tabs. The first call opens the tabs kept by the last manager, and selects the
        /// one that was selected.
        /// </summary>
        public async Task<IEnumerable<intDocTabData>> ListAsync()
        {
            if (!_IsRestored)
            {
                _IsRestored = true;
                string varKept = await _clsDataParam.funcGetAsync(consTabList);
                string varSelected = await _clsDataParam.funcGetAsync(consTabSelected);
                foreach (string varName in clsFunction.funcGetValue(varKept, "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    await AddAsync(varName);
                }
                if (Get(varSelected) != null) { _SelectedName = funcGetTabName(varSelected); }
                await funcSaveAsync();
            }
            return _TabList.ToList();
        }

        /// <summary>Every tab loads its data again when it is next shown.</summary>
        public void funcResetLoadStatus()
        {
            foreach (intDocTabData varTabData in _TabList)
            {
                varTabData.funcResetLoadStatus();
            }
        }

        /// <summary>
        /// Fits the tools to the selected tab: the document toolbar works only on an unlocked tab,
        /// and the tree shows the tab's feature as its selected node.
        /// </summary>
        public Task funcSetToolsAsync(ToolStrip pToolStrip, TreeView pTreeView)
        {
            intDocTabData varTabData = Selected();
            if (pToolStrip != null) { pToolStrip.Enabled = varTabData != null && !varTabData.IsLocked(); }
            if (varTabData != null && pTreeView != null)
            {
                TreeNode varNode = pTreeView.Nodes.Find(varTabData.TabName.Substring(3), true).FirstOrDefault();
                if (varNode != null) { pTreeView.SelectedNode = varNode; }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The page of a report form: the form, without its frame, fills a page named for its tab.
        /// </summary>
        public static TabPage funcGetFormTabPage(Form pForm, string pTabName)
        {
            if (pForm.Parent is TabPage varTabPage) { return varTabPage; }

            pForm.TopLevel = false;
            pForm.FormBorderStyle = FormBorderStyle.None;
            pForm.Dock = DockStyle.Fill;
            // The page starts at the form's size, so the form's anchored controls are not squeezed
            // into a page that its tab control has not sized yet.
            varTabPage = new TabPage(pForm.Text) { Name = pTabName, Size = pForm.Size };
            varTabPage.Controls.Add(pForm);
            pForm.Show();
            return varTabPage;
        }

        private async Task funcSaveAsync()
        {
            await _clsDataParam.funcSetAsync(consTabList, string.Join(";", _TabList.Select(r => r.TabName)));
            await _clsDataParam.funcSetAsync(consTabSelected, _SelectedName);
        }

        /// <summary>The named tab, or the documents tab of a feature the catalogue holds.</summary>
        private async Task<intDocTabData> funcCreateAsync(string pName)
        {
            string varTabName = funcGetTabName(pName);
            switch (varTabName)
            {
                case "TabFilialManager":
                    return new clsTabListData(varTabName, "Empresas", new[] { "CNPJ=CNPJ", "Nome=Nome", "Estado=Estado", "Certificado=Certificado", "Environment=Ambiente" },
                        async () => await new clsDataFilial().funcGetListAsync(false));
                case "TabPartner":
                    return new clsTabListData(varTabName, "Parceiros", new[] { "ID=CNPJ/CPF", "Name=Nome", "NmFant=Fantasia", "DesMun=Município", "CodUf=UF", "InscEst=Inscrição estadual" },
                        async () => await new clsDataPartner().funcGetListByFullSqlAsync("Select * from Partner Order By Name"));
                case "TabCertManager":
                    return new clsTabListData(varTabName, "Certificados", new[] { "Titular=Titular", "CNPJ=CNPJ", "CPF=CPF", "Tipo=Tipo", "SerialNumber=Série", "Expirado=Expirado", "StoreName=Repositório" },
                        () => Task.Run(() => (IEnumerable<object>)clsSingleCertificates.Instance.funcGetList(true)));
                case "TabTools":
                    return new clsTabListData(varTabName, "Automações", new[] { "Action=Ação", "DocType=Tipo", "Channel=Canal", "Filial=Empresa", "Frequency=Frequência", "LastRun=Última execução", "NextRun=Próxima execução", "Message=Mensagem" },
                        () => Task.Run(() => (IEnumerable<object>)new clsDataTaskAction().funcGetList()));
                case "TabBatch":
                    return new clsTabListData(varTabName, "Lotes de Processamento", new[] { "BthId=Lote", "BthItems=Itens" },
                        async () => await new clsDataBatchHead().funcGetListAsync());
                case "TabAuditor":
                    return new clsTabAuditor();
                case "TabDocJump":
                    return new clsTabListData(varTabName, "Saltos de numeração", new[] { "Filial=Empresa", "Model=Modelo", "Serie=Série", "NumFrom=Do número", "NumTo=Ao número", "Quant=Faltam" },
                        async () => await new clsDataDoc().funcGetNumberJumpListAsync());
                case "TabInvoice":
                case "TabInvLocker":
                    return new clsTabListData(varTabName, varTabName == "TabInvoice" ? "Faturas" : "Faturas em atraso", new[] { "InvNumber=Número", "InvIssueDate=Emissão", "InvDueDate=Vencimento", "InvValue=Valor", "InvStatus=Situação", "InvLink=Boleto" },
                        () => funcGetInvoiceListAsync(varTabName == "TabInvLocker"));
                case "TabPortaria":
                    return new frmTabPortaria("Portaria", Color.White, clsFeatureService.consFeatPortaria);
                case "TabStorage":
                    return new TabData.TabStorage.frmTabStorage("Armazenamento", Color.White, clsFeatureService.consFeatReleaseDbaStorage);
            }

            string varFeatExtId = varTabName.Substring(3);
            Feature varFeature = await Task.Run(() => new clsDataFeature().funcGetItemByExtId(varFeatExtId));
            if (varFeature == null) { return null; }

            // The reports that have a screen of their own; the rest list their documents.
            string varTitle = clsFunction.funcGetValue(varFeature.FeatDescTecn, varFeature.FeatExtId);
            switch (varFeature.FeatExtId)
            {
                case clsFeatureService.consReportDocNFePendCTe:
                    return new frmTabDocNFePendCTe(varTitle, Color.LightBlue, varFeature.FeatExtId);
                case clsFeatureService.consReportDocNFeRptInCTe:
                    return new frmTabDocNFeRptInCTe(varTitle, Color.LightBlue, varFeature.FeatExtId);
                case clsFeatureService.consReportExpDueControl:
                    return new frmTabExpIndRem(varTitle, Color.White, varFeature.FeatExtId);
            }
            return new clsTabDocData(varFeature);
        }

        /// <summary>The vendor's invoices of this installation; for the locker, the open ones past due.</summary>
        private static async Task<IEnumerable<object>> funcGetInvoiceListAsync(bool pOverdueOnly)
        {
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            List<srv.fiscal.io.InvoiceModel> varList = await new srv.fiscal.io.clsInvoiceAlertService(varclsConfig).funcGetInvoiceListAsync(varclsConfig.InstallId);
            return varList.Where(r => !pOverdueOnly || (clsFunction.IsEqual(r.InvStatus, srv.fiscal.io.clsInvoiceAlertService.consStatusOpen) && clsFunction.funcGetDateTime(r.InvDueDate).Date < DateTime.Today)).ToList();
        }
    }
}
