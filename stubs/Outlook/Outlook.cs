// Stand-in for the Microsoft Outlook interop types that BridaZo.lib's Email calls beside the
// _MailItem it declares itself (Outlook is a host program). Compiled into BridaZo.lib, since the
// mail item implements that _MailItem. Declarations only so far.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public interface _Application
    {
        object CreateItem(OlItemType ItemType);
    }

    public class Application : _Application
    {
        public object CreateItem(OlItemType ItemType) => throw new NotImplementedException();
    }

    public class NameSpace
    {
        public Accounts Accounts => throw new NotImplementedException();
        public Recipient CreateRecipient(string RecipientName) => throw new NotImplementedException();
    }

    public class Accounts : System.Collections.Generic.List<Account> { }

    public class Account
    {
        public string SmtpAddress { get; set; }
    }

    public class Recipient
    {
        public AddressEntry AddressEntry => throw new NotImplementedException();
    }

    public class AddressEntry
    {
        public string Address { get; set; }
    }

    public class Attachments
    {
        public object Add(object Source, object Type, object Position, object DisplayName) => throw new NotImplementedException();
    }
}
