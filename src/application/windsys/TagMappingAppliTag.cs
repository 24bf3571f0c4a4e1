using System.Xml;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 申請書タグ名
	/// </summary>
	internal class TagMappingAppliTag : XMLElement
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "33";

		/// <summary>
		/// タイプ番号：申請書タグ名
		/// </summary>
		public const short TYPE_TAG_MAPPING_APPLI_TAGNAME = 1;

		/// <summary>
		/// 複製文字列
		/// </summary>
		private string copyString = null;

		/// <summary>
		/// XPath
		/// </summary>
		private readonly string xPath;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">タグマッピングファイルの申請書タグエレメント</param>
		public TagMappingAppliTag(XmlNode node) : base(node)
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
			// The path is stored only after it passed the checks above, so getXPath never returns
			// null.
			this.xPath = xmlPath;
		}

		/// <summary>
		/// 識別番号を取得
		/// </summary>
		/// <returns>識別番号</returns>
		public override short getType()
		{
			return TYPE_TAG_MAPPING_APPLI_TAGNAME;
		}

		/// <summary>
		/// XMLパスを取得
		/// </summary>
		/// <returns>Xpath</returns>
		public virtual string getXPath()
		{
			return xPath;
		}

		/// <summary>
		/// 複製文字列を追加する
		/// </summary>
		/// <param name="string">複製文字列</param>
		public virtual void addCopyString(string @string)
		{
			// The first call sets the string; later calls append in call order, e.g. "ab" then
			// "cd" gives "abcd".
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
			// Null until addCopyString has been called at least once.
			return copyString;
		}
	}
}
