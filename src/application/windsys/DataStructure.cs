/*
 * Builds a form data document from a template XmlDocument so that it carries the values held in
 * another FormData. The main constructor first adds copies of repeated groups until each group has
 * as many instances as the source has. It then re-reads the document and copies every element
 * whose path exists in both documents. The attached-document and applicant-contact sections are
 * handled separately: unless the item mapping or the repeat definition already covers them, they
 * are swapped wholesale for imported copies of the source's nodes, and refresh re-reads the
 * document afterwards. getRepeatCount counts the nodes found at a path under DataRoot.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using zentaLio.application.common;
using zentaLio.application.minezo;

namespace zentaLio.application.windsys {
    /* =========================================
     * 【DataStructureクラス】
     * データ形式構造クラス
     * ========================================= */
    class DataStructure : FormData {

        // エラーハンドリング用変数
        private const String CLASS_NO = "06"; //クラス番号

        // 親Xpath
        public const String XPATH_DATAROOT = "DataRoot";

        // 添付書類属性情報、申請者連絡先情報XPathの基準コンポーネント
        public const String RELATIVE_XPATH_ATTACHED_ATTRIBUTE = "構成情報/添付書類属性情報";
        public const String RELATIVE_XPATH_APPLICANT_CONTACT = "構成情報/管理情報/申請者連絡先情報";

        // 添付書類属性情報、申請者連絡先情報XPath
        public const String XPATH_MANAGEMENT = XPATH_DATAROOT + "/" + "構成情報/管理情報";
        public const String XPATH_APPLI_TYPE = XPATH_DATAROOT + "/" + "構成情報/管理情報/申請種別";
        public const String XPATH_ATTACHED_ATTRIBUTE = XPATH_DATAROOT + "/" + "構成情報/添付書類属性情報";
        public const String XPATH_APPLICANT_CONTACT = XPATH_DATAROOT + "/" + "構成情報/管理情報/申請者連絡先情報";

        // DataStructureクラス
        // 引数：XMLドキュメントクラスインスタンス
        public DataStructure(XmlDocument document)
            : base(document) {
        }

        // DataStructureクラス
        // 画面データ要素リストから構造要素リストを作成する
        // 引数：XMLドキュメント
        //       画面データ要素リスト
        //       データ形式構成要素リスト
        //       繰り返し情報クラスインスタンス
        public DataStructure(XmlDocument document, ItemXMLMapping itemMapping, FormData formdata, RepeatItem repeatItem)
            : base(document) {

            FormeGovLogger.writeStartMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {

                bool isDocumentChanged;
                // 繰り返し情報クラスの指定がある場合、グループ情報を複写する
                if (repeatItem != null) {
                    // addGroup runs before extracts, so the values extracts reads already include
                    // the added group instances.
                    addGroup(formdata, repeatItem);
                }

                // データ抽出
                extracts();

                // 添付書類属性情報XPath基準ルートへの置換フラグ
                bool wantReplaceAttachRootPath = true;

                // 申請者連絡先情報XPath基準ルートへの置換フラグ
                bool wantReplaceContactRootPath = true;



                // アイテム書式連係から、独自仕様コンポーネントネームが存在するかを抽出
                int itemCount = itemMapping.getItemCount();
                // Each mapped item path is reduced to its index-free form. If any starts with one
                // of the two section prefixes, the mapping handles that section item by item, so
                // the wholesale swap for that section is turned off. With no matching item, both
                // flags stay true.
                for (int i = 0; i < itemCount; i++) {
                    string itemXPath = itemMapping.getItemXPath(i);

                    // 添付書類属性情報、申請者連絡先情報基礎ルートへの置換が必要かを確認
                    if (itemXPath != null) {
                        String xpath = createXPath(itemXPath);

                        if (xpath.StartsWith(RELATIVE_XPATH_ATTACHED_ATTRIBUTE)) {
                            wantReplaceAttachRootPath = false;
                        }
                        if (xpath.StartsWith(RELATIVE_XPATH_APPLICANT_CONTACT)) {
                            wantReplaceContactRootPath = false;
                        }
                    }
                }

                // A section that is itself a repeat group is also excluded from the swap.
                if (repeatItem != null) {
                    // 繰り返し情報は添付書類属性情報、申請者連絡先情報ではない
                    if (repeatItem.isRepeatItem(RELATIVE_XPATH_ATTACHED_ATTRIBUTE)) {
                        wantReplaceAttachRootPath = false;
                    }
                    if (repeatItem.isRepeatItem(RELATIVE_XPATH_APPLICANT_CONTACT)) {
                        wantReplaceContactRootPath = false;
                    }

                }


                // 全コンポーネントのデータをコピー
                // （ディフォルトスキーマとの差分検出。それぞれの階層が異なる場合でも有効
                ArrayList allXPath = formdata.getItemXPathList();
                // Every source path that the template also has is copied across, except a path
                // lying in a section that will be swapped, because its nodes are about to be
                // replaced anyway. For example, with the attachment flag true, 構成情報/添付書類属性情報/x is
                // skipped; with the flag false it is copied like any other path. A null list
                // copies nothing.
                if (allXPath != null) {
                    int allXPathCount = allXPath.Count;
                    for (int i = 0;  i < allXPathCount; i++) {

                        String itemXPath = (String)allXPath[i];
                        if (hasElement(itemXPath) == true) {
                            String xpath = createXPath(itemXPath);
                            if (!wantReplaceAttachRootPath || !xpath.StartsWith(RELATIVE_XPATH_ATTACHED_ATTRIBUTE)) {

                                if (!wantReplaceContactRootPath || !xpath.StartsWith(RELATIVE_XPATH_APPLICANT_CONTACT)) {
                                    FormDataElement error = formdata.getElement(itemXPath);
                                    replaceElement(error);
                                }
                            }
                        }
                    }
                }



                // The flag is set whenever a swap was attempted, even if the replace method
                // returned without changing anything. So refresh may run needlessly, but it is
                // never skipped after a change.
                isDocumentChanged = false;
                // 添付書類情報をロジック外（粛々ツール）出力時には、DataRootの最後にあるため
                // 子要素の順序を変更し、一番後ろに“添付書類属性情報”を挿入する
                if (wantReplaceAttachRootPath) {
                    replaceAttachInfo(formdata);
                    isDocumentChanged = true;
                }


                if (wantReplaceContactRootPath) {
                    // 申請者連絡先情報もロジック外（粛々ツール）出力時には、DataRootの最後にあるため
                    // 子要素の順序を変更し、一番後ろに“申請者連絡先情報”を挿入する
                    replaceContactInfo(formdata);
                    isDocumentChanged = true;
                }

                // 変更したら内部変数を更新する
                if (isDocumentChanged == true) {
                    refresh();
                }

            }finally {
                FormeGovLogger.writeEndMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        // XPath変換処理
        // (例)構成情報/明細情報[2]/明細/備品[2]/備品番号_明細 → 、構成情報/明細情報/明細/備品[2]/備品番号_明細
        private String createXPath(String xpath) {
            String preXpathDelimiter = @"\[[0-9]\]";
            // Only single-digit indices in brackets are removed: 明細情報[2] becomes 明細情報, but
            // 明細情報[12] stays as it is, so a prefix test on such a path can fail.
            return Regex.Replace(xpath, preXpathDelimiter, String.Empty);
        }


        // オブジェクトから取得する変数の更新（addGroup(), replaceInfo()を実行時に必要）
        public void refresh() {
            extracts();
        }

        // グループ情報を繰り返して複写する
        // 引数：FormDataクラス
        private void addGroup(FormData formdata, RepeatItem repeatItem) {

            FormeGovLogger.writeStartMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try {

                Hashtable groupXPathMap = repeatItem.getGroupXPathMap();
                ICollection keys = groupXPathMap.Keys;
                int keyCount = keys.Count;
                // Keys are copied to an array so they can be walked by index; their order is the
                // Hashtable's and carries no meaning.
                object[] groups = new object[keyCount];
                keys.CopyTo(groups, 0);

                for (int loop = 0; loop < keyCount; loop++) {

                    // スラッシュ区切り部品＋添字付きパスで情報要素取得
                    string xpath = "DataRoot/" + (String)(groups[loop]);
                    // The template must have at least one instance of each group, because the
                    // parent of the first instance is where copies are added. If none is found, a
                    // FormApplicationException is thrown.
                    ArrayList elements = getNodesByOrderXPath(xpath);
                    // 要素を配列に格納
                    // 繰り返し構造で先頭の要素は必ず存在する
                    if (elements == null) {

                        throw new FormApplicationException(EGOVEXCODES.EXPECTED_EXCEPTION, new string[] { "XPATH:" + xpath, "message:グループ情報なし" }, CLASS_NO, "001", 206, "addGroup");
                    }
                    int elementsCount = elements.Count;
                    ArrayList formDataElements;

                    // formdataに登録があるか確認
                    formDataElements = formdata.getNodesByOrderXPath(xpath);
                    // A source with no instances counts as 0, so nothing is added.
                    int formDataElementsCount = 0;

                    // 要素のリストが見つかる？
                    if (formDataElements != null) {

                        // 要素のリストの長さを取得
                        formDataElementsCount = formDataElements.Count;
                    }

                    // グループ情報を複写する
                    // 要素個数の差分だけグループ情報を増やす
                    if (elementsCount < formDataElementsCount) {

                        // 差分の個数を計算
                        int differenceCountNum = formDataElementsCount - elementsCount;

                        // 親ノード
                        XmlNode parentNode = ((XmlNode)elements[0]).ParentNode;

                        // 子ノード（テンプレート）
                        XmlNode signleGroupNode = ((Group)groupXPathMap[groups[loop]]).getDefinition().FirstChild;

                        // グループ情報を複写する
                        for (int index = 0; index < differenceCountNum; index++) {

                            // 複写元ノードから子ノードを正しいXmlオブジェクトで取得できるように、新しいオブジェクトを作成
                            FormDataElement copySrcNode = new FormDataElement(signleGroupNode);

                            // Xpathを指定して挿入する。/1/のような添字はXpathに指定しない
                            copySrcNode.setXPath(xpath);
                            // Each copy is a new FormDataElement built from the first child of the
                            // group's definition, appended to the parent of the first existing
                            // instance. With 1 instance in the template and 3 in the source,
                            // differenceCountNum is 2 and two copies are appended. When the
                            // template already has more instances than the source, none are
                            // removed.
                            appendElement(parentNode, copySrcNode);
                        }
                    }
                }

            }finally {
                FormeGovLogger.writeEndMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        // 添付書類情報を置換する
        // DataStructureで抽出された添付書類情報をFormDataで抽出された同一情報で置換する
        private void replaceAttachInfo(FormData formdata) {
            FormeGovLogger.writeStartMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try {

                //置換の準備
                ArrayList eleList = getNodesByXPath(XPATH_ATTACHED_ATTRIBUTE);
                ArrayList formdataEleList = formdata.getNodesByXPath(XPATH_ATTACHED_ATTRIBUTE);

                // The insertion point is the first existing section node if there is one;
                // otherwise it is the node right after 管理情報. If that node has no next sibling,
                // InsertBefore receives null and appends at the end of the parent. Without 管理情報,
                // the method does nothing.
                XmlNode parentNode;
                XmlNode nextNode;

                //添付書類属性情報がなかった場合管理情報の後に要素を追加する。
                if (eleList == null) {

                    //置換対象の親ノードが分からないので、管理情報を取得してそこから辿る
                    ArrayList orderEleList = getNodesByXPath(XPATH_MANAGEMENT);
                    if (orderEleList == null) {
                        return;
                    }

                    nextNode = ((XmlNode)orderEleList[0]).NextSibling;
                    parentNode = ((XmlNode)orderEleList[0]).ParentNode;
                } else {

                    //置換対象の親ノードの次のノードを得る
                    nextNode = (XmlNode)eleList[0];
                    parentNode = nextNode.ParentNode;
                }

                //添付情報の置き換え
                //下記手順を行う。
                //1.FormDataで置き換える
                //2.DataStructureから添付書類属性情報をすべて削除する

                //置き換えられるFormDataに要素がなかった場合は処理を行わない
                if (formdataEleList == null) {
                    // With no section in formdata, the template's own section is kept as it is.
                    return;
                }
                else {
                    //FormDataの要素を元に添付書類属性情報を作成する
                    foreach (XmlNode srcNode in formdataEleList) {
                        // ImportNode with deep set to true is needed because the source node
                        // belongs to another XmlDocument and cannot be inserted directly.
                        XmlNode importNode = document.ImportNode(srcNode, true);
                        parentNode.InsertBefore(importNode, nextNode);
                    }

                    //元々ある添付書類属性情報を削除する
                    if (eleList != null) {
                        // Removal comes after insertion because nextNode may be the first old
                        // node. Removing it first would give InsertBefore a reference node that is
                        // no longer a child of parentNode, which XmlNode rejects. The new nodes
                        // therefore take the old ones' place.
                        foreach (XmlNode srcNode in eleList) {
                            parentNode.RemoveChild(srcNode);
                        }
                    }
                }

            }finally {
                FormeGovLogger.writeEndMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        // 申請者連絡先情報を置換する
        // DataStructureで抽出された申請者連絡先情報をFormDataで抽出された同一情報で置換する
        private void replaceContactInfo(FormData formdata) {
            FormeGovLogger.writeStartMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try {

                //置換の準備
                ArrayList eleList = getNodesByXPath(XPATH_APPLICANT_CONTACT);
                ArrayList formdataEleList = formdata.getNodesByXPath(XPATH_APPLICANT_CONTACT);

                // The steps match replaceAttachInfo, with one difference: when the contact section
                // is missing, the new nodes go right after 申請種別, which shares the 管理情報 parent. The
                // method returns without change if 申請種別 is absent.
                XmlNode parentNode;
                XmlNode nextNode;

                //申請者連絡先情報がなかった場合、種別情報の後に要素を追加する。
                if (eleList == null) {

                    //置換対象の親ノードが分からないので、種別情報を取得してそこから辿る
                    ArrayList orderEleList = getNodesByXPath(XPATH_APPLI_TYPE);
                    if (orderEleList == null) {
                        return;
                    }

                    nextNode = ((XmlNode)orderEleList[0]).NextSibling;
                    parentNode = ((XmlNode)orderEleList[0]).ParentNode;
                } else {

                    //置換対象の親ノードの次のノードを得る
                    nextNode = (XmlNode)eleList[0];
                    parentNode = nextNode.ParentNode;
                }

                //申請者連絡先情報の置き換え
                //下記手順を行う。
                //1.FormDataで置き換える
                //2.DataStructureから申請者連絡先情報をすべて削除する

                //置き換えられるFormDataに要素がなかった場合は処理を行わない
                if (formdataEleList == null) {
                    return;
                } else {
                    //FormDataの要素を元に申請者連絡先情報を作成する
                    foreach (XmlNode srcNode in formdataEleList) {
                        XmlNode importNode = document.ImportNode(srcNode, true);
                        parentNode.InsertBefore(importNode, nextNode);
                    }

                    //元々ある申請者連絡先情報を削除する
                    if (eleList != null) {
                        foreach (XmlNode srcNode in eleList) {
                            parentNode.RemoveChild(srcNode);
                        }
                    }
                }

            }finally {
                FormeGovLogger.writeEndMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        // 指定したXPATHに存在するノードの数を取得する（テーブルの最終行セルまでの行数の把握用途）
        public virtual int getRepeatCount(string xpath) {
            FormeGovLogger.writeStartMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try {

                // The path is relative to DataRoot and may carry order indices; for example,
                // 構成情報/明細情報/明細/備品 looks up DataRoot/構成情報/明細情報/明細/備品. No match returns 0.
                ArrayList xpathArray = getNodesByOrderXPath(XPATH_DATAROOT + @"/" + xpath);   // XPATH:DataRoot/構成情報/明細情報/明細/備品

                int array_count = 0;
                if (xpathArray != null) {

                    // 要素名（XPATH）の要素数を取得
                    array_count = xpathArray.Count;
                }

                return array_count;
            }finally {
                FormeGovLogger.writeEndMessage(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
