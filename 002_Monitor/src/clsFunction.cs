using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Monitor
{
    /// <summary>
    /// Reads and writes string values under a per-user profile key in HKEY_CURRENT_USER; reads fall
    /// back to older key locations, writes go only to the current one.
    /// </summary>
    public static class clsFunction
    {
        public static string funcFixFilePath(string FilePath)
        {
            // Each Replace is one left-to-right pass, so three backslashes become two and four
            // become two; the second pass reduces those to one. A null path throws here.
            return FilePath.Replace(@"\\", @"\").Replace(@"\\", @"\").Replace(@"\", @"\");
        }
        public static string funcGetRegisterValue(string pParameter)
        {
            try
            {
                RegistryKey lobjHKLocalMachine = null;
                // Order matters: the first path that opens wins, so the current key shadows the
                // older ones even when the value is only stored in an older key.
                List<string> larrRegisterPath = funcGetRegisterPathList();
                foreach (string lstrRegisterPath in larrRegisterPath)
                {
                    // Opened read-only, and the key is not closed afterwards.
                    lobjHKLocalMachine = Registry.CurrentUser.OpenSubKey(lstrRegisterPath);
                    if (lobjHKLocalMachine != null)
                    {
                        break;
                    }
                }
                if (lobjHKLocalMachine == null)
                {
                    return string.Empty;
                }
                // Returns null when the key exists but lacks the value; a non-string value makes
                // the cast throw, which ends up as an empty string.
                return (String)lobjHKLocalMachine.GetValue(pParameter);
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
                string lstrRegisterPath01 = funcGetRegisterPath();
                // Opened writable because SetValue on a read-only handle throws; CreateSubKey
                // covers a missing key, including its missing parent keys.
                RegistryKey lobjHKLocalMachine = Registry.CurrentUser.OpenSubKey(lstrRegisterPath01, true);
                if (lobjHKLocalMachine == null)
                {
                    lobjHKLocalMachine = Registry.CurrentUser.CreateSubKey(lstrRegisterPath01);
                }
                lobjHKLocalMachine.SetValue(pParameter,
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

    }
}
