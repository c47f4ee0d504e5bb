/*
 * Plain data for one token signing profile; ProfileName also serves as the key under which
 * Pkcs7SignGen caches the profile's certificates.
 */
namespace bridazo
{
    public class HSMProfile
    {
        public string ProfileName { get; set; }
        public string ProfileDesc { get; set; }

        public string TokenLabel { get; set; }
        public string TokenSrNo { get; set; }

        public string KeyLabel { get; set; }
        public string KeyID { get; set; }

        public string CertLabel { get; set; }
        public string CertID { get; set; }

        public string UserPin { get; set; }        
    }
}
