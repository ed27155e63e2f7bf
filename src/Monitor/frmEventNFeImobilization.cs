/*
 * Configures the base item form for event 211130 through its overrides: which columns show, which
 * three fields can be edited, how a row is filled from the NF-e item, how edits propagate, how a
 * row is validated and what text describes it. Quantity and amounts start at the full item. The
 * original quantity is kept in Imob as the fixed denominator for later shares.
 */
namespace Monitor
{
    /// <summary>
    /// Event 211130 (Imobilização de Item): the items of each NF-e that join the company's fixed
    /// assets, with the quantity immobilised and the IBS and CBS that go with it; by default the
    /// whole item. Changing the quantity sets the amounts to its share of the item's.
    /// </summary>
    public class frmEventNFeImobilization : frmEventNFeItemBase<olvEvtImbolizacao>
    {
        public frmEventNFeImobilization(clsEventData pclsEvtData) : base(pclsEvtData, "211130")
        {
        }

        protected override (string Aspect, string Title, int Width)[] funcGetAmountColumns() => new[]
        {
            ("Qnt", "Qtd. item", 90), ("Unid", "Unid.", 45), ("ImobSolc", "Qtd. imobilizada", 100),
            ("IBSValor", "IBS item", 70), ("IBSCred", "IBS da qtd.", 75), ("IBSSolc", "IBS solicitado", 90),
            ("CBSValor", "CBS item", 70), ("CBSCred", "CBS da qtd.", 75), ("CBSSolc", "CBS solicitada", 90)
        };

        protected override clsEditField[] funcGetEditFields() => new[]
        {
            new clsEditField("ImobSolc", "Qtd. imobilizada", 4),
            new clsEditField("IBSSolc", "IBS solicitado", 2),
            new clsEditField("CBSSolc", "CBS solicitada", 2)
        };

        protected override void funcFillItem(olvEvtImbolizacao pRow, clsEvtDocItem pItem)
        {
            pRow.Qnt = clsEvtFormHelper.funcQuantity(pItem.qCom);
            pRow.Unid = pItem.uCom;
            // Imob keeps the NF-e quantity, which edits never change, as the base of every share
            // computed in funcOnEdited.
            pRow.Imob = pRow.Qnt;
            pRow.ImobSolc = pRow.Qnt;
            pRow.IBSValor = clsEvtFormHelper.funcAmount(pItem.vIBS);
            pRow.IBSCred = pRow.IBSValor;
            pRow.IBSSolc = pRow.IBSValor;
            pRow.CBSValor = clsEvtFormHelper.funcAmount(pItem.vCBS);
            pRow.CBSCred = pRow.CBSValor;
            pRow.CBSSolc = pRow.CBSValor;
        }

        protected override void funcOnEdited(olvEvtImbolizacao pRow, string pAspect)
        {
            // Only a quantity edit recomputes anything. Editing IBSSolc or CBSSolc directly
            // changes nothing else.
            if (pAspect != nameof(pRow.ImobSolc)) return;
            pRow.IBSCred = clsEvtFormHelper.funcShare(pRow.IBSValor, pRow.ImobSolc, pRow.Imob);
            pRow.CBSCred = clsEvtFormHelper.funcShare(pRow.CBSValor, pRow.ImobSolc, pRow.Imob);
            // A later quantity edit overwrites any amount typed by hand, so the amounts should be
            // adjusted after the quantity.
            pRow.IBSSolc = pRow.IBSCred;
            pRow.CBSSolc = pRow.CBSCred;
        }

        protected override string funcCheckItem(olvEvtImbolizacao pRow, clsEvtDocItem pItem)
        {
            // Checks stop at the first error: quantity, then IBS, then CBS, each against the NF-e
            // item's own figures rather than the row's.
            return clsEvtFormHelper.funcCheckRange("Quantidade imobilizada", pRow.ImobSolc, 0, pItem.qCom, true)
                ?? clsEvtFormHelper.funcCheckRange("IBS solicitado", pRow.IBSSolc, 0, pItem.vIBS)
                ?? clsEvtFormHelper.funcCheckRange("CBS solicitada", pRow.CBSSolc, 0, pItem.vCBS);
        }

        protected override string funcDescribeItem(olvEvtImbolizacao pRow, clsEvtDocItem pItem)
        {
            // Uses the edited values, so it describes what was asked for, not the item's totals.
            return "qImobilizado " + pRow.ImobSolc + " " + pRow.Unid + ", vIBS " + pRow.IBSSolc + ", vCBS " + pRow.CBSSolc;
        }
    }
}
