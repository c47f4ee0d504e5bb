/*
 * Maps hash algorithm names to ASN.1 object identifiers; BuildPKCS7Signature looks keys up by
 * HashAlgorithm member name, so keys must match exactly.
 */
using System;
using System.Collections.Generic;

namespace bridazo
{
    public static class OID
    {        
        public static Dictionary<String, String> dictDigestOID = new Dictionary<string, string>()
        {
            {"SHA1", "1.3.14.3.2.26"},
            {"SHA256", "2.16.840.1.101.3.4.2.1"},
            {"SHA384", "2.16.840.1.101.3.4.2.2"},
            {"SHA512", "2.16.840.1.101.3.4.2.3"},
        };
    }
}
