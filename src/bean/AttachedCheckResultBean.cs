/*
 * Collects the results of an attached-document check: a list size plus one dictionary per error
 * kind, each keyed by the document's index in the application's attachment list. attachedErrDic
 * maps that index to an integer code, while the other dictionaries map it to the offending
 * document or file name. The constructor creates every dictionary empty, so callers can add
 * entries or count them without null checks unless a setter later replaces one with null.
 */
using System.Collections.Generic;

namespace zentaLio.bean
{
    /// <summary>
    /// 添付書類チェックの結果を保持するBeanクラスです。
    /// 
    /// @since 2013/06/13
    /// </summary>
    internal class AttachedCheckResultBean
    {
        /// <summary>
        /// 添付書類リストのサイズ
        /// </summary>
        public int attachedListSize { set; get; }

        /// <summary>
        /// 添付書類チェックのエラー結果
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// mapの値は原則AttachedCheckResultModelConstantで
        /// </summary>
        public Dictionary<int, int> attachedErrDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「重複エラー」となったものの添付書類名の一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> duplicateFileDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「使用不可文字列が添付書類名に含まれる」となったものの添付書類名の一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> unusableDocNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「使用不可文字列がファイル名に含まれる」となったもののファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> unusableFileNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「容量超過エラー」となった場合のファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> sizeOrverFileNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「拡張子チェックエラー」となった場合のファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> unusableExtentionFileNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「ZIPフォルダ階層チェックエラー」となった場合のファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> zipFolderLayerErrorFileNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「ZIP内ファイル拡張子チェックエラー」となった場合のファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> zipInnerFileExtentionErrorFileNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「ZIP内暗号化チェックエラー」となった場合のファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> zipInZipFileNameDic { set; get; }

        /// <summary>
        /// 添付書類チェックで「パスワードチェックエラー」となった場合のファイル名一覧
        /// mapのキーはindexでアプリの添付書類リストの配列に対応する
        /// </summary>
        public Dictionary<int, string> zipPasswordNameDic { set; get; }

        /// <summary>
        /// Starts with a list size of zero and all ten dictionaries empty, so an unfilled result
        /// reports no errors of any kind.
        /// </summary>
        public AttachedCheckResultBean()
        {
            attachedListSize = 0;
            // Values here are integer codes, unlike the string-valued dictionaries below, so one
            // index can carry a code here and a name in one or more other dictionaries.
            attachedErrDic = new Dictionary<int, int>();
            // As in each name dictionary, keys are attachment-list indexes, so one index may
            // appear in several dictionaries when a document fails more than one check.
            duplicateFileDic = new Dictionary<int, string>();
            unusableDocNameDic = new Dictionary<int, string>();
            unusableFileNameDic = new Dictionary<int, string>();
            sizeOrverFileNameDic = new Dictionary<int, string>();
            unusableExtentionFileNameDic = new Dictionary<int, string>();
            zipFolderLayerErrorFileNameDic = new Dictionary<int, string>();
            zipInnerFileExtentionErrorFileNameDic = new Dictionary<int, string>();
            zipInZipFileNameDic = new Dictionary<int, string>();
            zipPasswordNameDic = new Dictionary<int, string>();
        }
    }
}
