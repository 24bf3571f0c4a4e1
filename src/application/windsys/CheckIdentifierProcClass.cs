/*
 * Confirms that an identifier folder and the named procedure folders under it exist. Each name is
 * validated before its path is checked, and any problem is thrown as a FormApplicationException
 * with a code and error number.
 */
using zentaLio.application.common;

namespace zentaLio.application.windsys;

/// <summary>
/// 識別情報（work/識別子）と手続（work/識別子/手続）のフォルダの存在チェック
/// </summary>
class CheckIdentifierProcClass
{
    private const string CLASS_NO = "05";

    /// <summary>
    /// 識別子のフォルダと、手続名ごとのフォルダがあるかを調べる（procNames が null の場合は識別子のみ）
    /// </summary>
    public void checkIdentifierProc(string identifierName, string[] procNames)
    {
        // Error 1007 is raised before any folder check when the identifier is null or empty.
        if (string.IsNullOrEmpty(identifierName))
        {
            throw new FormApplicationException(1007, "identifierName:null", CLASS_NO, "001");
        }
        checkFolder(identifierName, AppliCommonUtility.getIdentifierFolderPath(identifierName), "002");
        // A null procNames checks only the identifier folder. Procedures are checked in order, and
        // the first failure stops the loop.
        foreach (string procName in procNames ?? new string[0])
        {
            checkFolder(procName, AppliCommonUtility.getProcFolderPath(identifierName, procName), "004");
        }
    }

    /// <summary>
    /// The errorNo tells which level failed, "002" for the identifier and "004" for a procedure.
    /// Code 1004 marks an invalid name, and 1003 a folder that does not exist.
    /// </summary>
    private static void checkFolder(string name, string folderPath, string errorNo)
    {
        // 名称にフォルダ名を含む場合は処理識別子名が妥当でない
        if (!AppliCommon.isFilename(name))
        {
            throw new FormApplicationException(1004, "name:" + name, CLASS_NO, errorNo);
        }
        if (!Directory.Exists(folderPath))
        {
            throw new FormApplicationException(1003, "folderPath:" + folderPath, CLASS_NO, errorNo);
        }
    }
}
