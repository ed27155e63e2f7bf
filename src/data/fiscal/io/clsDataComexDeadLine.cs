using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using data.fiscal.io.Models.Comex;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>
    /// The deadlines of the foreign-trade controls, read once into a buffer that every instance
    /// shares until it is reset.
    /// </summary>
    public class clsDataComexDeadLine : clsAbsDataAccess
    {
        private static List<ComexDeadLine> _BufferList;

        public Task funcResetBufferAsync()
        {
            _BufferList = null;
            return Task.CompletedTask;
        }

        public async Task funcLoadBufferListAsync()
        {
            if (_BufferList == null) { _BufferList = await funcGetByFilter<ComexDeadLine>(); }
        }

        /// <summary>
        /// The deadline of the control for the document: the one of the issuer's state (its cUF
        /// code read as the state's sigla in pStateList), else the one for every state; an empty
        /// deadline when neither is kept.
        /// </summary>
        public async Task<ComexDeadLine> funcGetAsync(Document pDocument, string pDlType, List<Estado> pStateList)
        {
            await funcLoadBufferListAsync();
            string varUF = pStateList?.FirstOrDefault(r => clsFunction.IsEqual(r.Code, pDocument.cUF))?.Sigla;
            return _BufferList.FirstOrDefault(r => clsFunction.IsEqual(r.DlType, pDlType) && !clsFunction.IsEmpty(varUF) && clsFunction.IsEqual(r.UF, varUF))
                ?? _BufferList.FirstOrDefault(r => clsFunction.IsEqual(r.DlType, pDlType) && clsFunction.IsEmpty(r.UF))
                ?? new ComexDeadLine { DlType = pDlType, UF = varUF };
        }
    }
}
