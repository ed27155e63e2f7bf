/*
 * Provides a symmetric string cipher and two XML loaders. clsRijndaelSimple turns text into Base64
 * ciphertext and back. Both directions derive the same key from the passphrase, salt, hash name
 * and iteration count held in its fields, so text decrypts only with an instance whose fields
 * match the one that encrypted it. clsXmlHandler parses XML from a string or a file path and
 * reports any parse or load failure as null rather than throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Data.Common;

namespace Monitor
{
    /// <summary>
    /// Holds no state beyond the key settings below; each call builds its own key, transform and
    /// streams, so the two methods can be called in any order and on the same instance repeatedly.
    /// </summary>
    public class clsRijndaelSimple
    {

        #region Other Variables

        /// <summary>
        /// The passphrase, salt, hash name and iteration count together fix the derived key, so
        /// changing any of them leaves earlier ciphertext unreadable by this class.
        /// </summary>
        string mvarPassPhrase = "CHANGE_ME_PASSPHRASE";

        string mvarSaltValue = "CHANGE_ME_SALT";
        string mvarHashAlgorithm = "SHA1"; // can be "MD5"
        int mvarPasswordIterations = 2; // can be any number
        /// <summary>
        /// Read as ASCII and passed straight in as the CBC initialisation vector, so its byte count
        /// must equal the cipher block size: 16 bytes at the default 128-bit block.
        /// </summary>
        string mvarInitVector = "CHANGE_ME_IV_16B";
        /// <summary>
        /// Divided by 8 to give the key length in bytes, so 256 yields a 32-byte key.
        /// </summary>
        int mvarkeySize = 256; // can be 192 or 128

        #endregion

        /// <summary>
        /// Encrypts with the derived key and fixed IV and returns Base64. A null argument throws in
        /// the UTF-8 encoder, while an empty string still yields one block of padding. Example: 5
        /// UTF-8 bytes pad to one 16-byte block, which Base64 renders as 24 characters.
        /// </summary>
        public string funcEncrypt(string plainText)
        {

            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(mvarInitVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(mvarSaltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(mvarPassPhrase, saltValueBytes, mvarHashAlgorithm, mvarPasswordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(mvarkeySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);


            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            // FlushFinalBlock has already written the padding, so the array taken above is
            // complete before either stream is closed.
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// Reverses funcEncrypt: it decodes the Base64, rebuilds the identical key and IV, and
        /// decrypts into a buffer sized to the ciphertext. Only the bytes the read reports are
        /// turned back into UTF-8 text, so the padding never reaches the result.
        /// </summary>
        public string funcDecrypt(string cipherText)
        {
            // Null or empty input returns an empty string here instead of reaching the Base64
            // decoder.
            if (string.IsNullOrEmpty(cipherText)) return String.Empty;

            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(mvarInitVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(mvarSaltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(mvarPassPhrase, saltValueBytes, mvarHashAlgorithm, mvarPasswordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(mvarkeySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.   
            return plainText;
        }
    }
    /// <summary>
    /// Both loaders keep whitespace nodes, so a loaded document keeps its original spacing.
    /// </summary>
    public static class clsXmlHandler
    {
        public static XmlDocument funcGetStr(string pXmlString)
        {
            XmlDocument XmlDoc = new XmlDocument();

            XmlDoc.PreserveWhitespace = true;
            // Any exception from parsing, such as malformed markup, is swallowed and signalled by
            // the null return below, so callers must check for null.
            try { XmlDoc.LoadXml(pXmlString); }
            catch (Exception)
            {
                return null;
            }
            return XmlDoc;
        }

        public static XmlDocument funcGetFile(string pFilePath)
        {
            XmlDocument XmlDoc = new XmlDocument();

            XmlDoc.PreserveWhitespace = true;
            // A missing or unreadable file and malformed content all end up as null, the same as
            // in funcGetStr.
            try { XmlDoc.Load(pFilePath); }
            catch (Exception)
            {
                return null;
            }
            return XmlDoc;
        }



    }
}
