/*
 * Bundles an open token session with the private-key handle used for signing and the certificate
 * label and ID used to find the certificate.
 */
using Net.Pkcs11Interop.HighLevelAPI;

namespace bridazo
{
    public class PKCSSession
    {
        public ISession TokenSession { get; set; }
        public string CertLabel { get; set; }
        public string CertId { get; set; }
        public IObjectHandle PvtKeyHandle { get; set; }
    }
}
