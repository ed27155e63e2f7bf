/*
 * Maps short code strings from partner records to Portuguese descriptions; each method compares
 * the code exactly and returns an empty string for null, empty or unrecognised codes.
 */
using System;

namespace Monitor
{
    public class clsCadCodes
    {
        /// <summary>
        /// Recognises "1" to "3" as tax regime descriptions; variants such as "01" or " 1" are not
        /// matched and give an empty string.
        /// </summary>
        public string funcGetRegApur(string pCode)
        {
            if (string.IsNullOrEmpty(pCode))
            {
                return string.Empty;
            }

            if (pCode.Equals("1"))
            {
                return "Simples Nacional";
            }

            if (pCode.Equals("2"))
            {
                return "Simples Nacional, excesso sublimite de receita bruta";
            }

            if (pCode.Equals("3"))
            {
                return "Regime Normal";
            }
            return string.Empty;
        }

        /// <summary>
        /// Only "0" and "1" are recognised; anything else gives an empty string.
        /// </summary>
        public string funcGetSituacao(string pCode)
        {
            if (string.IsNullOrEmpty(pCode))
            {
                return string.Empty;
            }

            if (pCode.Equals("0"))
            {
                return "Não Habilitado";
            }

            if (pCode.Equals("1"))
            {
                return "Habilitado";
            }

            return string.Empty;
        }

        /// <summary>
        /// Recognises "0" to "4"; funcGetIndCredCTe uses the same codes and texts except for the
        /// wording of "0".
        /// </summary>
        public string funcGetIndCredNFe(string pCode)
        {
            if (string.IsNullOrEmpty(pCode))
            {
                return string.Empty;
            }

            if (pCode.Equals("0"))
            {
                return "Não credenciado para emissão da NF-e";
            }
            if (pCode.Equals("1"))
            {
                return "Credenciado";
            }
            if (pCode.Equals("2"))
            {
                return "Credenciado com obrigatoriedade para todas operações";
            }
            if (pCode.Equals("3"))
            {
                return "Credenciado com obrigatoriedade parcial";
            }
            if (pCode.Equals("4"))
            {
                return "SEFAZ não fornece a informação";
            }

            return string.Empty;

        }

        /// <summary>
        /// Same code set as funcGetIndCredNFe; only the text returned for "0" differs.
        /// </summary>
        public string funcGetIndCredCTe(string pCode)
        {
            if (string.IsNullOrEmpty(pCode))
            {
                return string.Empty;
            }

            if (pCode.Equals("0"))
            {
                return "Não credenciado para emissão da CTe-e";
            }
            if (pCode.Equals("1"))
            {
                return "Credenciado";
            }
            if (pCode.Equals("2"))
            {
                return "Credenciado com obrigatoriedade para todas operações";
            }
            if (pCode.Equals("3"))
            {
                return "Credenciado com obrigatoriedade parcial";
            }
            if (pCode.Equals("4"))
            {
                return "SEFAZ não fornece a informação";
            }

            return string.Empty;

        }
    }
}
