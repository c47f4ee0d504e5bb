// Signs the first page of a PDF with a pfx and reads the signature back.
// Usage: Example.exe input.pdf cert.pfx password output.pdf
using System;
using System.IO;
using bridazo;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: Example.exe input.pdf cert.pfx password output.pdf");
                return 2;
            }
            var signer = new SDSigner();
            var setting = new SignatureSetting
            {
                SignatureSource = SignatureSources.pfx,
                PfxDetails = new PfxDetail { CertificateFile = File.ReadAllBytes(args[1]), CertificatePassword = args[2] },
                PositionSettings = new PositionSetting { SignOnPage = SignOnPageType.FirstPage, SignaturePosition = SignaturePositionType.BottomRight },
                TextAppearenceSettings = new TextAppearenceSetting(),
            };
            TxnRespWithFile resp = signer.SignPDFDocument(File.ReadAllBytes(args[0]), setting);
            Console.WriteLine($"IsSuccess: {resp.IsSuccess}  TxnOutcome: {resp.TxnOutcome}");
            if (!resp.IsSuccess)
            {
                return 1;
            }
            File.WriteAllBytes(args[3], resp.SignedFile);
            foreach (SignatureDetails sd in signer.GetSignatureDetailsFromPdfDocument(resp.SignedFile))
            {
                Console.WriteLine($"Signed by: {sd.SignedBy}  page: {sd.PageNo}  valid: {sd.SignatureValidationInfo.IsSignatureValid}");
            }
            return 0;
        }
    }
}
