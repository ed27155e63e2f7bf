/*
 * Builds the item rows for event 211150, where the user edits how much IBS and CBS credit to ask
 * for on each item. The base form calls funcFillItem for each item of the stored XML. When
 * Confirmar is pressed, it calls funcCheckItem and funcDescribeItem for each checked item. Editing
 * one requested amount never changes the other, because funcOnEdited is not overridden.
 */
namespace Monitor
{
    /// <summary>
    /// Event 211150 (Solicitação de Apropriação de Crédito para bens e serviços que dependem de
    /// atividade do adquirente): the items of each NF-e whose IBS and CBS credit the company asks
    /// for; by default the item's whole IBS and CBS.
    /// </summary>
    public class frmEventNFeCreditAppropriationActivity : frmEventNFeItemBase<olvEvtCreditAppropriationActivity>
    {
        public frmEventNFeCreditAppropriationActivity(clsEventData pclsEvtData) : base(pclsEvtData, "211150")
        {
        }

        protected override (string Aspect, string Title, int Width)[] funcGetAmountColumns() => new[]
        {
            ("Qnt", "Qtd. item", 90), ("Unid", "Unid.", 45),
            ("IBSValor", "IBS item", 80), ("IBSSolc", "Crédito IBS solicitado", 130),
            ("CBSValor", "CBS item", 80), ("CBSSolc", "Crédito CBS solicitado", 130)
        };

        protected override clsEditField[] funcGetEditFields() => new[]
        {
            new clsEditField("IBSSolc", "Crédito IBS solicitado", 2),
            new clsEditField("CBSSolc", "Crédito CBS solicitado", 2)
        };

        protected override void funcFillItem(olvEvtCreditAppropriationActivity pRow, clsEvtDocItem pItem)
        {
            pRow.Qnt = clsEvtFormHelper.funcQuantity(pItem.qCom);
            pRow.Unid = pItem.uCom;
            pRow.IBSValor = clsEvtFormHelper.funcAmount(pItem.vIBS);
            // IBSCred and CBSCred are filled with the item amounts but get no column or edit box
            // here.
            pRow.IBSCred = pRow.IBSValor;
            pRow.IBSSolc = pRow.IBSValor;
            pRow.CBSValor = clsEvtFormHelper.funcAmount(pItem.vCBS);
            pRow.CBSCred = pRow.CBSValor;
            pRow.CBSSolc = pRow.CBSValor;
        }

        protected override string funcCheckItem(olvEvtCreditAppropriationActivity pRow, clsEvtDocItem pItem)
        {
            // Each request must be a pt-BR number from 0 up to the item's amount in the XML. The
            // IBS check runs first, so CBS is only checked when IBS passes. For example, vIBS
            // 12.50 with "13,00" typed returns "Crédito IBS solicitado não pode passar de 12,5".
            return clsEvtFormHelper.funcCheckRange("Crédito IBS solicitado", pRow.IBSSolc, 0, pItem.vIBS)
                ?? clsEvtFormHelper.funcCheckRange("Crédito CBS solicitado", pRow.CBSSolc, 0, pItem.vCBS);
        }

        protected override string funcDescribeItem(olvEvtCreditAppropriationActivity pRow, clsEvtDocItem pItem)
        {
            // Gives, for example, "vCredIBS 12,50, vCredCBS 3,00". The base form prefixes "nItem
            // n: " and joins the items with "; ".
            return "vCredIBS " + pRow.IBSSolc + ", vCredCBS " + pRow.CBSSolc;
        }
    }
}
