using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using BrightIdeasSoftware;

namespace Monitor
{
    /// <summary>
    /// One item (det) of an NF-e as the event forms show it, read from the document's stored XML.
    /// Amounts the XML lacks stay zero.
    /// </summary>
    public class clsEvtDocItem
    {
        public string nItem { get; set; }
        public string cProd { get; set; }
        public string xProd { get; set; }
        public string CFOP { get; set; }
        public string NCM { get; set; }
        public string CST { get; set; }
        public string CSOSN { get; set; }
        public string uCom { get; set; }
        public decimal qCom { get; set; }
        public decimal vProd { get; set; }
        /// <summary>IBS and CBS of the item: gIBSCBS, or the single-phase group (fuels) when that is what the item has.</summary>
        public decimal vIBS { get; set; }
        public decimal vCBS { get; set; }
        /// <summary>The IBS/CBS base (gIBSCBS/vBC).</summary>
        public decimal vBC { get; set; }
        /// <summary>Presumed credit of the operation (gCredPresOper): base, code, and rate and amount for IBS and CBS.</summary>
        public decimal vBCCredPres { get; set; }
        public string cCredPres { get; set; }
        public decimal IBSpCredPres { get; set; }
        public decimal IBSvCredPres { get; set; }
        public decimal CBSpCredPres { get; set; }
        public decimal CBSvCredPres { get; set; }
    }

    /// <summary>
    /// What the event forms share: the NF-e of the event data, their items from the stored XML,
    /// the event descriptions of NT 2025.002, amounts in pt-BR text, and the new Event rows.
    /// </summary>
    public static class clsEvtFormHelper
    {
        public static readonly CultureInfo CultureBR = new CultureInfo("pt-BR");

        /// <summary>The events that 110001 cancels (the tax-reform events).</summary>
        public static readonly string[] CancelableEvents =
        {
            "112110", "112120", "112130", "112140", "112150",
            "211110", "211120", "211124", "211128", "211130", "211140", "211150",
            "212110", "212120", "412120", "412130"
        };

        /// <summary>descEvento of each event the forms make (NT 2025.002); the code itself otherwise.</summary>
        public static string funcGetEventDesc(string pEvtType)
        {
            switch (pEvtType)
            {
                case "110001": return "Cancelamento de Evento";
                case "211110": return "Solicitação de Apropriação de crédito presumido";
                case "211120": return "Destinação de item para consumo pessoal";
                case "211124": return "Perecimento, perda, roubo ou furto durante o transporte contratado pelo adquirente";
                case "211128": return "Aceite de débito na apuração por emissão de nota de crédito";
                case "211130": return "Imobilização de Item";
                case "211140": return "Solicitação de Apropriação de Crédito de Combustível";
                case "211150": return "Solicitação de Apropriação de Crédito para bens e serviços que dependem de atividade do adquirente";
                case "212110": return "Manifestação sobre Pedido de Transferência de Crédito de IBS em Operações de Sucessão";
                case "212120": return "Manifestação sobre Pedido de Transferência de Crédito de CBS em Operações de Sucessão";
                default: return pEvtType;
            }
        }

        /// <summary>The NF-e (model 55) of the event data, in their order.</summary>
        public static List<Document> funcGetNFeList(clsEventData pclsEvtData)
        {
            return pclsEvtData.DocList.Where(r => clsFunction.funcIsNFe(string.IsNullOrEmpty(r.Model) ? clsFunction.funcGetDFeModel(r.Chave) : r.Model)).ToList();
        }

        /// <summary>The company of a document: from the event data's list, else from the database.</summary>
        public static Filial funcGetFilial(clsEventData pclsEvtData, Document pDocument)
        {
            Filial varFilial = pclsEvtData.FilialList.FirstOrDefault(r => r.CNPJ == pDocument.Filial);
            return varFilial ?? new clsDataFilial().funcGetItemByKey(pDocument.Filial);
        }

        public static string funcGetDocLabel(Document pDocument)
        {
            return clsFunction.funcGetValue(pDocument.Num) + "/" + clsFunction.funcGetValue(pDocument.Serie);
        }

        /// <summary>
        /// The stored XML of a document (the file the XML class keeps for it, brought from the
        /// database store when that is where it lives), or null when there is none.
        /// </summary>
        public static XmlDocument funcGetDocXml(clsEventData pclsEvtData, Document pDocument, Configuration pclsConfig)
        {
            Filial varFilial = funcGetFilial(pclsEvtData, pDocument);
            if (varFilial == null)
            {
                return null;
            }
            string varModel = string.IsNullOrEmpty(pDocument.Model) ? clsFunction.funcGetDFeModel(pDocument.Chave) : pDocument.Model;
            intXmlObject varXmlObject = new clsXmlFactory().funcGetDocClass(varFilial, pclsConfig, varModel, false);
            string varPath = varXmlObject?.funcGetBinaryFile(pDocument.Chave);
            if (string.IsNullOrEmpty(varPath) || !File.Exists(varPath))
            {
                return null;
            }
            XmlDocument varXml = new XmlDocument();
            varXml.Load(varPath);
            return varXml;
        }

        /// <summary>The items (det) of an NF-e XML, in document order.</summary>
        public static List<clsEvtDocItem> funcGetItems(XmlDocument pXml)
        {
            List<clsEvtDocItem> varList = new List<clsEvtDocItem>();
            foreach (XmlElement varDet in pXml.GetElementsByTagName("det", "*"))
            {
                XmlElement varProd = funcChild(varDet, "prod");
                XmlElement varTax = funcChild(varDet, "imposto");
                clsEvtDocItem varItem = new clsEvtDocItem
                {
                    nItem = varDet.GetAttribute("nItem"),
                    cProd = funcText(varProd, "cProd"),
                    xProd = funcText(varProd, "xProd"),
                    CFOP = funcText(varProd, "CFOP"),
                    NCM = funcText(varProd, "NCM"),
                    uCom = funcText(varProd, "uCom"),
                    qCom = funcXmlDecimal(funcText(varProd, "qCom")),
                    vProd = funcXmlDecimal(funcText(varProd, "vProd")),
                };

                // ICMS: the one group under ICMS (ICMS00, ICMSSN102, ...) holds orig and CST or CSOSN
                XmlElement varIcms = funcChild(funcChild(varTax, "ICMS"), null);
                if (varIcms != null)
                {
                    string varCst = funcText(varIcms, "CST");
                    varItem.CST = string.IsNullOrEmpty(varCst) ? string.Empty : funcText(varIcms, "orig") + varCst;
                    varItem.CSOSN = funcText(varIcms, "CSOSN");
                }

                XmlElement varIbsCbs = funcChild(varTax, "IBSCBS");
                if (varIbsCbs != null)
                {
                    XmlElement varGroup = funcChild(varIbsCbs, "gIBSCBS");
                    if (varGroup != null)
                    {
                        varItem.vBC = funcXmlDecimal(funcText(varGroup, "vBC"));
                        string varIbs = funcText(varGroup, "vIBS");
                        varItem.vIBS = string.IsNullOrEmpty(varIbs)
                            ? funcXmlDecimal(funcText(funcChild(varGroup, "gIBSUF"), "vIBSUF")) + funcXmlDecimal(funcText(funcChild(varGroup, "gIBSMun"), "vIBSMun"))
                            : funcXmlDecimal(varIbs);
                        varItem.vCBS = funcXmlDecimal(funcText(funcChild(varGroup, "gCBS"), "vCBS"));
                    }
                    XmlElement varMono = funcChild(varIbsCbs, "gIBSCBSMono");
                    if (varGroup == null && varMono != null)
                    {
                        varItem.vIBS = funcXmlDecimal(funcFirstText(varMono, "vTotIBSMonoItem", "vIBSMono"));
                        varItem.vCBS = funcXmlDecimal(funcFirstText(varMono, "vTotCBSMonoItem", "vCBSMono"));
                    }
                    varItem.vBCCredPres = funcXmlDecimal(funcFirstText(varIbsCbs, "vBCCredPres"));
                    varItem.cCredPres = funcFirstText(varIbsCbs, "cCredPres");
                    XmlElement varIbsPres = funcFind(varIbsCbs, "gIBSCredPres");
                    XmlElement varCbsPres = funcFind(varIbsCbs, "gCBSCredPres");
                    varItem.IBSpCredPres = funcXmlDecimal(funcText(varIbsPres, "pCredPres"));
                    varItem.IBSvCredPres = funcXmlDecimal(funcFirstText(varIbsPres, "vCredPres", "vCredPresCondSus"));
                    varItem.CBSpCredPres = funcXmlDecimal(funcText(varCbsPres, "pCredPres"));
                    varItem.CBSvCredPres = funcXmlDecimal(funcFirstText(varCbsPres, "vCredPres", "vCredPresCondSus"));
                }
                varList.Add(varItem);
            }
            return varList;
        }

        /// <summary>The first child element of that local name; with a null name, the first child element.</summary>
        private static XmlElement funcChild(XmlElement pParent, string pName)
        {
            if (pParent == null) return null;
            foreach (XmlNode varNode in pParent.ChildNodes)
            {
                if (varNode is XmlElement varElement && (pName == null || varElement.LocalName == pName)) return varElement;
            }
            return null;
        }

        private static XmlElement funcFind(XmlElement pParent, string pName)
        {
            return pParent?.GetElementsByTagName(pName, "*").OfType<XmlElement>().FirstOrDefault();
        }

        private static string funcText(XmlElement pParent, string pName)
        {
            return funcChild(pParent, pName)?.InnerText.Trim() ?? string.Empty;
        }

        /// <summary>The text of the first descendant found under any of the names, in the order given.</summary>
        private static string funcFirstText(XmlElement pParent, params string[] pNames)
        {
            foreach (string varName in pNames)
            {
                XmlElement varElement = funcFind(pParent, varName);
                if (varElement != null) return varElement.InnerText.Trim();
            }
            return string.Empty;
        }

        private static decimal funcXmlDecimal(string pValue)
        {
            decimal.TryParse(pValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue);
            return varValue;
        }

        public static string funcAmount(decimal pValue) => pValue.ToString("N2", CultureBR);

        public static string funcQuantity(decimal pValue) => pValue.ToString("N4", CultureBR);

        /// <summary>A pt-BR number as typed in the forms ("1.234,56").</summary>
        public static bool funcTryParse(string pValue, out decimal pResult)
        {
            return decimal.TryParse(clsFunction.funcGetValue(pValue).Trim(), NumberStyles.Number, CultureBR, out pResult);
        }

        public static decimal funcValue(string pValue)
        {
            funcTryParse(pValue, out decimal varValue);
            return varValue;
        }

        /// <summary>The part of an amount that goes with a part of the quantity: amount x part / whole.</summary>
        public static string funcShare(string pAmount, string pPart, string pWhole)
        {
            decimal varWhole = funcValue(pWhole);
            if (varWhole == 0) return funcAmount(0);
            return funcAmount(Math.Round(funcValue(pAmount) * funcValue(pPart) / varWhole, 2, MidpointRounding.AwayFromZero));
        }

        /// <summary>Null when the text is a number from pMin (or above it, when exclusive) up to pMax; the reason otherwise.</summary>
        public static string funcCheckRange(string pTitle, string pValue, decimal pMin, decimal pMax, bool pMinExclusive = false)
        {
            if (!funcTryParse(pValue, out decimal varValue))
            {
                return pTitle + " inválido";
            }
            if (varValue < pMin || (pMinExclusive && varValue == pMin))
            {
                return pTitle + (pMinExclusive ? " deve ser maior que " : " não pode ser menor que ") + pMin.ToString("N2", CultureBR);
            }
            if (varValue > pMax)
            {
                return pTitle + " não pode passar de " + pMax.ToString("N4", CultureBR).TrimEnd('0').TrimEnd(',');
            }
            return null;
        }

        /// <summary>
        /// The next sequence of an event type on a key: one above those stored, those already in the
        /// event data and those about to be added.
        /// </summary>
        public static string funcGetNextSeq(clsEventData pclsEvtData, string pChave, string pEvtType, IEnumerable<Event> pPending)
        {
            Document varDocument = new Document { Chave = pChave };
            IEnumerable<Event> varKnown = (new clsDataEvent().funcGetListByDoc(varDocument) ?? new List<Event>())
                .Concat(pclsEvtData.EvtList).Concat(pPending ?? new List<Event>())
                .Where(r => r.Chave == pChave && r.tpEvento == pEvtType);
            long varMax = varKnown.Select(r => clsFunction.funcConvStrToLong(r.nSeqEvento)).DefaultIfEmpty(0).Max();
            return (varMax + 1).ToString();
        }

        /// <summary>The event to send on a document, by the company that holds it.</summary>
        public static Event funcNewEvent(clsEventData pclsEvtData, Document pDocument, string pEvtType, string pcOrgao, string pxJust, string pxObs, IEnumerable<Event> pPending)
        {
            return new Event
            {
                Chave = pDocument.Chave,
                tpEvento = pEvtType,
                xEvento = funcGetEventDesc(pEvtType),
                nSeqEvento = funcGetNextSeq(pclsEvtData, pDocument.Chave, pEvtType, pPending),
                cOrgao = pcOrgao,
                Cnpj = pDocument.Filial,
                xJust = pxJust,
                xObs = pxObs
            };
        }
    }

    /// <summary>
    /// The tree of the item-level event forms: tells when a click has built its rows again
    /// (expanding, collapsing), so the form can put the check boxes back from its rows.
    /// </summary>
    public class clsEvtItemTree : TreeListView
    {
        public event EventHandler RowsRebuilt;

        /// <summary>True while a click builds the rows again; check events then come from the rebuild, not from the user.</summary>
        public bool Rebuilding { get; private set; }

        protected override void OnCellClick(CellEventArgs cell)
        {
            Rebuilding = true;
            try { base.OnCellClick(cell); } finally { Rebuilding = false; }
            RowsRebuilt?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            Rebuilding = true;
            try { base.OnColumnClick(e); } finally { Rebuilding = false; }
            RowsRebuilt?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Monitor
{
    /// <summary>
    /// Base of the item-level event forms (211110, 211124, 211130, 211140, 211150): one row per
    /// NF-e of the event data and beneath it one row per item of its stored XML, each checked to
    /// take part; the amounts asked for of the selected item are edited in the boxes below the
    /// tree. On confirmation one Event per checked document goes into EvtList, with its checked
    /// items and amounts written in xObs. Cancel stays true unless confirmed.
    /// </summary>
    public abstract class frmEventNFeItemBase<TRow> : Form where TRow : class, new()
    {
        /// <summary>A value the user edits: the row's property, its title, and its decimals (-1 for plain text).</summary>
        protected class clsEditField
        {
            public string Aspect { get; }
            public string Title { get; }
            public int Decimals { get; }

            public clsEditField(string pAspect, string pTitle, int pDecimals)
            {
                Aspect = pAspect;
                Title = pTitle;
                Decimals = pDecimals;
            }
        }

        private readonly clsEventData _clsEventData;
        private readonly string _EvtType;
        private readonly Dictionary<TRow, Document> _DocByRow = new Dictionary<TRow, Document>();
        private readonly Dictionary<TRow, clsEvtDocItem> _ItemByRow = new Dictionary<TRow, clsEvtDocItem>();
        private readonly Dictionary<string, TextBox> _EditBoxes = new Dictionary<string, TextBox>();
        private bool _Syncing;
        private bool _LoadingEdit;

        private Label lbEvent;
        private clsEvtItemTree tlvItems;
        private FlowLayoutPanel pnEdit;
        private Label lbMessage;
        private Button btConfirm;
        private Button btCancel;

        /// <summary>The document rows, each holding its item rows in Children.</summary>
        public List<TRow> Rows { get; } = new List<TRow>();

        protected frmEventNFeItemBase(clsEventData pclsEvtData, string pEvtType)
        {
            _clsEventData = pclsEvtData;
            _clsEventData.Cancel = true;
            _EvtType = pEvtType;
            InitializeComponent();
            funcLoadRows();
        }

        /// <summary>The columns of the event's quantities and amounts: property, title, width.</summary>
        protected abstract (string Aspect, string Title, int Width)[] funcGetAmountColumns();

        protected abstract clsEditField[] funcGetEditFields();

        /// <summary>Fills the quantities and amounts of an item row from the item of the XML.</summary>
        protected abstract void funcFillItem(TRow pRow, clsEvtDocItem pItem);

        /// <summary>After the user changed one value of the row: the values that follow from it.</summary>
        protected virtual void funcOnEdited(TRow pRow, string pAspect)
        {
        }

        /// <summary>Null when the checked item can be asked for as it stands; the reason otherwise.</summary>
        protected abstract string funcCheckItem(TRow pRow, clsEvtDocItem pItem);

        /// <summary>What is asked for the item, as it goes into the event's xObs.</summary>
        protected abstract string funcDescribeItem(TRow pRow, clsEvtDocItem pItem);

        protected static string funcGet(TRow pRow, string pAspect)
        {
            return (string)typeof(TRow).GetProperty(pAspect).GetValue(pRow);
        }

        protected static void funcSet(TRow pRow, string pAspect, string pValue)
        {
            typeof(TRow).GetProperty(pAspect).SetValue(pRow, pValue);
        }

        private static bool funcIsChecked(TRow pRow)
        {
            return (bool)typeof(TRow).GetProperty("IsChecked").GetValue(pRow);
        }

        private static void funcSetChecked(TRow pRow, bool pValue)
        {
            typeof(TRow).GetProperty("IsChecked").SetValue(pRow, pValue);
        }

        private static List<TRow> funcChildren(TRow pRow)
        {
            return (List<TRow>)typeof(TRow).GetProperty("Children").GetValue(pRow);
        }

        private void funcLoadRows()
        {
            Configuration varConfig = new clsDataConfig().funcGetItemByKey();
            foreach (Document varDoc in clsEvtFormHelper.funcGetNFeList(_clsEventData))
            {
                TRow varRow = new TRow();
                funcSet(varRow, "NumDocSerie", clsEvtFormHelper.funcGetDocLabel(varDoc));
                funcSet(varRow, "Chave", varDoc.Chave);
                funcSet(varRow, "ParceiroProduto", varDoc.EmitNome);
                funcSet(varRow, "Descricao", varDoc.NatOper);
                funcSet(varRow, "cStat", varDoc.cStat);
                funcSet(varRow, "xMotivo", varDoc.xMotivo);
                funcSet(varRow, "Protc", varDoc.Protc);
                _DocByRow[varRow] = varDoc;
                Rows.Add(varRow);

                XmlDocument varXml = null;
                try
                {
                    varXml = clsEvtFormHelper.funcGetDocXml(_clsEventData, varDoc, varConfig);
                }
                catch (Exception ex)
                {
                    funcSet(varRow, "xMotivo", "XML da NF-e ilegível: " + ex.Message);
                }
                if (varXml == null)
                {
                    // An item-level event needs the items, so a document without its XML cannot take part
                    funcSetChecked(varRow, false);
                    if (!clsFunction.funcGetValue(funcGet(varRow, "xMotivo")).StartsWith("XML")) funcSet(varRow, "xMotivo", "XML da NF-e não disponível");
                    continue;
                }

                foreach (clsEvtDocItem varItem in clsEvtFormHelper.funcGetItems(varXml))
                {
                    TRow varChild = new TRow();
                    funcSet(varChild, "NumDocSerie", "Item " + varItem.nItem);
                    funcSet(varChild, "Chave", varDoc.Chave);
                    funcSet(varChild, "ParceiroProduto", varItem.cProd);
                    funcSet(varChild, "Descricao", varItem.xProd);
                    funcSet(varChild, "CFOP", varItem.CFOP);
                    funcSet(varChild, "NCM", varItem.NCM);
                    funcSet(varChild, "CST", varItem.CST);
                    funcSet(varChild, "CSOSN", varItem.CSOSN);
                    funcFillItem(varChild, varItem);
                    _ItemByRow[varChild] = varItem;
                    funcChildren(varRow).Add(varChild);
                }
            }

            _Syncing = true;
            try
            {
                tlvItems.Roots = Rows;
                tlvItems.ExpandAll();
            }
            finally
            {
                _Syncing = false;
            }
            funcShowChecks();
            funcLoadEditBoxes();
            lbMessage.Text = Rows.Count == 0 ? "Nenhuma NF-e entre os documentos escolhidos." : string.Empty;
        }

        /// <summary>The check boxes of the rows shown, from the rows' IsChecked.</summary>
        private void funcShowChecks()
        {
            _Syncing = true;
            try
            {
                foreach (OLVListItem varItem in tlvItems.Items)
                {
                    bool varChecked = funcIsChecked((TRow)varItem.RowObject);
                    if (varItem.Checked != varChecked) varItem.Checked = varChecked;
                }
            }
            finally
            {
                _Syncing = false;
            }
        }

        /// <summary>
        /// A document row checks or unchecks all its items; checking an item checks its document.
        /// </summary>
        private void tlvItems_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_Syncing || tlvItems.Rebuilding) return;
            TRow varRow = (TRow)((OLVListItem)e.Item).RowObject;
            if (funcIsChecked(varRow) == e.Item.Checked) return;

            funcSetChecked(varRow, e.Item.Checked);
            if (_DocByRow.ContainsKey(varRow))
            {
                foreach (TRow varChild in funcChildren(varRow)) funcSetChecked(varChild, e.Item.Checked);
            }
            else if (e.Item.Checked)
            {
                TRow varParent = Rows.FirstOrDefault(r => funcChildren(r).Contains(varRow));
                if (varParent != null) funcSetChecked(varParent, true);
            }
            funcShowChecks();
        }

        /// <summary>The boxes below the tree show the selected item's values; a document row has none.</summary>
        private void funcLoadEditBoxes()
        {
            TRow varRow = tlvItems.SelectedObject as TRow;
            bool varIsItem = varRow != null && _ItemByRow.ContainsKey(varRow);
            _LoadingEdit = true;
            try
            {
                foreach (KeyValuePair<string, TextBox> varBox in _EditBoxes)
                {
                    varBox.Value.Enabled = varIsItem;
                    varBox.Value.Text = varIsItem ? funcGet(varRow, varBox.Key) : string.Empty;
                }
            }
            finally
            {
                _LoadingEdit = false;
            }
        }

        private void txEdit_TextChanged(object sender, EventArgs e)
        {
            if (_LoadingEdit) return;
            TRow varRow = tlvItems.SelectedObject as TRow;
            if (varRow == null || !_ItemByRow.ContainsKey(varRow)) return;

            TextBox varTextBox = (TextBox)sender;
            clsEditField varField = (clsEditField)varTextBox.Tag;
            string varValue = varTextBox.Text.Trim();
            if (varField.Decimals >= 0)
            {
                if (!clsEvtFormHelper.funcTryParse(varValue, out decimal varNumber))
                {
                    lbMessage.Text = varField.Title + ": valor inválido";
                    return;
                }
                varValue = varNumber.ToString("N" + varField.Decimals, clsEvtFormHelper.CultureBR);
            }
            lbMessage.Text = string.Empty;
            funcSet(varRow, varField.Aspect, varValue);
            funcOnEdited(varRow, varField.Aspect);

            // The other boxes show what followed from the edit
            _LoadingEdit = true;
            try
            {
                foreach (KeyValuePair<string, TextBox> varBox in _EditBoxes)
                {
                    if (varBox.Value != varTextBox) varBox.Value.Text = funcGet(varRow, varBox.Key);
                }
            }
            finally
            {
                _LoadingEdit = false;
            }
            tlvItems.RefreshSelectedObjects();
        }

        private void btConfirm_Click(object sender, EventArgs e)
        {
            List<Event> varEvents = new List<Event>();
            List<string> varErrors = new List<string>();
            foreach (TRow varRow in Rows.Where(funcIsChecked))
            {
                Document varDoc = _DocByRow[varRow];
                string varLabel = "NF-e " + clsEvtFormHelper.funcGetDocLabel(varDoc);
                List<TRow> varItems = funcChildren(varRow).Where(funcIsChecked).ToList();
                if (varItems.Count == 0)
                {
                    varErrors.Add(varLabel + ": marque ao menos um item");
                    continue;
                }
                foreach (TRow varItem in varItems)
                {
                    string varError = funcCheckItem(varItem, _ItemByRow[varItem]);
                    if (varError != null) varErrors.Add(varLabel + ", item " + _ItemByRow[varItem].nItem + ": " + varError);
                }
                string varObs = string.Join("; ", varItems.Select(r => "nItem " + _ItemByRow[r].nItem + ": " + funcDescribeItem(r, _ItemByRow[r])));
                varEvents.Add(clsEvtFormHelper.funcNewEvent(_clsEventData, varDoc, _EvtType, "91", null, varObs, varEvents));
            }
            if (varErrors.Count == 0 && varEvents.Count == 0)
            {
                varErrors.Add("Marque ao menos uma NF-e.");
            }
            if (varErrors.Count > 0)
            {
                lbMessage.Text = string.Join(Environment.NewLine, varErrors);
                return;
            }

            _clsEventData.EvtList.AddRange(varEvents);
            _clsEventData.Cancel = false;
            DialogResult = DialogResult.OK;
            if (!Modal) Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            if (!Modal) Close();
        }

        private void InitializeComponent()
        {
            this.lbEvent = new Label();
            this.tlvItems = new clsEvtItemTree();
            this.pnEdit = new FlowLayoutPanel();
            this.lbMessage = new Label();
            this.btConfirm = new Button();
            this.btCancel = new Button();
            this.SuspendLayout();

            this.lbEvent.Text = _EvtType + " - " + clsEvtFormHelper.funcGetEventDesc(_EvtType) + ": marque as NF-e e os itens; edite abaixo os valores do item selecionado.";
            this.lbEvent.Location = new Point(12, 10);
            this.lbEvent.Size = new Size(976, 20);
            this.lbEvent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.tlvItems.Name = "tlvItems";
            this.tlvItems.CheckBoxes = true;
            this.tlvItems.MultiSelect = false;
            this.tlvItems.Location = new Point(12, 34);
            this.tlvItems.Size = new Size(976, 380);
            this.tlvItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tlvItems.CanExpandGetter = r => funcChildren((TRow)r).Count > 0;
            this.tlvItems.ChildrenGetter = r => funcChildren((TRow)r);
            var varColumns = new List<(string Aspect, string Title, int Width)>
            {
                ("NumDocSerie", "NF-e / Item", 90), ("ParceiroProduto", "Emitente / Produto", 150), ("Descricao", "Descrição", 190),
                ("CFOP", "CFOP", 45), ("NCM", "NCM", 70), ("CST", "CST", 40), ("CSOSN", "CSOSN", 50)
            };
            varColumns.AddRange(funcGetAmountColumns());
            varColumns.Add(("Protc", "Protocolo", 115));
            varColumns.Add(("xMotivo", "Situação", 200));
            foreach (var varColumn in varColumns)
            {
                this.tlvItems.AllColumns.Add(new OLVColumn { AspectName = varColumn.Aspect, Text = varColumn.Title, Width = varColumn.Width, Sortable = false });
            }
            this.tlvItems.RebuildColumns();
            this.tlvItems.ItemChecked += new ItemCheckedEventHandler(this.tlvItems_ItemChecked);
            this.tlvItems.SelectedIndexChanged += (s, e) => funcLoadEditBoxes();
            this.tlvItems.RowsRebuilt += (s, e) => { funcShowChecks(); funcLoadEditBoxes(); };

            this.pnEdit.Location = new Point(12, 420);
            this.pnEdit.Size = new Size(976, 34);
            this.pnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            foreach (clsEditField varField in funcGetEditFields())
            {
                Label varLabel = new Label { Text = varField.Title, AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
                TextBox varTextBox = new TextBox { Name = "tx" + varField.Aspect, Width = 110, Tag = varField, Enabled = false };
                varTextBox.TextChanged += new EventHandler(this.txEdit_TextChanged);
                _EditBoxes[varField.Aspect] = varTextBox;
                this.pnEdit.Controls.Add(varLabel);
                this.pnEdit.Controls.Add(varTextBox);
            }

            this.lbMessage.Name = "lbMessage";
            this.lbMessage.ForeColor = Color.Firebrick;
            this.lbMessage.Location = new Point(12, 460);
            this.lbMessage.Size = new Size(750, 54);
            this.lbMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.btConfirm.Name = "btConfirm";
            this.btConfirm.Text = "&Confirmar";
            this.btConfirm.Size = new Size(100, 28);
            this.btConfirm.Location = new Point(782, 470);
            this.btConfirm.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btConfirm.Click += new EventHandler(this.btConfirm_Click);

            this.btCancel.Name = "btCancel";
            this.btCancel.Text = "C&ancelar";
            this.btCancel.Size = new Size(100, 28);
            this.btCancel.Location = new Point(888, 470);
            this.btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);

            this.ClientSize = new Size(1000, 510);
            this.Controls.Add(this.lbEvent);
            this.Controls.Add(this.tlvItems);
            this.Controls.Add(this.pnEdit);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.btConfirm);
            this.Controls.Add(this.btCancel);
            this.CancelButton = this.btCancel;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Evento " + _EvtType + " - " + clsEvtFormHelper.funcGetEventDesc(_EvtType);
            this.ResumeLayout(false);
        }
    }
}
