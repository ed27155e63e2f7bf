/*
 * Checks CPF and CNPJ numbers by recomputing their two mod-11 check digits. funcValidate picks the
 * check by digit count. Each private method strips punctuation, requires the exact length, and
 * compares the computed digits with the last two characters.
 */
using System;
using System.Globalization;

namespace Monitor
{
    public class clsDocValidation
    {
        /// <summary>
        /// Up to 11 characters, once '.', '-' and '/' are removed, goes to CPF validation, otherwise
        /// to CNPJ. A formatted CPF such as "123.456.789-09" is sent to the CPF check. Null input throws.
        /// </summary>
        public bool funcValidate(string pCnpjCpf)
        {
            var varDigits = pCnpjCpf.Trim().Replace(".", "").Replace("-", "").Replace("/", "");
            return varDigits.Length <= 11 ? funcValidateCpf(pCnpjCpf) : funcValidateCnpj(pCnpjCpf);
        }

        /// <summary>
        /// Each check digit is the weighted sum mod 11: a remainder of 0 or 1 gives 0, and any
        /// other remainder r gives 11 − r. The second sum includes the first digit. E.g.
        /// 111.444.777-35: 162 % 11 = 8 gives 3, then 204 % 11 = 6 gives 5, so the input must end
        /// in "35". '/' is not removed here.
        /// </summary>
        private bool funcValidateCpf(string pCpf)
        {
            int[] varMultiplicador1 = { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] varMultiplicador2 = { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

            pCpf = pCpf.Trim();
            pCpf = pCpf.Replace(".", "").Replace("-", "");

            if (pCpf.Length != 11)
            {
                return false;
            }

            var varTempCPF = pCpf.Substring(0, 9);

            int varSoma = 0;
            for (int i = 0; i < 9; i++)
            {
                // A non-digit among the first nine characters throws FormatException from
                // Int32.Parse rather than returning false.
                varSoma += Int32.Parse(varTempCPF[i].ToString(CultureInfo.InvariantCulture)) * varMultiplicador1[i];
            }

            var varResto = varSoma % 11;
            if (varResto < 2)
            {
                varResto = 0;
            }
            else
            {
                varResto = 11 - varResto;
            }

            var varDigitoVerificador = varResto.ToString(CultureInfo.InvariantCulture);
            varTempCPF = varTempCPF + varDigitoVerificador;

            varSoma = 0;
            for (int i = 0; i < 10; i++)
            {
                varSoma += Int32.Parse(varTempCPF[i].ToString(CultureInfo.InvariantCulture)) * varMultiplicador2[i];
            }

            varResto = varSoma % 11;
            if (varResto < 2)
            {
                varResto = 0;
            }
            else
            {
                varResto = 11 - varResto;
            }

            varDigitoVerificador = varDigitoVerificador + varResto;

            return pCpf.EndsWith(varDigitoVerificador);
        }

        /// <summary>
        /// Uses the same scheme with weights 5..2,9..2 over 12 digits and 6..2,9..2 over 13. E.g.
        /// 11.222.333/0001-81: 102 % 11 = 3 gives 8, then 120 % 11 = 10 gives 1, so the input must
        /// end in "81".
        /// </summary>
        private bool funcValidateCnpj(string pCnpj)
        {
            int[] varMultiplicador1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] varMultiplicador2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            pCnpj = pCnpj.Trim();
            pCnpj = pCnpj.Replace(".", "").Replace("-", "").Replace("/", "");

            if (pCnpj.Length != 14)
            {
                return false;
            }

            var varTempCnpj = pCnpj.Substring(0, 12);

            int varSoma = 0;

            for (int i = 0; i < 12; i++)
            {
                varSoma += Int32.Parse(varTempCnpj[i].ToString(CultureInfo.InvariantCulture)) * varMultiplicador1[i];
            }

            var varResto = (varSoma % 11);
            if (varResto < 2)
            {
                varResto = 0;
            }
            else
            {
                varResto = 11 - varResto;
            }

            var varDigitoVerificador = varResto.ToString(CultureInfo.InvariantCulture);
            varTempCnpj = varTempCnpj + varDigitoVerificador;
            varSoma = 0;
            for (int i = 0; i < 13; i++)
                varSoma += Int32.Parse(varTempCnpj[i].ToString(CultureInfo.InvariantCulture)) * varMultiplicador2[i];

            varResto = (varSoma % 11);
            if (varResto < 2)
            {
                varResto = 0;
            }
            else
            {
                varResto = 11 - varResto;
            }

            varDigitoVerificador = varDigitoVerificador + varResto.ToString(CultureInfo.InvariantCulture);
            // The two computed digits are compared with the last two characters of the stripped
            // string.
            return pCnpj.EndsWith(varDigitoVerificador);
        }
    }
}
