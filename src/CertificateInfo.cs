using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace bridazo
{
    /// <summary>Reads the parts of a certificate's X.500 subject.</summary>
    public static class CertificateInfo
    {
        private static readonly Regex Part = new Regex(@"(?:^|,)\s*([A-Za-z0-9.]+)\s*=\s*(""(?:[^""]|"""")*""|[^,]*)");

        /// <summary>The subject (as X509Certificate2.Subject gives it) split into CertificateDetails.</summary>
        public static CertificateDetails GetCertDetails(string subject)
        {
            Dictionary<string, string> parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Part.Matches(subject ?? ""))
            {
                string value = m.Groups[2].Value.Trim();
                if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
                {
                    value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
                }
                if (!parts.ContainsKey(m.Groups[1].Value))
                {
                    parts.Add(m.Groups[1].Value, value);
                }
            }
            return new CertificateDetails
            {
                SignatoryName = Get(parts, "CN"),
                OrganizationName = Get(parts, "O"),
                State = Get(parts, "S", "ST"),
                PostalCode = Get(parts, "PostalCode", "OID.2.5.4.17"),
                Country = Get(parts, "C"),
                CertSubjectSerialNo = Get(parts, "SERIALNUMBER", "OID.2.5.4.5"),
                CID = Get(parts, "UID", "OID.0.9.2342.19200300.100.1.1"),
            };
        }

        private static string Get(Dictionary<string, string> parts, params string[] names)
        {
            foreach (string name in names)
            {
                if (parts.TryGetValue(name, out string value))
                {
                    return value;
                }
            }
            return "";
        }
    }
}
