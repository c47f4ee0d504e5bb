using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;

namespace bridazo
{
    /// <summary>PKCS#7 signatures made with a certificate's own private key.</summary>
    public static class PdfPKCS7
    {
        /// <summary>
        /// A PKCS#7 SignedData over the given hash, with content type, message digest and signing
        /// time as signed attributes, signed (RSA PKCS#1) with the certificate's private key; the
        /// signing certificate is carried in the certificates set.
        /// </summary>
        public static byte[] GeneratePKCS7Signature(byte[] hash, bool detached, X509Certificate2 cert, HashAlgorithm algo)
        {
            return Pkcs7SignGen.BuildPKCS7Signature(hash, detached, DotNetUtilities.FromX509Certificate(cert), new[] { DotNetUtilities.FromX509Certificate(cert) }, algo,
                (signedAttrSet, digestAlgorithm) => cert.GetRSAPrivateKey().SignData(signedAttrSet.GetDerEncoded(),
                    new System.Security.Cryptography.HashAlgorithmName(algo.ToString()), System.Security.Cryptography.RSASignaturePadding.Pkcs1));
        }
    }
}
