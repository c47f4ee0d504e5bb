// Stand-in for the Microsoft Outlook interop types that BridaZo.lib's Email calls beside the
// _MailItem it declares itself (Outlook is a host program). Compiled into BridaZo.lib, since the
// mail item implements that _MailItem. Plain in-process objects: the profile's accounts are the
// list Application.Accounts, which the caller fills; MailItem.Send sends from SendUsingAccount (or,
// when unset, the first account, as Outlook's default account) and puts the item in
// Application.SentItems, where the caller reads it back. Attachments.Add reads the file's bytes.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public interface _Application
    {
        object CreateItem(OlItemType ItemType);
    }

    public class Application : _Application
    {
        /// <summary>The accounts of the Outlook profile (filled by the caller).</summary>
        public static readonly Accounts Accounts = new Accounts();

        /// <summary>The Sent Items folder: every mail item sent, oldest first.</summary>
        public static readonly List<MailItem> SentItems = new List<MailItem>();

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem) throw new ArgumentException("Only mail items are supported.", nameof(ItemType));
            return new MailItem();
        }
    }

    public class NameSpace
    {
        public Accounts Accounts => Application.Accounts;
        public Recipient CreateRecipient(string RecipientName) => new Recipient { AddressEntry = new AddressEntry { Address = RecipientName } };
    }

    public class Accounts : List<Account> { }

    public class Account
    {
        public string SmtpAddress { get; set; }
    }

    public class Recipient
    {
        public AddressEntry AddressEntry { get; set; }
    }

    public class AddressEntry
    {
        public string Address { get; set; }
    }

    public class Attachment
    {
        public string DisplayName { get; set; }
        public byte[] Content { get; set; }
    }

    public class Attachments : List<Attachment>
    {
        public object Add(object Source, object Type, object Position, object DisplayName)
        {
            string path = (string)Source;
            var attachment = new Attachment
            {
                DisplayName = DisplayName as string ?? Path.GetFileName(path),
                Content = File.ReadAllBytes(path),
            };
            Add(attachment);
            return attachment;
        }
    }

    public class MailItem : _MailItem
    {
        public NameSpace Session { get; } = new NameSpace();
        public Attachments Attachments { get; } = new Attachments();
        public string Body { get; set; }
        public string Subject { get; set; }
        public string BCC { get; set; }
        public string CC { get; set; }
        public string To { get; set; }
        public Account SendUsingAccount { get; set; }
        public AddressEntry Sender { get; set; }

        public void Send()
        {
            if (string.IsNullOrEmpty(To) && string.IsNullOrEmpty(CC) && string.IsNullOrEmpty(BCC))
                throw new InvalidOperationException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            if (SendUsingAccount == null)
            {
                if (Application.Accounts.Count == 0) throw new InvalidOperationException("No e-mail account is configured.");
                SendUsingAccount = Application.Accounts[0];
            }
            lock (Application.SentItems) Application.SentItems.Add(this);
        }
    }
}
