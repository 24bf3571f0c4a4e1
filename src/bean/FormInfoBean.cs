namespace zentaLio.bean
{
    /// <summary>
    /// 設置したXMLファイルからフォーム情報を保持するクラスです。
    /// 
    /// @since 2013/06/13
    /// </summary>

    public class FormInfoBean
    {

        /// <summary>
        /// 手続ID
        /// </summary>
        public string procId { set; get; }

        /// <summary>
        /// 帳票ID
        /// </summary>
        public string formId { set; get; }

        /// <summary>
        /// 帳票バージョン
        /// </summary>
        public string formVersion { set; get; }

        /// <summary>
        /// フォーム名
        /// </summary>
        public string formName { set; get; }

        /// <summary>
        /// フォームファイル名
        /// </summary>
        public string formFileName { set; get; }

        /// <summary>
        /// サーバーフォーム再チェック用（サーバー）フォームファイル名
        /// </summary>
        public string serverCheckFileName { set; get; }

        /// <summary>
        /// 帳票バージョン
        /// </summary>
        public string fabFormversion { set; get; }
    }
}
