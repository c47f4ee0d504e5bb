/*
 * Pairs a signing certificate's DER bytes with its built certificate path; Pkcs7SignGen caches one
 * per profile name.
 */
using System.Collections.Generic;
using Org.BouncyCastle.X509;

namespace bridazo
{
    public class ProfileCerts
    {
        public byte[] SigningCert { get; set; }
        public ICollection<X509Certificate> CertPath { get; set; }
    }
}
