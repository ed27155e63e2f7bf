/*
 * Builds the fuel item rows for event 211140, where the user edits the quantity asked for and the
 * IBS and CBS asked for on each item. At load, funcFillItem sets every value to the whole item.
 * After each valid edit box change, the base form calls funcOnEdited. When only the quantity
 * changes, the amounts are recomputed as that quantity's share of the item's amounts. When
 * Confirmar is pressed, funcCheckItem validates each checked item and funcDescribeItem writes it
 * into xObs.
 */
namespace Monitor
{
    /// <summary>
    /// Event 211140 (Solicitação de Apropriação de Crédito de Combustível): the fuel items of each
    /// NF-e whose credit the company asks for, with the quantity and the IBS and CBS of it (the
    /// single-phase amounts when the item has them); by default the whole item. Changing the
    /// quantity sets the amounts to its share of the item's.
    /// </summary>
    public class frmEventNFeFuelCreditAppropriation : frmEventNFeItemBase<olvEvtFuelCreditAppropriation>
    {
        public frmEventNFeFuelCreditAppropriation(clsEventData pclsEvtData) : base(pclsEvtData, "211140")
        {
        }

        protected override (string Aspect, string Title, int Width)[] funcGetAmountColumns() => new[]
        {
            ("Qnt", "Qtd. item", 90), ("Unid", "Unid.", 45), ("FuelCreditSolc", "Qtd. solicitada", 100),
            ("IBSValor", "IBS item", 70), ("IBSCred", "IBS da qtd.", 75), ("IBSSolc", "IBS solicitado", 90),
            ("CBSValor", "CBS item", 70), ("CBSCred", "CBS da qtd.", 75), ("CBSSolc", "CBS solicitada", 90)
        };

        protected override clsEditField[] funcGetEditFields() => new[]
        {
            new clsEditField("FuelCreditSolc", "Qtd. solicitada", 4),
            new clsEditField("IBSSolc", "IBS solicitado", 2),
            new clsEditField("CBSSolc", "CBS solicitada", 2)
        };

        protected override void funcFillItem(olvEvtFuelCreditAppropriation pRow, clsEvtDocItem pItem)
        {
            pRow.Qnt = clsEvtFormHelper.funcQuantity(pItem.qCom);
            pRow.Unid = pItem.uCom;
            // FuelCredit keeps the item's whole quantity as the divisor for funcShare.
            // FuelCreditSolc is the part the user edits.
            pRow.FuelCredit = pRow.Qnt;
            pRow.FuelCreditSolc = pRow.Qnt;
            pRow.IBSValor = clsEvtFormHelper.funcAmount(pItem.vIBS);
            pRow.IBSCred = pRow.IBSValor;
            pRow.IBSSolc = pRow.IBSValor;
            pRow.CBSValor = clsEvtFormHelper.funcAmount(pItem.vCBS);
            pRow.CBSCred = pRow.CBSValor;
            pRow.CBSSolc = pRow.CBSValor;
        }

        protected override void funcOnEdited(olvEvtFuelCreditAppropriation pRow, string pAspect)
        {
            // Typing IBSSolc or CBSSolc directly keeps that value only until the quantity is
            // edited again, which overwrites it.
            if (pAspect != nameof(pRow.FuelCreditSolc)) return;
            // For example, an IBS item of "100,00" with "2,5000" asked of "10,0000" gives 100 ×
            // 2.5 / 10 = "25,00", rounded to two decimals away from zero. A whole quantity of zero
            // gives "0,00".
            pRow.IBSCred = clsEvtFormHelper.funcShare(pRow.IBSValor, pRow.FuelCreditSolc, pRow.FuelCredit);
            pRow.CBSCred = clsEvtFormHelper.funcShare(pRow.CBSValor, pRow.FuelCreditSolc, pRow.FuelCredit);
            pRow.IBSSolc = pRow.IBSCred;
            pRow.CBSSolc = pRow.CBSCred;
        }

        protected override string funcCheckItem(olvEvtFuelCreditAppropriation pRow, clsEvtDocItem pItem)
        {
            // The quantity must be above zero (the bound is exclusive) and no more than qCom. Each
            // amount must be from 0 up to the item's vIBS or vCBS, which are the single-phase
            // totals for fuel items that have them. Only the first failing message is returned.
            return clsEvtFormHelper.funcCheckRange("Quantidade solicitada", pRow.FuelCreditSolc, 0, pItem.qCom, true)
                ?? clsEvtFormHelper.funcCheckRange("IBS solicitado", pRow.IBSSolc, 0, pItem.vIBS)
                ?? clsEvtFormHelper.funcCheckRange("CBS solicitada", pRow.CBSSolc, 0, pItem.vCBS);
        }

        protected override string funcDescribeItem(olvEvtFuelCreditAppropriation pRow, clsEvtDocItem pItem)
        {
            // Gives, for example, "qComb 2,5000 L, vIBS 25,00, vCBS 10,00".
            return "qComb " + pRow.FuelCreditSolc + " " + pRow.Unid + ", vIBS " + pRow.IBSSolc + ", vCBS " + pRow.CBSSolc;
        }
    }
}
