/*
 * Checks whether a name can be used as a single file or folder name, and finds duplicate names.
 */
namespace zentaLio.application.common;

/// <summary>
/// 申請処理で共通に使う名称チェック・パス操作（パス操作は AppliCommonUtility に委譲する）
/// </summary>
public static class AppliCommon
{
    /// <summary>
    /// フォルダ名を含まず、ファイル名に使えない文字も含まない名称であるか
    /// </summary>
    public static bool isFilename(string name)
    {
        // Both separators are rejected on every platform. For example, "a/b" and "a\\b" fail,
        // "doc.xml" passes, and "." and ".." fail.
        return !string.IsNullOrEmpty(name) && name != "." && name != ".."
            && name.IndexOfAny(Path.GetInvalidFileNameChars().Append('/').Append('\\').ToArray()) < 0;
    }

    /// <summary>
    /// 最初に重複している名称を返す（重複が無い場合は null）
    /// </summary>
    public static string getDuplications(IEnumerable<string> names)
    {
        HashSet<string> found = new HashSet<string>();
        // HashSet.Add returns false for a name it already holds. For ["a","b","a"], "a" is
        // returned at its second occurrence, and the comparison is case-sensitive.
        return names.FirstOrDefault(name => !found.Add(name));
    }

    public static string addFileSeparator(string path) => AppliCommonUtility.addFileSeparator(path);

    public static string addWritablePath(string path) => AppliCommonUtility.addWritablePath(path);
}
