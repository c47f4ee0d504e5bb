/*
 * Carries one setting, a PKCS#11 library path, with no logic.
 */
namespace bridazo
{
    public class HSMSetting
    {
        public string PKCS11LibPath { get; set; }
    }
}
