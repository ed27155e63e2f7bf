/*
 * Sets up the base item form for event 211110. Its columns show the presumed-credit base and the
 * credit code, with the NF-e rates and amounts beside the requested ones; the code, both rates and
 * both amounts are editable. Rows start with the NF-e's own values copied into both the Aprop and
 * the Solic fields. A rate edit recomputes its own amount from the base, and validation requires a
 * code, rates and amounts in range, and some credit asked for.
 */
using System;

namespace Monitor
{
    /// <summary>
    /// Event 211110 (Solicitação de Apropriação de crédito presumido): the items of each NF-e on
    /// which the company asks for presumed IBS and CBS credit, with the credit code, the base, and
    /// the rate and amount asked for each tax; by default what the NF-e gives (gCredPresOper).
    /// Changing a rate sets its amount to base x rate.
    /// </summary>
    public class frmEventNFeSolicApropCredPresumido : frmEventNFeItemBase<olvEvtSolicApropCredPresumido>
    {
        public frmEventNFeSolicApropCredPresumido(clsEventData pclsEvtData) : base(pclsEvtData, "211110")
        {
        }

        protected override (string Aspect, string Title, int Width)[] funcGetAmountColumns() => new[]
        {
            ("vBCCredPres", "Base crédito", 90), ("cCredPres", "cCredPres", 65),
            ("IBSpCredPres", "% IBS NF-e", 70), ("IBSvCredPres", "IBS NF-e", 70),
            ("IBSpCredPresSolic", "% IBS solic.", 75), ("IBSvCredPresSolic", "IBS solic.", 75),
            ("CBSpCredPres", "% CBS NF-e", 70), ("CBSvCredPres", "CBS NF-e", 70),
            ("CBSpCredPresSolic", "% CBS solic.", 75), ("CBSvCredPresSolic", "CBS solic.", 75)
        };

        /// <summary>
        /// Only the Solic fields and the code are editable; the NF-e values and the base stay as
        /// filled.
        /// </summary>
        protected override clsEditField[] funcGetEditFields() => new[]
        {
            new clsEditField("cCredPres", "cCredPres", -1),
            new clsEditField("IBSpCredPresSolic", "% IBS", 4),
            new clsEditField("IBSvCredPresSolic", "IBS", 2),
            new clsEditField("CBSpCredPresSolic", "% CBS", 4),
            new clsEditField("CBSvCredPresSolic", "CBS", 2)
        };

        protected override void funcFillItem(olvEvtSolicApropCredPresumido pRow, clsEvtDocItem pItem)
        {
            // The base: the presumed credit's own, else the IBS/CBS base, else the item's value
            decimal varBase = pItem.vBCCredPres > 0 ? pItem.vBCCredPres : pItem.vBC > 0 ? pItem.vBC : pItem.vProd;
            // For example, vBCCredPres 0 and vBC 0 with a vProd of 200.00 give a base of 200.00,
            // which is shown and later used for every amount check.
            pRow.vBCCredPres = clsEvtFormHelper.funcAmount(varBase);
            pRow.cCredPres = pItem.cCredPres;
            pRow.IBSpCredPres = clsEvtFormHelper.funcQuantity(pItem.IBSpCredPres);
            pRow.IBSvCredPres = clsEvtFormHelper.funcAmount(pItem.IBSvCredPres);
            pRow.CBSpCredPres = clsEvtFormHelper.funcQuantity(pItem.CBSpCredPres);
            pRow.CBSvCredPres = clsEvtFormHelper.funcAmount(pItem.CBSvCredPres);
            pRow.IBSpCredPresAprop = pRow.IBSpCredPres;
            pRow.IBSvCredPresAprop = pRow.IBSvCredPres;
            pRow.CBSpCredPresAprop = pRow.CBSpCredPres;
            pRow.CBSvCredPresAprop = pRow.CBSvCredPres;
            pRow.IBSpCredPresSolic = pRow.IBSpCredPres;
            pRow.IBSvCredPresSolic = pRow.IBSvCredPres;
            pRow.CBSpCredPresSolic = pRow.CBSpCredPres;
            pRow.CBSvCredPresSolic = pRow.CBSvCredPres;
        }

        protected override void funcOnEdited(olvEvtSolicApropCredPresumido pRow, string pAspect)
        {
            // The base is parsed back from the row's text, the same value the checks in
            // funcCheckItem use.
            decimal varBase = clsEvtFormHelper.funcValue(pRow.vBCCredPres);
            // Only rate edits recompute. An amount or code edit falls through both branches and is
            // kept as typed.
            if (pAspect == nameof(pRow.IBSpCredPresSolic))
            {
                // Amount = base x rate / 100, rounded to 2 places with halves away from zero: a
                // base of 333.00 at 1.5% gives 4.995, stored as 5.00.
                pRow.IBSvCredPresSolic = clsEvtFormHelper.funcAmount(Math.Round(varBase * clsEvtFormHelper.funcValue(pRow.IBSpCredPresSolic) / 100, 2, MidpointRounding.AwayFromZero));
            }
            else if (pAspect == nameof(pRow.CBSpCredPresSolic))
            {
                pRow.CBSvCredPresSolic = clsEvtFormHelper.funcAmount(Math.Round(varBase * clsEvtFormHelper.funcValue(pRow.CBSpCredPresSolic) / 100, 2, MidpointRounding.AwayFromZero));
            }
        }

        protected override string funcCheckItem(olvEvtSolicApropCredPresumido pRow, clsEvtDocItem pItem)
        {
            // Blank or whitespace codes are refused before any number is checked.
            if (string.IsNullOrWhiteSpace(pRow.cCredPres))
            {
                return "informe o código do crédito presumido (cCredPres)";
            }
            decimal varBase = clsEvtFormHelper.funcValue(pRow.vBCCredPres);
            // Rates must lie within 0 to 100 and each amount within 0 to the base; the first
            // failure is returned.
            string varError = clsEvtFormHelper.funcCheckRange("% IBS", pRow.IBSpCredPresSolic, 0, 100)
                ?? clsEvtFormHelper.funcCheckRange("IBS solicitado", pRow.IBSvCredPresSolic, 0, varBase)
                ?? clsEvtFormHelper.funcCheckRange("% CBS", pRow.CBSpCredPresSolic, 0, 100)
                ?? clsEvtFormHelper.funcCheckRange("CBS solicitada", pRow.CBSvCredPresSolic, 0, varBase);
            // The ranges allow zero for both taxes, so this rejects a row asking for no credit at
            // all, such as IBS 0.00 with CBS 0.00.
            if (varError == null && clsEvtFormHelper.funcValue(pRow.IBSvCredPresSolic) + clsEvtFormHelper.funcValue(pRow.CBSvCredPresSolic) == 0)
            {
                varError = "informe o crédito solicitado de IBS ou de CBS";
            }
            return varError;
        }

        protected override string funcDescribeItem(olvEvtSolicApropCredPresumido pRow, clsEvtDocItem pItem)
        {
            // Lists the code, the base and, for each tax, the requested rate and amount, all taken
            // from the edited row.
            return "cCredPres " + pRow.cCredPres + ", vBC " + pRow.vBCCredPres
                + ", IBS pCredPres " + pRow.IBSpCredPresSolic + " vCredPres " + pRow.IBSvCredPresSolic
                + ", CBS pCredPres " + pRow.CBSpCredPresSolic + " vCredPres " + pRow.CBSvCredPresSolic;
        }
    }
}
