using System;

namespace zentaLio.bean
{
    /// <summary>
    /// 反映停止手続き情報を保持するクラスです。
    /// 反映停止手続き情報とは、
    /// 申請機能停止中に該当手続きに対して申請を行った情報のことです。
    /// 申請停止の情報が更新された際に、（旧）申請データファイルが、
    /// 保存されているフォルダにある、申請内容詳細ファイル(処理中の手続き)に記載を行います。
    /// 
    /// @since 2013/07/30
    /// </summary>
    public class ReflectSuspendProcInfoBean
    {
        /// <summary>
        /// お知らせ文書識別ID
        /// </summary>
        public string arriveId { get; set; }

        /// <summary>
        /// データ管理CD
        /// </summary>
        public string noticeSubId { get; set; }

        /// <summary>
        /// 申請者名（法人名）
        /// </summary>
        public string corpoationName { get; set; }

        /// <summary>
        /// 申請者名（漢字氏名）
        /// </summary>
        public string applicantName { get; set; }

        /// <summary>
        /// 申請・通知種類
        /// </summary>
        public string procName { get; set; }

        /// <summary>
        /// 申請/送信区分
        /// </summary>
        public string procType { get; set; }

        /// <summary>
        /// 申請年月日
        /// </summary>
        public DateTime createDate { get; set; }

        /// <summary>
        /// 総務省への事前通知種別
        /// </summary>
        public string ministRefImplFlag { set; get; }

        /// <summary>
        /// 申請パターン号
        /// </summary>
        public string sendProcId { set; get; }
    }
}
