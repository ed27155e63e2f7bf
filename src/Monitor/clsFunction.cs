using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Monitor
{
    /// <summary>
    /// Reads and writes string values under a per-user profile key in HKEY_CURRENT_USER; reads fall
    /// back to older key locations, writes go only to the current one.
    /// </summary>
    public static class clsFunction
    {
        /// <summary>Indexes of the feature images in the main form's image library.</summary>
        public const int icon_default = 0;
        public const int icon_free = 1;
        public const int icon_payed = 2;
        public const int icon_locked = 3;
        public const int icon_locker = 3;
        public const int icon_selected = 4;
        public static string funcFixFilePath(string FilePath)
        {
            // Each Replace is one left-to-right pass, so three backslashes become two and four
            // become two; the second pass reduces those to one. The last one gives the separator of
            // the system the program runs on. A null path throws here.
            return FilePath.Replace(@"\\", @"\").Replace(@"\\", @"\").Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }
        public static string funcGetRegisterValue(string pParameter)
        {
            try
            {
                RegistryKey lobjHKCurrentUser = null;
                // Order matters: the first path whose key holds the value wins, so the current key
                // is preferred and the older ones are used only when it lacks the value.
                List<string> larrRegisterPath = funcGetRegisterPathList();
                foreach (string lstrRegisterPath in larrRegisterPath)
                {
                    // Opened read-only, and the key is not closed afterwards.
                    RegistryKey lobjKey = Registry.CurrentUser.OpenSubKey(lstrRegisterPath);
                    if (lobjKey != null)
                    {
                        lobjHKCurrentUser = lobjKey;
                        if (lobjKey.GetValue(pParameter) != null)
                        {
                            break;
                        }
                    }
                }
                if (lobjHKCurrentUser == null)
                {
                    return string.Empty;
                }
                // Returns null when the key exists but lacks the value; a non-string value makes
                // the cast throw, which ends up as an empty string.
                return (String)lobjHKCurrentUser.GetValue(pParameter);
            }
            catch
            {
                return string.Empty;
            }
        }
        public static bool funcSetRegisterValue(string pParameter,
                                                string pValue)
        {
            try
            {
                string lstrRegisterPath = funcGetRegisterPath();
                // Opened writable because SetValue on a read-only handle throws; CreateSubKey
                // covers a missing key, including its missing parent keys.
                RegistryKey lobjHKCurrentUser = Registry.CurrentUser.OpenSubKey(lstrRegisterPath, true);
                if (lobjHKCurrentUser == null)
                {
                    lobjHKCurrentUser = Registry.CurrentUser.CreateSubKey(lstrRegisterPath);
                }
                lobjHKCurrentUser.SetValue(pParameter,
                                           pValue);
                // Any failure, such as denied access, surfaces only as false.
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Writes under the same path, in the machine's keys when pLocalMachine is set and in the
        /// user's otherwise.
        /// </summary>
        public static bool funcSetRegisterValue(string pParameter, string pValue, bool pLocalMachine)
        {
            if (!pLocalMachine)
            {
                return funcSetRegisterValue(pParameter, pValue);
            }
            try
            {
                Registry.LocalMachine.CreateSubKey(funcGetRegisterPath()).SetValue(pParameter, pValue);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The support profile: set in this user's registry profile as "X".
        /// </summary>
        public static bool IsAdmin
        {
            get { return funcGetRegisterValue("IsAdmin") == "X"; }
        }
        /// <summary>
        /// A storage manager may release storage whatever the plan holds. The right is the
        /// vendor's to grant and none of its services in reach grants it, so nobody holds it here
        /// and the release stays with the plan (no local setting stands in for it).
        /// </summary>
        public static bool IsStorageManager
        {
            get { return false; }
        }
        /// <summary>
        /// Flags are stored as "X" (or "true", "1", "S", "SIM"); anything else, empty included, is
        /// false.
        /// </summary>
        public static bool funcConvStrToBool(string pValue)
        {
            switch ((pValue ?? string.Empty).Trim().ToUpper())
            {
                case "X":
                case "TRUE":
                case "1":
                case "S":
                case "SIM":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// The value, or pDefault when it is null or empty.
        /// </summary>
        public static string funcGetValue(string pValue, string pDefault = "")
        {
            return string.IsNullOrEmpty(pValue) ? pDefault : pValue;
        }
        /// <summary>
        /// True when the text is null, empty or only blanks.
        /// </summary>
        public static bool IsEmpty(string pValue)
        {
            return string.IsNullOrWhiteSpace(pValue);
        }
        /// <summary>
        /// The number in the text, or 0 when it is empty or not a whole number.
        /// </summary>
        public static int funcConvStrToInt(string pValue)
        {
            return int.TryParse((pValue ?? string.Empty).Trim(), out int varValue) ? varValue : 0;
        }
        /// <summary>
        /// A flag as it is stored: "X" for true, empty for false.
        /// </summary>
        public static string funcConvBoolToStr(bool pValue)
        {
            return pValue ? "X" : string.Empty;
        }
        /// <summary>
        /// The date and time in the text (as written with "yyyy-MM-ddTHH:mm:sszzz"), or
        /// DateTime.MinValue when it is empty or no date.
        /// </summary>
        public static DateTime funcGetDateTime(string pValue)
        {
            return DateTime.TryParse(pValue, out DateTime varValue) ? varValue : DateTime.MinValue;
        }
        /// <summary>
        /// The number in the text, or 0 when it is empty or not a whole number.
        /// </summary>
        public static long funcConvStrToLong(string pValue)
        {
            return long.TryParse((pValue ?? string.Empty).Trim(), out long varValue) ? varValue : 0;
        }
        /// <summary>
        /// Whether two texts are the same, an empty text being the same as none.
        /// </summary>
        public static bool IsEqual(string pValue1, string pValue2, bool ignoreCase = false)
        {
            return string.Equals(funcGetValue(pValue1), funcGetValue(pValue2), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
        /// <summary>
        /// Whether the text is the same as either of two others.
        /// </summary>
        public static bool IsEqual(string pValue, string pValue1, string pValue2, bool ignoreCase = false)
        {
            return IsEqual(pValue, pValue1, ignoreCase) || IsEqual(pValue, pValue2, ignoreCase);
        }
        /// <summary>
        /// Whether the text is the same as any of three others.
        /// </summary>
        public static bool IsEqual(string pValue, string pValue1, string pValue2, string pValue3, bool ignoreCase = false)
        {
            return IsEqual(pValue, pValue1, pValue2, ignoreCase) || IsEqual(pValue, pValue3, ignoreCase);
        }
        /// <summary>
        /// Whether two texts hold the same whole number, e.g. "1" and "001".
        /// </summary>
        public static bool IsEqualInt(string pValue1, string pValue2)
        {
            return funcConvStrToLong(pValue1) == funcConvStrToLong(pValue2);
        }
        /// <summary>
        /// The number in the text, with a decimal point (XML, "1234.5") or a decimal comma (the
        /// program's values, "1.234,5" or "1234,5"); 0 when it is empty or no number.
        /// </summary>
        public static decimal funcConvStrToDec(string pValue)
        {
            string varValue = (pValue ?? string.Empty).Trim();
            if (varValue.Contains(","))
            {
                varValue = varValue.Replace(".", "").Replace(",", ".");
            }
            return decimal.TryParse(varValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal varNumber) ? varNumber : 0;
        }
        /// <summary>
        /// The date in the text as the program keeps it ("yyyy.MM.dd"), as the portals and XML
        /// write it ("yyyy-MM-dd", with or without the time) or as shown ("dd/MM/yyyy");
        /// DateTime.MinValue when it is empty or no date. pDateOnly drops the time of day.
        /// </summary>
        public static DateTime funcGetDate(string pValue, bool pDateOnly = false)
        {
            string varValue = (pValue ?? string.Empty).Trim();
            DateTime varDate;
            if (!DateTime.TryParseExact(varValue, new[] { "yyyy.MM.dd", "yyyy-MM-dd", "dd/MM/yyyy" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out varDate)
                && !DateTime.TryParse(varValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out varDate))
            {
                return DateTime.MinValue;
            }
            return pDateOnly ? varDate.Date : varDate;
        }
        /// <summary>
        /// A date as funcGetDate reads it, as the process control keeps it ("yyyy-MM-dd"); empty
        /// when it is no date.
        /// </summary>
        public static string funcParDate(string pValue)
        {
            DateTime varDate = funcGetDate(pValue, true);
            return varDate == DateTime.MinValue ? string.Empty : varDate.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Gives a list's columns the width and place the user left them with: the registry
        /// settings "form-list-IndexN" and "form-list-OrderN" of column N.
        /// </summary>
        public static void funcSetColumnsConfiguration(System.Windows.Forms.Form pForm, System.Windows.Forms.ListView pListView)
        {
            foreach (System.Windows.Forms.ColumnHeader varColumn in pListView.Columns)
            {
                string varKey = pForm.Name + "-" + pListView.Name + "-";
                int varWidth = funcConvStrToInt(funcGetRegisterValue(varKey + "Index" + varColumn.Index));
                if (varWidth > 0) { varColumn.Width = varWidth; }
                string varOrder = funcGetRegisterValue(varKey + "Order" + varColumn.Index);
                if (!IsEmpty(varOrder)) { varColumn.DisplayIndex = Math.Min(Math.Max(funcConvStrToInt(varOrder), 0), pListView.Columns.Count - 1); }
            }
        }
        /// <summary>
        /// A list's rows: all of them (pAllItems, or when neither selected nor checked rows are
        /// asked for), else the selected (pFocused) and the checked (pChecked) ones, each once.
        /// </summary>
        public static List<System.Windows.Forms.ListViewItem> funcGetListViewItens(System.Windows.Forms.ListView pListView, bool pAllItems, bool pFocused, bool pChecked)
        {
            bool varAll = pAllItems || (!pFocused && !pChecked);
            return pListView.Items.Cast<System.Windows.Forms.ListViewItem>().Where(r => varAll || (pFocused && r.Selected) || (pChecked && r.Checked)).ToList();
        }
        /// <summary>
        /// A tree node with its name, text and tag.
        /// </summary>
        public static System.Windows.Forms.TreeNode funcGetDefaultNode(string pName, string pText, object pTag = null)
        {
            return new System.Windows.Forms.TreeNode(pText) { Name = pName, Tag = pTag };
        }
        /// <summary>
        /// Whether the text holds the part (either part, for two); no text holds nothing.
        /// </summary>
        public static bool Contains(string pValue, string pPart, bool pIgnoreCase = false)
        {
            return !string.IsNullOrEmpty(pValue) && !string.IsNullOrEmpty(pPart) && pValue.IndexOf(pPart, pIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }
        public static bool Contains(string pValue, string pPart1, string pPart2, bool pIgnoreCase = false)
        {
            return Contains(pValue, pPart1, pIgnoreCase) || Contains(pValue, pPart2, pIgnoreCase);
        }
        /// <summary>
        /// The last pLength characters, or the whole text when it is shorter.
        /// </summary>
        public static string funcRigth(string pValue, int pLength)
        {
            pValue = pValue ?? string.Empty;
            return pValue.Length <= pLength ? pValue : pValue.Substring(pValue.Length - pLength);
        }
        /// <summary>
        /// Up to pLength characters from position pStart (to the end when pLength is left out),
        /// never failing: a start past the end gives an empty text. Example: ("key:123", 4) gives
        /// "123" and ("abcdef", 0, 3) gives "abc".
        /// </summary>
        public static string funcSubString(string pValue, int pStart, int pLength = int.MaxValue)
        {
            pValue = pValue ?? string.Empty;
            int varStart = Math.Max(0, pStart);
            if (varStart >= pValue.Length || pLength <= 0)
            {
                return string.Empty;
            }
            return pValue.Substring(varStart, (int)Math.Min((long)pLength, pValue.Length - varStart));
        }
        /// <summary>
        /// Parts of a 44-digit access key: the issuer's CNPJ (positions 7 to 20) and the model
        /// (positions 21 and 22). A shorter key gives an empty text.
        /// </summary>
        public static string funcGetCnpj(string pDocKey)
        {
            return pDocKey != null && pDocKey.Length >= 20 ? pDocKey.Substring(6, 14) : string.Empty;
        }
        public static string funcGetDFeModel(string pDocKey)
        {
            return pDocKey != null && pDocKey.Length >= 22 ? pDocKey.Substring(20, 2) : string.Empty;
        }
        public static bool funcIsNFe(string pModel) { return pModel == "55"; }
        public static bool funcIsNFCe(string pModel) { return pModel == "65"; }
        /// <summary>CT-e is model 57; the CT-e for other services (CT-e OS) is 67.</summary>
        public static bool funcIsCTe(string pModel) { return pModel == "57" || pModel == "67"; }
        public static bool funcIsMDFe(string pModel) { return pModel == "58"; }
        /// <summary>
        /// The document type of a model: NFe, NFCe, CTe or MDFe; any other model as given.
        /// </summary>
        public static string funcGetDocType(string pModel)
        {
            if (funcIsNFe(pModel)) { return "NFe"; }
            if (funcIsNFCe(pModel)) { return "NFCe"; }
            if (funcIsCTe(pModel)) { return "CTe"; }
            if (funcIsMDFe(pModel)) { return "MDFe"; }
            return funcGetValue(pModel);
        }
        /// <summary>
        /// As funcGetDocType; with pCTeOs the CT-e OS (model 67) is told apart as "CTeOs".
        /// </summary>
        public static string funcGetDocType(string pModel, bool pCTeOs)
        {
            return pCTeOs && pModel == "67" ? "CTeOs" : funcGetDocType(pModel);
        }
        /// <summary>
        /// A CNPJ as 00.000.000/0000-00 and a CPF as 000.000.000-00; anything else as given.
        /// </summary>
        public static string funcFormatDoc(string pDocument)
        {
            pDocument = funcGetValue(pDocument);
            if (pDocument.Length == 14)
            {
                return long.Parse(pDocument).ToString(@"00\.000\.000\/0000\-00");
            }
            if (pDocument.Length == 11)
            {
                return long.Parse(pDocument).ToString(@"000\.000\.000\-00");
            }
            return pDocument;
        }
        /// <summary>
        /// A document of the branch made from what its access key holds: state, year and month,
        /// issuer, model, series and number.
        /// </summary>
        public static Document funcGetDataFromKey(Filial pFilial, string pDocKey)
        {
            return new Document
            {
                Filial = pFilial.CNPJ,
                Chave = pDocKey,
                cUF = pDocKey.Substring(0, 2),
                Ano = "20" + pDocKey.Substring(2, 2),
                Mes = pDocKey.Substring(4, 2),
                EmitID = funcGetCnpj(pDocKey),
                Model = funcGetDFeModel(pDocKey),
                Serie = pDocKey.Substring(22, 3),
                Num = pDocKey.Substring(25, 9),
            };
        }
        /// <summary>
        /// The branch with a certificate to sign with: when its stored one can't be used, the
        /// certificate in the stores with the branch's CNPJ or CPF that expires last is chosen and
        /// saved on the branch. pReload reads the stores again first; without a match the branch
        /// is returned unchanged, for the caller to tell the user.
        /// </summary>
        public static Filial funcSetCertificate(System.Windows.Forms.IWin32Window pOwner, Filial pFilial, bool pIncludeExpired, bool pReload)
        {
            clsSingleCertificates varCertificates = clsSingleCertificates.Instance;
            if (!pReload && varCertificates.funcGetItem(pFilial, pIncludeExpired, false) != null)
            {
                return pFilial;
            }

            Certificate varCertificate = varCertificates.funcGetList(pReload, pIncludeExpired, true)
                .Where(r => r.CNPJ == pFilial.CNPJ || r.CPF == pFilial.CNPJ)
                .OrderByDescending(r => r.CertificadoInfo.NotAfter)
                .FirstOrDefault();
            if (varCertificate != null && varCertificate.SerialNumber != pFilial.Certificado)
            {
                pFilial.Certificado = varCertificate.SerialNumber;
                pFilial.StoreName = varCertificate.StoreName;
                pFilial.StoreLocation = varCertificate.StoreLocation;
                new clsDataFilial().funcUpdate(pFilial);
            }
            return pFilial;
        }
        /// <summary>
        /// Expands the dynamic folder names of a path: #CNPJ# the company, #EMITENTE# the issuer and
        /// #MODELO# the type of the document whose file is pFilePath (its name starts with the access
        /// key), #ANO#, #MES# and #DIA# the date of the transfer.
        /// </summary>
        public static string funcDynamicValue(string pPath, string pFilePath, string pFilialId)
        {
            string varKey = System.IO.Path.GetFileNameWithoutExtension(pFilePath ?? string.Empty);
            varKey = varKey.Length >= 44 ? varKey.Substring(0, 44) : string.Empty;
            DateTime varNow = DateTime.Now;
            return funcGetValue(pPath).Replace("#CNPJ#", funcGetValue(pFilialId)).Replace("#EMITENTE#", funcGetCnpj(varKey))
                .Replace("#MODELO#", funcGetDocType(funcGetDFeModel(varKey))).Replace("#ANO#", varNow.ToString("yyyy"))
                .Replace("#MES#", varNow.ToString("MM")).Replace("#DIA#", varNow.ToString("dd"));
        }
        /// <summary>
        /// Where the XML files are kept: "FOLDER" for the company folder, anything else for the
        /// database.
        /// </summary>
        public static string funcGetDbaFileStore(Configuration pConfig)
        {
            return funcGetValue(pConfig?.DbaFileStore);
        }
        /// <summary>
        /// The text without accents, and with only letters, digits, spaces and . , - / kept.
        /// </summary>
        public static string funcClearSpecialCaracter(string pValue)
        {
            string varNormal = (pValue ?? string.Empty).Normalize(System.Text.NormalizationForm.FormD);
            System.Text.StringBuilder varText = new System.Text.StringBuilder();
            foreach (char varChar in varNormal)
            {
                if (char.IsLetterOrDigit(varChar) || " .,-/".IndexOf(varChar) >= 0)
                {
                    varText.Append(varChar);
                }
            }
            return varText.ToString().Normalize(System.Text.NormalizationForm.FormC);
        }
        /// <summary>
        /// Line breaks become single spaces.
        /// </summary>
        public static string funcClearBreakLine(string pValue)
        {
            return (pValue ?? string.Empty).Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
        }
        /// <summary>
        /// Only the letters and digits of a masked text: "123.456.789-01" gives "12345678901",
        /// "31/12/2025" gives "31122025".
        /// </summary>
        public static string funcClear(string pValue)
        {
            return new string((pValue ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
        }
        /// <summary>
        /// The text without any white space: "Joao da Silva" gives "JoaodaSilva".
        /// </summary>
        public static string funcClearAllSpaces(string pValue)
        {
            return new string((pValue ?? string.Empty).Where(varChar => !char.IsWhiteSpace(varChar)).ToArray());
        }
        /// <summary>
        /// The Brazilian date "dd/MM/yyyy", or its digits "ddMMyyyy"; DateTime.MinValue when it
        /// is incomplete or no date.
        /// </summary>
        public static DateTime funcGetBrlDate(string pValue)
        {
            DateTime varDate;
            if (!DateTime.TryParseExact(funcClear(pValue), "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out varDate))
            {
                return DateTime.MinValue;
            }
            return varDate;
        }
        /// <summary>
        /// The address without spaces and in lower case; applying it twice gives the same.
        /// </summary>
        public static string funcFixEmail(string pEmail)
        {
            return funcGetValue(pEmail).Replace(" ", string.Empty).ToLowerInvariant();
        }
        public static bool funcIsValidEmail(string pEmail)
        {
            return !string.IsNullOrEmpty(pEmail) && System.Text.RegularExpressions.Regex.IsMatch(pEmail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
        /// <summary>
        /// The vendor's catalogue id of this program, the one the installation record names.
        /// </summary>
        public static string funcGetSoftExtId()
        {
            return "MON-DFE";
        }
        /// <summary>
        /// The address the vendor's services see this machine by. No address service is reached
        /// from here, so it is this machine's own address on its network.
        /// </summary>
        public static string funcGetExternalIp()
        {
            return funcGetInternalIp();
        }
        /// <summary>
        /// This machine's IPv4 address on its network (the first interface that is up and not
        /// loopback), or empty when it has none.
        /// </summary>
        public static string funcGetInternalIp()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(r => r.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && r.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .SelectMany(r => r.GetIPProperties().UnicastAddresses)
                .Where(r => r.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Select(r => r.Address.ToString()).FirstOrDefault() ?? string.Empty;
        }
        /// <summary>
        /// The file name at the end of a URI path, unescaped.
        /// </summary>
        public static string funcGetFileFromUri(string pUriPath)
        {
            return System.IO.Path.GetFileName(Uri.UnescapeDataString(funcGetValue(pUriPath)));
        }
        /// <summary>
        /// The user and company of this installation, one per line, for support messages.
        /// </summary>
        public static string funcGetStrAppUserData()
        {
            Configuration varConfig = new clsDataConfig().funcGetItemByKey();
            return "User = " + varConfig.UserName + Environment.NewLine +
                   "E-mail = " + varConfig.UserEmail + Environment.NewLine +
                   "Company = " + varConfig.UserCompany + Environment.NewLine;
        }
        /// <summary>
        /// The program's version and the machine it runs on, one per line, for support messages.
        /// </summary>
        public static string funcGetStrAppSystemData()
        {
            return Environment.NewLine + "Version = " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + Environment.NewLine +
                   "Machine = " + Environment.MachineName + Environment.NewLine +
                   "System = " + Environment.OSVersion + Environment.NewLine +
                   "Database = " + new clsDbaFactory().funcGetDbaType() + Environment.NewLine;
        }
        /// <summary>
        /// The value as text, or pDefault when it is null or empty.
        /// </summary>
        public static string funcGetValue(object pValue, string pDefault = "")
        {
            return funcGetValue(pValue?.ToString(), pDefault);
        }
        /// <summary>
        /// The exception's message followed by those of its inner exceptions, joined by " - ".
        /// </summary>
        public static string funcGetExceptionMessage(Exception pException)
        {
            List<string> varMessages = new List<string>();
            for (Exception varException = pException; varException != null; varException = varException.InnerException)
            {
                varMessages.Add(varException.Message);
            }
            return string.Join(" - ", varMessages);
        }
        /// <summary>
        /// With company "C" and title "T" this gives Software\C\T\SLFProfile; with no company it
        /// gives Software\T\SLFProfile.
        /// </summary>
        static string funcGetRegisterPath()
        {
            string lstrRegisterPath = string.Empty;
            try
            {
                // Obtém o assembly em execução
                // Implementando assim, para obter dinamicamente os valores de "AssemblyCompanyAttribute" e "AssemblyTitleAttribute" do assembly
                System.Reflection.Assembly lobjAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Obtém o atributo AssemblyCompanyAttribute do assembly
                System.Reflection.AssemblyCompanyAttribute lobjCompanyAttribute = (System.Reflection.AssemblyCompanyAttribute)funcGetAttribute(lobjAssembly, typeof(System.Reflection.AssemblyCompanyAttribute));
                // Obtém o atributo AssemblyTitleAttribute do assembly
                System.Reflection.AssemblyTitleAttribute lobjTitleAttribute = (System.Reflection.AssemblyTitleAttribute)funcGetAttribute(lobjAssembly, typeof(System.Reflection.AssemblyTitleAttribute));

                // Se não tiver título, usaremos o nome do assembly
                string lstrAssemblyName = lobjTitleAttribute?.Title ?? lobjAssembly.GetName().Name;

                // Pega a compania do assembly
                string lstrCompany = lobjCompanyAttribute?.Company ?? "";

                // Se a companhia não estiver vazia, utiliza no caminho do registro
                lstrRegisterPath = !string.IsNullOrEmpty(lstrCompany)
                                        ? $@"Software\{lstrCompany}\{lstrAssemblyName}\SLFProfile"
                                        : $@"Software\{lstrAssemblyName}\SLFProfile";
            }
            catch
            {
                // Caso contrário (nunca deveria chegar aqui), usa o caminho fixo
                lstrRegisterPath = @"Software\\Zalsaria Ltda.\\Monitor DFe\\SLFProfile";
            }
            return lstrRegisterPath;
        }
        static string funcGetRegisterPath01()
        {
            // Verbatim string, so the doubled backslashes are kept as written in the path.
            return @"Software\\DraviTro Ltda.\\Monitor DFe\\SLFProfile";
        }
        static string funcGetRegisterPath02()
        {
            return @"Software\\DraviTro\\Monitor DFe\\SLFProfile";
        }
        static List<string> funcGetRegisterPathList()
        {
            return new List<string>()
                        {
                            funcGetRegisterPath(),
                            funcGetRegisterPath01(),
                            funcGetRegisterPath02()
                        };
        }
        /// <summary>
        /// Obtém um atributo de um assembly, caso o atributo tenha sido definido no assembly
        /// </summary>
        /// <param name="assembly">Assembly na qual o atributo será buscado</param>
        /// <param name="attributeType">Tipo do atributo a ser buscado</param>
        /// <returns>Valor do atributo caso seja encontrado, senão retorna nulo</returns>
        private static Attribute funcGetAttribute(System.Reflection.Assembly assembly, 
                                          Type attributeType)
        {
                  
            // Obtém a lista de atributos do tipo atributeType no assembly pasado,
            // senão há atributos no assembly, retorna nulo
            object[] lobjAttributes = assembly.GetCustomAttributes(attributeType, false);
            // Only attributes declared directly on the assembly count, since inherit is false.
            if (lobjAttributes.Length == 0)
            {
                return null;
            }
            
            // Retorna o primeiro atributo encontrado
            return (Attribute)lobjAttributes[0];
        }   

        /// <summary>True while a processing batch still has XML to download (the batch tab shows them).</summary>
        public static bool funcIsShowBatchStatus()
        {
            return System.Threading.Tasks.Task.Run(() => new clsDataBatchHead().funcGetListAsync()).Result.Any(r => funcConvStrToLong(r.BthItems) > 0);
        }

        /// <summary>
        /// The part of the main screen waiting to be shown again: "ALL" (features and filters),
        /// "BALANCE" (the plan's balance) or "BACKUP" (the backup notice); empty when none. The
        /// main form's user task timer reads it and the screen it names clears it.
        /// </summary>
        public static string IsToUpdateScreen
        {
            get { return _ToUpdateScreen; }
        }
        private static volatile string _ToUpdateScreen = string.Empty;
        /// <summary>
        /// Marks the part of the main screen to show again (see IsToUpdateScreen); no value clears
        /// the mark.
        /// </summary>
        public static void funcSetToUpdateScreen(string pValue = "")
        {
            _ToUpdateScreen = funcGetValue(pValue);
        }
        /// <summary>
        /// Sets the program's process priority: the class asked for, or a lower one that the text
        /// names (the "ClientThreadPrior" parameter: Idle, BelowNormal, Normal, AboveNormal, High
        /// or RealTime). The setting thus chooses the priority of the working screen (High when it
        /// names none) and never lifts the program above what is asked, so Idle always rests it.
        /// True when the priority is set, false when the system refuses it.
        /// </summary>
        public static bool funcSetProcessPriority(string pPriorityText, System.Diagnostics.ProcessPriorityClass pPriority)
        {
            System.Diagnostics.ProcessPriorityClass varPriority = pPriority;
            System.Diagnostics.ProcessPriorityClass varSetting;
            if (Enum.TryParse(funcGetValue(pPriorityText).Trim(), true, out varSetting) && Enum.IsDefined(typeof(System.Diagnostics.ProcessPriorityClass), varSetting)
                && funcGetPriorityRank(varSetting) < funcGetPriorityRank(pPriority))
            {
                varPriority = varSetting;
            }
            try
            {
                using (System.Diagnostics.Process varProcess = System.Diagnostics.Process.GetCurrentProcess())
                {
                    varProcess.PriorityClass = varPriority;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Sets the class asked for, whatever the setting names.
        /// </summary>
        public static bool funcSetProcessPriority(System.Diagnostics.ProcessPriorityClass pPriority)
        {
            return funcSetProcessPriority(string.Empty, pPriority);
        }
        /// <summary>
        /// The priority classes from the lowest to the highest (their numbers are not in order).
        /// </summary>
        private static int funcGetPriorityRank(System.Diagnostics.ProcessPriorityClass pPriority)
        {
            return Array.IndexOf(new[] { System.Diagnostics.ProcessPriorityClass.Idle, System.Diagnostics.ProcessPriorityClass.BelowNormal,
                System.Diagnostics.ProcessPriorityClass.Normal, System.Diagnostics.ProcessPriorityClass.AboveNormal,
                System.Diagnostics.ProcessPriorityClass.High, System.Diagnostics.ProcessPriorityClass.RealTime }, pPriority);
        }
        /// <summary>
        /// True when the text holds more than blanks.
        /// </summary>
        public static bool IsNotEmpty(string pValue)
        {
            return !IsEmpty(pValue);
        }
        /// <summary>
        /// A date typed by the user ("1/2/26", "01022026", "01/02/2026", "2026-02-01", ...) as the
        /// screens show it: "dd/MM/yyyy", or "dd/MM/yyyy HH:mm:ss" without pDateOnly. A text that is
        /// no date is given back as typed.
        /// </summary>
        public static string funcFormatData(string pValue, bool pDateOnly)
        {
            DateTime varDate;
            if (!DateTime.TryParseExact(funcGetValue(pValue).Trim(),
                    new[] { "d/M/yyyy", "d/M/yy", "ddMMyyyy", "ddMMyy", "d-M-yyyy", "d.M.yyyy", "d/M/yyyy H:mm", "d/M/yyyy H:mm:ss",
                            "yyyy.MM.dd", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" },
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out varDate))
            {
                return pValue;
            }
            return varDate.ToString(pDateOnly ? "dd/MM/yyyy" : "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The name the user knows a model's document by: CT-e (57, and 67 for the CT-e OS),
        /// MDF-e (58), NFC-e (65), NF-e otherwise.
        /// </summary>
        public static string funcGetDocName(string pModel)
        {
            switch (pModel)
            {
                case "57": case "67": return "CT-e";
                case "58": return "MDF-e";
                case "65": return "NFC-e";
                default: return "NF-e";
            }
        }
        /// <summary>
        /// The number in the text, read as funcConvStrToDec reads it; 0 when it is empty or no
        /// number.
        /// </summary>
        public static double funcConvStrToDouble(string pValue)
        {
            return (double)funcConvStrToDec(pValue);
        }
        /// <summary>
        /// The SQL tracer: while it is on, every statement the database engines run is written,
        /// with the engine's name, to the tracer file "SqlTracer.txt" of the profile's "Tracer"
        /// folder (clsTraceService). It is this process's switch; the "sqltrace" console commands
        /// also keep it in the SQL-TRACE-ACTIVE parameter.
        /// </summary>
        public static void funcEnableSqlTracer()
        {
            lock (_SqlTracerLock)
            {
                if (_SqlTracer == null)
                {
                    _SqlTracer = new clsTraceService();
                }
            }
        }
        public static void funcDisableSqlTracer()
        {
            lock (_SqlTracerLock)
            {
                _SqlTracer = null;
            }
        }
        /// <summary>
        /// Writes a statement to the SQL tracer's file while the tracer is on; nothing otherwise.
        /// </summary>
        public static void funcTraceSql(string pDbaType, string pStringSql)
        {
            if (_SqlTracer == null)
            {
                return;
            }
            lock (_SqlTracerLock)
            {
                _SqlTracer?.funcTrace(consSqlTracerId, pDbaType, pStringSql);
            }
        }
        public const string consSqlTracerId = "SqlTracer";
        private static volatile clsTraceService _SqlTracer;
        private static readonly object _SqlTracerLock = new object();
        /// <summary>
        /// The short notice shown at the start when the database is held by another process: the
        /// local database file is open in another Monitor window or session.
        /// </summary>
        public static string funcAlertFileInUseResume()
        {
            return "O banco de dados do Fiscal.io Monitor está em uso por outro programa." + Environment.NewLine +
                   "Feche as outras janelas do Monitor nesta máquina (inclusive de outros usuários) e abra o programa novamente.";
        }
        /// <summary>
        /// Whether the window of the handle is the one the user is working in: a form of this
        /// program, the active one and not minimised.
        /// </summary>
        public static bool funcIsMainAScreen(IntPtr pHandle)
        {
            System.Windows.Forms.Form varForm = System.Windows.Forms.Control.FromHandle(pHandle) as System.Windows.Forms.Form;
            return varForm != null && varForm.WindowState != System.Windows.Forms.FormWindowState.Minimized && System.Windows.Forms.Form.ActiveForm == varForm;
        }

        /// <summary>The NFS-e's model (95).</summary>
        public static bool funcIsNFSe(string pModel) { return pModel == "95"; }

        /// Ends the other copies of this program on the machine (another user's session holding
        /// the database): each is killed, and HasError tells that one could not be ended (no
        /// rights over it). A copy is a process running the same program file.
        /// </summary>
        public static clsResult funcKillMonitorOpenedByOtherUser()
        {
            clsResult varResult = new clsResult();
            foreach (System.Diagnostics.Process varProcess in funcGetOtherMonitorProcesses())
            {
                try
                {
                    varProcess.Kill();
                }
                catch (Exception)
                {
                    // Ended meanwhile counts as ended; no rights over it does not (the wait below tells).
                }
                varResult.HasError |= !funcWaitForExit(varProcess.Id, 10000);
            }
            return varResult;
        }

        /// <summary>
        /// Whether the process is gone within the time. Mono's Process.WaitForExit and HasExited
        /// do not follow a process this one did not start, so the process is looked up again.
        /// </summary>
        private static bool funcWaitForExit(int pProcessId, int pMilliseconds)
        {
            DateTime varLimit = DateTime.Now.AddMilliseconds(pMilliseconds);
            do
            {
                try
                {
                    if (System.Diagnostics.Process.GetProcessById(pProcessId).HasExited) { return true; }
                }
                catch (ArgumentException)
                {
                    return true;
                }
                System.Threading.Thread.Sleep(100);
            } while (DateTime.Now < varLimit);
            return false;
        }

        /// <summary>
        /// The processes running this program's file, but this one. On Windows they carry the
        /// program's name (another user's process may not show its path, so the name decides);
        /// under Mono they are "mono" processes, told apart by their command line.
        /// </summary>
        private static List<System.Diagnostics.Process> funcGetOtherMonitorProcesses()
        {
            List<System.Diagnostics.Process> varList = new List<System.Diagnostics.Process>();
            int varOwnId = System.Diagnostics.Process.GetCurrentProcess().Id;
            string varProgram = typeof(clsFunction).Assembly.Location;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                foreach (System.Diagnostics.Process varProcess in System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(varProgram)))
                {
                    if (varProcess.Id != varOwnId)
                    {
                        varList.Add(varProcess);
                    }
                }
                return varList;
            }
            foreach (string varFolder in System.IO.Directory.GetDirectories("/proc"))
            {
                int varId;
                if (!int.TryParse(System.IO.Path.GetFileName(varFolder), out varId) || varId == varOwnId)
                {
                    continue;
                }
                try
                {
                    string[] varArgs = System.IO.File.ReadAllText(System.IO.Path.Combine(varFolder, "cmdline")).Split('\0');
                    if (varArgs.Any(r => r.Equals(varProgram) || (r.EndsWith(System.IO.Path.GetFileName(varProgram)) && System.IO.Path.GetFullPath(r).Equals(varProgram))))
                    {
                        varList.Add(System.Diagnostics.Process.GetProcessById(varId));
                    }
                }
                catch (Exception)
                {
                    // A process that ended meanwhile is not listed.
                }
            }
            return varList;
        }

        /// <summary>
        /// The program is locked to the invoice tabs: the vendor's billing holds an open invoice
        /// past the overdue panel's days (clsInvoiceAlertService.funcHasLocker).
        /// </summary>
        public static bool HasInvoiceLocker
        {
            get { return srv.fiscal.io.clsInvoiceAlertService.funcHasLocker(); }
        }
        /// <summary>
        /// False when the storage balance of the plan is used up (the full level of
        /// clsFeatureService.funcIsToShowBannerStorageAsync); with no balance known, true.
        /// </summary>
        public static bool HasStorageSpace
        {
            get
            {
                srv.fiscal.io.clsBalanceService.BalanceModel varBalance = null;
                try
                {
                    varBalance = System.Threading.Tasks.Task.Run(() => new srv.fiscal.io.clsBalanceService().funcGetBalanceAsync(srv.fiscal.io.clsBalanceService.consMetStorageOpen, false)).Result;
                }
                catch (Exception)
                {
                    // The vendor did not answer (e.g. the request timed out): no balance is known.
                }
                bool varHasLimit = varBalance != null && (varBalance.IsLocalDbaLimit ? varBalance.MustAlert : varBalance.TotalPlan > 0);
                return !varHasLimit || varBalance.TotalBalc > 0;
            }
        }
        /// <summary>The demonstration mode of this session, in the user's registry profile ("X"); the console keeps it in the DEMO-MODE parameter too.</summary>
        public static void funcDefineAsDemoMode()
        {
            funcSetRegisterValue("IsDemoMode", "X");
        }
        public static void funcRemoveAsDemoMode()
        {
            funcSetRegisterValue("IsDemoMode", string.Empty);
        }
        /// <summary>The support profile that IsAdmin reads.</summary>
        public static void funcDefineAsAdmin()
        {
            funcSetRegisterValue("IsAdmin", "X");
        }
        public static void funcRemoveAsAdmin()
        {
            funcSetRegisterValue("IsAdmin", string.Empty);
        }
        /// <summary>
        /// The console's "compactstorage" mark in the user's registry profile ("X"). It releases
        /// nothing: the storage release stays with the plan (IsStorageManager).
        /// </summary>
        public static void funcDefineCompactStorage()
        {
            funcSetRegisterValue("CompactStorage", "X");
        }
        public static void funcRemoveCompactStorage()
        {
            funcSetRegisterValue("CompactStorage", string.Empty);
        }
    }
}
