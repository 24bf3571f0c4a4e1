/*
 * Keeps the element names of the kousei.xml configuration file as constants, so the Japanese tag
 * text is written in one place.
 */
namespace zentaLio.application.windsys;

/// <summary>
/// 構成情報ファイル（kousei.xml）のタグ名
/// </summary>
public static class TagConstants
{
    public const string TagNameDataRoot = "DataRoot";
    public const string TagNameKouseiInfo = "構成情報";
    public const string TagNameAttachedDocAttrInfo = "添付書類属性情報";
    public const string TagNameAttachedDocName = "添付書類名称";
    public const string TagNameAttachedDocFileName = "添付書類ファイル名称";
}
