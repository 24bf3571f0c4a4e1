
/*
 * Holds the constant values shared across the application: the server address and path, numeric
 * result codes, Japanese element names and node paths for the application and attachment
 * configuration XML, form tag names and prefixes, the window title and HTTP timeout, log level
 * labels, and a fixed JSON error payload. The class has no methods and no mutable state. Every
 * member except CA_ERROR_INFO is a compile-time const, so its value is copied into each caller
 * when that caller is compiled.
 */
namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// 共通定数クラス
    /// </summary>
    public class Constant
    {
        #region ドメイン情報
        /// <summary>
        /// SERVLET_URL has no trailing slash and FORMALURL starts with one, so plain concatenation
        /// of the two yields a well-formed address.
        /// </summary>
        public const string SERVLET_URL = "https://shinsei.e-gov.go.jp";                        //サーブレットURL
        public const string FORMALURL = "/recept";
        #endregion

        #region 共通値
        /// <summary>
        /// NUMBER_ZERO and ERROR form a pair of result codes: zero means success and minus one
        /// means failure, and the two values must stay distinct.
        /// </summary>
        public const int NUMBER_ZERO = 0;                                  //数値0（正常）
        public const int ERROR = -1;                                       //処理結果：異常
        public const string STRING_EMPTY = "";                             //空文字
        public const string STRING_POST = "POST";                          //HTTPメソッド
        #endregion

        #region XML情報
        /// <summary>
        /// Kept as the string "0" rather than a number, so it can be compared directly with text
        /// read from XML.
        /// </summary>
        public const string CLASS_NO = "0";                           //申請書書類クラス番号
        public const string XML_APPLICATION = "申請書作成";                  //申請書構成XML
        public const string XML_TMP = "添付書類署名";                        //添付書類署名構成XML
        public const string APPLICATION_FROM_NAME = "申請書様式名称";           //申請書様式名称
        public const string APPLICATION_DOC_FILE_NAME = "申請書ファイル名称";     //申請書ファイル名称

        //添付書類署名用
        public const string ATTSACHED_DOC = "添付書類属性情報";             //添付書類属性情報
        public const string ATTACHED_TYPE = "添付種別";                    //添付種別
        public const string ATTSACHED = "添付";                            //添付
        public const string ATTSACHED_DOC_NAME = "添付書類名称";             //添付書類名称
        public const string ATTSACHED_DOC_FILE_NAME = "添付書類ファイル名称";  //添付書類ファイル名称

        public const string SUBMISSION_INFO = "提出情報";                   //提出情報
        /// <summary>
        /// STR_ONE is the string "1", not an integer, so it can be compared directly with XML text.
        /// </summary>
        public const string STR_ONE = "1";                                //1
        /// <summary>
        /// Plain file name only: no directory part is included, so any path must be added
        /// elsewhere.
        /// </summary>
        public const string KOUSEI_XML = "kousei.xml";                    //kousei.xml
        /// <summary>
        /// Absolute node path built from DATA_ROOT and CONF_INFO; FEE_INFO_NODE below extends it by
        /// one child level, so renaming either element means changing both paths as well as the
        /// single-name constants.
        /// </summary>
        public const string CONF_INFO_NODE = "/DataRoot/構成情報";            //構成情報ノード

        //申請書作成
        public const string FEE_INFO_NODE = "/DataRoot/構成情報/手数料情報";      //手数料情報
        public const string APPLY_TYPE = "申請種別";                        //申請種別
        #endregion

        #region Tag情報
        /// <summary>
        /// Each value in this region ending in a hyphen is a name prefix, not a full tag name;
        /// values without a hyphen are complete names.
        /// </summary>
        public const string FILE_SIZE_LIMIT = "file-size-limit-";            //ファイルサイズ制限
        public const string ATTACHABLE_EXTENSION = "attachableExtension";  //添付可能な拡張子のリスト
        public const string FILE_NAME_URL = "file-upload-";                  //ファイル名称
        public const string FILE_SIZE = "file-size-";                        //ファイルサイズ
        public const string ZIP_FILE_UPLOAD_APPLY_FLAG = "zipFileUploadApplyFlag"; //ZIPファイルアップロード適用フラグ
        public const string CHECK_BOX = "checbox-";                          //添付書類の追加入力有無
        /// <summary>
        /// DATA_ROOT and CONF_INFO are the same names that appear as the first two steps of
        /// CONF_INFO_NODE and FEE_INFO_NODE.
        /// </summary>
        public const string DATA_ROOT = "DataRoot";                                  //DataRoot
        public const string CONF_INFO = "構成情報";                                  //構成情報
        public const string MANAGE_INFO = "管理情報";                                  //管理情報
        public const string APP_CONTACT_INFO = "申請者連絡先情報";                         //申請者連絡先情報
        public const string APP_INFO = "申請者情報";                                  //申請者情報
        public const string NAME = "氏名";                                         //申請者情報・氏名
        public const string FULL_NAME = "氏名フリガナ";                                 //申請者情報・氏名フリガナ
        public const string POSITION = "役職";                                       //申請者情報・役職
        public const string CORP_ORGAN_NAME = "法人団体名";                                //申請者情報・法人団体名
        public const string CORP_ORGAN_FULL_NAME = "法人団体名フリガナ";                          //申請者情報・法人団体名フリガナ
        public const string DEPARTMENT_NAME = "部門名";                               //申請者情報・部門名
        public const string DEPARTMENT_FULL_NAME = "部門名フリガナ";                         //申請者情報・部門名フリガナ

        /// <summary>
        /// These contact element names are used without a parent prefix, while some comments place
        /// them under 申請者情報 or 連絡先情報.
        /// </summary>
        public const string POSTAL_CODE = "郵便番号";                   //郵便番号
        public const string STREET_ADDRESS = "住所";                     //住所
        public const string STREET_ADDRESS_NAME = "住所フリガナ";         //住所フリガナ
        public const string PHONE_NUM = "電話番号";                      //申請者情報・連絡先情報・電話番号
        public const string FAX_NUM = "FAX番号";                        //FAX番号
        public const string MAIL_ADDRESS = "電子メールアドレス";          //電子メールアドレス
        public const string CONTACT_INFO = "連絡先情報";                //連絡先情報

        /// <summary>
        /// DELEGATED_REGIST_ATTACH_INFO names the group element; the next three names are its
        /// fields.
        /// </summary>
        public const string DELEGATED_REGIST_ATTACH_INFO = "委任登録票添付情報";  //委任登録票添付情報
        public const string ISSUE_NUM = "発行番号";                                //発行番号
        public const string DELEGATED_REGIST_NAME = "委任登録票名称";              //委任登録票名称
        public const string DELEGATED_REGIST_FILE_NAME = "委任登録票ファイル名称";  //委任登録票ファイル名称

        public const string APPLY_ATTRIBUTE_INFO = "申請書属性情報";               //申請書属性情報
        public const string APPLY_FORM_ID = "申請書様式ID";                         //申請書様式ID
        public const string APPLY_FORM_VERSION = "申請書様式バージョン";             //申請書様式バージョン

        public const string PRESENTATION_ORG_INFO = "提出先情報";                   //提出先情報
        public const string PRESENTATION_ORG_ID = "提出先識別子";                    //提出先識別子
        public const string PRESENTATION_ORG_NAME = "提出先名称";                   //提出先名称

        public const string MINISTREF_INFO = "府省照会情報";                   //府省照会情報
        public const string MINISTREF_BASE = "府省照会";                      //府省照会
        public const string MINISTREF_LABEL = "府省照会情報ラベル";                   //府省照会情報ラベル

        public const string PROC_NUMBER = "手続番号";                      //手続番号

        public const string PROC_ID = "手続ID";                            //手続ID
        #endregion

        #region UI文言情報
        public const string APPLICATION_WINDOW_TITLE = "e-Gov電子申請"; //アプリデフォルト名称
        /// <summary>
        /// Milliseconds: 300000 / 1000 = 300 seconds, which is five minutes.
        /// </summary>
        public const int HTTP_TIMEOUT = 300000;                         //サーバーレスポンス時間(5分)	ms
        #endregion


        #region ログ情報
        /// <summary>
        /// Log level labels are upper-case text values; only FATAL and ERROR are defined.
        /// </summary>
        public const string LOG_LEVEL_FATAL = "FATAL";                   //ログレベル(FATAL)
        public const string LOG_LEVEL_ERROR = "ERROR";                   //ログレベル(ERROR)
        /// <summary>
        /// A single comma, so fields written with it are not quoted here.
        /// </summary>
        public const string CSV_SEPARATE = ",";                          //CSV区切り文字
        #endregion

        #region CA情報
        /// <summary>
        /// static readonly rather than const, so its value is read at run time. It is a JSON array
        /// holding one object with signatureId "11", an empty errorCode, and a message saying the
        /// user cancelled the operation; the embedded newlines and indentation are part of the
        /// string.
        /// </summary>
        public static readonly string CA_ERROR_INFO = "[\n" +
        "                {\n" +
        "                        \"signatureId\": \"11\",\n" +
        "                        \"errorCode\": \"\",\n" +
        "                        \"errorMessage\": \"ユーザーによって操作は取り消されました。\"\n" +
        "                }\n" +
        "        ]";
        #endregion
    }
}
