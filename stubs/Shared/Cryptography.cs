// Stand-in for the platform client's Shared.Cryptography: a cipher of the stand-in's own, AES-256-CBC with
// PKCS#7 padding and the key and IV below, so that values can be made with
// openssl enc -aes-256-cbc -K <KeyHex> -iv <IvHex> (-base64 -A for a configuration value).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared
{
    /// <summary>
    /// Decrypts the encrypted values of the configuration files and the encrypted vault files.
    /// </summary>
    public static class Cryptography
    {
        public const string KeyHex = "e430ee8627266cb7e65d97e659c01ac5b8559d08f6b2b749d8579160c0b9021b";
        public const string IvHex = "477182023d1e3c43e6d1bab819e4824a";

        /// <summary>
        /// Decrypts base64 text into sPlain. Returns 1, or -1 with sErr set when the text is not a value of
        /// this cipher.
        /// </summary>
        public static int Decrypt_String(string sCipher, ref string sPlain, ref string sErr)
        {
            int iReturn = -1;
            try
            {
                sPlain = Encoding.UTF8.GetString(Decrypt_Bytes(Convert.FromBase64String(sCipher ?? string.Empty)));
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            return iReturn;
        }

        /// <summary>
        /// Decrypts the bytes of an encrypted value or file.
        /// </summary>
        public static byte[] Decrypt_Bytes(byte[] oCipher)
        {
            using (Aes oAes = Aes.Create())
            using (ICryptoTransform oDecryptor = oAes.CreateDecryptor(FromHex(KeyHex), FromHex(IvHex)))
            {
                return oDecryptor.TransformFinalBlock(oCipher, 0, oCipher.Length);
            }
        }

        private static byte[] FromHex(string sHex)
        {
            byte[] oBytes = new byte[sHex.Length / 2];
            for (int i = 0; i < oBytes.Length; i++)
            {
                oBytes[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            }
            return oBytes;
        }
    }
}
