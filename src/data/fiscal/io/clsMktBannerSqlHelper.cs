using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>
    /// How banner values are read from and kept in the database: colours and day counts as the
    /// vendor writes them, and the DocBinary names of a banner's picture and button icon.
    /// </summary>
    public static class clsMktBannerSqlHelper
    {
        public const string consBinaryImage = "image";
        public const string consBinaryIcon = "icon";

        /// <summary>
        /// A colour as "#RRGGBB": "a8d5e5", "#A8D5E5" and "#adE" are accepted ("#AADDEE"); any other
        /// text gives empty.
        /// </summary>
        public static string funcNormalizeColorHex(string pHex)
        {
            if (clsFunction.IsEmpty(pHex))
            {
                return String.Empty;
            }

            string varHex = pHex.Trim().TrimStart('#').ToUpperInvariant();
            if (!Regex.IsMatch(varHex, "^([0-9A-F]{3}|[0-9A-F]{6})$"))
            {
                return String.Empty;
            }

            if (varHex.Length == 3)
            {
                varHex = new string(new[] { varHex[0], varHex[0], varHex[1], varHex[1], varHex[2], varHex[2] });
            }

            return "#" + varHex;
        }

        /// <summary>The days in the text when it is a whole number from 0 up; otherwise pDefaultDays.</summary>
        public static int funcGetBehaviorDays(string pDaysValue, int pDefaultDays)
        {
            if (int.TryParse(clsFunction.funcGetValue(pDaysValue).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int varDays) && varDays >= 0)
            {
                return varDays;
            }

            return pDefaultDays;
        }

        /// <summary>
        /// The DocBinary name of a banner's picture or icon. The address's hash is part of the name,
        /// so a new address is a new entry (DocBinary never overwrites one).
        /// </summary>
        public static string funcGetBinaryName(string pBannerId, string pKind, string pUrl)
        {
            using (SHA1 varSha = SHA1.Create())
            {
                byte[] varHash = varSha.ComputeHash(Encoding.UTF8.GetBytes(clsFunction.funcGetValue(pUrl).Trim()));
                string varHex = BitConverter.ToString(varHash, 0, 8).Replace("-", String.Empty);
                return (funcGetBinaryPrefix(pBannerId) + pKind + "-" + varHex).ToLowerInvariant();
            }
        }

        /// <summary>The start every DocBinary name of one banner shares.</summary>
        public static string funcGetBinaryPrefix(string pBannerId)
        {
            return ("mktbanner-" + clsFunction.funcGetValue(pBannerId).Trim() + "-").ToLowerInvariant();
        }
    }
}
