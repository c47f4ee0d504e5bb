/*
 * Produces signed output for non-PDF files and lays out the visible signature box used when
 * signing a PDF. SignOtherFile first runs its gate checks and loads the certificate. It then gets
 * a CMS signature over the input bytes from the configured source and puts the base64 input, the
 * signature and the certificate chain into the tags of a template the caller supplies.
 * SignIcegateFile instead appends the signature, chain and signer version to the input itself,
 * either as a digSign JSON member or as tagged lines after the text. Both methods share this
 * instance's attempt counter, which limits unlicensed use and rises only on success; both report
 * failures through TxnRespWithFile rather than throwing, and their Async forms run them on the
 * thread pool. SetAppearence builds the signature text, sizes and places its rectangle on the
 * page, and draws the text, an optional image and an optional page image.
 */
using Newtonsoft.Json;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace bridazo
{
    public partial class SDSigner
    {

        #region Signing Other File Methods
     
        /// <summary>
        /// Method to Sign Other File in Current Process (Async Version)
        /// </summary>
        /// <param name="InputFile">Content of File to Sign</param>
        /// <param name="profSignatureSetting">Signature Profile Setting</param>
        /// <param name="TemplateType">Content Type of File</param>
        /// <param name="SignatureTemplate">Template With Tag to Create Signed File</param>
        /// <param name="OutputFile">File Path to Write Signed File</param>
        /// <returns>Signed File As Byte() and Signing outcome as 'TxnRespWithFile' Object</returns>
        public async Task<TxnRespWithFile> SignOtherFileAsync(Byte[] InputFile, SignatureSetting profSignatureSetting, TemplateTypes TemplateType, String SignatureTemplate, String OutputFile = "")
        {
            // Runs the synchronous SignOtherFile on a thread-pool thread and awaits it, so the
            // checks and result are identical to a direct call, including the read and increment
            // of this instance's attempt counter.
            return await Task.Run(() => SignOtherFile(InputFile, profSignatureSetting, TemplateType, SignatureTemplate, OutputFile));
        }

        /// <summary>
        /// Method to Sign Other File in Current Process
        /// </summary>
        /// <param name="InputFile">Content of File to Sign</param>
        /// <param name="profSignatureSetting">Signature Profile Setting</param>
        /// <param name="TemplateType">Content Type of File</param>
        /// <param name="SignatureTemplate">Template With Tag to Create Signed File</param>
        /// <param name="OutputFile">File Path to Write Signed File</param>
        /// <returns>Signed File As Byte() and Signing outcome as 'TxnRespWithFile' Object</returns>
        public TxnRespWithFile SignOtherFile(Byte[] InputFile, SignatureSetting profSignatureSetting, TemplateTypes TemplateType, String SignatureTemplate, String OutputFile = "")
        {
            // The result starts as a failure with no file. Each early return below fills only
            // TxnOutcome, so IsSuccess becomes true only after every step, including the optional
            // file write, has finished.
            TxnRespWithFile objTxn = new TxnRespWithFile() { IsSuccess = false, SignedFile = null, TxnOutcome = "" };

            try
            {
                // Without a licence, the count of completed non-PDF signings is compared with
                // MaxOtherthanPdfSigningAttempt before anything else is checked. SignIcegateFile
                // reads and increments the same counter, so signings through either method use up
                // one shared allowance.
                if (!IsLicenseVersionOfLibrary && CounterOtherthanPdfSigningAttempt >= MaxOtherthanPdfSigningAttempt)
                {
                    objTxn.TxnOutcome = "Maximum 3 files can be signed in Demo Version of Library.";
                    return objTxn;
                }

                // Checked before the input and before GetSigningCertificate, which receives this
                // setting, so a missing profile is the first problem reported.
                if (profSignatureSetting == null)
                {
                    objTxn.TxnOutcome = "Signature Setting Not Provided.";
                    return objTxn;
                }

                // An empty array is treated the same as null, so a zero-length file is never
                // signed or written.
                if (InputFile == null || InputFile.Length == 0)
                {
                    objTxn.TxnOutcome = "Input File Not Provided.";
                    return objTxn;
                }

                // The certificate is loaded for every signature source, including API and HSM,
                // because its chain is embedded in the output in all cases. On failure, the
                // helper's own message is passed through unchanged.
                TxnRespWithObj<X509Certificate2> objTxnCert = GetSigningCertificate(profSignatureSetting);
                if (!objTxnCert.IsSuccess)
                {
                    objTxn.TxnOutcome = objTxnCert.TxnOutcome;
                    return objTxn;
                }

                // Base64 of the input exactly as given, used to fill the OrgDataTag placeholder;
                // it is taken before any template handling.
                String OrgDataB64 = Convert.ToBase64String(InputFile);
                String certificateChain = GetCertificateChain(objTxnCert.RespObj);
                String CMSSignedData = "";

                // Chooses how the CMS signature over the raw input bytes is made: pfx and USBToken
                // share one local-certificate path, while API and HSM each use their own helper.
                // ClientUSB returns with a message before the counter is touched, so it uses none
                // of the allowance.
                switch (profSignatureSetting.SignatureSource)
                {
                    case SignatureSources.API:
                        CMSSignedData = SignDataUsingAPI(InputFile);
                        break;
                    case SignatureSources.pfx:
                    case SignatureSources.USBToken:
                        CMSSignedData = SignedDataWithCertOrUSB(objTxnCert.RespObj, InputFile);
                        break;
                    case SignatureSources.HSM:
                        CMSSignedData = SignDataUsingHSM(InputFile);
                        break;
                    case SignatureSources.ClientUSB:
                        objTxn.TxnOutcome = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
                        return objTxn;
                }

                // A template that begins with _# acts as a trailer: the input, decoded as UTF-8,
                // is placed in front of it with a newline, so the result is the original text
                // followed by the filled tags. Any other template stands alone, and the input
                // appears only through its tags.
                if (SignatureTemplate.StartsWith("_#"))
                {
                    SignatureTemplate = Encoding.UTF8.GetString(InputFile) + Environment.NewLine + SignatureTemplate;
                }


                // For icegatejson each value is wrapped in double quotes, so a tag written bare in
                // the template becomes a JSON string value; the values go in as they are, without
                // escaping. Other types substitute the plain text. Replace changes every
                // occurrence of a tag, and a tag missing from the template is simply not used.
                if (TemplateType == TemplateTypes.icegatejson)
                {
                    SignatureTemplate = SignatureTemplate.Replace(OrgDataTag, "\"" + OrgDataB64 + "\"");
                    SignatureTemplate = SignatureTemplate.Replace(SignedDataTag, "\"" + CMSSignedData + "\"");
                    SignatureTemplate = SignatureTemplate.Replace(CertificateChainTag, "\"" + certificateChain + "\"");
                }
                else
                {
                    SignatureTemplate = SignatureTemplate.Replace(OrgDataTag, OrgDataB64);
                    SignatureTemplate = SignatureTemplate.Replace(SignedDataTag, CMSSignedData);
                    SignatureTemplate = SignatureTemplate.Replace(CertificateChainTag, certificateChain);

                }

                // The result is the filled template, not the input, encoded as UTF-8.
                objTxn.SignedFile = Encoding.UTF8.GetBytes(SignatureTemplate);
                // Writing to disk is optional. If the write throws, the catch below reports
                // failure, although SignedFile has already been set by then.
                if (!String.IsNullOrEmpty(OutputFile))
                {
                    File.WriteAllBytes(OutputFile, objTxn.SignedFile);
                }
                objTxn.IsSuccess = true;
                // The counter rises only after success, so rejected or failed calls do not count
                // toward the unlicensed limit.
                CounterOtherthanPdfSigningAttempt++;
            }
            catch (Exception ex)
            {
                // Any exception, whether from a signing helper, template handling or the file
                // write, becomes a failed result carrying its message, and IsSuccess stays false.
                objTxn.TxnOutcome = ex.Message;
            }

            return objTxn;
        }

       
        #endregion

        #region Signing Icegate File
     
        /// <summary>
        /// Method to Sign ICEGATE File in Current Process (Async Version)
        /// </summary>
        /// <param name="InputFile">Content of File to Sign</param>
        /// <param name="profSignatureSetting">Signature Profile Setting</param>
        /// <param name="TemplateType">Content Type of File</param>
        /// <param name="ContetnToSign">Content to Sign - ltrRaw or IEGRawData</param>
        /// <param name="OutputFile">File Path to Write Signed File</param>
        /// <returns>Signed File As Byte() and Signing outcome as 'TxnRespWithFile' Object</returns>
        public async Task<TxnRespWithFile> SignIcegateFileAsync(Byte[] InputFile, SignatureSetting profSignatureSetting, TemplateTypes TemplateType, ContentToSignTypes ContetnToSign, String OutputFile = "")
        {
            // Runs SignIcegateFile on a thread-pool thread and awaits it; the behaviour and the
            // shared counter update are the same as in a direct call.
            return await Task.Run(() => SignIcegateFile(InputFile, profSignatureSetting, TemplateType, ContetnToSign, OutputFile));
        }


        /// <summary>
        /// Method to Sign ICEGATE File in Current Process
        /// </summary>
        /// <param name="InputFile">Content of File to Sign</param>
        /// <param name="profSignatureSetting">Signature Profile Setting</param>
        /// <param name="TemplateType">Content Type of File</param>
        /// <param name="ContetnToSign">Content to Sign - ltrRaw or IEGRawData</param>
        /// <param name="OutputFile">File Path to Write Signed File</param>
        /// <returns>Signed File As Byte() and Signing outcome as 'TxnRespWithFile' Object</returns>
        public TxnRespWithFile SignIcegateFile(Byte[] InputFile, SignatureSetting profSignatureSetting, TemplateTypes TemplateType, ContentToSignTypes ContetnToSign, String OutputFile = "")
        {
            // Identifies the signer build: a fixed prefix followed by the executing assembly's
            // version. It is written into the digSign member or the SIGNER-VERSION tag.
            String SignerVersion = "BridaZo.lib " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Starts as a failure; only the last steps of the try block set IsSuccess.
            TxnRespWithFile objTxn = new TxnRespWithFile() { IsSuccess = false, SignedFile = null, TxnOutcome = "" };

            try
            {
                // The same unlicensed gate as in SignOtherFile, reading the counter both methods
                // share.
                if (!IsLicenseVersionOfLibrary && CounterOtherthanPdfSigningAttempt >= MaxOtherthanPdfSigningAttempt)
                {
                    objTxn.TxnOutcome = "Maximum 3 files can be signed in Demo Version of Library.";
                    return objTxn;
                }

                if (profSignatureSetting == null)
                {
                    objTxn.TxnOutcome = "Signature Setting Not Provided.";
                    return objTxn;
                }

                if (InputFile == null || InputFile.Length == 0)
                {
                    objTxn.TxnOutcome = "Input File Not Provided.";
                    return objTxn;
                }

                // As in SignOtherFile, the certificate is needed for every source because its
                // chain goes into the output.
                TxnRespWithObj<X509Certificate2> objTxnCert = GetSigningCertificate(profSignatureSetting);
                if (!objTxnCert.IsSuccess)
                {
                    objTxn.TxnOutcome = objTxnCert.TxnOutcome;
                    return objTxn;
                }

                // ContentToSign holds the bytes the signature covers, which can differ from the
                // bytes written out. objICEJson starts as an empty model, so the later code has an
                // object even when the input is not parsed as JSON.
                Byte[] ContentToSign = null;
                ICEGATEJson objICEJson = new ICEGATEJson();

                #region Get Content To Sign

                // Only icegatejson parses the input. Malformed JSON makes the deserializer throw,
                // and the catch turns that into the returned message.
                if (TemplateType == TemplateTypes.icegatejson)
                {
                    // Input is read as UTF-8 here and again when building the output.
                    objICEJson = JsonConvert.DeserializeObject<ICEGATEJson>(Encoding.UTF8.GetString(InputFile));

                    // headerField signs the re-serialized form; every other content choice signs
                    // the input bytes as given.
                    if (ContetnToSign == ContentToSignTypes.headerField)
                    {
                        // For headerField the signed bytes are the re-serialized, indented form of the
                        // parsed object, not the original input, so the verifier must rebuild the
                        // same indented text for the signature to match; any change to the model
                        // or formatting changes the signed bytes.
                        String jsonOutput = JsonConvert.SerializeObject(objICEJson, new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented });
                        ContentToSign = Encoding.UTF8.GetBytes(jsonOutput);
                    }
                    else
                    {
                        // Signing the raw bytes means the file's whitespace and key order are
                        // covered exactly as received.
                        ContentToSign = InputFile;
                    }

                }
                else
                {
                    // Text, XML and other template types always sign the raw input bytes.
                    ContentToSign = InputFile;
                }
                #endregion

                #region Signing

                // The chain is computed once here and reused both in the signing switch and in the
                // output.
                String certificateChain = GetCertificateChain(objTxnCert.RespObj);
                String CMSSignedData = "";
                // Both icegate template types use the icegate-specific helpers; any other template
                // type falls back to the general helpers that SignOtherFile uses. ClientUSB is
                // refused before any output is built, leaving the counter unchanged.
                switch (profSignatureSetting.SignatureSource)
                {
                    case SignatureSources.API:
                        if (TemplateType == TemplateTypes.icegatejson || TemplateType == TemplateTypes.icegateTextOrXml)
                        {
                            CMSSignedData = SignIcegateDataUsingAPI(ContentToSign);
                        }
                        else
                        {
                            CMSSignedData = SignDataUsingAPI(ContentToSign);
                        }
                        break;
                    case SignatureSources.pfx:
                    case SignatureSources.USBToken:
                        if (TemplateType == TemplateTypes.icegatejson || TemplateType == TemplateTypes.icegateTextOrXml)
                        {
                            CMSSignedData = SignedIcegateDataWithCertOrUSB(objTxnCert.RespObj, ContentToSign);
                        }
                        else
                        {
                            CMSSignedData = SignedDataWithCertOrUSB(objTxnCert.RespObj, ContentToSign);
                        }
                        break;
                    case SignatureSources.HSM:
                        if (TemplateType == TemplateTypes.icegatejson || TemplateType == TemplateTypes.icegateTextOrXml)
                        {
                            CMSSignedData = SignIcegateDataUsingHSM(ContentToSign);
                        }
                        else
                        {
                            CMSSignedData = SignDataUsingHSM(ContentToSign);
                        }
                        break;
                    case SignatureSources.ClientUSB:
                        objTxn.TxnOutcome = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
                        return objTxn;
                }
                #endregion

                #region Write Signed File

                // The output is built from the original input text, not from the re-serialized
                // model. In the headerField case this means the file keeps its original layout
                // while the signature covers the indented form.
                String ltrContent = Encoding.UTF8.GetString(InputFile);
                String ReturnContent = "";
                // In the JSON case, the model's digSign is filled with the version, chain and
                // signature, and only that sub-object is serialized and spliced into the original
                // text; other members of the model are not written again.
                if (TemplateType == TemplateTypes.icegatejson)
                {
                    objICEJson.digSign = new ICEGATEJson.SigningDetails();
                    objICEJson.digSign.signerVersion = SignerVersion;
                    objICEJson.digSign.startCertificate = certificateChain;
                    objICEJson.digSign.startSignature = CMSSignedData;

                    // Indented formatting applies only to the spliced digSign object; the rest of
                    // the text keeps its own layout.
                    String jsonOutput = JsonConvert.SerializeObject(objICEJson.digSign, new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented });

                    // The trailing white space is dropped, then the closing brace: the digSign
                    // object is appended before a new closing brace.
                    ltrContent = ltrContent.TrimEnd();
                    // For example, input {"a":1} followed by a newline trims to {"a":1}, loses its
                    // last character to become {"a":1, and becomes {"a":1,"digSign":{...}}. The
                    // last non-space character is removed whatever it is. Input made only of
                    // whitespace trims to an empty string, its Substring call throws, and the
                    // catch reports it.
                    ReturnContent = ltrContent.Substring(0, ltrContent.Length - 1) + ",\"digSign\":" + jsonOutput + "}";

                }
                else
                {
                    // Text and XML output get three tagged lines appended: signature, certificate
                    // chain and signer version. They are separated by Environment.NewLine, which
                    // is CRLF on Windows and LF elsewhere, so the exact bytes depend on the
                    // platform.
                    StringBuilder signatureTags = new StringBuilder();

                    signatureTags.Append("<START-SIGNATURE>");
                    signatureTags.Append(CMSSignedData);
                    signatureTags.Append("</START-SIGNATURE>");
                    signatureTags.Append(Environment.NewLine);
                    signatureTags.Append("<START-CERTIFICATE>");
                    signatureTags.Append(certificateChain);
                    signatureTags.Append("</START-CERTIFICATE>");
                    signatureTags.Append(Environment.NewLine);
                    signatureTags.Append("<SIGNER-VERSION>");
                    signatureTags.Append(SignerVersion);
                    signatureTags.Append("</SIGNER-VERSION>");

                    // The original content is kept unchanged, including any trailing newline it
                    // already ends with, and the tags follow after one more newline.
                    ReturnContent = ltrContent + Environment.NewLine + signatureTags.ToString();

                }
                // The output is encoded as UTF-8, as the content was decoded.
                objTxn.SignedFile = Encoding.UTF8.GetBytes(ReturnContent);


                // Writing to disk is optional; an exception here leaves SignedFile set but the
                // result marked as failed.
                if (!String.IsNullOrEmpty(OutputFile))
                {
                    File.WriteAllBytes(OutputFile, objTxn.SignedFile);
                }
                #endregion


                objTxn.IsSuccess = true;
                // Counted only after success, against the same allowance SignOtherFile uses.
                CounterOtherthanPdfSigningAttempt++;
            }
            catch (Exception ex)
            {
                // Any exception, from parsing, a signing helper, splicing or the file write,
                // becomes a failed result with its message.
                objTxn.TxnOutcome = ex.Message;
            }

            return objTxn;
        }

     
        #endregion

        #region Pdf Signing Helper Methods
        /// <summary>
        /// Method to Set Pdf Signature Appearance (Signature Display on PDF)
        /// </summary>
        /// <param name="_PdfSignature">PdfSignature Object</param>
        /// <param name="page">Page Object</param>
        /// <param name="signatureSetting">Signature Profile Setting</param>
        /// <param name="SignatoryName">Name of Signatory</param>
        /// <param name="pdfLoadedSignatureField">PdfLoadedSignatureField Object</param>
        private void SetAppearence(PdfSignature _PdfSignature, PdfLoadedPage page, SignatureSetting signatureSetting,
          String SignatoryName, CertificateDetails certDetails, PdfLoadedSignatureField pdfLoadedSignatureField = null)
        {
            // Sizes start at zero and are filled from the measured text, fixed defaults or custom
            // settings below. ImgPosX and ImgPosY are reused: first as offsets for the signature
            // rectangle, later as the image position inside the appearance.
            float ActualSignatureWidth = 0;
            float ActualSignatureHeight = 0;

            float ImgPosX = 0f;
            float ImgPosY = 0f;



            // Black 6-point Helvetica is the starting font. GetResizedFont may replace it later to
            // fit the text rectangle, but the box size is always measured with this 6-point font.
            PdfSolidBrush brush = new PdfSolidBrush(System.Drawing.Color.Black);

            PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 6);


            // Without a licence, reason and location are forced on and both set to DemoText. This
            // changes the caller's SignatureSetting object itself, creating TextAppearenceSettings
            // if it was null, so the values stay on that object after this call.
            if (!IsLicenseVersionOfLibrary)
            {
                if (signatureSetting.TextAppearenceSettings == null)
                {
                    signatureSetting.TextAppearenceSettings = new TextAppearenceSetting();
                }
                signatureSetting.TextAppearenceSettings.ShowReason = true;
                signatureSetting.TextAppearenceSettings.ShowLocation = true;
                signatureSetting.TextAppearenceSettings.Location = DemoText;
                signatureSetting.TextAppearenceSettings.Reason = DemoText;
            }


            // The flag is only ever switched on here; a false setting leaves whatever value the
            // PdfSignature already had.
            if (signatureSetting.EnableValidationAppearance)
            {
                _PdfSignature.EnableValidationAppearance = signatureSetting.EnableValidationAppearance;
            }
            // Text is built only when certificate details exist and text display is not turned
            // off. Otherwise signatureContent stays empty, and Reason, LocationInfo and
            // ContactInfo are not set on the signature.
            StringBuilder signatureContent = new StringBuilder();

            if ((certDetails != null) && (!(signatureSetting?.DoNotDisplaySignatureText ?? false)))
            {
                signatureContent.Append("Digitally signed by ");

                // With SignTextCNOnNewLine, the name moves to its own line after the fixed prefix,
                // and a name starting with "DS " keeps DS on the prefix line: "DS NAME" gives
                // "Digitally signed by DS", then "NAME". Without the setting, the name follows the
                // prefix on the same line. Either way, a newline follows the name.
                if (signatureSetting.TextAppearenceSettings?.SignTextCNOnNewLine ?? false)
                {
                    //Add Signatory name
                    if (certDetails.SignatoryName.StartsWith("DS "))
                    {
                        signatureContent.Append("DS").Append(Environment.NewLine);
                        signatureContent.Append(certDetails.SignatoryName.Substring(3));
                    }
                    else
                    {
                        signatureContent.Append(Environment.NewLine);
                        signatureContent.Append(certDetails.SignatoryName);
                    }
                    signatureContent.Append(Environment.NewLine); //New Line
                }
                else
                {
                    //Add Signatory name
                    signatureContent.Append(certDetails.SignatoryName)
                                        .Append(Environment.NewLine); //New Line
                }

                // The organization line ends with a newline so the date line that follows starts
                // on a line of its own; a null prefix or name appends nothing.
                if (signatureSetting.TextAppearenceSettings?.ShowOrganizationAsPerCertificate ?? false)
                {
                    signatureContent.Append(signatureSetting.TextAppearenceSettings?.OrganizationPrefix)
                                    .Append(certDetails?.OrganizationName)
                                    .Append(Environment.NewLine); //New Line
                }

                // Whenever text is built it includes a date line, taken from the local clock when
                // the appearance is built and formatted with the current culture's abbreviated
                // month name and a 24-hour clock.
                signatureContent.Append("Date: ").Append(DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));

                // Each optional line below starts with a newline, so a line appears only when its
                // option is on, always in this fixed order. A missing prefix becomes empty text
                // and a null certificate value appends nothing.
                if (signatureSetting.TextAppearenceSettings?.ShowCertificateSerialNo ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.SerialNoPrefix ?? "")
                                    .Append(certDetails?.CertSubjectSerialNo);
                }

                if (signatureSetting.TextAppearenceSettings?.ShowStateAsPerCertificate ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.StatePrefix ?? "")
                                    .Append(certDetails?.State);
                }

                if (signatureSetting.TextAppearenceSettings?.ShowPostalCodeAsPerCertificate ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.PostalCodePrefix ?? "")
                                    .Append(certDetails?.PostalCode);
                }

                if (signatureSetting.TextAppearenceSettings?.ShowCountry ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                   .Append(signatureSetting.TextAppearenceSettings?.CountryPrefix ?? "")
                                   .Append(certDetails?.Country);
                }

                if (signatureSetting.TextAppearenceSettings?.ShowCertificateIDAsPerCertificate ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.CertificateIDPrefix ?? "")
                                    .Append(certDetails?.CID);
                }

                // Reason and location are both printed and copied into the signature's own Reason
                // and LocationInfo fields; without a licence both hold DemoText because of the
                // override above.
                if (signatureSetting.TextAppearenceSettings?.ShowReason ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.ReasonPrefix ?? "")
                                    .Append(signatureSetting.TextAppearenceSettings?.Reason ?? "");
                    _PdfSignature.Reason = signatureSetting.TextAppearenceSettings?.Reason ?? "";
                }

                if (signatureSetting.TextAppearenceSettings?.ShowLocation ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.LocationPrefix ?? "")
                                    .Append(signatureSetting.TextAppearenceSettings?.Location ?? "");
                    _PdfSignature.LocationInfo = signatureSetting.TextAppearenceSettings?.Location ?? "";
                }

                // Designation is only printed and is not stored in any signature field, unlike
                // contact, which is stored in ContactInfo as well.
                if (signatureSetting.TextAppearenceSettings?.ShowDesignation ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.DesignationPrefix ?? "")
                                    .Append(signatureSetting.TextAppearenceSettings?.Designation ?? "");
                }

                if (signatureSetting.TextAppearenceSettings?.ShowContact ?? false)
                {
                    signatureContent.Append(Environment.NewLine)
                                    .Append(signatureSetting.TextAppearenceSettings?.ContactPrefix ?? "")
                                    .Append(signatureSetting.TextAppearenceSettings?.Contact ?? "");
                    _PdfSignature.ContactInfo = signatureSetting.TextAppearenceSettings?.Contact ?? "";
                }
            }

            // The box size comes from measuring the whole multi-line text at 6 points, plus 30
            // points of height when text is shown. For example, text measuring 120 by 48 gives a
            // 120 by 78 box. With text hidden, the box defaults to 160 by 90.
            SizeF AreaNeededForSignatureText = font.MeasureString(signatureContent.ToString());

            if (!(signatureSetting?.DoNotDisplaySignatureText ?? false))
            {
                ActualSignatureWidth = AreaNeededForSignatureText.Width;
                ActualSignatureHeight = AreaNeededForSignatureText.Height + 30;
            }
            else
            {
                ActualSignatureWidth = 160;
                ActualSignatureHeight = 90;
            }

            // Precedence: the measured or default size comes first, then ApplyCustomSignatureSize,
            // then the CustomPosition width and height. Each overrides the one before, and the
            // CustomPosition values apply only when they are not null.
            if (signatureSetting.ApplyCustomSignatureSize)
            {
                ActualSignatureWidth = signatureSetting.CustomSignatureWidth;
                ActualSignatureHeight = signatureSetting.CustomSignatureHeight;
            }

            // Custom-position sizing applies only when CustomPosition is chosen explicitly; a
            // missing position counts as BottomRight.
            if (signatureSetting != null && (signatureSetting?.PositionSettings?.SignaturePosition ?? SignaturePositionType.BottomRight) == SignaturePositionType.CustomPosition)
            {
                ActualSignatureWidth = signatureSetting?.PositionSettings?.CustomPositionWidth ?? ActualSignatureWidth;
                ActualSignatureHeight = signatureSetting?.PositionSettings?.CustomPositionHeight ?? ActualSignatureHeight;
            }


            RectangleF SignCanvasBounds;
            //If signature is normal signature with no SearchText
            if (pdfLoadedSignatureField == null)
            {
                // The rectangle is positioned here only when there is no existing field. Bottom
                // positions subtract the box height from the page height, so Y is measured
                // downward from the top of the page. A missing position setting means BottomRight.
                switch (signatureSetting.PositionSettings?.SignaturePosition ?? SignaturePositionType.BottomRight)
                {
                    case SignaturePositionType.BottomRight:
                        {
                            // For normal sign
                            //Provide bounds for signature
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetBottom ?? 0f;
                            // Example: a 595 by 842 page, a 120 by 78 box, right offset 10 and
                            // bottom offset 20 give X = 595 - 120 - 10 = 465 and Y = 842 - 78 - 20
                            // = 744.
                            _PdfSignature.Bounds = new RectangleF(page.Size.Width - ActualSignatureWidth - ImgPosX,
                                                  page.Size.Height - ActualSignatureHeight - ImgPosY,
                                                  ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.BottomLeft:
                        {
                            // Bottom-left uses the left offset directly as X, while Y is computed
                            // from the bottom as in BottomRight.
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetBottom ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(ImgPosX, page.Size.Height - ActualSignatureHeight - ImgPosY, ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.TopRight:
                        {
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetTop ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(page.Size.Width - ActualSignatureWidth - ImgPosX, ImgPosY, ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.TopLeft:
                        {
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetTop ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(ImgPosX, ImgPosY, ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.BottomCenter:
                        {
                            // Centers the box horizontally and then shifts it right by the left
                            // offset. On a 595-wide page with a 120-wide box and offset 0, X =
                            // 297.5 - 60 = 237.5.
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetBottom ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(page.Size.Width / 2 - ActualSignatureWidth / 2 + ImgPosX,
                                                  page.Size.Height - ActualSignatureHeight - ImgPosY,
                                                  ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.TopCenter:
                        {
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetTop ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(page.Size.Width / 2 - ActualSignatureWidth / 2 + ImgPosX,
                                                  ImgPosY,
                                                  ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.CustomPosition:
                        {
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(signatureSetting.PositionSettings?.CustomPositionUpperX ?? 0f,
                                                  signatureSetting.PositionSettings?.CustomPositionUpperY ?? 0f,
                                                  ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    case SignaturePositionType.AboveSearchText:
                    case SignaturePositionType.BelowSearchText:
                        {
                            // Both search-text positions follow the same rule here: the top-left
                            // corner is CustomPositionUpperX and CustomPositionUpperY moved left
                            // by the right offset and up by the bottom offset. This method does
                            // not treat above and below differently.
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetBottom ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF((signatureSetting.PositionSettings?.CustomPositionUpperX ?? 0f) - ImgPosX,
                                                  (signatureSetting.PositionSettings?.CustomPositionUpperY ?? 0f) - ImgPosY,
                                                  ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                    default:
                        {
                            // Any other position value is placed like BottomRight.
                            ImgPosX = signatureSetting.PositionSettings?.SignatureOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.PositionSettings?.SignatureOffsetBottom ?? 0f;
                            //Provide bounds for signature
                            _PdfSignature.Bounds = new RectangleF(page.Size.Width - ActualSignatureWidth - ImgPosX,
                                                  page.Size.Height - ActualSignatureHeight - ImgPosY,
                                                  ActualSignatureWidth, ActualSignatureHeight);
                            break;
                        }
                }

                if (!(signatureSetting?.DoNotDisplaySignatureText ?? false)) //For Normal Signature with Visible...
                {
                    // With visible text, the drawing canvas has the box's full width and height,
                    // starting 2 points below its top.
                    SignCanvasBounds = new RectangleF(0, 2, _PdfSignature.Bounds.Width, _PdfSignature.Bounds.Height);
                }
                else
                {
                    if (signatureSetting.ImageSettings?.CustomImage != null)
                    {
                        // With text hidden and an image supplied, the box is resized to the
                        // image's physical size at the position already chosen, replacing the
                        // configured or default width and height.
                        PdfBitmap CustomImage = new PdfBitmap(new MemoryStream(signatureSetting.ImageSettings?.CustomImage));
                        _PdfSignature.Bounds = new RectangleF(_PdfSignature.Bounds.X,
                                                              _PdfSignature.Bounds.Y,
                                                              CustomImage.PhysicalDimension.Width,
                                                              CustomImage.PhysicalDimension.Height);
                        SignCanvasBounds = new RectangleF(0, 0, _PdfSignature.Bounds.Width, _PdfSignature.Bounds.Height);
                    }
                    else
                    {
                        // With neither text nor an image, no text or image is drawn into the
                        // appearance below.
                        SignCanvasBounds = new RectangleF(0, _PdfSignature.Bounds.Height, _PdfSignature.Bounds.Width, _PdfSignature.Bounds.Height);
                    }
                }

            }
            else
            {
                // An existing field on a page turned 90 or 270 degrees keeps its position but is
                // limited to 50 wide and 180 high, and the canvas swaps width and height. For
                // example, a 200 by 60 field becomes 50 by 60, and its canvas 60 wide by 50 high.
                if (page.Rotation == PdfPageRotateAngle.RotateAngle90 || page.Rotation == PdfPageRotateAngle.RotateAngle270)
                {
                    RectangleF CurrentBounds = pdfLoadedSignatureField.Bounds;
                    if (CurrentBounds.Width > 50)
                    {
                        CurrentBounds.Width = 50;
                    }
                    if (CurrentBounds.Height > 180)
                    {
                        CurrentBounds.Height = 180;
                    }
                    _PdfSignature.Bounds = CurrentBounds;
                    // Assigning the signature to the existing field attaches it there. Because the
                    // rectangle comes from the field, the size computed above is not used in this
                    // branch.
                    pdfLoadedSignatureField.Signature = _PdfSignature;
                    SignCanvasBounds = new RectangleF(0, 2, _PdfSignature.Bounds.Height, _PdfSignature.Bounds.Width);
                }
                else
                {
                    // In case of Adobe Form as TextSearch Mode
                    //Auto Adjust so that Visible name of Signatory fits to Text Search bounds. 
                    _PdfSignature.Bounds = pdfLoadedSignatureField.Bounds;
                    // The field's own rectangle is used unchanged on unrotated pages, and the
                    // signature is attached to that field.
                    pdfLoadedSignatureField.Signature = _PdfSignature;
                    //For Adobe Form the Signature will be on SearchText, And No Apperance content should go outside bounds. 
                    //So canvas will be on actual Bounds, Image and SignatureText will be adjusted based on this Bounds.

                    SignCanvasBounds = new RectangleF(0, 2, _PdfSignature.Bounds.Width, _PdfSignature.Bounds.Height);
                }
            }


            PdfBitmap CustomSignatureImage = null;
            // An image is decoded once here and positioned relative to the appearance, not the
            // page. ImgPosX and ImgPosY are overwritten with image offsets.
            if (signatureSetting.ImageSettings?.CustomImage != null)
            {
                CustomSignatureImage = new PdfBitmap(new MemoryStream(signatureSetting.ImageSettings?.CustomImage));
                switch (signatureSetting.ImageSettings?.CustomImagePosition)
                {
                    case ImagePositionType.BottomRight:
                        {
                            // Place Image on BottomRight
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetBottom ?? 0f;

                            // The image sits 70 points further left than flush right, unless that
                            // would go negative. Box width 200, image width 50 and right offset 10
                            // give 200 - 60 - 70 = 70, so X = 70. In a 100-wide box the result
                            // would be -30, so X falls back to the raw offset 10.
                            ImgPosX = ((_PdfSignature.Bounds.Width - (CustomSignatureImage.PhysicalDimension.Width + ImgPosX) - 70) < 0) ? ImgPosX : (_PdfSignature.Bounds.Width - (CustomSignatureImage.PhysicalDimension.Width + ImgPosX) - 70);

                            // Y sets the image above the bottom by its own height, the bottom
                            // offset and 30% of the canvas height. With box and canvas height 100,
                            // image height 30 and offset 5: Y = 100 - 30 - 5 - 30 = 35.
                            ImgPosY = _PdfSignature.Bounds.Height - CustomSignatureImage.PhysicalDimension.Height - ImgPosY - (float)(SignCanvasBounds.Height * .3);
                            break;
                        }
                    case ImagePositionType.BottomLeft:
                        {
                            // Place Image from left
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetBottom ?? 0f;

                            // Bottom-left uses the left offset as X unchanged, and computes Y as
                            // in BottomRight.
                            ImgPosY = _PdfSignature.Bounds.Height - CustomSignatureImage.PhysicalDimension.Height - ImgPosY - (float)(SignCanvasBounds.Height * .3);
                            break;
                        }
                    case ImagePositionType.TopRight:
                        {
                            // Place on Top
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetTop ?? 0f;

                            // Top-right computes X as in BottomRight and uses the top offset
                            // directly as Y.
                            ImgPosX = ((_PdfSignature.Bounds.Width - (CustomSignatureImage.PhysicalDimension.Width + ImgPosX) - 70) < 0) ? ImgPosX : (_PdfSignature.Bounds.Width - (CustomSignatureImage.PhysicalDimension.Width + ImgPosX) - 70);

                            break;
                        }
                    case ImagePositionType.TopLeft:
                        {
                            // Place on Top
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetTop ?? 0f;
                            break;
                        }
                    case ImagePositionType.BottomCenter:
                        {
                            // Place image at Center
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetBottom ?? 0f;

                            // Centers the image, adds the left offset and subtracts 70; if the
                            // result is negative, the raw offset is used instead. Box 200, image
                            // 50 and offset 0 give 100 - 25 - 70 = 5.
                            ImgPosX = ((_PdfSignature.Bounds.Width / 2 - CustomSignatureImage.PhysicalDimension.Width / 2 + ImgPosX - 70) < 0) ? ImgPosX : (_PdfSignature.Bounds.Width / 2 - CustomSignatureImage.PhysicalDimension.Width / 2 + ImgPosX - 70);

                            ImgPosY = _PdfSignature.Bounds.Height - CustomSignatureImage.PhysicalDimension.Height - ImgPosY - (float)(SignCanvasBounds.Height * .3);

                            break;
                        }
                    case ImagePositionType.TopCenter:
                        {
                            // Place image at Center
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetLeft ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetTop ?? 0f;

                            // Top-center computes X as in BottomCenter and uses the top offset
                            // directly as Y.
                            ImgPosX = ((_PdfSignature.Bounds.Width / 2 - CustomSignatureImage.PhysicalDimension.Width / 2 + ImgPosX - 70) < 0) ? ImgPosX : (_PdfSignature.Bounds.Width / 2 - CustomSignatureImage.PhysicalDimension.Width / 2 + ImgPosX - 70);

                            break;
                        }
                    default:
                        {
                            // Any other or missing image position uses the raw right and bottom
                            // offsets as X and Y, measured from the top-left of the appearance
                            // rather than from the right or bottom.
                            ImgPosX = signatureSetting.ImageSettings?.CustomImageOffsetRight ?? 0f;
                            ImgPosY = signatureSetting.ImageSettings?.CustomImageOffsetBottom ?? 0f;
                            break;
                        }
                }
            }

            if (!(signatureSetting?.DoNotDisplaySignatureText ?? false))
            {
                // The text gets the top 43% of the canvas: the height minus 57%, so a 100-high
                // canvas gives a 43-high text rectangle. The text is drawn with the font that
                // GetResizedFont returns for that rectangle.
                RectangleF SignTextRect = SignCanvasBounds; //Separate Rect for SignatureText
                SignTextRect.Height = SignTextRect.Height - (float)(SignTextRect.Height * .57);
                font = GetResizedFont(signatureContent.ToString(), SignTextRect, font);
                // Opacity is set to full before the text is drawn; the half transparency for a
                // watermark image is set only afterwards, so the text stays opaque.
                _PdfSignature.Appearance.Normal.Graphics.SetTransparency(1f);
                _PdfSignature.Appearance.Normal.Graphics.DrawString(signatureContent.ToString(), font, brush, SignTextRect);
            }

            if (signatureSetting.ImageSettings?.CustomImage != null)
            {
                // As a watermark, the image is drawn at half opacity over whatever was drawn
                // before it.
                if (signatureSetting.ImageSettings?.ImageAsSignatureWatermark ?? false)
                {
                    _PdfSignature.Appearance.Normal.Graphics.SetTransparency(0.5f);
                }
                // The image is drawn at the position from the image switch, after the text, so it
                // can overlap the text.
                _PdfSignature.Appearance.Normal.Graphics.DrawImage(CustomSignatureImage, ImgPosX, ImgPosY);
            }

            // Place Image on Page
            if (signatureSetting.SignPageImageSettings != null)
            {
                // The page image is drawn on the page's own graphics, outside the signature
                // appearance. With AlignImageToLeftOfSignatureRectangle, its right edge meets the
                // signature's left edge at the same top; for example, a 40-wide image next to a
                // signature at X 465 is drawn at X 425. Otherwise the given X and Y are used.
                if (signatureSetting.SignPageImageSettings.SignaturePageImage != null)
                {
                    PdfBitmap signImage = new PdfBitmap(new MemoryStream(signatureSetting.SignPageImageSettings.SignaturePageImage));
                    PdfGraphics graphics = page.Graphics;

                    if (signatureSetting.SignPageImageSettings.AlignImageToLeftOfSignatureRectangle)
                    {
                        graphics.DrawImage(signImage, _PdfSignature.Location.X - signImage.PhysicalDimension.Width, _PdfSignature.Location.Y);
                    }
                    else
                    {
                        graphics.DrawImage(signImage, signatureSetting.SignPageImageSettings.X, signatureSetting.SignPageImageSettings.Y);
                    }
                }
            }
        }

        #endregion
    }


}
