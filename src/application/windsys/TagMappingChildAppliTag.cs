using System.Xml;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 子申請書タグ名
	/// </summary>
	internal class TagMappingChildAppliTag : XMLElement
	{

		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "34";

		/// <summary>
		/// タイプ番号：子申請書タグ名
		/// </summary>
		public const short TYPE_TAG_MAPPING_CHILD_APPLI_TAGNAME = 2;

		/// <summary>
		/// 複製文字列
		/// </summary>
		private string copyString = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">XMLノード</param>
		public TagMappingChildAppliTag(XmlNode node) : base(node)
		{
			//XMLタグ名をチェック
			if (getValue() == null)
			{
				// This message always reads "getValue:" followed by nothing, since the value is
				// null here.
				string msg = "getValue:" + getValue();
				string detailCode = "001";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
		}

		/// <summary>
		/// タイプ番号を取得する
		/// </summary>
		/// <returns>タイプ番号</returns>
		public override short getType()
		{
			return TYPE_TAG_MAPPING_CHILD_APPLI_TAGNAME;
		}

		/// <summary>
		/// 複製文字列を追加する
		/// </summary>
		/// <param name="string">複製文字列</param>
		public virtual void addCopyString(string @string)
		{
			// Same append rule as the parent-form tag: first call sets, later calls concatenate in
			// order.
			if (copyString == null)
			{
				copyString = @string;
			}
			else
			{
				copyString = copyString + @string;
			}
		}

		/// <summary>
		/// 複製文字列を取得する
		/// </summary>
		/// <returns>複製文字列</returns>
		public virtual string getCopyString()
		{
			return copyString;
		}
	}
}
