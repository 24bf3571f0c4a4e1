/*
 * Holds five string fields of signing-certificate details for data-contract serialization, each
 * mapped to a camel-case member name.
 */
using System.Runtime.Serialization;


namespace zentaLio.bean
{

    /// <summary>
    /// With DataContract, only DataMember-marked properties get serialized; unmarked additions are
    /// skipped.
    /// </summary>
    [DataContract]
    public class SignCertificateInfoBean
    {
        [DataMember(Name = "signatureIF")]
        public string SignatureIF { get; set; }

        [DataMember(Name = "caName")]
        public string CaName { get; set; }

        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        [DataMember(Name = "issuerOfTest")]
        public string IssuerOfTest { get; set; }

        [DataMember(Name = "pkiType")]
        public string PkiType { get; set; }

    }

}
