using Net.Pkcs11Interop.HighLevelAPI;

namespace bridazo
{
    public class PKCSSession
    {
        public Session TokenSession { get; set; }
        public string CertLabel { get; set; }
        public string CertId { get; set; }
        public ObjectHandle PvtKeyHandle { get; set; }
    }
}
