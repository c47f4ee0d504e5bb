#pragma warning disable 1591

namespace Microsoft.Office.Interop.Outlook {
    
    /// <summary>
    /// Interface _MailItem 
    /// </summary>
    [System.Runtime.InteropServices.Guid("00063034-0000-0000-C000-000000000046")]
    
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    
    public interface _MailItem {
        
        /// <summary>
        /// Property Session
        /// </summary>
        [System.Runtime.InteropServices.DispId(61451)]
        NameSpace Session {
            // The accessor repeats the property's DispId because each accessor is dispatched
            // separately. If the two ids differed, late-bound calls would reach different members.
            // InternalCall means the runtime's COM interop supplies the body, so no managed
            // implementation exists.
            [System.Runtime.InteropServices.DispIdAttribute(61451)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Property Attachments
        /// </summary>
        [System.Runtime.InteropServices.DispId(63509)]
        Attachments Attachments {
            // Attachments is returned as a COM interface pointer and wrapped by the runtime.
            // Marshalling it as anything other than Interface would misread the returned pointer.
            [System.Runtime.InteropServices.DispIdAttribute(63509)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Property Body
        /// </summary>
        [System.Runtime.InteropServices.DispId(37120)]
        string Body {
            // Body is read as a COM BSTR and converted to a managed string. The id 37120 must stay
            // equal to the DispId on the property.
            [System.Runtime.InteropServices.DispIdAttribute(37120)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The setter sends the string as a BSTR that Outlook only reads, which is what the
            // [In] attribute marks. Its id must match the getter's, or a set would write a
            // different member than a get reads.
            [System.Runtime.InteropServices.DispIdAttribute(37120)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Property Subject
        /// </summary>
        [System.Runtime.InteropServices.DispId(55)]
        string Subject {
            // Subject uses id 55. The getter, the setter and the property must all carry the same
            // value.
            [System.Runtime.InteropServices.DispIdAttribute(55)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The new subject is marshalled one way into Outlook as a BSTR under the same id 55.
            [System.Runtime.InteropServices.DispIdAttribute(55)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Property BCC
        /// </summary>
        [System.Runtime.InteropServices.DispId(3586)]
        string BCC {
            // BCC is read as a BSTR under id 3586, the same id the property declares.
            [System.Runtime.InteropServices.DispIdAttribute(3586)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // BCC is written as an [In] BSTR. Keeping id 3586 in line with the getter keeps reads
            // and writes on the same member.
            [System.Runtime.InteropServices.DispIdAttribute(3586)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Property CC
        /// </summary>
        [System.Runtime.InteropServices.DispId(3587)]
        string CC {
            // CC is read as a BSTR under id 3587, the same id the property declares.
            [System.Runtime.InteropServices.DispIdAttribute(3587)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // CC is written as an [In] BSTR under the same id 3587 as the getter.
            [System.Runtime.InteropServices.DispIdAttribute(3587)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Property To
        /// </summary>
        [System.Runtime.InteropServices.DispId(3588)]
        string To {
            // To is read as a BSTR under id 3588, the same id the property declares.
            [System.Runtime.InteropServices.DispIdAttribute(3588)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // To is written as an [In] BSTR under the same id 3588 as the getter.
            [System.Runtime.InteropServices.DispIdAttribute(3588)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Method Send()
        /// </summary>
        [System.Runtime.InteropServices.DispId(61557)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Send();
        
        /// <summary>
        /// Property SendUsingAccount
        /// </summary>
        [System.Runtime.InteropServices.DispId(64209)]
        Account SendUsingAccount {
            // SendUsingAccount crosses as a COM interface pointer. Changing this marshalling or
            // the id 64209 would make the host read a different member.
            [System.Runtime.InteropServices.DispIdAttribute(64209)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The setter passes the account interface into Outlook one way only, through the [In]
            // attribute. It must repeat the id 64209 used by the getter and the property.
            [System.Runtime.InteropServices.DispIdAttribute(64209)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Property Sender
        /// </summary>
        [System.Runtime.InteropServices.DispId(64635)]
        AddressEntry Sender {
            // Sender comes back as an interface pointer, which the runtime wraps as AddressEntry.
            // The id 64635 has to match the property-level DispId.
            [System.Runtime.InteropServices.DispIdAttribute(64635)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // Setting Sender hands an AddressEntry interface to Outlook one way only. It keeps the
            // same id as the getter so both accessors reach the same member.
            [System.Runtime.InteropServices.DispIdAttribute(64635)]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [param: System.Runtime.InteropServices.In()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
    }
}

namespace bridazo {
    
    /// <summary>
    /// Enum SignatureSources
    /// </summary>
    public enum SignatureSources {
        
        /// <summary>
        /// Enum value API
        /// </summary>
        API = 0,
        
        /// <summary>
        /// Enum value pfx
        /// </summary>
        pfx = 1,
        
        /// <summary>
        /// Enum value USBToken
        /// </summary>
        USBToken = 2,
        
        /// <summary>
        /// Enum value HSM
        /// </summary>
        HSM = 3,
        
        /// <summary>
        /// Enum value ClientUSB
        /// </summary>
        ClientUSB = 4,
    }
    
    /// <summary>
    /// Enum HashAlgorithm
    /// </summary>
    public enum HashAlgorithm {
        
        /// <summary>
        /// Enum value SHA1
        /// </summary>
        SHA1 = 0,
        
        /// <summary>
        /// Enum value SHA256
        /// </summary>
        SHA256 = 1,
        
        /// <summary>
        /// Enum value SHA384
        /// </summary>
        SHA384 = 2,
        
        /// <summary>
        /// Enum value SHA512
        /// </summary>
        SHA512 = 3,
    }
    
    /// <summary>
    /// Enum WatermarkType
    /// </summary>
    public enum WatermarkType {
        
        /// <summary>
        /// Enum value None
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Enum value Image
        /// </summary>
        Image = 1,
        
        /// <summary>
        /// Enum value Text
        /// </summary>
        Text = 2,
    }
    
    /// <summary>
    /// Enum AnnotationOnPageType
    /// </summary>
    public enum AnnotationOnPageType {
        
        /// <summary>
        /// Enum value FirstPage
        /// </summary>
        FirstPage = 0,
        
        /// <summary>
        /// Enum value LastPage
        /// </summary>
        LastPage = 1,
        
        /// <summary>
        /// Enum value AllPages
        /// </summary>
        AllPages = 2,
        
        /// <summary>
        /// Enum value CustomPageNumber
        /// </summary>
        CustomPageNumber = 3,
        
        /// <summary>
        /// Enum value OddPages
        /// </summary>
        OddPages = 4,
        
        /// <summary>
        /// Enum value EvenPages
        /// </summary>
        EvenPages = 5,
        
        /// <summary>
        /// Enum value FirstAndLastPage
        /// </summary>
        FirstAndLastPage = 6,
    }
    
    /// <summary>
    /// Enum SignaturePositionType
    /// </summary>
    public enum SignaturePositionType {
        
        /// <summary>
        /// Enum value BottomRight
        /// </summary>
        BottomRight = 0,
        
        /// <summary>
        /// Enum value BottomLeft
        /// </summary>
        BottomLeft = 1,
        
        /// <summary>
        /// Enum value TopRight
        /// </summary>
        TopRight = 2,
        
        /// <summary>
        /// Enum value TopLeft
        /// </summary>
        TopLeft = 3,
        
        /// <summary>
        /// Enum value BottomCenter
        /// </summary>
        BottomCenter = 4,
        
        /// <summary>
        /// Enum value TopCenter
        /// </summary>
        TopCenter = 5,
        
        /// <summary>
        /// Enum value CustomPosition
        /// </summary>
        CustomPosition = 6,
        
        /// <summary>
        /// Enum value AboveSearchText
        /// </summary>
        AboveSearchText = 7,
        
        /// <summary>
        /// Enum value BelowSearchText
        /// </summary>
        BelowSearchText = 8,
    }
    
    /// <summary>
    /// Enum SignOnPageType
    /// </summary>
    public enum SignOnPageType {
        
        /// <summary>
        /// Enum value FirstPage
        /// </summary>
        FirstPage = 0,
        
        /// <summary>
        /// Enum value LastPage
        /// </summary>
        LastPage = 1,
        
        /// <summary>
        /// Enum value AllPages
        /// </summary>
        AllPages = 2,
        
        /// <summary>
        /// Enum value CustomPageNumber
        /// </summary>
        CustomPageNumber = 3,
        
        /// <summary>
        /// Enum value OddPages
        /// </summary>
        OddPages = 4,
        
        /// <summary>
        /// Enum value EvenPages
        /// </summary>
        EvenPages = 5,
        
        /// <summary>
        /// Enum value FirstAndLastPage
        /// </summary>
        FirstAndLastPage = 6,
        
        /// <summary>
        /// Enum value CustomPageWithPosition
        /// </summary>
        CustomPageWithPosition = 7,
    }
    
    /// <summary>
    /// Enum BarcodeOnPageType
    /// </summary>
    public enum BarcodeOnPageType {
        
        /// <summary>
        /// Enum value FirstPage
        /// </summary>
        FirstPage = 0,
        
        /// <summary>
        /// Enum value LastPage
        /// </summary>
        LastPage = 1,
        
        /// <summary>
        /// Enum value AllPages
        /// </summary>
        AllPages = 2,
        
        /// <summary>
        /// Enum value CustomPageNumber
        /// </summary>
        CustomPageNumber = 3,
        
        /// <summary>
        /// Enum value OddPages
        /// </summary>
        OddPages = 4,
        
        /// <summary>
        /// Enum value EvenPages
        /// </summary>
        EvenPages = 5,
        
        /// <summary>
        /// Enum value FirstAndLastPage
        /// </summary>
        FirstAndLastPage = 6,
    }
    
    /// <summary>
    /// Enum SignOnPage
    /// </summary>
    public enum SignOnPage {
        
        /// <summary>
        /// Enum value FirstPage
        /// </summary>
        FirstPage = 0,
        
        /// <summary>
        /// Enum value LastPage
        /// </summary>
        LastPage = 1,
        
        /// <summary>
        /// Enum value CustomPageNumber
        /// </summary>
        CustomPageNumber = 2,
    }
    
    /// <summary>
    /// Enum ImagePositionType
    /// </summary>
    public enum ImagePositionType {
        
        /// <summary>
        /// Enum value BottomRight
        /// </summary>
        BottomRight = 0,
        
        /// <summary>
        /// Enum value BottomLeft
        /// </summary>
        BottomLeft = 1,
        
        /// <summary>
        /// Enum value TopRight
        /// </summary>
        TopRight = 2,
        
        /// <summary>
        /// Enum value TopLeft
        /// </summary>
        TopLeft = 3,
        
        /// <summary>
        /// Enum value BottomCenter
        /// </summary>
        BottomCenter = 4,
        
        /// <summary>
        /// Enum value TopCenter
        /// </summary>
        TopCenter = 5,
    }
    
    /// <summary>
    /// Enum ContentToSignTypes
    /// </summary>
    public enum ContentToSignTypes {
        
        /// <summary>
        /// Enum value headerField
        /// </summary>
        headerField = 0,
        
        /// <summary>
        /// Enum value EntireFile
        /// </summary>
        EntireFile = 1,
    }
    
    /// <summary>
    /// Enum CryptoStandard
    /// </summary>
    public enum CryptoStandard {
        
        /// <summary>
        /// Enum value CMS
        /// </summary>
        CMS = 0,
        
        /// <summary>
        /// Enum value CADES
        /// </summary>
        CADES = 1,
    }
    
    /// <summary>
    /// Enum TemplateTypes
    /// </summary>
    public enum TemplateTypes {
        
        /// <summary>
        /// Enum value json
        /// </summary>
        json = 0,
        
        /// <summary>
        /// Enum value xml
        /// </summary>
        xml = 1,
        
        /// <summary>
        /// Enum value txt
        /// </summary>
        txt = 2,
        
        /// <summary>
        /// Enum value icegatejson
        /// </summary>
        icegatejson = 3,
        
        /// <summary>
        /// Enum value icegateTextOrXml
        /// </summary>
        icegateTextOrXml = 4,
    }
    
    /// <summary>
    /// Enum RevocationStatusTypes
    /// </summary>
    public enum RevocationStatusTypes {
        
        /// <summary>
        /// Enum value None
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Enum value Good
        /// </summary>
        Good = 1,
        
        /// <summary>
        /// Enum value Unknown
        /// </summary>
        Unknown = 2,
        
        /// <summary>
        /// Enum value Revoked
        /// </summary>
        Revoked = 3,
    }
    
    /// <summary>
    /// Enum CryptographicStandardType
    /// </summary>
    public enum CryptographicStandardType {
        
        /// <summary>
        /// Enum value CMS
        /// </summary>
        CMS = 0,
        
        /// <summary>
        /// Enum value CADES
        /// </summary>
        CADES = 1,
    }
    
    /// <summary>
    /// Enum EmailEncryptedConnectionMode
    /// </summary>
    public enum EmailEncryptedConnectionMode {
        
        /// <summary>
        /// Enum value None
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Enum value TLS
        /// </summary>
        TLS = 1,
        
        /// <summary>
        /// Enum value SSL
        /// </summary>
        SSL = 2,
        
        /// <summary>
        /// Enum value Auto
        /// </summary>
        Auto = 3,
    }
    
    /// <summary>
    /// Enum LicenseStates
    /// </summary>
    public enum LicenseStates {
        
        /// <summary>
        /// Enum value Demo
        /// </summary>
        Demo = 1,
        
        /// <summary>
        /// Enum value Active
        /// </summary>
        Active = 2,
        
        /// <summary>
        /// Enum value Expired
        /// </summary>
        Expired = 3,
    }
    
    /// <summary>
    /// Enum SignatureStatusType
    /// </summary>
    public enum SignatureStatusType {
        
        /// <summary>
        /// Enum value Unknown
        /// </summary>
        Unknown = 0,
        
        /// <summary>
        /// Enum value Valid
        /// </summary>
        Valid = 1,
        
        /// <summary>
        /// Enum value Invalid
        /// </summary>
        Invalid = 2,
    }
}
#pragma warning restore 1591
