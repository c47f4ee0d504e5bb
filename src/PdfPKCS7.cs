using System;
using System.Security.Cryptography.X509Certificates;

namespace bridazo
{
    /// <summary>PKCS#7 signatures made with a certificate's own private key.</summary>
    public static class PdfPKCS7
    {
        public static byte[] GeneratePKCS7Signature(byte[] hash, bool detached, X509Certificate2 cert, HashAlgorithm algo) => throw new NotImplementedException();
    }
}
