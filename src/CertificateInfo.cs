using System;

namespace bridazo
{
    /// <summary>Reads the parts of a certificate's X.500 subject.</summary>
    public static class CertificateInfo
    {
        public static CertificateDetails GetCertDetails(string subject)
        {
            CertificateDetails details = new CertificateDetails();
            Org.BouncyCastle.Asn1.X509.X509Name name = new Org.BouncyCastle.Asn1.X509.X509Name(subject ?? "");
            details.SignatoryName = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.CN);
            details.OrganizationName = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.O);
            details.State = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.ST);
            details.PostalCode = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.PostalCode);
            details.Country = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.C);
            details.CertSubjectSerialNo = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.SerialNumber);
            details.CID = GetValue(name, Org.BouncyCastle.Asn1.X509.X509Name.UID);
            return details;
        }

        private static string GetValue(Org.BouncyCastle.Asn1.X509.X509Name name, Org.BouncyCastle.Asn1.DerObjectIdentifier oid)
        {
            var values = name.GetValueList(oid);
            return values.Count > 0 ? values[0] : "";
        }
    }
}
