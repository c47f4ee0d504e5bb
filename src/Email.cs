/*
 * Sends an email either through an SMTP server with AegisImplicitMail's MimeMailer or through the
 * locally installed Outlook via COM interop, and reports the result as a TxnResp holding a success
 * flag, an outcome message and an error code. Each async method just runs its synchronous
 * counterpart on a thread-pool task. Recipient lists may mix commas and semicolons. Parts that
 * fail one shared address pattern are left out and listed in the outcome text. The SMTP path
 * shares instance fields with its completion callback: under SendLock it resets the flags, starts
 * the send, and spins until SendCompletedEvent marks it complete.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using AegisImplicitMail;

namespace bridazo
{
    /// <summary>
    /// The SMTP send state lives in instance fields, so SMTP sends on one instance are serialized
    /// through its SendLock, while separate instances each have their own lock and flags.
    /// </summary>
    public class Email
    {

        /// <summary>Send Email using SMTP Configuration</summary>
        /// <param name="smtpInfo">from Email, Host, UserName, SMTP User Password and Enable SSL</param>
        /// <param name="EmailTo">Email To, Single mail id or more(Separeted by , or ;) </param>
        /// <param name="MailSubject">Subject</param>
        /// <param name="MailBody">Body Text</param>
        /// <param name="IsMsgBodyHTML">Is Body HTML</param>
        /// <param name="ListOfFileTobeAttach">Provide File Paths to be Attach</param>
        /// <param name="EmailCC">Email To CC, Single mail id or more(Separeted by , or ;)</param>
        /// <param name="EmailBCC">Email To BCC, Single mail id or more(Separeted by , or ;)</param>
        public async Task<TxnResp> SendEmailUsingSMTPAsync(SMTPInfo smtpInfo,
                                                             string EmailTo,
                                                             string MailSubject,
                                                             string MailBody,
                                                             bool IsMsgBodyHTML = false,
                                                             List<string> ListOfFileTobeAttach = null,
                                                             string EmailCC = "",
                                                             string EmailBCC = ""
                                                             )
        {
            // The blocking send, including its wait loop, runs on a thread-pool thread. The
            // synchronous method catches its own exceptions, so the task normally completes with a
            // TxnResp rather than faulting.
            return await Task.Run(() =>
            {
                return SendEmailUsingSMTP(smtpInfo, EmailTo, MailSubject, MailBody, IsMsgBodyHTML, ListOfFileTobeAttach, EmailCC, EmailBCC);
            });
        }

        /// <summary>Send Email using SMTP Configuration</summary>
        /// <param name="smtpInfo">from Email, Host, UserName, SMTP User Password and Enable SSL</param>
        /// <param name="EmailTo">Email To, Single mail id or more(Separeted by , or ;) </param>
        /// <param name="MailSubject">Subject</param>
        /// <param name="MailBody">Body Text</param>
        /// <param name="IsMsgBodyHTML">Is Body HTML</param>
        /// <param name="ListOfFileTobeAttach">Provide File Paths to be Attach</param>
        /// <param name="EmailCC">Email To CC, Single mail id or more(Separeted by , or ;)</param>
        /// <param name="EmailBCC">Email To BCC, Single mail id or more(Separeted by , or ;)</param>
        public TxnResp SendEmailUsingSMTP(SMTPInfo smtpInfo,
                                            string EmailTo,
                                            string MailSubject,
                                            string MailBody,
                                            bool IsMsgBodyHTML = false,
                                            List<string> ListOfFileTobeAttach = null,
                                            string EmailCC = "",
                                            string EmailBCC = ""
                                            )
        {
            // The response starts as a failure with empty strings. Each validation return below
            // leaves IsSuccess false and ErrorCode empty, with the reason in TxnOutcome.
            TxnResp MyTxnResp = new TxnResp() { IsSuccess = false, TxnOutcome = "", ErrorCode = "" };
            try
            {
                System.Text.StringBuilder sbIds = new System.Text.StringBuilder();

                // Checks run in a fixed order: sender, recipients, host, user name, password, then
                // sender format, and only the first problem is reported. A null smtpInfo throws
                // here and is reported through the catch block with CS1004.
                if (string.IsNullOrEmpty(smtpInfo.SenderEmailId))
                {
                    MyTxnResp.TxnOutcome = "Sender Email Id not Provided in SMTPInfo";
                    return MyTxnResp;
                }

                if (string.IsNullOrEmpty(EmailTo))
                {
                    MyTxnResp.TxnOutcome = "EmailTo i.e. Receipient Email ID not provided.";
                    return MyTxnResp;
                }

                if (string.IsNullOrEmpty(smtpInfo.HostName))
                {
                    MyTxnResp.TxnOutcome = "SMTP Host Name not provided.";
                    return MyTxnResp;
                }

                if (string.IsNullOrEmpty(smtpInfo.UserName))
                {
                    MyTxnResp.TxnOutcome = "SMTP UserName not provided.";
                    return MyTxnResp;
                }

                if (string.IsNullOrEmpty(smtpInfo.SMTPUserPassword))
                {
                    MyTxnResp.TxnOutcome = "SMTP User Password not provided.";
                    return MyTxnResp;
                }

                Regex oRegEx = new Regex(@"([\.a-zA-Z0-9_\-])+@([a-zA-Z0-9_\-])+(([a-zA-Z0-9_\-])*\.([a-zA-Z0-9_\-])+)+");
                if (!oRegEx.Match(smtpInfo.SenderEmailId).Success)
                {
                    MyTxnResp.TxnOutcome = "Sender Email Id i.e. " + smtpInfo.SenderEmailId + " is invalid";
                    return MyTxnResp;
                }

                var mail = new MimeMailMessage();
                // Asks the server for a delivery status notice only when delivery fails.
                mail.DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnFailure;
                mail.From = new MimeMailAddress(smtpInfo.SenderEmailId);

                if (!string.IsNullOrEmpty(EmailTo))
                {
                    EmailTo = EmailTo.Replace(",", ";");
                    if (EmailTo.Contains(";"))
                    {
                        string[] arrEmailIds = EmailTo.Split(';');
                        for (int recCnt = 0; recCnt < arrEmailIds.Length; recCnt++)
                        {
                            if (!string.IsNullOrEmpty(arrEmailIds[recCnt]) && !oRegEx.Match(arrEmailIds[recCnt]).Success)
                            {
                                sbIds.Append(arrEmailIds[recCnt]).Append(";");
                            }
                            else if (!string.IsNullOrEmpty(arrEmailIds[recCnt]))
                            {
                                mail.To.Add(arrEmailIds[recCnt]);
                            }
                        }
                    }
                    else
                    {
                        // A value with no separator is added as it is, without the pattern check.
                        mail.To.Add(EmailTo);
                    }
                }

                // CC and BCC follow the same rules as To, and rejected parts from all three lists
                // collect in the one sbIds buffer. A null or empty CC or BCC is skipped entirely.
                if (!string.IsNullOrEmpty(EmailCC))
                {
                    EmailCC = EmailCC.Replace(",", ";");
                    if (EmailCC.Contains(";"))
                    {
                        string[] arrEmailIds = EmailCC.Split(';');
                        for (int ccCnt = 0; ccCnt < arrEmailIds.Length; ccCnt++)
                        {
                            if (!string.IsNullOrEmpty(arrEmailIds[ccCnt]) && !oRegEx.Match(arrEmailIds[ccCnt]).Success)
                            {
                                sbIds.Append(arrEmailIds[ccCnt]).Append(";");
                            }
                            else if (!string.IsNullOrEmpty(arrEmailIds[ccCnt]))
                            {
                                mail.CC.Add(arrEmailIds[ccCnt]);
                            }
                        }
                    }
                    else
                    {
                        mail.CC.Add(EmailCC);
                    }
                }

                if (!string.IsNullOrEmpty(EmailBCC))
                {
                    EmailBCC = EmailBCC.Replace(",", ";");
                    if (EmailBCC.Contains(";"))
                    {
                        string[] arrEmailIds = EmailBCC.Split(';');
                        for (int bccCnt = 0; bccCnt < arrEmailIds.Length; bccCnt++)
                        {
                            if (!string.IsNullOrEmpty(arrEmailIds[bccCnt]) && !oRegEx.Match(arrEmailIds[bccCnt]).Success)
                            {
                                sbIds.Append(arrEmailIds[bccCnt]).Append(";");
                            }
                            else if (!string.IsNullOrEmpty(arrEmailIds[bccCnt]))
                            {
                                mail.Bcc.Add(arrEmailIds[bccCnt]);
                            }
                        }
                    }
                    else
                    {
                        mail.Bcc.Add(EmailBCC);
                    }
                }

                mail.Subject = MailSubject;
                mail.Body = MailBody;
                mail.IsBodyHtml = IsMsgBodyHTML;

                // A null list means no attachments. Empty paths are skipped, and every other path
                // becomes one MimeAttachment.
                if (ListOfFileTobeAttach != null)
                {
                    for (int fileCnt = 0; fileCnt < ListOfFileTobeAttach.Count; fileCnt++)
                    {
                        if (!string.IsNullOrEmpty(ListOfFileTobeAttach[fileCnt]))
                        {
                            MimeAttachment msAttachFile = new MimeAttachment(ListOfFileTobeAttach[fileCnt]);
                            mail.Attachments.Add(msAttachFile);
                        }
                    }
                }

                MimeMailer mailer;
                // Without a port string the host-only constructor is used. Otherwise the string
                // goes through Convert.ToInt16, e.g. "587" gives 587. A non-numeric value throws
                // FormatException and one above 32767 throws OverflowException, and both end in
                // the catch block with CS1004.
                if (string.IsNullOrEmpty(smtpInfo.SmtpOutPort))
                {
                    mailer = new MimeMailer(smtpInfo.HostName);
                }
                else
                {
                    mailer = new MimeMailer(smtpInfo.HostName, Convert.ToInt16(smtpInfo.SmtpOutPort));
                }
                
                // Implicit SSL starts off and only the SSL case turns it on. All four cases use
                // Base64 authentication. A connection type matching no case leaves SslType and
                // AuthenticationMode as the mailer set them.
                mailer.EnableImplicitSsl = false;
                
                mailer.Credentials = new NetworkCredential(smtpInfo.UserName, smtpInfo.SMTPUserPassword);

                switch (smtpInfo.EncryptedConnectionType)
                {
                    case EmailEncryptedConnectionMode.None:
                        mailer.SslType = SslMode.None;
                        mailer.AuthenticationMode = AuthenticationType.Base64;
                        break;
                    case EmailEncryptedConnectionMode.TLS:
                        mailer.SslType = SslMode.Tls;
                        mailer.AuthenticationMode = AuthenticationType.Base64;
                        break;
                    case EmailEncryptedConnectionMode.SSL:
                        mailer.SslType = SslMode.Ssl;
                        mailer.EnableImplicitSsl = true;
                        mailer.AuthenticationMode = AuthenticationType.Base64;
                        break;
                    case EmailEncryptedConnectionMode.Auto:
                        mailer.SslType = SslMode.Auto;
                        mailer.AuthenticationMode = AuthenticationType.Base64;
                        break;
                }

                // The result flags and error text are instance fields written by
                // SendCompletedEvent, so the lock stops two sends on one instance from resetting
                // each other's state while one waits. The reset comes before SendMail so a result
                // from the previous send cannot end this wait early.
                lock (SendLock)
                {
                    IsMailSuccess = false;
                    IsSendMailCompleted = false;
                    // The handler is attached to this new mailer before sending, so its completion
                    // is the one the loop below waits for.
                    mailer.SendCompleted += new System.Net.Mail.SendCompletedEventHandler(SendCompletedEvent);
                    mailer.SendMail(mail);

                    // Spins until the callback sets IsSendMailCompleted. That field is volatile,
                    // so this thread sees the write made on the callback's thread.
                    do
                    {
                    } while (!IsSendMailCompleted);
                    // The message is disposed only after completion, when the send no longer needs
                    // it or its attachments.
                    mail.Dispose();
                    // IsMailSuccess is true only after a completion with no error that was not
                    // cancelled. On success the outcome lists rejected addresses, e.g. "Email not
                    // send to Invalid Email :bad;", while IsSuccess stays true. On failure the
                    // callback's message becomes the outcome and ErrorCode stays empty.
                    if (IsMailSuccess)
                    {
                        MyTxnResp.IsSuccess = true;
                        if (!string.IsNullOrEmpty(sbIds.ToString()))
                        {
                            MyTxnResp.TxnOutcome = "Email not send to Invalid Email :" + sbIds.ToString();
                        }
                    }
                    else
                    {
                        MyTxnResp.IsSuccess = false;
                        MyTxnResp.TxnOutcome = SendEmailError;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the steps above ends here. CS1004 marks it apart from the
                // validation returns, which leave ErrorCode empty.
                MyTxnResp.TxnOutcome = ex.Message;
                MyTxnResp.ErrorCode = ErrorCodes.CS1004;
            }
            return MyTxnResp;
        }

        /// <summary>
        /// Per-instance lock guarding the three result fields below during an SMTP send.
        /// </summary>
        private readonly object SendLock = new object();
        private bool IsMailSuccess = false; 
        private volatile bool IsSendMailCompleted = false;
        /// <summary>
        /// Written by SendCompletedEvent when the send reports an error, and copied into TxnOutcome
        /// when the send fails.
        /// </summary>
        private string SendEmailError = "";
        /// <summary>
        /// An error records failure and its message. A clean, non-cancelled completion records
        /// success. A cancellation without an error leaves IsMailSuccess false, as it was reset
        /// before sending. IsSendMailCompleted is set last, so the waiting loop exits only after
        /// the other fields are written.
        /// </summary>
        private void SendCompletedEvent(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                IsMailSuccess = false;
                SendEmailError = e.Error.Message.ToString();
            }
            else if (!e.Cancelled)
            {
                IsMailSuccess = true;
            }
            IsSendMailCompleted = true;
        }

        /// <summary>Send Email using Licensed Outlook Configuration</summary>
        /// <param name="senderEmail">Licensed outlook id from which email has to be send, var senderEmail = "noreply@mailhost.example";</param>
        /// <param name="EmailTo">Single mail id or more(Separeted by , or ;) </param>
        /// <param name="MailSubject">Subject</param>
        /// <param name="MailBody">Body Text</param>
        /// <param name="ListOfFileTobeAttach">Provide File Paths to be Attach</param>
        /// <param name="EmailCC">Single mail id or more(Separeted by , or ;)</param>
        /// <param name="EmailBCC">Single mail id or more(Separeted by , or ;)</param>
        public async Task<TxnResp> SendEmailUsingOutlookAsync(string senderEmail,
                                                                string EmailTo,
                                                                string MailSubject,
                                                                string MailBody,
                                                                List<string> ListOfFileTobeAttach = null,
                                                                string EmailCC = "",
                                                                string EmailBCC = "")
        {
            // Runs the Outlook send on a thread-pool thread and returns its TxnResp.
            return await Task.Run(() =>
            {
                return SendEmailUsingOutlook(senderEmail, EmailTo, MailSubject, MailBody, ListOfFileTobeAttach, EmailCC, EmailBCC);
            });
        }

        /// <summary>Send Email using Licensed Outlook Configuration</summary>
        /// <param name="senderEmail">Licensed outlook id from which email has to be send, var senderEmail = "noreply@mailhost.example";</param>
        /// <param name="EmailTo">Single mail id or more(Separeted by , or ;) </param>
        /// <param name="MailSubject">Subject</param>
        /// <param name="MailBody">Body Text</param>
        /// <param name="ListOfFileTobeAttach">Provide File Paths to be Attach</param>
        /// <param name="EmailCC">Single mail id or more(Separeted by , or ;)</param>
        /// <param name="EmailBCC">Single mail id or more(Separeted by , or ;)</param>
        public TxnResp SendEmailUsingOutlook(string senderEmail,
                                            string EmailTo,
                                            string MailSubject,
                                            string MailBody,
                                            List<string> ListOfFileTobeAttach = null,
                                            string EmailCC = "",
                                            string EmailBCC = "")
        {
            // Unlike the SMTP path, ErrorCode is not set here. It is assigned only in the catch
            // block, with CS1003.
            TxnResp MyTxnResp = new TxnResp() { IsSuccess = false, TxnOutcome = "" };
            try
            {
                // The Outlook application object is created before the input checks, so if it
                // cannot be created the call fails with CS1003 even when the input is also
                // invalid.
                Microsoft.Office.Interop.Outlook._Application _oApp = new Microsoft.Office.Interop.Outlook.Application();

                if (string.IsNullOrEmpty(senderEmail))
                {
                    MyTxnResp.TxnOutcome = "Sender Email Id not Provided.";
                    return MyTxnResp;
                }
                if (string.IsNullOrEmpty(EmailTo))
                {
                    MyTxnResp.TxnOutcome = "EmailTo i.e. Receipient Email ID not provided.";
                    return MyTxnResp;
                }

                _MailItem oMailItem = (_MailItem)_oApp.CreateItem(OlItemType.olMailItem);

                oMailItem.Subject = MailSubject;
                oMailItem.Body = MailBody;

                string[] arrEmailTo = EmailTo.Replace(",", ";").Split(';');

                StringBuilder sbToIds = new StringBuilder();
                StringBuilder sbCCIds = new StringBuilder();
                StringBuilder sbBCCIds = new StringBuilder();
                StringBuilder sbIds = new StringBuilder();

                for (int recCnt = 0; recCnt < arrEmailTo.Length; recCnt++)
                {
                    Regex oRegEx = new Regex(@"([\.a-zA-Z0-9_\-])+@([a-zA-Z0-9_\-])+(([a-zA-Z0-9_\-])*\.([a-zA-Z0-9_\-])+)+");
                    if (!string.IsNullOrEmpty(arrEmailTo[recCnt]) && !oRegEx.Match(arrEmailTo[recCnt]).Success)
                    {
                        sbIds.Append(arrEmailTo[recCnt]).Append(";");
                    }
                    else if (!string.IsNullOrEmpty(arrEmailTo[recCnt]))
                    {
                        sbToIds.Append(arrEmailTo[recCnt] + ";");
                    }
                }
                oMailItem.To = sbToIds.ToString();

                // CC and BCC are assigned only when their input is non-empty, using the same split
                // and check, and their rejected parts join the same sbIds.
                if (!string.IsNullOrEmpty(EmailCC))
                {
                    string[] arrEmailCC = EmailCC.Replace(",", ";").Split(';');
                    for (int ccCnt = 0; ccCnt < arrEmailCC.Length; ccCnt++)
                    {
                        Regex oRegEx = new Regex(@"([\.a-zA-Z0-9_\-])+@([a-zA-Z0-9_\-])+(([a-zA-Z0-9_\-])*\.([a-zA-Z0-9_\-])+)+");
                        if (!string.IsNullOrEmpty(arrEmailCC[ccCnt]) && !oRegEx.Match(arrEmailCC[ccCnt]).Success)
                        {
                            sbIds.Append(arrEmailCC[ccCnt]).Append(";");
                        }
                        else if (!string.IsNullOrEmpty(arrEmailCC[ccCnt]))
                        {
                            sbCCIds.Append(arrEmailCC[ccCnt] + ";");
                        }
                    }
                    oMailItem.CC = sbCCIds.ToString();
                }

                if (!string.IsNullOrEmpty(EmailBCC))
                {
                    string[] arrEmailBCC = EmailBCC.Replace(",", ";").Split(';');
                    for (int bccCnt = 0; bccCnt < arrEmailBCC.Length; bccCnt++)
                    {
                        Regex oRegEx = new Regex(@"([\.a-zA-Z0-9_\-])+@([a-zA-Z0-9_\-])+(([a-zA-Z0-9_\-])*\.([a-zA-Z0-9_\-])+)+");
                        if (!string.IsNullOrEmpty(arrEmailBCC[bccCnt]) && !oRegEx.Match(arrEmailBCC[bccCnt]).Success)
                        {
                            sbIds.Append(arrEmailBCC[bccCnt]).Append(";");
                        }
                        else if (!string.IsNullOrEmpty(arrEmailBCC[bccCnt]))
                        {
                            sbBCCIds.Append(arrEmailBCC[bccCnt] + ";");
                        }
                    }
                    oMailItem.BCC = sbBCCIds.ToString();
                }

                Microsoft.Office.Interop.Outlook.Accounts accounts = oMailItem.Session.Accounts;

                // Uses the first account whose SMTP address equals senderEmail after lower-casing
                // both. That account becomes SendUsingAccount, and a recipient resolved from its
                // address becomes Sender. With no match, neither property is changed. The loop
                // variable is dynamic, so SmtpAddress is resolved at run time.
                foreach (dynamic account in oMailItem.Session.Accounts)
                {
                    if (account.SmtpAddress.ToLower() == senderEmail.ToLower())
                    {
                        string senderEmailAddress = account.SmtpAddress.ToLower();
                        oMailItem.SendUsingAccount = account;
                        Recipient oSender = (oMailItem.Session.CreateRecipient(senderEmailAddress));
                        oMailItem.Sender = oSender.AddressEntry;
                        break;
                    }
                }

                // Each non-empty path is added as a file attachment. Type.Missing leaves Outlook's
                // optional type, position and display name at their defaults.
                if (ListOfFileTobeAttach != null)
                {
                    for (int fileCnt = 0; fileCnt < ListOfFileTobeAttach.Count; fileCnt++)
                    {
                        if (!string.IsNullOrEmpty(ListOfFileTobeAttach[fileCnt]))
                        {
                            oMailItem.Attachments.Add(ListOfFileTobeAttach[fileCnt], // file path string
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing);
                        }
                    }
                }

                // IsSuccess is set only if Send returns without throwing. Rejected addresses are
                // then reported in the outcome while the send still counts as a success.
                oMailItem.Send();
                MyTxnResp.IsSuccess = true;
                if (!string.IsNullOrEmpty(sbIds.ToString()))
                {
                    MyTxnResp.TxnOutcome = "Email Not send to Invalid Ids :" + sbIds.ToString();
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including a COM failure from Outlook, ends here with CS1003 and
                // its message as the outcome.
                MyTxnResp.ErrorCode = ErrorCodes.CS1003;
                MyTxnResp.TxnOutcome = ex.Message;
            }
            return MyTxnResp;
        }
    }
}
