using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Collections.Generic;

namespace bridazo
{
    /// <summary>The loaded PKCS#11 library and the sessions open on it.</summary>
    public static class PkcsUtils
    {
        public static IPkcs11Library ProtectPKCS11 { get; set; }
        public static string ProtectPKCS11Lib => throw new NotImplementedException();
        public static string strDefaultHashAlgo = "SHA256";
        public static Dictionary<string, PKCSSession> dictSession = new Dictionary<string, PKCSSession>();
        public static Dictionary<string, ProfileCerts> dictCertPath = new Dictionary<string, ProfileCerts>();
        public static List<byte[]> AllTrustChainCertificates = new List<byte[]>();

        /// <summary>Whether the library has been disposed (Pkcs11Interop 5 has no Disposed property).</summary>
        public static bool IsDisposed(IPkcs11Library library)
        {
            try
            {
                library.GetInfo();
                return false;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        public static PKCSSession GetCSCProfileSession(HSMProfile hsmProf, string SessionId)
        {
            throw new NotImplementedException();
        }
    }
}
