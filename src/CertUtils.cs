using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace bridazo
{
    /// <summary>Digests and certificate helpers for the PKCS#7 signatures.</summary>
    public static class CertUtils
    {
        public static byte[] ComputeDigest(IDigest digest, byte[] data)
        {
            digest.BlockUpdate(data, 0, data.Length);
            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }

        public static IDigest GetHashGenerator(HashAlgorithm hashAlgorithm)
        {
            return DigestUtilities.GetDigest(hashAlgorithm.ToString());
        }

        public static X509Certificate ToBouncyCastleObject(byte[] cert)
        {
            return new X509CertificateParser().ReadCertificate(cert);
        }

        /// <summary>
        /// The certificate followed by its issuers, each found among the candidates by subject
        /// name and verified with the issuer's key, up to a self-signed root or the last issuer
        /// found. The root is left out when includeRoot is false.
        /// </summary>
        public static ICollection<X509Certificate> BuildCertPath(byte[] cert, List<byte[]> candidates, bool includeRoot)
        {
            List<X509Certificate> path = new List<X509Certificate>();
            List<X509Certificate> issuers = new List<X509Certificate>();
            foreach (byte[] c in candidates)
            {
                issuers.Add(ToBouncyCastleObject(c));
            }

            X509Certificate current = ToBouncyCastleObject(cert);
            while (current != null)
            {
                bool selfSigned = current.IssuerDN.Equivalent(current.SubjectDN) && IsSignedBy(current, current);
                if (!selfSigned || includeRoot || path.Count == 0)
                {
                    path.Add(current);
                }
                if (selfSigned)
                {
                    break;
                }

                X509Certificate child = current;
                current = issuers.Find(i => child.IssuerDN.Equivalent(i.SubjectDN) && IsSignedBy(child, i)
                    && !path.Exists(p => p.Equals(i)));
            }
            return path;
        }

        private static bool IsSignedBy(X509Certificate cert, X509Certificate issuer)
        {
            try
            {
                cert.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
