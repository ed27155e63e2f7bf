
/*
 * Answers the NSU query for NFC-e by giving its Filial and NSU to a new clsNFeConsNSU and
 * returning that result, so NFC-e builds no request of its own.
 */
namespace Monitor
{
    public class clsNFCeConsNSU : clsAbsWebService, intNSUScan
    {
        #region "Propriedades"

        /// <summary>
        /// Kept only to be passed on to clsNFeConsNSU.
        /// </summary>
        private string _NSUNumber
        {
            get;
            set;
        }

        #endregion

        #region "Construtores"
        public clsNFCeConsNSU(Filial pFilial, string pNSUNumber)
        {
            _Filial = pFilial;
            _NSUNumber = pNSUNumber;
        }

        /// <summary>The NF-e distribution numbers NFC-e documents in the same NSU sequence.</summary>
        public System.Threading.Tasks.Task<clsReturn> funcExecuteAsync() => new clsNFeConsNSU(_Filial, _NSUNumber).funcExecuteAsync();
        #endregion

    }
}
