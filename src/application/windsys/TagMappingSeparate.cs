using System.Xml;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 仕切り
	/// </summary>
	internal class TagMappingSeparate : XMLElement
	{
		/// <summary>
		/// タイプ番号：仕切り
		/// </summary>
		public const short TYPE_TAG_MAPPING_SEPARATE = 4;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">XMLノード</param>
		public TagMappingSeparate(XmlNode node) : base(node)
		{
		}

		/// <summary>
		/// タイプ番号を取得する
		/// </summary>
		/// <returns>タイプ番号</returns>
		public override short getType()
		{
			// Type 4 is what TagMappingRule compares against for its separator checks.
			return TYPE_TAG_MAPPING_SEPARATE;
		}
	}
}
