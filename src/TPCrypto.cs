/*
 * Holds a shared certificate field and decrypts Base64 AES ciphertext into UTF-8 text.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace bridazo
{
    public static class TPCrypto
    {
        public static X509Certificate2 GSTcert;

        public static string AesDecryptBase64ToUTF8(string respLoad, string key)
        {
            using (var cipher = new AesManaged())
            {
                cipher.Padding = PaddingMode.PKCS7;
                cipher.Mode = CipherMode.ECB;

                byte[] aesDat = Convert.FromBase64String(respLoad);
                // The Base64 key's length selects the AES key size. ECB uses no IV, so null is
                // passed. Bad Base64 or padding throws.
                var aesDec = cipher.CreateDecryptor(Convert.FromBase64String(key), null);
                var txtDat = Encoding.UTF8.GetString(aesDec.TransformFinalBlock(aesDat, 0, aesDat.Length));

                return txtDat;
            }
        }
    }
}
