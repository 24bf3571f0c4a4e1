using System.Collections.Generic;

namespace zentaLio.bean
{
	/// <summary>
	/// 確認画面情報を保持するBeanです。
	/// 様々な確認画面での処理に共通しているパラメータなどを保持しています。
	/// 例えば、申請処理ならば、申請データに含まれる帳票の情報のリスト、
	/// 届出時に来訪予約なら次ページ遷移時に送る情報、など必要になるので
	/// 都度確認画面情報をコンフインターフェースへ渡して動的に処理を変更する（undergoneConfというパラメータを変更しなくてもいいように).
	/// </summary>
	public class ConfInfoDataBean
	{
		/// <summary>
		/// 識別名
		/// </summary>
		public string identifierName { get; set; }

		/// <summary>
        /// 申請パターン号+start/add/send+: 確認対象リスト
        /// </summary>
        public Dictionary<string, List<string>> procIdConfDic { set; get; }
        
		/// <summary>
		/// 申請/送信区分
		///  第一段階確認画面遷移時に申請/送信どちらなのか判定の為にプロパティが必要になる
		/// </summary>
		public string procType { get; set; }

		/// <summary>
		/// 申請内容詳細一覧から申請確認画面へ遷移の时
		/// 来訪予約に利用する確認対象帳票のみをリストにしたもの
		/// 通常は''｛空文字｝
		/// 帳票Id＋start_・・・・・・・・IsMinistryDocAndReferToArea(ﾘｽﾄ)
		/// </summary>
		/// <since>2013/07/29</since>
		public List<string> confFormList { get; set; }

		/// <summary>
		/// 申請内容詳細一覧から申請確認画面へ遷移の时
		/// 来訪予約に利用する申請する帳票のみをリストにしたもの
		/// 通常は''｛空文字｝
		/// 申請BoxIndex＋start_・・・・・・・・申請box帳票Id(ﾘｽﾄ){空文字でOK}
		/// </summary>
		/// <since>2013/07/29</since>
		public List<string> applyFormList { get; set; }

		/// <summary>
		/// 申請.お知らせ通知が来たときにはアドレスより取得してくるもので、通常は空である。
		/// </summary>
		public string arriveId { get; set; }

		/// <summary>
		/// 申請.お知らせ通知が来たときにはアドレスより取得してくるもので、通常は空である。
		/// </summary>
		public string noticeSubId { get; set; }

		/// <summary>
		/// 確認パラメータから、おおもとの順番で群を保持している。
		/// (１－１)id_1 (１－２)id_2 (２－１)id_3となったら
		/// (１)id_1 id_2 (２)id_3 となる。
		/// </summary>
		public SortedDictionary<string, string> confFileStrDic { get; set; }

		/// <summary>
		/// 申請パターン別のダミー添付書類のリストを保持する
		/// </summary>
		/// <since>2014/03/13</since>
		public Dictionary<string, List<string>> dummyConfFileDic { get; set; }

		/// <summary>
		/// 総務省への事前通知実行フラグ識別文字列
		/// </summary>
		/// <since>2015/11/20</since>
		public string ministRefTypeExeFlagStr { get; set; }

		/// <summary>
		/// 添付書類アップロードを行う手続のリスト
		/// </summary>
		/// <since>2015/12/07</since>
		public List<string> attachedProcList { get; set; }

		/// <summary>
		/// Strings start as "" and collections as empty, so readers never see null unless it is set
		/// later.
		/// </summary>
		public ConfInfoDataBean()
		{
			identifierName = "" ;
			procIdConfDic = new Dictionary<string, List<string>>();
			confFormList = new List<string>();
			applyFormList = new List<string>();
			arriveId = "";
			noticeSubId = "";
			confFileStrDic = new SortedDictionary<string, string>();
			dummyConfFileDic = new Dictionary<string, List<string>>();
			ministRefTypeExeFlagStr = "";
			attachedProcList = new List<string>();
    }
	}
}
