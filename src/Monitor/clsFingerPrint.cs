using System;
using System.Security.Cryptography;
using System.Text;

namespace Monitor
{
    /// <summary>
    /// This machine's id: a hash of the machine name, the processor count and the operating
    /// system, shown as five groups of four hex digits. It keys the machine's Configuration row.
    /// </summary>
    public static class clsFingerPrint
    {
        private static string _Value;

        public static string Value()
        {
            if (_Value == null)
            {
                string varSource = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.Platform;
                byte[] varHash;
                using (SHA1 varSha1 = SHA1.Create())
                {
                    varHash = varSha1.ComputeHash(Encoding.UTF8.GetBytes(varSource));
                }
                string varHex = BitConverter.ToString(varHash).Replace("-", "");
                _Value = string.Join("-", varHex.Substring(0, 4), varHex.Substring(4, 4), varHex.Substring(8, 4), varHex.Substring(12, 4), varHex.Substring(16, 4));
            }
            return _Value;
        }
    }
}
