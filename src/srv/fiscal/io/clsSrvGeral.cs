using System;
using System.Collections.Generic;
using System.Globalization;

using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>Companies as the services look them up.</summary>
    public static class clsSrvGeral
    {
        /// <summary>The company of that CNPJ (from the buffered list with pBuffer), or null.</summary>
        public static async Task<FilialView> funcGetFilialAsync(string pCNPJ, bool pBuffer = true)
        {
            return (await new clsDataFilial().funcGetListAsync(pBuffer)).FirstOrDefault(r => clsFunction.IsEqual(r.CNPJ, pCNPJ));
        }

        /// <summary>A choice of the scan interval: its text and its Configuration.DocScanType code.</summary>
        public class clsTimeItem
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// The scan intervals offered (Configuration.DocScanType), in the order shown. "Busca
        /// desativada" (SCAN_DISAB) comes only with pWithManual and without a fiscal server, which
        /// must scan for every workstation.
        /// </summary>
        public static List<clsTimeItem> funcGetTimeList(bool pHasFiscalServer, bool pWithManual)
        {
            List<clsTimeItem> varList = new List<clsTimeItem>
            {
                new clsTimeItem { Value = "EACH_1HOUR", Name = "A cada 1 hora" },
                new clsTimeItem { Value = "EACH_2HOUR", Name = "A cada 2 horas" },
                new clsTimeItem { Value = "EACH_3HOUR", Name = "A cada 3 horas" },
                new clsTimeItem { Value = "EACH_6HOUR", Name = "A cada 6 horas" }
            };
            if (pWithManual && !pHasFiscalServer)
            {
                varList.Add(new clsTimeItem { Value = "SCAN_DISAB", Name = "Busca desativada" });
            }
            return varList;
        }

        /// <summary>
        /// The hours between two automatic scans of a DocScanType: 1, 2, 3 or 6; an empty or
        /// unknown code is the default of one hour.
        /// </summary>
        private static int funcGetScanHours(string pDocScanType)
        {
            switch (clsFunction.funcGetValue(pDocScanType).ToUpper())
            {
                case "EACH_2HOUR": return 2;
                case "EACH_3HOUR": return 3;
                case "EACH_6HOUR": return 6;
                default: return 1;
            }
        }

        /// <summary>
        /// A stored date: the ISO form with its offset (Configuration.LastDocScan) or the local
        /// form the scans keep on the company; null when empty or not a date.
        /// </summary>
        private static DateTime? funcGetScanDate(string pValue)
        {
            if (clsFunction.IsEmpty(pValue)) return null;
            if (DateTime.TryParse(pValue, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out DateTime varDate)
                || DateTime.TryParse(pValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out varDate))
            {
                return varDate;
            }
            return null;
        }

        /// <summary>
        /// The timer's rule: with the automatic scan on, it is time when the interval of
        /// DocScanType has passed since LastDocScan (or there was no scan yet). SCAN_DISAB: never.
        /// </summary>
        public static bool funcIsTimeToScan(Configuration pConfig)
        {
            if (pConfig == null || clsFunction.IsEqual(pConfig.DocScanType, "SCAN_DISAB")) return false;
            DateTime? varLast = funcGetScanDate(pConfig.LastDocScan);
            return varLast == null || DateTime.Now >= varLast.Value.AddHours(funcGetScanHours(pConfig.DocScanType));
        }

        /// <summary>
        /// The last scan kept on the company for a scan key (document type plus IN or OUT, as
        /// the main form builds it; the NFS-e's model 95 or its name).
        /// </summary>
        private static string funcGetLastScan(Filial pFilial, string pScanKey)
        {
            switch (clsFunction.funcGetValue(pScanKey).ToUpper())
            {
                case "NFEIN": return pFilial.LastScanNFe;
                case "NFEOUT": return pFilial.LastScanNFeOut;
                case "NFCEOUT": return pFilial.LastScanNFCeOut;
                case "CTEIN": return pFilial.LastScanCTe;
                case "CTEOUT": return pFilial.LastScanCTeOut;
                case "MDFEIN": return pFilial.LastScanMDFe;
                case "NFSEIN": case "95IN": return pFilial.LastScanNFSe;
                case "CFEOUT": case "59OUT": return pFilial.LastScanCFeOut;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The fault (SEFAZ status 656, "Consumo Indevido") kept on the company for a document
        /// type: ScanNFeFault for NF-e, NFC-e and CT-e (as the NSU reset pairs them),
        /// ScanMDFeFault and ScanNFSeFault.
        /// </summary>
        private static string funcGetScanFault(Filial pFilial, string pDocType)
        {
            string varType = clsFunction.funcGetValue(pDocType).ToUpper();
            if (varType.StartsWith("MDFE")) return pFilial.ScanMDFeFault;
            if (varType.StartsWith("NFSE") || varType.StartsWith("95")) return pFilial.ScanNFSeFault;
            return pFilial.ScanNFeFault;
        }

        /// <summary>
        /// The hour the SEFAZ asks to wait after a 656 refusal; null when the company has no
        /// fault of that type still inside it.
        /// </summary>
        private static DateTime? funcGetFaultEnd(Filial pFilial, string pDocType)
        {
            DateTime? varFault = funcGetScanDate(funcGetScanFault(pFilial, pDocType));
            if (varFault == null || DateTime.Now >= varFault.Value.AddHours(1)) return null;
            return varFault.Value.AddHours(1);
        }

        /// <summary>
        /// The rule per company and scan key (e.g. "NFeIN", "CTeOUT"): not while a 656 refusal of
        /// that type is less than one hour old; otherwise when the interval of DocScanType has
        /// passed since the last scan of that key kept on the company (SCAN_DISAB, the user's own
        /// scans: one hour), or it has none.
        /// </summary>
        public static bool funcIsTimeToScan(Configuration pConfig, Filial pFilial, string pScanKey)
        {
            if (pFilial == null) return false;
            if (funcGetFaultEnd(pFilial, pScanKey) != null) return false;
            DateTime? varLast = funcGetScanDate(funcGetLastScan(pFilial, pScanKey));
            return varLast == null || DateTime.Now >= varLast.Value.AddHours(funcGetScanHours(pConfig?.DocScanType));
        }

        /// <summary>Whether the CNPJ is the placeholder company (clsDataGeral.funcGetFilialDummnyIdnt).</summary>
        public static bool funcIsDummnyFilial(string pCNPJ)
        {
            return clsFunction.IsEqual(pCNPJ, clsDataGeral.funcGetFilialDummnyIdnt());
        }

        public static bool funcIsDummnyFilial(Filial pFilial)
        {
            return pFilial != null && funcIsDummnyFilial(pFilial.CNPJ);
        }

        /// <summary>
        /// Whether the company may be scanned now (ActionDone): not while the SEFAZ's refusal for
        /// "Consumo Indevido" (656) of a type, or of the type given, is less than one hour old
        /// (read from the stored company); then a warning tells until when.
        /// </summary>
        public static async Task<clsReturn> funcIsOnIntervalToScanAsync(Filial pFilial, string pDocType)
        {
            clsReturn varclsReturn = new clsReturn();
            if (pFilial == null) return varclsReturn;
            Filial varFilial = (Filial)await new clsDataFilial().funcGetItemByKeyAsync(pFilial.CNPJ, false) ?? pFilial;
            string[] varTypeList = clsFunction.IsEmpty(pDocType) ? new[] { "NFe", "MDFe", "NFSe" } : new[] { pDocType };
            foreach (string varType in varTypeList)
            {
                DateTime? varEnd = funcGetFaultEnd(varFilial, varType);
                if (varEnd != null)
                {
                    varclsReturn.AddMessage(new clsMessage("W", "656", string.Format(
                        "A SEFAZ recusou a busca da empresa {0} por consumo indevido. Nova busca a partir de {1:HH:mm}.",
                        varFilial.Nome, varEnd.Value)));
                    return varclsReturn;
                }
            }
            varclsReturn.ActionDone = true;
            return varclsReturn;
        }

        /// <summary>
        /// Brings the vendor's web data kept here: its alerts for this contact, the banner named
        /// (pBannerId, none when empty) and, with pWithMeasure, sends the installation's measures.
        /// Each part's messages go into the result; one failing does not stop the others.
        /// </summary>
        public static async Task<clsReturn> funcSyncWebDataAsync(string pBannerId = "", bool pWithMeasure = true)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                varclsReturn.AddRange((await Task.Run(() => new clsAlertService().funcSync())).Messages);
                if (!clsFunction.IsEmpty(pBannerId))
                {
                    varclsReturn.AddRange((await new clsMktBannerSyncService().funcSyncByIdAsync(pBannerId)).Messages);
                }
                if (pWithMeasure)
                {
                    varclsReturn.AddRange((await new clsMeasureService().funcSyncAsync()).Messages);
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// The vendor API's date (clsFiscalApi.funcGetServerDateAsync), kept for the program in the
        /// parameter SERVER_DATE as this machine's local time. A failure is a message of the result
        /// and keeps the date kept before.
        /// </summary>
        public static async Task<clsReturn> funcSyncServerDateAsync()
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                DateTimeOffset? varDate = await clsFiscalApi.funcGetServerDateAsync();
                if (varDate == null)
                {
                    varclsReturn.AddMessage(new clsMessage("W", "9999", "A Api não informou a sua data."));
                    return varclsReturn;
                }
                await new clsDataParameter().funcSetAsync("SERVER_DATE", varDate.Value.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// Whether a timed banner (e.g. "NPS-SURVEY") is to be shown now: at most once every
        /// pDays days. A yes keeps today as its last showing (parameter "BANNER-TIMER-" + id).
        /// </summary>
        public static async Task<bool> funcIsToShowBannerTimerAsync(string pBannerIdent, int pDays)
        {
            clsDataParameter varclsDataParameter = new clsDataParameter();
            string varCode = "BANNER-TIMER-" + clsFunction.funcGetValue(pBannerIdent);
            DateTime? varLast = funcGetScanDate(await varclsDataParameter.funcGetAsync(varCode, true));
            if (varLast != null && DateTime.Now < varLast.Value.AddDays(pDays))
            {
                return false;
            }
            await varclsDataParameter.funcSetAsync(varCode, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            return true;
        }

        /// <summary>
        /// The certificate of a certificate file kept in the database (its content opened with its
        /// password, kept encrypted): type, holder and validity, as the store certificates are read.
        /// </summary>
        public static Task<Certificate> funcGetCertificateAsync(CertContent pCertContent)
        {
            return Task.Run(() =>
            {
                var varX509 = new X509Certificate2(pCertContent.Content.ToArray(), new clsSecurity().funcDecryptSymetric(pCertContent.Password, false), X509KeyStorageFlags.Exportable);
                var varData = new clsBaseAssinatura();
                varData.funcGetData(varX509);
                return new Certificate
                {
                    CertificadoInfo = varX509, Tipo = varData.funcGetTipo(varX509), CPF = varData.ECPF, CNPJ = varData.ECNPJ,
                    Titular = varData.Titular, Email = varData.Email, Cidade = varData.Cidade, CodUf = varData.CodUf, CodPais = varData.CodPais,
                    SerialNumber = varX509.SerialNumber, Expirado = varX509.NotAfter < DateTime.Now || varX509.NotBefore > DateTime.Now, PrivateKeyLoaded = varX509.HasPrivateKey
                };
            });
        }
    }
}
