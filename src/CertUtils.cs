using Org.BouncyCastle.Crypto;
using System;
using System.Collections.Generic;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace bridazo
{
    /// <summary>Digests and certificate helpers for the PKCS#7 signatures.</summary>
    public static class CertUtils
    {
        public static byte[] ComputeDigest(IDigest digest, byte[] data) => throw new NotImplementedException();
        public static IDigest GetHashGenerator(HashAlgorithm hashAlgorithm) => throw new NotImplementedException();
        public static X509Certificate ToBouncyCastleObject(byte[] cert) => throw new NotImplementedException();
        public static ICollection<X509Certificate> BuildCertPath(byte[] cert, List<byte[]> candidates, bool includeRoot) => throw new NotImplementedException();
    }
}
