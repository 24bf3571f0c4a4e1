using System.Xml;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 構成管理情報タグ名
	/// </summary>
	internal class TagMappingConfInfoTag : XMLElement
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "35";

		/// <summary>
		/// タイプ番号：構成管理情報タグ名
		/// </summary>
		public const short TYPE_TAG_MAPPING_CONFINFO_TAGNAME = 3;

		/// <summary>
		/// XPath
		/// </summary>
		private readonly string xPath;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">XMLノード</param>
		public TagMappingConfInfoTag(XmlNode node) : base(node)
		{
			//XMLパスを取得
			string xmlPath = getValue();
			//XMLパスがnullの場合
			if (xmlPath == null)
			{
				string msg = "getValue:null";
				string detailCode = "001";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
			//XMLパスの正常性をチェック
			checkCorrectXPath(xmlPath);
			// Stored only after the null and path checks, so getXPath returns a checked, non-null
			// path.
			this.xPath = xmlPath;
		}

		/// <summary>
		/// タイプ番号を取得する
		/// </summary>
		/// <returns>タイプ番号</returns>
		public override short getType()
		{
			return TYPE_TAG_MAPPING_CONFINFO_TAGNAME;
		}

		/// <summary>
		/// XPathを取得する
		/// </summary>
		/// <returns>XPath</returns>
		public virtual string getXPath()
		{
			return xPath;
		}
	}
}
