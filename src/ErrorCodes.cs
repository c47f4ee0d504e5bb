namespace bridazo
{
    /// <summary>Error codes the library puts into TxnResp.ErrorCode.</summary>
    public static class ErrorCodes
    {
        /// <summary>The source document could not be read.</summary>
        public const string CS1001 = "CS1001";
        /// <summary>Sending mail through Outlook failed.</summary>
        public const string CS1003 = "CS1003";
        /// <summary>Sending mail by SMTP failed.</summary>
        public const string CS1004 = "CS1004";
        /// <summary>The search text for the signature position was not found.</summary>
        public const string CS1007 = "CS1007";
    }
}
