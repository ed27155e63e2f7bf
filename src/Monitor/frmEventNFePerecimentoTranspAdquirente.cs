/*
 * Sets up the base item form for event 211124 through the same hooks: the grid columns, three
 * editable fields, filling a row from the NF-e item, propagating a quantity edit, validation and
 * the describing text. Every row starts with the whole item marked as lost. Perecimento keeps the
 * NF-e quantity as the fixed denominator for shares.
 */
namespace Monitor
{
    /// <summary>
    /// Event 211124 (Perecimento, perda, roubo ou furto durante o transporte contratado pelo
    /// adquirente): the items of each NF-e lost in the transport the company hired, with the
    /// quantity lost and the IBS and CBS of it; by default the whole item. Changing the quantity
    /// sets the amounts to its share of the item's.
    /// </summary>
    public class frmEventNFePerecimentoTranspAdquirente : frmEventNFeItemBase<olvEvtPerecimentoTranspAdquirente>
    {
        public frmEventNFePerecimentoTranspAdquirente(clsEventData pclsEvtData) : base(pclsEvtData, "211124")
        {
        }

        protected override (string Aspect, string Title, int Width)[] funcGetAmountColumns() => new[]
        {
            ("Qnt", "Qtd. item", 90), ("Unid", "Unid.", 45), ("PerecimentoSolc", "Qtd. perdida", 100),
            ("IBSValor", "IBS item", 70), ("IBSCred", "IBS da qtd.", 75), ("IBSSolc", "IBS solicitado", 90),
            ("CBSValor", "CBS item", 70), ("CBSCred", "CBS da qtd.", 75), ("CBSSolc", "CBS solicitada", 90)
        };

        protected override clsEditField[] funcGetEditFields() => new[]
        {
            new clsEditField("PerecimentoSolc", "Qtd. perdida", 4),
            new clsEditField("IBSSolc", "IBS solicitado", 2),
            new clsEditField("CBSSolc", "CBS solicitada", 2)
        };

        protected override void funcFillItem(olvEvtPerecimentoTranspAdquirente pRow, clsEvtDocItem pItem)
        {
            pRow.Qnt = clsEvtFormHelper.funcQuantity(pItem.qCom);
            pRow.Unid = pItem.uCom;
            // Perecimento is never edited, so shares are always taken of the original NF-e
            // quantity.
            pRow.Perecimento = pRow.Qnt;
            pRow.PerecimentoSolc = pRow.Qnt;
            pRow.IBSValor = clsEvtFormHelper.funcAmount(pItem.vIBS);
            pRow.IBSCred = pRow.IBSValor;
            pRow.IBSSolc = pRow.IBSValor;
            pRow.CBSValor = clsEvtFormHelper.funcAmount(pItem.vCBS);
            pRow.CBSCred = pRow.CBSValor;
            pRow.CBSSolc = pRow.CBSValor;
        }

        protected override void funcOnEdited(olvEvtPerecimentoTranspAdquirente pRow, string pAspect)
        {
            // Amount edits are kept as typed; only a change to the lost quantity resets both
            // taxes.
            if (pAspect != nameof(pRow.PerecimentoSolc)) return;
            pRow.IBSCred = clsEvtFormHelper.funcShare(pRow.IBSValor, pRow.PerecimentoSolc, pRow.Perecimento);
            pRow.CBSCred = clsEvtFormHelper.funcShare(pRow.CBSValor, pRow.PerecimentoSolc, pRow.Perecimento);
            // The requested amounts follow the recomputed shares, overwriting anything typed
            // before the quantity change.
            pRow.IBSSolc = pRow.IBSCred;
            pRow.CBSSolc = pRow.CBSCred;
        }

        protected override string funcCheckItem(olvEvtPerecimentoTranspAdquirente pRow, clsEvtDocItem pItem)
        {
            // The first failing check wins: the lost quantity must lie between 0 and the item's
            // qCom, and each tax between 0 and the item's own amount.
            return clsEvtFormHelper.funcCheckRange("Quantidade perdida", pRow.PerecimentoSolc, 0, pItem.qCom, true)
                ?? clsEvtFormHelper.funcCheckRange("IBS solicitado", pRow.IBSSolc, 0, pItem.vIBS)
                ?? clsEvtFormHelper.funcCheckRange("CBS solicitada", pRow.CBSSolc, 0, pItem.vCBS);
        }

        protected override string funcDescribeItem(olvEvtPerecimentoTranspAdquirente pRow, clsEvtDocItem pItem)
        {
            // Built from the edited quantity, its unit and the requested amounts, giving for
            // example "qPerecimento 2 UN, vIBS 1.50, vCBS 3.00".
            return "qPerecimento " + pRow.PerecimentoSolc + " " + pRow.Unid + ", vIBS " + pRow.IBSSolc + ", vCBS " + pRow.CBSSolc;
        }
    }
}
