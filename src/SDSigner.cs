/*
 * Provides PDF utilities that work on in-memory byte arrays through the Syncfusion PDF library:
 * license-key validation, inserting or appending blank pages, reading and validating signatures,
 * page count and size, merging, extracting pages by range or by text, and stamping image, text or
 * barcode marks. Nearly every method follows one path: load the bytes into a PdfLoadedDocument,
 * change or read it, save into a MemoryStream, close, and return the stream's bytes. Failure
 * handling differs by method: transaction responses carry the original bytes plus a message, merge
 * and extract return null, and the rest rethrow. License state is held in static members, so a
 * successful SetLicenseKey call is seen by every instance.
 */
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Reflection;
using System.Net.Sockets;

namespace bridazo
{
    public partial class SDSigner
    {
        private int CounterOtherthanPdfSigningAttempt;
        /// <summary>
        /// Shared by all instances; the constructor sets it to true when both library files are
        /// found, and nothing shown here sets it back to false.
        /// </summary>
        private static bool IsExternalLibraryPresent = false;

        private APISession apiProfileInfo { get; set; }
        private HSMProfile hsmProfile { get; set; }
        private string CertThumbprint { get; set; }
        private X509Certificate2 USBCert { get; set; }
        /// <summary>
        /// Holds the ThreadID given to the constructor, 0 when none is passed.
        /// </summary>
        private int _ThreadId { get; set; }
        private int SizeOrPages;
        /// <summary>
        /// Static license flag, written by both SetLicenseKey and CheckForLicense and shared by
        /// every SDSigner instance.
        /// </summary>
        private static bool IsLicenseVersionOfLibrary { get; set; }
        private int LicenseVersion { get; set; }
        /// <summary>
        /// Validates a license key and reports the result; a key that is present but fails
        /// validation raises an exception instead of returning false.
        /// </summary>
        public static bool SetLicenseKey(string UserID,string Location, string LicenseKey)
        {
            // Only a non-empty key triggers validation; an empty or null key skips it and returns
            // whatever the static flag already holds, which is false until some call succeeds.
            if (!String.IsNullOrEmpty(LicenseKey))
            {
                IsLicenseVersionOfLibrary = CheckForLicense(UserID,Location,LicenseKey);
            }

            // CheckForLicense throws on most failures itself; this catches the remaining case
            // where it returns false, such as details that decrypt but carry a too-low version or
            // another product name.
            if (!IsLicenseVersionOfLibrary && !String.IsNullOrEmpty(LicenseKey))
            {
                throw new Exception("LicenseKey set but License validation failed.");
            }

            return IsLicenseVersionOfLibrary;
        }

        /// <summary>
        /// Decrypts the key into LicenseDetails using a site key chosen by the key's
        /// three-character prefix, then checks version and product name; any failure is logged and
        /// rethrown.
        /// </summary>
        private static bool CheckForLicense(string UserID, string Location, string LicenseKey)
        {
            // Reset first, so any exception path below leaves the flag false rather than keeping
            // an earlier success.
            IsLicenseVersionOfLibrary = false;
            try
            {
                LicenseDetails LicDetails = null;

                if (String.IsNullOrEmpty(LicenseKey))
                {
                    IsLicenseVersionOfLibrary = false;
                }
                else if (LicenseKey.StartsWith("SRV"))
                {
                    // The server-bound site key is logged and sent with UserID and Location to
                    // SharedAPI, and the reply is checked before the key is used for decryption.
                    string SiteKey = CiLicense.GetNewServerBoundSiteKey();
                    Logger.Info($"Server Bound Site Key {SiteKey}");
                    string Resp = SharedAPI.CheckSiteKeyV2(UserID, Location,SiteKey);

                    // A reply that is one of LicViolationCodes aborts with that code in the
                    // message; the catch below logs and rethrows it.
                    if (LicViolationCodes.Contains(Resp))
                    {
                        throw new Exception($"{Resp} SiteKey does not match with Registered SiteKey.");
                    }

                    // The text after the three-character prefix is decrypted from Base64 with the
                    // site key, and the UTF-8 result is parsed as JSON. Example: a key "SRVxyz"
                    // decrypts "xyz".
                    LicDetails = JsonConvert.DeserializeObject<LicenseDetails>(TPCrypto.AesDecryptBase64ToUTF8(LicenseKey.Substring(3), SiteKey));
                }
                else if (LicenseKey.StartsWith("APP"))
                {
                    // Same decryption, but the key comes from the entry assembly's name instead of
                    // the server, so no server call is made on this branch.
                    LicDetails = JsonConvert.DeserializeObject<LicenseDetails>(TPCrypto.AesDecryptBase64ToUTF8(LicenseKey.Substring(3),
                                                            CiLicense.GetApplicationBoundSiteKey(Assembly.GetEntryAssembly().GetName().Name)));
                }
                else
                {
                    // An unrecognised prefix leaves LicDetails null, so the check below throws the
                    // missing-version exception.
                    IsLicenseVersionOfLibrary = false;
                }


                // Ver must be present; a null LicDetails or an empty Ver reaches the throw in the
                // else branch.
                if (!String.IsNullOrEmpty(LicDetails?.Ver))
                {
                    // Ver must be at least this assembly's major version, and PN must equal the
                    // assembly name ignoring case. Example: Ver "3" passes a major version of 2,
                    // Ver "1" fails; a non-numeric Ver makes Convert.ToInt16 throw. On a mismatch
                    // the flag stays false and nothing is thrown.
                    if (Convert.ToInt16(LicDetails.Ver) >= Assembly.GetExecutingAssembly().GetName().Version.Major &&
                        Assembly.GetExecutingAssembly().GetName().Name.ToLower() == LicDetails.PN.ToLower())
                    {
                        IsLicenseVersionOfLibrary = true;
                    }
                }
                else
                {
                    throw new Exception("Either Licdetails or Licdetails.Ver is null. Make sure Version is set in the license details. Changing Version requires regeneration of License Key");
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and then rethrown, so a caller gets an exception rather
                // than a false result.
                Logger.Error(ex);
                throw ex;
            }


            return IsLicenseVersionOfLibrary;
        }

        /// <summary>
        /// Registers the PDF library license, records the thread id and checks for the two external
        /// library files.
        /// </summary>
        public SDSigner(int ThreadID = 0)
        {
            // Any exception from license registration is swallowed, so construction always
            // continues.
            try
            {
                Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            }
            catch{}
                
            this._ThreadId = ThreadID;

            // The relative names resolve against the process's current directory, and both files
            // must exist for the shared static flag to become true.
            if (File.Exists("BridaZo.LibExt.dll") &&
                File.Exists("itextsharp.dll"))
            {
                IsExternalLibraryPresent = true;
            }
        }

        #region File Operations

        /// <summary>
        /// Inserts a blank page in the PDF File
        /// </summary>
        /// <param name="InputFile"></param>
        /// <returns></returns>
        public TxnRespWithNoOfPages InsertBlankPageInPDF(byte[] InputFile, int PageNoBeforeWhichToAddBlankPage)
        {
            // The response starts as a failure holding the original bytes, so an early return or
            // caught exception hands back the unchanged input with TxnOutcome explaining why.
            TxnRespWithNoOfPages Resp = new TxnRespWithNoOfPages() { IsSuccess = false, ResponseFile = InputFile };

            try
            {
                // Page numbers are 1-based; zero or negative is rejected before the document is
                // even loaded.
                if (PageNoBeforeWhichToAddBlankPage <= 0)
                {
                    Resp.TxnOutcome = "PageNoBeforeWhichToAddBlankPage must be > 0";
                    return Resp;
                }

                MemoryStream outputStream = new MemoryStream();

                // The blank page goes in at index PageNo - 1: page number 1 puts it first, 3 puts
                // it between the old pages 2 and 3.
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);

                //Adding blank page before the requested page.
                ld.Pages.Insert(PageNoBeforeWhichToAddBlankPage - 1);

                // The page count read next already includes the new page, so a 3-page input
                // reports 4.
                ld.Save(outputStream);

                //No of Pages to be returned with byte array as object property
                Resp.NoOfPages = ld.Pages.Count;

                byte[] ResponseBytes = outputStream.ToArray();

                ld.Close();

                outputStream.Close();

                // Success and the new bytes are set only after the save and close finished, so any
                // exception above leaves the original bytes in the response.
                Resp.IsSuccess = true;

                Resp.ResponseFile = ResponseBytes;
            }
            catch (Exception ex)
            {
                // The text returned by Logger.ErrorMsg becomes the failure message carried back to
                // the caller.
                Resp.TxnOutcome = Logger.ErrorMsg(ex);
            }

            return Resp;
        }

        /// <summary>
        /// Appends a blank page in the end of PDF file bytes
        /// </summary>
        /// <param name="InputFile"></param>
        /// <returns></returns>
        public TxnRespWithNoOfPages AppendToBlankPageInPDF(byte[] InputFile)
        {
            // Same failure-first response as the insert method: on any exception the caller gets
            // the input bytes back with a message.
            TxnRespWithNoOfPages Resp = new TxnRespWithNoOfPages() { IsSuccess = false, ResponseFile = InputFile };

            try
            {
                MemoryStream outputStream = new MemoryStream();

                // The new page is added after the last existing page, and NoOfPages is read after
                // the save, so a 3-page input reports 4.
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);

                //Adding blank page at the end.
                ld.Pages.Add();

                ld.Save(outputStream);

                //No of Pages to be returned with byte array as object property
                Resp.NoOfPages = ld.Pages.Count;

                byte[] ResponseBytes = outputStream.ToArray();

                ld.Close();

                outputStream.Close();

                Resp.IsSuccess = true;

                Resp.ResponseFile = ResponseBytes;
            }
            catch (Exception ex)
            {
                Resp.TxnOutcome = Logger.ErrorMsg(ex);
            }

            return Resp;
        }

        /// <summary>
        /// Gets Signature Details if this PDF file has one or multiple signatures in it.
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="PasswordForProtectDocument"></param>
        /// <returns></returns>
        public List<SignatureDetails> GetSignatureDetailsFromPdfDocumentOld(byte[] InputFile, string PasswordForProtectDocument = "")
        {
            // Stays null until the first signed field is found, so a document with no signatures
            // returns null rather than an empty list.
            List<SignatureDetails> sds = null;
            try
            {
                //Load document
                PdfLoadedDocument loadedDocument = new PdfLoadedDocument(InputFile, PasswordForProtectDocument, false);

                // Maps each page object to its zero-based index, so a signature field's page can
                // be turned into a page number; the map must be complete before the fields are
                // read.
                Dictionary<PdfPageBase, int> UniquePageObjectids = new Dictionary<PdfPageBase, int>();

                for (int i = 0; i < loadedDocument.Pages.Count; i++)
                {
                    PdfPageBase Page = loadedDocument.Pages[i];
                    UniquePageObjectids.Add(Page, i);
                }

                //Get signature
                if (loadedDocument.Form != null && loadedDocument.Form.Fields != null)
                {
                    for (int i = 0; i < loadedDocument.Form.Fields.Count; i++)
                    {
                        SignatureDetails sd = new SignatureDetails();
                        // Fields that are not signature fields cast to null and are skipped, as
                        // are signature fields that hold no signature.
                        PdfLoadedSignatureField signatureField = loadedDocument.Form.Fields[i] as PdfLoadedSignatureField;

                        if (signatureField != null && signatureField.Signature != null)
                        {
                            if (sds == null)
                                sds = new List<SignatureDetails>();
                            sd.SignatureFieldName = signatureField.Name;
                            // When the field's page is not in the map, PageNo keeps its default
                            // value instead of failing.
                            if (UniquePageObjectids.ContainsKey(signatureField.Page))
                            {
                                int pageNo = UniquePageObjectids[signatureField.Page];
                                // Stored 1-based: the page at index 0 becomes page 1.
                                sd.PageNo = pageNo + 1;
                            }
                            sd.Certificated = signatureField?.Signature?.Certificated ?? false;
                            sd.ContactInfo = signatureField?.Signature?.ContactInfo ?? "";
                            sd.LocationInfo = signatureField?.Signature?.LocationInfo ?? "";
                            sd.Reason = signatureField?.Signature?.Reason ?? "";
                            // Subject and issuer parts come from the certificate's distinguished
                            // names, "C" for country and "O" for organization; SignedBy falls back
                            // to an empty string.
                            sd.SignedBy = signatureField?.Signature?.Certificate?.SubjectName ?? "";
                            sd.SignedDate = signatureField.Signature.SignedDate;
                            sd.SubjectCountry = signatureField?.Signature?.Certificate.GetValue("C", PdfCertificateField.Subject);
                            sd.SubjectOrganization = signatureField?.Signature?.Certificate.GetValue("O", PdfCertificateField.Subject);
                            sd.IssuerName = signatureField?.Signature?.Certificate.IssuerName;
                            sd.IssuerOrganization = signatureField?.Signature?.Certificate.GetValue("O", PdfCertificateField.Issuer);
                            sd.IssuerCountry = signatureField?.Signature?.Certificate.GetValue("C", PdfCertificateField.Issuer);
                            sd.ValidFrom = signatureField.Signature.Certificate.ValidFrom;
                            sd.ValidTo = signatureField.Signature.Certificate.ValidTo;
                            sds.Add(sd);
                        }
                    }
                }
                UniquePageObjectids.Clear();
                // Closes the document completely once every field has been read.
                loadedDocument.Close(true);
            }
            catch (System.Exception ex)
            {
                // Any load or read failure, such as a wrong password, is rethrown to the caller.
                throw ex;
            }
            return sds;
        }

        /// <summary>
        /// Gets Signature Details if this PDF file has one or multiple signatures in it.
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="PasswordForProtectDocument"></param>
        /// <param name="RootCertificateCollection"></param>
        /// <returns></returns>
        public List<SignatureDetails> GetSignatureDetailsFromPdfDocument(byte[] InputFile, string PasswordForProtectDocument = "", X509CertificateCollection RootCertificateCollection = null)
        {
            // Builds the same per-signature details as GetSignatureDetailsFromPdfDocumentOld and
            // adds each signature's validation result; it also returns null when no signed field
            // exists.
            List<SignatureDetails> sds = null;
            try
            {
                //Load document
                PdfLoadedDocument loadedDocument = new PdfLoadedDocument(InputFile, PasswordForProtectDocument, false);

                // Page object to zero-based index, built before any field is examined, so each
                // signature can report a 1-based page number.
                Dictionary<PdfPageBase, int> UniquePageObjectids = new Dictionary<PdfPageBase, int>();

                for (int i = 0; i < loadedDocument.Pages.Count; i++)
                {
                    PdfPageBase Page = loadedDocument.Pages[i];
                    UniquePageObjectids.Add(Page, i);
                }

                //Get signature
                if (loadedDocument.Form != null && loadedDocument.Form.Fields != null)
                {
                    for (int i = 0; i < loadedDocument.Form.Fields.Count; i++)
                    {
                        SignatureDetails sd = new SignatureDetails();
                        PdfLoadedSignatureField signatureField = loadedDocument.Form.Fields[i] as PdfLoadedSignatureField;

                        if (signatureField != null && signatureField.Signature != null)
                        {
                            if (sds == null)
                                sds = new List<SignatureDetails>();
                            sd.SignatureFieldName = signatureField.Name;
                            if (UniquePageObjectids.ContainsKey(signatureField.Page))
                            {
                                int pageNo = UniquePageObjectids[signatureField.Page];
                                sd.PageNo = pageNo + 1;
                            }
                            sd.Certificated = signatureField?.Signature?.Certificated ?? false;
                            sd.ContactInfo = signatureField?.Signature?.ContactInfo ?? "";
                            sd.LocationInfo = signatureField?.Signature?.LocationInfo ?? "";
                            sd.Reason = signatureField?.Signature?.Reason ?? "";
                            sd.SignedBy = signatureField?.Signature?.Certificate?.SubjectName ?? "";
                            sd.SignedDate = signatureField.Signature.SignedDate;
                            sd.SubjectCountry = signatureField?.Signature?.Certificate.GetValue("C", PdfCertificateField.Subject);
                            sd.SubjectOrganization = signatureField?.Signature?.Certificate.GetValue("O", PdfCertificateField.Subject);
                            sd.IssuerName = signatureField?.Signature?.Certificate.IssuerName;
                            sd.IssuerOrganization = signatureField?.Signature?.Certificate.GetValue("O", PdfCertificateField.Issuer);
                            sd.IssuerCountry = signatureField?.Signature?.Certificate.GetValue("C", PdfCertificateField.Issuer);
                            sd.ValidFrom = signatureField.Signature.Certificate.ValidFrom;
                            sd.ValidTo = signatureField.Signature.Certificate.ValidTo;

                            PdfSignatureValidationResult psvr = null;
                            // When root certificates are supplied they are passed to
                            // ValidateSignature; otherwise the parameterless overload is used.
                            if (RootCertificateCollection != null)
                            {
                                psvr = signatureField.ValidateSignature(RootCertificateCollection);
                            }
                            else
                            {
                                psvr = signatureField.ValidateSignature();
                            }

                            // The library's validation result is copied field by field into the
                            // program's own SignatureValidationResult for this signature.
                            sd.SignatureValidationInfo = new SignatureValidationResult();
                            sd.SignatureValidationInfo.Certificates = psvr.Certificates;
                            sd.SignatureValidationInfo.IsCertificated = psvr.IsCertificated;
                            sd.SignatureValidationInfo.IsDocumentModified = psvr.IsDocumentModified;
                            sd.SignatureValidationInfo.IsSignatureValid = psvr.IsSignatureValid;

                            // Revocation details are filled only when the library supplies them;
                            // otherwise RevocationDetails is not assigned here.
                            if (psvr.RevocationResult != null)
                            {
                                sd.SignatureValidationInfo.RevocationDetails = new SignatureValidationResult.RevocationDtls();
                                sd.SignatureValidationInfo.RevocationDetails.IsRevokedCRL = psvr.RevocationResult.IsRevokedCRL;
                                // The status enums are converted by numeric value, so the
                                // program's enum members must keep the same numbers as the
                                // library's for the statuses to mean the same.
                                sd.SignatureValidationInfo.RevocationDetails.OcspRevocationStatus = (RevocationStatusTypes)psvr.RevocationResult.OcspRevocationStatus;
                            }

                            sd.SignatureValidationInfo.SignatureAlgorithm = psvr.SignatureAlgorithm;
                            sd.SignatureValidationInfo.SignatureFieldName = psvr.SignatureName;
                            sd.SignatureValidationInfo.SignatureStatus = (SignatureStatusType)psvr.SignatureStatus;
                            sd.SignatureValidationInfo.CryptographicStandard = (CryptographicStandardType)psvr.CryptographicStandard;

                            // Timestamp details are copied only when the signature carries
                            // timestamp information.
                            if (psvr.TimeStampInformation != null)
                            {
                                sd.SignatureValidationInfo.TimeStampInformation = new SignatureValidationResult.TimeStampInfo();
                                sd.SignatureValidationInfo.TimeStampInformation.IsValid = psvr.TimeStampInformation.IsValid;
                                sd.SignatureValidationInfo.TimeStampInformation.Time = psvr.TimeStampInformation.Time;
                                sd.SignatureValidationInfo.TimeStampInformation.TimeStampPolicyId = psvr.TimeStampInformation.TimeStampPolicyId;
                            }

                            // The error list is created only when at least one error exists;
                            // otherwise it is not assigned here, so readers must allow for it
                            // being unset.
                            if (psvr.SignatureValidationErrors != null && psvr.SignatureValidationErrors.Count > 0)
                            {
                                sd.SignatureValidationInfo.SignatureValidationErrors = new List<Exception>();
                                foreach (var ex in psvr.SignatureValidationErrors)
                                {
                                    sd.SignatureValidationInfo.SignatureValidationErrors.Add(ex);
                                }
                            }

                            sds.Add(sd);
                        }

                    }
                }
                // The page map is cleared and the document closed only after all fields are
                // processed.
                UniquePageObjectids.Clear();
                loadedDocument.Close(true);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return sds;
        }

        /// <summary>
        /// Gets no of pages in PDF. Useful to find if this PDF qualifies for bulk signing i.e no of pages =< max allowable pages
        /// </summary>
        /// <param name="InputFile"></param>
        /// <returns></returns>
        public int GetNoOfPagesInPDF(byte[] InputFile)
        {
            // Loads the document only to read its page count, then closes it; a load failure is
            // rethrown.
            try
            {
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);

                int PageCount = ld.Pages.Count;

                ld.Close();

                return PageCount;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets X Y Position for the Requested page.
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="PageNo"></param>
        /// <returns></returns>
        public PDFPageInformation GetPdfPageInfo(byte[] InputFile, int PageNo = 1)
        {
            // Returns the size and corner points of one page; the page count read below plays no
            // part in the result.
            try
            {
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);

                int PageCount = ld.Pages.Count;

                // PageNo is 1-based with default 1; 0 or a number above the page count makes the
                // lookup fail, and the exception is rethrown.
                PdfLoadedPage page = ld.Pages[PageNo - 1] as PdfLoadedPage;

                // Corners are given with y growing downward from the top-left origin. Example: a
                // 595 x 842 page gives TopRight (595, 0), BottomLeft (0, 842) and BottomRight
                // (595, 842).
                PDFPageInformation pgInfo = new PDFPageInformation()
                {
                    Width = page.Size.Width,
                    Height = page.Size.Height,
                    TopLeftPosition = new System.Drawing.PointF(0f, 0f),
                    TopRightPosition = new System.Drawing.PointF(page.Size.Width, 0f),
                    BottomLeftPosition = new System.Drawing.PointF(0f, page.Size.Height),
                    BottomRightPosition = new System.Drawing.PointF(page.Size.Width, page.Size.Height)
                };

                ld.Close();

                return pgInfo;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Merges two PDF files into one and returns the result as byte array
        /// </summary>
        /// <param name="File1"></param>
        /// <param name="File2"></param>
        /// <returns>The merged file, or null when the merge fails.</returns>
        public byte[] MergePDFFile(byte[] File1, byte[] File2)
        {
            // File2's pages, from index 0 through its last index, are appended after File1's, so a
            // 3-page and a 2-page file give 5 pages in that order.
            try
            {
                //Created memorystream
                MemoryStream outputStream = new MemoryStream();
                //Load destination PDF
                PdfLoadedDocument pdfDocument1 = new PdfLoadedDocument(File1);
                //Load source PDF
                PdfLoadedDocument pdfDocument2 = new PdfLoadedDocument(File2);
                //Imports from one to another
                pdfDocument1.ImportPageRange(pdfDocument2, 0, pdfDocument2.Pages.Count - 1);
                //Save output PDF

                pdfDocument1.Save(outputStream);
                //Get output PDF as a byte data.

                byte[] ResponseBytes = outputStream.ToArray();
                // Both documents are closed only after the merged output has been saved and copied
                // out of the stream.
                pdfDocument2.Close();
                pdfDocument1.Close();
                outputStream.Close();

                return ResponseBytes;
            }
            catch (System.Exception)
            {
                // Any failure returns null, never the first file as if merged.
                return null;
            }
        }

        /// <summary>
        /// Extracts a page with in given range from the existing file
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="FromPageNo"></param>
        /// <param name="ToPageNo"></param>
        /// <returns>The extracted pages, or null when the extraction fails.</returns>
        public byte[] ExtractPDFPage(byte[] InputFile, int FromPageNo, int ToPageNo)
        {
            // Keeps pages FromPageNo through ToPageNo, both 1-based and inclusive, by deleting
            // every other page from the loaded copy.
            try
            {
                
                //Created memorystream
                MemoryStream outputStream = new MemoryStream();
                //Load source PDF
                PdfLoadedDocument pdfDocument1 = new PdfLoadedDocument(InputFile, true);

                // Deleting page i shifts later pages down one slot, so i steps back and both
                // bounds are lowered to stay aligned. Example: 5 pages, From 2, To 3: page 1 is
                // removed and the bounds become 1 and 2; pages 2 and 3 are kept at slots 0 and 1;
                // pages 4 and 5 fall above the bound and are removed, leaving pages 2 and 3.
                for (int i = 0; i < pdfDocument1.Pages.Count; i++)
                {
                    if ((i + 1 < FromPageNo) || (i + 1 > ToPageNo))
                    {
                        pdfDocument1.Pages.RemoveAt(i);
                        ToPageNo--;
                        // FromPageNo is lowered only for pages removed before the range, because
                        // only those shift the range's start.
                        if (i + 1 < FromPageNo) FromPageNo--;
                        i--;
                    }
                }

                pdfDocument1.Save(outputStream);
                pdfDocument1.Close(true);
                //Get output PDF as a byte data.

                byte[] ResponseBytes = outputStream.ToArray();
                outputStream.Close();

                return ResponseBytes;
            }
            catch (System.Exception)
            {
                // On any failure null comes back, not the original bytes as if extracted.
                return null;
            }
        }

        /// <summary>
        /// Extracts a page with a search text from the exisitng file
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="SearchText"></param>
        /// <returns>The extracted pages, or null when the extraction fails.</returns>
        public byte[] ExtractPDFPage(byte[] InputFile, string SearchText)
        {
            try
            {
                //Created memorystream
                MemoryStream outputStream = new MemoryStream();
                //Load source PDF
                PdfLoadedDocument pdfDocument1 = new PdfLoadedDocument(InputFile);

                for (int i = 0; i < pdfDocument1.Pages.Count; i++)
                {
                    // Each page's extracted text and the search text are both lowered to do a
                    // case-insensitive substring test.
                    if (!pdfDocument1.Pages[i].ExtractText().ToLower().Contains(SearchText.ToLower()))
                    {
                        // Removing page i moves the next page into slot i, so i is stepped back to
                        // test that page too. The match is case-insensitive; a null SearchText, or a
                        // save with no page left, gives null.
                        pdfDocument1.Pages.Remove(pdfDocument1.Pages[i]);
                        i--;
                    }

                }
                pdfDocument1.Save(outputStream);
                pdfDocument1.Close(true);
                //Get output PDF as a byte data.

                byte[] ResponseBytes = outputStream.ToArray();
                outputStream.Close();

                return ResponseBytes;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Useful in scenarios where you need to add WaterMark before signing a PDF
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="docWatermarkSetting"></param>
        /// <returns></returns>
        public byte[] GetDocumentWithWatermark(string InputFile, DocumentWatermark docWatermarkSetting)
        {
            // Reads the whole file at the given path and hands the bytes to the byte-array
            // overload.
            return GetDocumentWithWatermark(File.ReadAllBytes(InputFile), docWatermarkSetting);
        }

        private byte[] GetDocumentWithWatermark(byte[] InputFile, DocumentWatermark docWatermarkSetting)
        {
            // Null settings return the input bytes unchanged, without loading the document.
            if (docWatermarkSetting != null)
            {
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);
                MemoryStream outputStream = new MemoryStream();

                // Every page gets the image watermark, the text watermark, or both, depending on
                // which settings are present.
                for (int pnp = 0; pnp < ld.Pages.Count; pnp++)
                {
                    if (docWatermarkSetting.DocWatermarkImage != null)
                    {
                        PdfLoadedPage lpage = ld.Pages[pnp] as PdfLoadedPage;
                        // A new bitmap is built from the same image bytes for each page.
                        PdfBitmap image = new PdfBitmap(new MemoryStream(docWatermarkSetting.DocWatermarkImage));
                        // Transparency is set on the page's graphics before the image is drawn, so
                        // the image appears at 20% opacity.
                        lpage.Graphics.SetTransparency(0.2f);
                        // Centres the image, at its size in points, on the page. Example: a
                        // 612-wide page and an image 200 points wide give x = 306 - 100 = 206.
                        lpage.Graphics.DrawImage(image, (lpage.Size.Width / 2) - (image.PhysicalDimension.Width / 2), (lpage.Size.Height / 2) - (image.PhysicalDimension.Height / 2));
                    }

                    // Text is drawn only when WatermarkText is non-empty, so the ?? "" fallback
                    // below never changes the value.
                    if (!String.IsNullOrEmpty(docWatermarkSetting.WatermarkText))
                    {
                        DrawTextWaterMark(ld, pnp, docWatermarkSetting.WatermarkText ?? "", docWatermarkSetting.WatermarkFont);
                    }

                }
                // The document is saved once, after every page has been marked.
                ld.Save(outputStream);

                ld.Close();
                byte[] ResponseBytes = outputStream.ToArray();
                outputStream.Close();

                return ResponseBytes;
            }
            else
                return InputFile;
        }

        /// <summary>
        /// Draws a barcode image, built from BarcodeText by GenerateBarCodeZXing, at the X and Y
        /// position on the pages chosen by BarcodeOnPage.
        /// </summary>
        private byte[] GetDocumentWithBarcode(byte[] InputFile, BarcodeSettings BarcodeSetting)
        {
            //Authentication bar-codes must be applied after doc watermark is applied
            // An empty or null BarcodeText leaves the input bytes returned unchanged, with nothing
            // loaded.
            if (BarcodeSetting != null && !String.IsNullOrEmpty(BarcodeSetting.BarcodeText))
            {
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);
                MemoryStream outputStream = new MemoryStream();

                PdfBitmap image;
                // Each case builds a fresh bitmap from the generated barcode bytes for every page
                // it draws on.
                switch (BarcodeSetting.BarcodeOnPage)
                {
                    case BarcodeOnPageType.FirstPage:
                        // First page is index 0; a document with no pages makes this lookup throw,
                        // and nothing here catches it.
                        PdfLoadedPage lpage = ld.Pages[0] as PdfLoadedPage;
                        image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                        lpage.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        break;
                    case BarcodeOnPageType.LastPage:
                        // The last page sits at index Count - 1; for a 4-page document that is
                        // index 3.
                        PdfLoadedPage llastpage = ld.Pages[ld.Pages.Count - 1] as PdfLoadedPage;
                        image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                        llastpage.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        break;
                    case BarcodeOnPageType.AllPages:
                        foreach (PdfLoadedPage l in ld.Pages)
                        {
                            image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                            l.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        }
                        break;
                    case BarcodeOnPageType.CustomPageNumber:
                        // CustomPageNos holds 1-based numbers separated by commas. Example: "1,3"
                        // draws on indexes 0 and 2; a non-numeric or out-of-range entry throws,
                        // and that exception is not caught here.
                        string[] PageNoList = BarcodeSetting?.CustomPageNos.Split(',');
                        for (int i = 0; i < PageNoList.Length; i++)
                        {
                            PdfLoadedPage ccpage = ld.Pages[Convert.ToInt16(PageNoList[i]) - 1] as PdfLoadedPage;
                            image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                            ccpage.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        }
                        break;
                    case BarcodeOnPageType.OddPages:
                        // Indexes 0, 2, 4 and so on, which are pages 1, 3, 5 in 1-based numbering.
                        for (int i = 0; i < ld.Pages.Count; i = i + 2)
                        {
                            PdfLoadedPage ccpage = ld.Pages[i] as PdfLoadedPage;
                            image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                            ccpage.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        }
                        break;
                    case BarcodeOnPageType.EvenPages:
                        // Indexes 1, 3 and so on, which are pages 2, 4; a 1-page document gets no
                        // barcode.
                        for (int i = 1; i < ld.Pages.Count; i = i + 2)
                        {
                            PdfLoadedPage ccpage = ld.Pages[i] as PdfLoadedPage;
                            image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                            ccpage.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        }
                        break;
                    case BarcodeOnPageType.FirstAndLastPage:
                        // On a 1-page document the first and last page are the same, so that page
                        // receives the barcode twice at the same spot.
                        PdfLoadedPage llpage = ld.Pages[0] as PdfLoadedPage;
                        image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                        llpage.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);

                        PdfLoadedPage llastpage1 = ld.Pages[ld.Pages.Count - 1] as PdfLoadedPage;
                        image = new PdfBitmap(new MemoryStream(GenerateBarCodeZXing(BarcodeSetting.BarcodeText)));
                        llastpage1.Graphics.DrawImage(image, BarcodeSetting.X, BarcodeSetting.Y);
                        break;
                    // An unknown placement draws nothing, but the document is still saved and
                    // returned as new bytes.
                    default:
                        break;

                }
                ld.Save(outputStream);

                ld.Close();
                byte[] ResponseBytes = outputStream.ToArray();
                outputStream.Close();

                return ResponseBytes;
            }
            else
                return InputFile;
        }

        /// <summary>
        /// Same as the all-pages watermark overload, but marks only the 1-based page PageNo.
        /// </summary>
        private byte[] GetDocumentWithWatermark(byte[] InputFile, DocumentWatermark docWatermarkSetting, int PageNo)
        {
            if (docWatermarkSetting != null)
            {
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile);
                MemoryStream outputStream = new MemoryStream();

                if (docWatermarkSetting.DocWatermarkImage != null)
                {
                    // PageNo is 1-based, so page 1 is index 0; an out-of-range number makes the
                    // lookup throw.
                    PdfLoadedPage lpage = ld.Pages[PageNo - 1] as PdfLoadedPage;
                    PdfBitmap image = new PdfBitmap(new MemoryStream(docWatermarkSetting.DocWatermarkImage));
                    lpage.Graphics.SetTransparency(0.2f);
                    lpage.Graphics.DrawImage(image, (lpage.Size.Width / 2) - (image.PhysicalDimension.Width / 2), (lpage.Size.Height / 2) - (image.PhysicalDimension.Height / 2));
                }

                if (!String.IsNullOrEmpty(docWatermarkSetting.WatermarkText))
                {
                    // The text watermark goes on the same zero-based index that the image used.
                    DrawTextWaterMark(ld, PageNo - 1, docWatermarkSetting.WatermarkText ?? "", docWatermarkSetting.WatermarkFont);
                }


                ld.Save(outputStream);

                ld.Close();
                byte[] ResponseBytes = outputStream.ToArray();
                outputStream.Close();

                return ResponseBytes;
            }
            else
                return InputFile;
        }

        #endregion



    }

}
