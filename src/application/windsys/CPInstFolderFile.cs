/*
 * Holds a single folder path inside a small XML document of the form DataRoot/CPInstFolderPath.
 * getInstance escapes the path, fills it into a fixed template and parses the result into an
 * XmlDocument that the instance keeps. getFolderPath reads the one CPInstFolderPath element back,
 * and getString serialises the whole document. FILENAME is a relative location built once in the
 * static constructor. Every public method writes start and end log entries, and the end entry
 * comes from finally, so it is logged even when an exception leaves the method.
 */
using System;
using System.Xml;

namespace zentaLio.application.windsys {
    /* =========================================
     * 【CPInstFolderFileクラス】
     * CPインストールフォルダ情報ファイル操作クラス
     * ========================================= */
    class CPInstFolderFile {

        // CPインストールフォルダ情報ファイル格納フォルダパス
        public static readonly String FILENAME;

        // エラーハンドリング用変数
        private const String CLASS_NO = "01"; //クラス番号

        // (XML)CPインストールフォルダパス格納フォーマット
        private const String XML_FORMAT = "<DataRoot><CPInstFolderPath>{0}</CPInstFolderPath></DataRoot>";

        // 要素名
        private const String ELEMENT_FOLDER_PATH = "CPInstFolderPath"; // CPインストールフォルダパス格納用エレメント

        // XMLドキュメントクラスインスタンス
        private readonly XmlDocument document;

        // CPInstFolderFileクラス
        // 引数：XMLドキュメントクラスインスタンス
        public CPInstFolderFile(XmlDocument document) {
            this.document = document;
        }

        /*------------------------------------------------
         * public static CPInstFolderFile getInstance( ... )
         * CPインストールフォルダパス情報ファイルから、ファイルオブジェクトを作成する
         * 引数：CPインストールフォルダパス
         * --------------------------------------------- */
        public static CPInstFolderFile getInstance(String folderpath) {

            FormeGovLogger.writeStartMessage(typeof(CPInstFolderFile).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                // escape must run before String.Format, because a raw '<' or '&' in the path would
                // make the template unparsable. For example, C:\A&B becomes
                // <DataRoot><CPInstFolderPath>C:\A&amp;B</CPInstFolderPath></DataRoot>. A null
                // path fails inside escape with a NullReferenceException, which the XmlException
                // handler below does not catch.
                return new CPInstFolderFile(OperateDocument.parse(String.Format(XML_FORMAT, escape(folderpath))));
            } catch (XmlException e) {
                // Only XmlException is converted to FormApplicationException; any other exception
                // from parse passes through unchanged.
                throw new FormApplicationException(EGOVEXCODES.DLL_XML_EXCEPTION, "message:" + e.Message, CLASS_NO, "001", e, 78, "getInstance");
            }finally {
                FormeGovLogger.writeEndMessage(typeof(CPInstFolderFile).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        // CPインストールフォルダパスを返す
        public virtual String getFolderPath() {

            FormeGovLogger.writeStartMessage(typeof(CPInstFolderFile).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                //要素リスト
                XmlNodeList list = document.GetElementsByTagName(ELEMENT_FOLDER_PATH);

                //要求要素が1つでない場合
                if (list.Count != 1) {
                    // A missing element and a duplicate element are both rejected, so the returned
                    // path is never picked arbitrarily from several.
                    throw new FormApplicationException(EGOVEXCODES.DLL_XML_EXCEPTION, "message:" + @"要素「" + ELEMENT_FOLDER_PATH + @"」!= 1", CLASS_NO, "002", 106, "getFolderPath");
                }

                return OperateDocument.getValueByNode(list.Item(0));
            }finally {
                FormeGovLogger.writeEndMessage(typeof(CPInstFolderFile).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /*------------------------------------------------
         * public virtual StringgetString()
         * 文字列情報を取得する
         * 
         * 返却値：ドキュメント情報文字列
         * --------------------------------------------- */
        public virtual String getString() {

            FormeGovLogger.writeStartMessage(typeof(CPInstFolderFile).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                return OperateDocument.getXMLString(document);
            }finally {
                FormeGovLogger.writeEndMessage(typeof(CPInstFolderFile).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        // XML Escape処理
        // タグなどで使用される記号を文字コードに変換する
        // 変換されるのは以下の３記号(&,<,>)
        private static String escape(String @string) {
            // & is replaced first. Doing it last would turn the &lt; and &gt; just produced into
            // &amp;lt; and &amp;gt;.
            return @string.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
        static CPInstFolderFile() {
            FILENAME = ".dalrarenForm" + System.IO.Path.DirectorySeparatorChar + "CPInstFolderInfo";
        }
    }

}
