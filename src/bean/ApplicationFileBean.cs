using System.Collections.Generic;

namespace zentaLio.bean
{
    /// <summary>
    /// 申請データファイルの情報を保存するクラスです。
    /// 申請データとともに添付された添付書類も含みます。
    /// 主に添付書類一覧画面でグリッド表示する情報として使用します。
    /// 
    /// @since 2013/06/13
    /// </summary>
    public class ApplicationFileBean
    {
        /// <summary>
        /// 申請データの帳票名一覧
        /// </summary>
        public List<string> applicationNameList { set; get; }

        /// <summary>
        /// 申請データの添付書類名の一覧
        /// formに表示されている名前と、添付ファイルの拡張子を除いた名前が一致しない場合は（）に入って格納される
        /// </summary>
        public List<string> attachedDocNameList { set; get; }
    }
}
