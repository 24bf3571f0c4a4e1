using System.Runtime.Serialization;

namespace zentaLio.bean
{
	/// <summary>
	/// 証明書エラー情報を保持しているClassです。
	/// </summary>
	[DataContract]
	public class CertificateErrorInfoBean
	{
		// 署名データ取得API識別ID(署名データ、暗号化データ02)
		[DataMember(Name = "signatureId")]
		public string SignatureId { get; set; }

		// エラーコード
		[DataMember(Name = "errorCode")]
		public string ErrorCode { get; set; }

		// エラーメッセージ
		[DataMember(Name = "errorMessage")]
		public string ErrorMessage { get; set; }
	}
}
