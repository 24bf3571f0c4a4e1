using System.Collections.Generic;

namespace zentaLio.bean
{
    /// <summary>
    /// 申請データ情報を保持するクラスです。
    /// 
    /// @since 2013/06/13
    /// </summary>
    public class ApplyInfoBean
    {

        /// <summary>
        /// 申請/送信区分
        /// </summary>
        public string normalOrSendProcId { set; get; }

        /// <summary>
        /// 手続ID
        /// </summary>
        public string procId { set; get; }

        /// <summary>
        /// フォーム情報リスト
        /// これは申請データをデコードした情報から取得します
        /// </summary>
        public List<FormInfoBean> formInfoList { set; get; }

        /// <summary>
        /// 複数申請が可能な最大数
        /// 通常は0
        /// </summary>
        public string applyDataMax { set; get; }

        /// <summary>
        /// 「署名あり」or「署名なし」を保持する。
        /// 参照：AppliDataParseInfoConstant.TYPE_NORMAL_TEXT
        /// </summary>
        public string signType { set; get; }

        /// <summary>
        /// 送信するデータを限定ご覧メニュー表示用文字列
        /// 申請データファイルから必要な内容を取り出してのせる
        /// </summary>
        public string dispProcName { set; get; }

        /// <summary>
        /// アクション種類
        /// </summary>
        public string actionType { set; get; }

        /// <summary>
        /// FABファイル名
        /// </summary>
        public string fabFileName { set; get; }

        /// <summary>
        /// タグマッピングファイル名
        /// </summary>
        public string tagMappingFileName { set; get; }

        /// <summary>
        /// GビズID署名省略申請フラグ
        /// </summary>
        public string gbizIdSignOmitApplyFlag { get; set; }

        /// <summary>
        /// 申請ID
        /// </summary>
        public string applyId { get; set; }

        /// <summary>
        /// 送信先の手続ID（部分署名グループ）
        /// </summary>
        public string sendProcId { get; set; }

        /// <summary>
        /// 送信区分（部分署名グループ："3" は複写・送信・署名の対象）
        /// </summary>
        public string sendFlg { get; set; }

        /// <summary>
        /// 署名区分（部分署名グループ："1" は署名しない）
        /// </summary>
        public string signFlg { get; set; }

        /// <summary>
        /// 部分署名グループ区分（"0"：単独、"1"：グループ）
        /// </summary>
        public string partSignGroupFlg { get; set; }

        /// <summary>
        /// 添付書類の個別構成区分（"0"：添付書類ごとの構成情報ファイルを作らない）
        /// </summary>
        public string minMaxFlg { get; set; }

        /// <summary>
        /// 送信時の署名要否（"0"：署名する）
        /// </summary>
        public string aapsSeikakuSeikyuFlg { get; set; }

        /// <summary>
        /// Only formInfoList is created here; every string property starts out null.
        /// </summary>
        public ApplyInfoBean()
        {
            formInfoList = new List<FormInfoBean>();
        }
    }
}
