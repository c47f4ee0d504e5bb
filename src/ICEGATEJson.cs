using Newtonsoft.Json;

namespace bridazo
{
    public class ICEGATEJson
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public HeaderDetails headerField { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SigningDetails digSign { get; set; }

        public class HeaderDetails
        {
            public string senderID { get; set; }
            public string receiverID { get; set; }
            
            public string versionNo { get; set; }

            public string indicator { get; set; }
            public string messageID { get; set; }
            public int sequenceOrControlNumber { get; set; }
            public string date { get; set; }
            public string time { get; set; }
            public string reportingEvent { get; set; }
           
        }
        public class SigningDetails
        {
            public string startSignature { get; set; }
            public string startCertificate { get; set; }
            public string signerVersion { get; set; }

        }
    }
}
