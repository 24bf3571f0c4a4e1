/*
 * Deserializes the application list sent from the screen as JSON into ApplyInfoBean objects and
 * returns them in others[0]. The part-sign-group variant reuses the same parser.
 */
using System.Collections;
using System.Text.Json;
using zentaLio.bean;

namespace zentaLio.application.windsys;

/// <summary>
/// 申請画面の初期化
/// </summary>
public class InitAppli
{
    /// <summary>
    /// 画面から受け取った手続リスト（ApplyInfoBean の JSON 配列）を読む（others[0]：List&lt;ApplyInfoBean&gt;）。
    /// </summary>
    public ReturnValues setApplyList(string appliListStr)
    {
        try
        {
            // A literal JSON null deserializes to null and is replaced by an empty list.
            var applyInfoBeanList = JsonSerializer.Deserialize<List<ApplyInfoBean>>(appliListStr) ?? new List<ApplyInfoBean>();
            return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList { applyInfoBeanList });
        }
        catch (Exception e) when (e is JsonException || e is ArgumentNullException)
        {
            // Null input raises ArgumentNullException and malformed JSON raises JsonException;
            // both return the raw input text in the error info.
            return new ReturnValues(-1, FormApplicationException.ERR_PARAM_ILLEGAL, FormApplicationException.ERR_LEVEL_FATAL, "appliListStr:" + appliListStr, e, null);
        }
    }

    /// <summary>
    /// 部分署名グループの手続リストを読む（形式は setApplyList と同じ）。
    /// </summary>
    public ReturnValues setApplyListPartSignGroup(string appliListStr) => setApplyList(appliListStr);
}
