using System;

namespace Monitor
{
    /// <summary>
    /// Symmetric encryption of the secrets the program keeps (database password and connection
    /// string, certificate content), with the same cipher as clsRijndaelSimple. With
    /// pThrowOnError false a value that can't be read gives an empty result.
    /// </summary>
    public class clsSecurity
    {
        private readonly clsRijndaelSimple _Cipher = new clsRijndaelSimple();

        public string funcEncryptTextSymetric(string pText, bool pThrowOnError = false)
        {
            try
            {
                return string.IsNullOrEmpty(pText) ? string.Empty : _Cipher.funcEncrypt(pText);
            }
            catch
            {
                if (pThrowOnError) throw;
                return string.Empty;
            }
        }

        public string funcDecryptSymetric(string pText, bool pThrowOnError = false)
        {
            try
            {
                return _Cipher.funcDecrypt(pText);
            }
            catch
            {
                if (pThrowOnError) throw;
                return string.Empty;
            }
        }

        public string funcEncryptBytesSymetric(byte[] pBytes, bool pThrowOnError = false)
        {
            return funcEncryptTextSymetric(Convert.ToBase64String(pBytes), pThrowOnError);
        }

        public byte[] funcDecryptBytesSymetric(string pText, bool pThrowOnError = false)
        {
            try
            {
                return Convert.FromBase64String(_Cipher.funcDecrypt(pText));
            }
            catch
            {
                if (pThrowOnError) throw;
                return new byte[0];
            }
        }
    }
}
