using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// The certificate files kept in the CertContent table, their content in the binary store
    /// under "certcontent-" and the serial number.
    /// </summary>
    public class clsDataCertContent : clsAbsDataAccess
    {
        private static string funcGetBinaryName(string pSerial) => "certcontent-" + pSerial;

        /// <summary>
        /// The certificate of that serial number with its content, or null when none is kept.
        /// </summary>
        public async Task<CertContent> funcGetItemByKeyAsync(string pSerial)
        {
            if (clsFunction.IsEmpty(pSerial))
            {
                return null;
            }
            CertContent varItem = (await funcGetByFilter<CertContent>("Serial = @pSerial", pParam: new { pSerial })).FirstOrDefault();
            if (varItem != null)
            {
                varItem.Content = await funcGetBinary(funcGetBinaryName(varItem.Serial));
            }
            return varItem;
        }

        /// <summary>
        /// Every certificate kept, with its content.
        /// </summary>
        public async Task<List<CertContent>> funcGetListAsync()
        {
            List<CertContent> varList = await funcGetByFilter<CertContent>(pOrder: "Serial");
            foreach (CertContent varItem in varList)
            {
                varItem.Content = await funcGetBinary(funcGetBinaryName(varItem.Serial));
            }
            return varList;
        }

        /// <summary>
        /// Keeps the certificate (its holder from pCertificate, when given) in place of the one of
        /// the same serial number.
        /// </summary>
        public async Task<int> funcInsertAsync(CertContent pObject, Certificate pCertificate)
        {
            if (pCertificate != null)
            {
                pObject.CNPJ = pCertificate.CNPJ;
                pObject.CPF = pCertificate.CPF;
                pObject.Titular = pCertificate.Titular;
            }
            await Task.Run(() => funcDeleteByObject(typeof(CertContent), pObject));
            await _clsDataBase.funcExecuteAsync("DELETE FROM DocBinary WHERE DocName = @DocName", new { DocName = funcGetBinaryName(pObject.Serial).ToLower() });
            await funcPutBinary(funcGetBinaryName(pObject.Serial), pObject.Content ?? new MemoryStream());
            return await Task.Run(() => funcInsertByObject(typeof(CertContent), pObject));
        }
    }
}
