/*
 * Runs the single-item input checks that an inputCheck XML definition asks for against one input
 * node, and returns error codes or null. check turns the definition into nested Hashtables with
 * getMap and deployMap, then reads flags from the first inputCheck entry through hasEmptyElement
 * and rejects contradictory flag sets. It then runs either the date check or the input-disabled,
 * omit, character, input-data, numeric and full-width-name checks. The individual-number and
 * corporate-number checks follow. hasEmptyElement is also used by DateDefinition. checkCharUnicode
 * and unusableCharacterCheck are separate utilities, one for single characters and one for
 * attachment file names inside form files.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using zentaLio.application.windsys.common;
using zentaLio.application.common;


namespace zentaLio.application.windsys.common {
    /// <summary> 単項目チェック内容の定義に応じてチェック処理を実行します。 </summary>
    public static class InputCheck {
        #region 定数
        /// <summary> 本クラスのクラス番号 </summary>
        private const string CLASS_NO = "23";

        /// <summary> 入力チェック定義情報の要素名 </summary>
        public const string ELEMENT_INPUTCHECK = "inputCheck";
        /// <summary> 入力必須の要素名 </summary>
        private const string ELEMENT_INPUTDISABLED = "inputDisabled";
        /// <summary> 入力不要の要素名 </summary>
        private const string ELEMENT_OMITDISABLED = "omitDisabled";

        /// <summary> 氏名(全角)の必須入力の要素名 </summary>
        private const string ELEMENT_NAMEFULLSPACEREQUIRED = "nameFullSpaceRequired";
        /// <summary> 法人番号の要素名 </summary>
        private const string ELEMENT_CORPORATENUMBER = "corporate-number";
        /// <summary> マイナンバーの要素名 </summary>
        private const string ELEMENT_MYNUMBER = "my-number";
        /// <summary> チェック内容が規定外であることを示す例外メッセージ </summary>
        internal const string FAULT_CHECK_CONTENTS = "単項目チェックの内容に誤りがあります。";
        /// <summary> チェック定義が規定外であることを示す例外メッセージ </summary>
        internal const string FAULT_CHECK_ELEMENTS = "単項目チェックの内容に期待した要素が存在しません。";

        /// <summary> 入力禁止のエラーコード </summary>
        private const string DISABLE_INPUT = "0100";
        /// <summary> 入力不要のエラーコード </summary>
        internal const string DISABLE_OMIT = "0101";
        /// <summary> 半角かな文字チェックのエラーコード </summary>
        internal const string NOT_ALLCHAR = "0299";
        /// <summary> マイナンバーエラー時のエラー </summary>
        internal const string ERROR_MYNUMBER = "0425";
        /// <summary> 法人番号エラー時のエラー </summary>
        internal const string ERROR_CORPORATENUMBER = "0426";

        /// <summary> 数値チェックの正規表現 </summary>
        private const string REGEX_NUMERICAL = @"^(-?([0-9]+\.?[0-9]+)|-?([0-9]+))$";
        /// <summary> 全角記号文字 </summary>
        internal const string REGEX_FULLMARK = @"^([―～∥－￠￡￢])$";
        /// <summary> 半角文字(空白を含む) </summary>
        internal const string REGEX_HARFALLCHAR_WITH_SPACE = @"^([ -~])$";
        
        /// <summary> 個人番号存在形式チェックの正規表現 </summary>
        internal const string MY_NUMBER_FORMAT = @"^[0-9]{12}$";
        /// <summary> 法人番号存在形式チェックの正規表現 </summary>
        internal const string CORPORATE_NUMBER_FORMAT = @"^[0-9]{12,13}$";
        
        /// <summary> 読み仮名（漢字）です </summary>
        private const string KANA_TYPE_KANJI = "0";
        /// <summary> 読み仮名（ふりがな）です </summary>
        private const string KANA_TYPE_FURIGANA = "1";

        /// <summary> 添付書類ファイル名称の要素名 </summary>
        private const string ATTSACHED_DOC_FILE_NAME = "添付書類ファイル名称";

        #endregion

        /// <summary>
        /// Lowercase hexadecimal character codes that checkCharUnicode rejects. Each character is
        /// formatted with "{0:x2}" and compared as a string, so an entry only matches if it is
        /// written exactly as that format produces: lowercase, with no prefix and at least two
        /// digits.
        /// </summary>
        private static readonly string[] TOERRORCODE_IBM = {"2014","301c","2016","2212","a2","a3","ac"};

        /// <summary> 単項目チェック内容の定義に従い、入力項目のチェックを行います。 </summary>
        /// <param name="target"> チェック対象入力項目 </param>
        /// <param name="definition"> 単項目チェック内容の定義アイテム </param>
        /// <returns> エラーコードの配列。エラーがない場合は null </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        public static string[] check(XmlNode target, XmlNode definition) {
            // Each step logs its start here and its end in the finally block, so the end message
            // is written even when a check throws.
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                // nullチェック
                if (target == null) {
                    System.String message = "target is null.";
                    // Null arguments raise ArgumentNullException, not FormeGovException.
                    throw new ArgumentNullException("target",message);
                }
                // nullチェック
                if (definition == null) {
                    System.String message = "definition is null.";
                    throw new ArgumentNullException("definition",message);
                }
                // 判定1：定義アイテムが入力チェック定義情報の要素ではない場合
                if(XmlNodeType.Element != definition.NodeType || !ELEMENT_INPUTCHECK.Equals(definition.Name)) {
                    // 共通部品例外ハンドラ
                    throw new FormeGovException(2, 
                        FAULT_CHECK_ELEMENTS, 227, "check");
                }
                // 処理2  単項目チェック拡張項目定義情報の子要素がない場合
                if (!hasChildElement(definition)) {
                    // 処理3  チェック対象入力項目の子要素がない場合
                    if(!target.HasChildNodes) {
                        // A definition with no element children asks for nothing beyond the
                        // character check. An input node with no child nodes at all, an empty
                        // element, passes with no errors.
                        return null;
                    }
                    // 文字種チェックを行う。
                    string error = checkAllChar(getValue(target));
                    // 戻り値の組み立て
                    string[] retVal = null;
                    // エラー項目が存在する場合
                    if (null != error) {
                        // 戻り値を初期化
                        retVal = new string[]{error};
                    }
                    // Only the first text node of the target is checked. If the target has
                    // children but no text or whitespace node, getValue gives null and
                    // checkAllChar reports 0299. An acceptable value yields null, not an empty
                    // array.
                    return retVal;
                }
                // 単項目チェック内容の定義アイテムの入力チェック定義情報項目定義情報の取得
                System.Collections.ArrayList list =
                    (ArrayList)InputCheck.getMap(definition)[ELEMENT_INPUTCHECK];

                //以下の処理は、第１項目の入力チェック定義情報項目定義情報のみを特化した処理です
                System.Collections.Hashtable definitionElements = null;
                // The definition has element children, so getMap stores it under inputCheck as a
                // one-item list holding a Hashtable, and only that entry is used. The flags read
                // next come from hasEmptyElement, so a repeated or non-empty inputDisabled or
                // omitDisabled element throws here.
                try{
                    // 第１項目の入力チェック定義情報項目定義情報の取得
                    definitionElements = (Hashtable)list[0];
                }catch (InvalidCastException){
                    // 共通部品例外ハンドラ
                    throw new FormeGovException(2,
                        FAULT_CHECK_ELEMENTS, 249, "check");
                }
                // 入力禁止フラグの取得
                bool isInputDisabled = hasInputDisabled(definitionElements);
                // 入力不要フラグの取得
                bool isOmitDisabled = hasOmitDisabled(definitionElements);
                // 入力データフラグの取得
                bool isCheckInputData = InputDataDefinition.isCheck(definitionElements);
                // 文字種フラグの取得
                bool isCheckChar = CharDefinition.isCheck(definitionElements);
                // 数値フラグの取得
                bool isCheckNumer = NumericalDefinition.isCheck(definitionElements);
                // 氏名(全角)の必須入力有無の取得
                bool isCheckNameFullSpaceRequired = definitionElements.Contains(ELEMENT_NAMEFULLSPACEREQUIRED);

                // チェック結果の格納先を生成
                ArrayList errorlist = new System.Collections.ArrayList();

                // 入力禁止項目の指定が存在することとチェックの指定が存在することは処理できないので
                // 例外をスローさせる
                if(isInputDisabled && (isOmitDisabled || isCheckInputData || isCheckChar || isCheckNumer)) {
                    // 共通部品例外ハンドラ
                    throw new FormeGovException(1,
                        FAULT_CHECK_CONTENTS, 260, "check");
                }
                // 数値チェックでチェックする内容でなければ数値チェック以外の指定は処理できないので
                // 例外をスローさせる
                if(isCheckNumer && (isCheckInputData || isCheckChar)) {
                    // 共通部品例外ハンドラ
                    throw new FormeGovException(1,
                        FAULT_CHECK_CONTENTS, 263, "check");
                }

                // 年月日型か否かを表すフラグ
                bool isDateType = false;
                // 入力チェック内容定義アイテムチェックのインスタンス
                InputDataCheck inputCheckError = null;

                // 入力データであるならば初期化する
                if(isCheckInputData){
                    // 入力データ定義インスタンス化
                    inputCheckError = new InputDataCheck(definitionElements);

                    // 文字種チェックがtrueかつ 入力データ定義情報が、半角スペース、半角改行、半角カナ
                    // 認められていない場合、文字種情報と入力データ定義情報が一致しないのでエラー
                    if(isCheckChar && InputDataDefinition.isCheckNonSpace(definitionElements)) {
                        // Earlier tests already threw for inputDisabled combined with any other
                        // check and for numeric checks combined with input-data or character
                        // checks. Here a character-type definition is also refused when the
                        // input-data definition reports isCheckNonSpace.
                        throw new FormeGovException(1,
                            FAULT_CHECK_CONTENTS, 270, "check");
                    }

                    // 年月日であるならばチェックを行う
                    isDateType = DateDefinition.isCheck(definitionElements);
                    // For a date item the whole non-date block below is skipped, so the
                    // input-disabled, omit, character and full-width-name checks do not run. Only
                    // the InputDataCheck target check and the number checks at the end apply.
                    if(isDateType){
                        // 日付型とチェックデータ種類は共存できないのでエラー
                        if(isCheckChar){
                            // A date item cannot also carry a character-type definition.
                            throw new FormeGovException(1,
                                FAULT_CHECK_CONTENTS, 275, "check");
                        }
                        // 年月日のチェック
                        String verifyBlankErr = inputCheckError.check(target,isOmitDisabled);
                        // The date check receives the whole target node and the omit flag, unlike
                        // the non-date call below, which passes only the extracted text.
                        if(null != verifyBlankErr){
                            errorlist.Add(verifyBlankErr);
                        }
                    }
                }

                // 日付項目ではない場合
                if (false == isDateType) {
                    // 入力禁止チェック
                    if (isInputDisabled) {   // 入力禁止項目の場合はチェックを行う
                        // 入力項目を空として入力されているかをチェックします
                        string verifyBlankErr = checkInputDisabled(target);
                        // For an input-disabled item this is the only check in the block; the
                        // number checks after the block can still add codes.
                        if ( verifyBlankErr != null ) {
                            // エラー格納
                            errorlist.Add(verifyBlankErr);
                        }
                    } else {    // 入力禁止の指定がないので入力があるかをチェックする
                        // 入力項目の入力有無が不要かをチェックする
                        string verifyOmitErr = checkOmitDisabled(target);
                        // 入力項目が存在しているかのチェックでエラーがでた場合
                        if (verifyOmitErr != null) {
                            // 戻り値の組み立て
                            string[] errorCodes = null;

                            // 入力不要はチェックする場所でいったん処理を止める
                            if(isOmitDisabled){
                                // エラー項目が存在する場合
                                // 戻り値を初期化
                                errorCodes = new string[]{ verifyOmitErr };
                            }
                            // An empty target stops all further checks, including the
                            // individual-number and corporate-number checks. With omitDisabled the
                            // result is just 0101; without it the result is null, so an empty
                            // optional item passes.
                            return errorCodes;
                        }
                        // 取得した値を格納する
                        string value = getValue(target);
                        
                        // 入力データ定義情報、数値定義情報がない場合は
                        // 文字コードのチェックのみを行う
                        if(!isCheckInputData && !isCheckNumer){
                            // 文字コードチェックの実施
                            string verifyBlankAllCharErr = checkAllChar(value);
                            // The bare encoding check runs only when neither input-data nor
                            // numeric definitions exist; with either of them, checkAllChar is not
                            // called on this path.
                            if(null != verifyBlankAllCharErr){
                                errorlist.Add(verifyBlankAllCharErr);
                            }
                        }
        
                        // 入力チェック定義情報     //日付項目以外
                        if(isCheckInputData) {
                            // チェック処理
                            string inputcheckResult = inputCheckError.check(value);
                            // inputCheckError is non-null here because it was created whenever
                            // isCheckInputData is true.
                            if (inputcheckResult != null) {
                                // エラー格納
                                errorlist.Add(inputcheckResult);
                            }
                        }

                        // 文字種定義情報 
                        if(isCheckChar) {
                            // A character-type check can run alongside the input-data check, but
                            // never alongside a numeric check, because that pairing threw earlier.
                            CharCheck charCheck = new CharCheck(definitionElements);
                            string[] charCheckResult = charCheck.check(value);
                            // チェック処理
                            if (charCheckResult != null) {
                                // All codes from CharCheck are appended in the order returned; a
                                // null result adds none.
                                for (int i = 0; i < charCheckResult.Length; i++) {
                                    // エラー格納
                                    errorlist.Add(charCheckResult[i]);
                                }
                            }
                    
                        }
                        // 数値定義情報     //日付項目以外
                        if(isCheckNumer) {
                            // NumericalCheck never meets input-data or character checks, since
                            // those combinations threw earlier. Its codes are the only ones this
                            // block adds, because the full-width-name check below also needs the
                            // input-data instance.
                            NumericalCheck numericalCheck = new NumericalCheck(definitionElements);
                            // チェック処理
                            string[] numericalCheckResult = numericalCheck.check(value);
                            if (numericalCheckResult != null) {
                                for (int i = 0; i < numericalCheckResult.Length; i++) {
                                    // エラー格納
                                    errorlist.Add(numericalCheckResult[i]);
                                }
                            }
                        }
                        // 氏名(全角)チェック
                        if(isCheckNameFullSpaceRequired) {
                            // 必須項目チェック
                            bool canOmit = false;
                            // 必須判定情報を取得
                            String nameFullSpaceRequired = getValue((System.Xml.XmlNode)((IList)(ArrayList)definitionElements[ELEMENT_NAMEFULLSPACEREQUIRED])[0]);
                            // The nameFullSpaceRequired element must contain exactly "1" (empty
                            // name allowed) or "0" (required); other text, or no text at all,
                            // throws. The value is parsed even when no input-data check exists, so
                            // a bad value throws even though no name check follows.
                            if("1".Equals(nameFullSpaceRequired)) {
                                canOmit=true;
                            }else if("0".Equals(nameFullSpaceRequired)) {
                                // 必須の場合はfalseを設定する
                                canOmit = false;
                            }else {
                                throw new FormeGovException(1,
                                        FAULT_CHECK_CONTENTS, 352, "check");
                            }

                            // The full-width-name check needs the InputDataCheck instance, so
                            // without an input-data definition it is skipped without any error.
                            if(inputCheckError != null){
                                // 氏名(全角)チェック
                                string inputcheckResult = inputCheckError.checkNameFullSpace(value,canOmit);
                                if(null != inputcheckResult){
                                    // エラー格納
                                    errorlist.Add(inputcheckResult);
                                }
                            }
                        }
                    }
                }
                // マイナンバーチェック有無
                bool isMyNumber = hasMyNumber(definitionElements);
                // 法人番号チェック有無
                bool isCorporateNumber = hasCorporateNumber(definitionElements);
                // These checks run after both the date and non-date paths, including
                // input-disabled items. They read the target's first text node directly, because
                // the value variable exists only on the non-date path. A repeated or non-empty
                // my-number or corporate-number element throws from hasEmptyElement.
                if(isMyNumber){
                    string error = checkMyNumber(getValue(target));
                    // エラー
                    if(error != null){
                        errorlist.Add(error);
                    }
                }
                // The two checks are independent, so defining both elements can add 0425 and 0426
                // together.
                if(isCorporateNumber){
                    string error = checkCorporateNumber(getValue(target));
                    // エラー
                    if(error!=null){
                        errorlist.Add(error);
                    }
                }

                // エラーリストの値を格納する
                string[] returnlist = null;
                // An empty error list gives null rather than a zero-length array, so null is the
                // only success result.
                if (errorlist != null && errorlist.Count != 0) {
                    returnlist = new string[errorlist.Count];
                    errorlist.CopyTo(returnlist, 0);
                }
                return returnlist;
            } finally {
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 渡された XML エレメントから Map を生成し返します。 </summary>
        /// <param name="node"> 変換対象となる XML エレメント </param>
        /// <returns> 生成した Map </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        public static System.Collections.Hashtable getMap(System.Xml.XmlNode node) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                // The returned table has one key, the node's own name. For a node with element
                // children, its value is a one-item list holding a Hashtable of the children;
                // otherwise it is a one-item list holding the node itself.
                System.Collections.Hashtable retVal = new System.Collections.Hashtable();
                deployMap(retVal, node);
                return retVal;
            } finally {
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 設計説明書 4.2.1.2の（３）の手順に従って XML エレメントを Map に展開します </summary>
        /// <param name="deploy"> 展開素数の XML エレメントを Map に展開した物 </param>
        /// <param name="node"> 展開対象となる XML エレメント </param>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        private static void deployMap(System.Collections.Hashtable deploy, System.Xml.XmlNode node) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                // A node with no children at all is stored as itself under its name; this is the
                // leaf case of the recursion.
                if(!node.HasChildNodes) {
                    addElementNode(deploy, node);
                    return;
                }
                string elementName = node.Name;
                System.Xml.XmlNodeList nl = node.ChildNodes;
                int num = nl.Count;
                System.Xml.XmlNode childNode = null;
                bool hasThirdElement  = false;
                // 子の要素を再帰処理でMapに格納する
                System.Collections.Hashtable innerDeploy = new System.Collections.Hashtable();
                // Worked example:
                // <inputCheck><omitDisabled/><inputData><date><era/><year/></date></inputData></inputCheck>
                // becomes inputCheck -> [ {omitDisabled -> [XmlNode], inputData -> [ {date -> [
                // {era -> [XmlNode], year -> [XmlNode]} ]} ]} ].
                for(int i = 0; i < num; i++) {
                    childNode = nl.Item(i);
                    // Only element children are recursed into; text and comment children are
                    // ignored once any element child exists.
                    if(XmlNodeType.Element == childNode.NodeType) {
                        // Children go into the fresh innerDeploy table, so repeated sibling names
                        // collect into one list in document order.
                        deployMap(innerDeploy, childNode);
                        hasThirdElement  = true;
                    }
                }
                if(hasThirdElement) {
                    // A node with element children becomes a Hashtable entry. This is why
                    // hasEmptyElement and getDefinitionValue treat a Hashtable, where they expect
                    // an XmlNode, as a malformed definition.
                    addElementMap(deploy, elementName, innerDeploy);
                    return;
                }
                // A node with only text, whitespace or comment children is stored as the XmlNode
                // itself, so its text stays readable through getValue.
                addElementNode(deploy, node);
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 要素名をキーとしてエレメントノードを Map に渡したエレメントを追加します </summary>
        /// <param name="deploy"> 展開素数の XML エレメントを Map に展開した物 </param>
        /// <param name="node"> 展開対象となる XML エレメント </param>
        private static void addElementNode(System.Collections.Hashtable deploy, System.Xml.XmlNode node) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                string name = node.Name;
                System.Collections.ArrayList list = null;
                // 指定された要素名のArrayListを取得する
                if(deploy.Contains(name)) {
                    // 同じ名前の場合
                    list = (System.Collections.ArrayList)deploy[name];
                    // ArrayListにノードを追加
                    list.Add(node);
                } else {
                    // ない場合
                    list = new System.Collections.ArrayList();
                    // ArrayListにノードを追加
                    list.Add(node);
                }
                // Every key maps to an ArrayList even for a single occurrence, so readers index
                // [0] and use Count to detect duplicates; reassigning an existing list changes
                // nothing.
                deploy[name] = list;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }



        /// <summary> 要素名をキーとして Map を Map に追加します。 </summary>
        /// <param name="deploy"> 展開素数の XML エレメントを Map に展開した物 </param>
        /// <param name="name"> Map のキーとなる要素名 </param>
        /// <param name="map"> 追加する Map </param>
        private static void addElementMap(System.Collections.Hashtable deploy, string  name, System.Collections.Hashtable map) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                System.Collections.ArrayList list = null;
                // 指定された要素名のArrayListを取得する
                if(deploy.Contains(name)) {
                    // 同じ名前の場合
                    list = (System.Collections.ArrayList)deploy[name];
                    // ArrayListにノードを追加
                    list.Add(map);
                } else {
                    // ない場合
                    list = new System.Collections.ArrayList();
                    // ArrayListにノードを追加
                    list.Add(map);
                }
                // Same as addElementNode but stores a child table. One list can mix XmlNode and
                // Hashtable entries when same-named siblings differ in having element children.
                deploy[name] = list;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 第一引数値の最初に見つかったテキストノードの値を返します。 </summary>
        /// <param name="node"> 値の取得をしたいノード </param>
        /// <returns> 第一引数値の最初に見つかったテキストノードの値 </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        internal static string getValue(System.Xml.XmlNode node) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                string retVal = null;
                if(null != node) {
                    // node の子 node を取得
                    XmlNodeList nl = node.ChildNodes;
                    // 子 node の数を取得
                    int num = nl.Count;
                    // node の子 node をループして最初に見つかったテキストノードを返す
                    XmlNode childNode = null;
                    for(int i = 0; i < num; i++) {
                        childNode = nl.Item(i);
                        // Text, whitespace and significant-whitespace nodes count; CDATA, comment
                        // and element children are skipped. Only the first match is returned, so
                        // <a>ab<!--x-->cd</a> yields "ab".
                        if(  (XmlNodeType.Text == childNode.NodeType)
                          || (XmlNodeType.SignificantWhitespace == childNode.NodeType)
                          || (XmlNodeType.Whitespace == childNode.NodeType)) {
                            retVal = childNode.Value;
                            break;
                        }
                    }
                }
                // Null is returned for a null node or when no such child exists, for example for
                // an empty element <a/>.
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> Map から指定したキーに対する値を取得し文字列に変換し返します。 </summary>
        /// <param name = "definition"> 単項目チェック拡張項目定義情報 </param>
        /// <param name="key"> 要素名 </param>
        /// <returns> 要素名に対する値 </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        internal static string getDefinitionValue(System.Collections.Hashtable definition, String key){
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                String retVal = null;
                // A null table gives null without reading the key.
                if(null != definition) {
                    // The key is expected to be present. The first entry of its list must be an
                    // XmlNode; a Hashtable there, meaning the element had element children, is
                    // reported as a contents error.
                    System.Collections.ArrayList list =
                        (ArrayList)definition[key];

                    System.Xml.XmlNode elementValue = null;
                    try{
                        // 設定値の取得
                        elementValue = (XmlNode)list[0];
                    }catch (InvalidCastException){
                        // 共通部品例外ハンドラ
                        throw new FormeGovException(1, 
                            FAULT_CHECK_CONTENTS, 629, "getDefinitionValue");
                    }
                    
                    // Returns the element's first text node, or null for an empty element.
                    retVal = getValue(elementValue);
                }
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary> 与えられたArrayListの先頭要素の現在値を文字列で返します。 </summary>
        /// <param name = "list"> ArrayList </param>
        /// <returns> ArrayListの先頭要素値 </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        internal static string getValue(System.Collections.ArrayList list) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                String retVal = null;
                if(null != list) {
                    // Only the first entry is read. Later occurrences of a repeated element are
                    // ignored here, whereas hasEmptyElement rejects them.
                    retVal = getValue((XmlNode)list[0]);
                }
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 入力禁止フラグが定義にあるかどうか確認します </summary>
        /// <param name = "definition"> 単項目チェック拡張項目定義情報 </param>
        /// <returns> true：入力禁止項目,false：空以外の値の定義 </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        /// <exception cref="FormeGovException"> 判定対象項目定義情報の入力禁止の値が空ではない場合 </exception>
        private static bool hasInputDisabled(System.Collections.Hashtable definition) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // True only when inputDisabled appears once as an empty element; a repeated or
            // non-empty inputDisabled throws from hasEmptyElement.
            try{
                // 関数に処理を渡し、そうように適したtrueかfalseの値を判別する
                return hasEmptyElement(definition, ELEMENT_INPUTDISABLED);
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 入力項目の入力が認められるかどうか確認します。
        ///           認められるならばnull、認められないならばエラーコードを返します。 . </summary>
        /// <param name = "target"> チェック対象入力項目 </param>
        /// <returns> 認められるならばnull、認められないならばエラーコード </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        private static string checkInputDisabled(System.Xml.XmlNode target) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                string retVal = null;
                // Any child node, including whitespace or a comment, counts as input, so a
                // non-empty input-disabled item yields 0100.
                if(target.HasChildNodes) {
                    retVal = DISABLE_INPUT;
                }
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary> 入力不要フラグが定義にあるかどうか確認します </summary>
        /// <param name = "definition"> 単項目チェック拡張項目定義情報 </param>
        /// <returns> true：入力不要項目,false：空以外の値の定義 </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        /// <exception cref="FormeGovException"> 判定対象項目定義情報の入力不要の値が空ではない場合 </exception>
        private static bool hasOmitDisabled(System.Collections.Hashtable definition) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // True only for a single empty omitDisabled element; a repeated or non-empty one
            // throws from hasEmptyElement.
            try{
                // 関数に処理を渡し、そうように適したtrueかfalseの値を判別する
                return hasEmptyElement(definition, ELEMENT_OMITDISABLED);
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 入力項目の入力が認められるかどうか確認します。
        ///           認められるならばnull、認められないならばエラーコードを返します。 </summary>
        /// <param name = "target"> チェック対象入力項目 </param>
        /// <returns> 認められるならばnull、認められないならばエラーコード </returns>
        /// <exception cref="FormeGovException"> 内部処理で不具合が発生した場合 </exception>
        internal static string checkOmitDisabled(System.Xml.XmlNode target) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                string retVal = null;
                // Only a node with no child nodes at all is treated as empty, and only then is
                // 0101 returned. In check this code is reported only when omitDisabled is set.
                if(!target.HasChildNodes) {
                    retVal = DISABLE_OMIT;
                }
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }



        /// <summary> マイナンバーチェック要素が定義にあるかどうか確認します 
        /// 項番1：「入力データ定義情報項目チェック」 
        ///        ・処理3：入力チェック定義情報項目にマイナンバーチェック要素がなければ処理を終了する
        /// </summary>
        /// <param name = "definition"> 単項目チェック拡張項目定義情報 </param>
        /// <returns> true：マイナンバーチェック要素が定義されている,false：マイナンバーチェック要素が定義されていない </returns>
        /// <exception cref="FormeGovException"> マイナンバーチェック要素が２つ以上定義されている場合 </exception>
        /// <exception cref="FormeGovException"> マイナンバーチェック要素が空ではない場合 </exception>
        private static bool hasMyNumber(System.Collections.Hashtable definition) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                // True only for a single empty my-number element; a repeated or non-empty one
                // throws from hasEmptyElement.
                return hasEmptyElement(definition, ELEMENT_MYNUMBER);
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> マイナンバー存在形式チェック 
        /// チェック場所1：「入力データ定義情報項目チェック」処理3
        /// チェック場所2：「項目有効性検査」処理4
        /// 12桁の半角数字であることと、チェックデジットが正しいことを検証する。
        /// </summary>
        /// <param name = "value"> チェックを行う要素 </param>
        /// <returns> OKの場合は「null」。NGの場合はエラーコード</returns>
        internal static string checkMyNumber(string value) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                //戻り値
                string retVal = null;
                //個人番号存在形式で検証
                if(value == null || !Regex.IsMatch(value, MY_NUMBER_FORMAT)) {
                    // A null value, or anything other than exactly 12 ASCII digits, fails here.
                    // The format test also keeps the Substring calls below from reaching a value
                    // shorter than 12 characters.
                    retVal = ERROR_MYNUMBER;
                }
                //チェックデジットチェック
                if(retVal != ERROR_MYNUMBER) {
                    // The first 11 digits produce the expected check digit, which is compared as a
                    // one-character string with the 12th. For 123456789018 the computed digit is
                    // 8, so it passes.
                    if(!(calcDigitMyNumber(value.Substring(0,11)).ToString()).Equals(value.Substring(11,1))) {
                        retVal = ERROR_MYNUMBER;
                    }
                }                
                return retVal;
            } finally {
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> マイナンバー：桁別重み付け
        /// 桁別重み付けの計算結果を戻り値として返す。
        /// </summary>
        /// <param name = "personalNumber">マイナンバー</param>
        /// <returns>桁別重み付けの計算結果</returns>
        private static int calcDigitMyNumber(string personalNumber){
            int sumVal = 0;
            //ドキュメントの順番ではなくマイナンバーの計算方法に合うように移植している
            for(int i=1; i<=11; i++){
                // Digits are taken from the 11th back to the 1st. The six rightmost get weights 2
                // to 7, and the five leftmost get weights 2 to 6.
                int num = int.Parse(personalNumber.Substring(11-i,1));
                // Worked example for 12345678901: the digits from right to left,
                // 1,0,9,8,7,6,5,4,3,2,1, times the weights 2,3,4,5,6,7,2,3,4,5,6, sum to 212.
                int index = (i<=6) ? (i+1) : (i-5);
                sumVal += num * index;
            }
            // 212 mod 11 is 3, so the check digit is 11 - 3 = 8. Remainders 0 and 1 map to 0, so
            // the result is always a single digit from 0 to 9.
            int retVal = sumVal % 11;
            if(retVal <= 1){
                return 0;
            }
            return 11 - retVal;
        }



        /// <summary> 法人番号チェック要素が定義にあるかどうか確認します 
        /// 項番1：「入力データ定義情報項目チェック」 
        ///        ・処理6：入力チェック定義情報項目に法人番号チェック要素がなければ処理を終了する
        /// </summary>
        /// <param name = "definition"> 単項目チェック拡張項目定義情報 </param>
        /// <returns> true：法人番号チェック要素が定義されている,false：法人番号チェック要素が定義されていない </returns>
        /// <exception cref="FormeGovException"> 法人番号チェック要素が２つ以上定義されている場合 </exception>
        /// <exception cref="FormeGovException"> 法人番号チェック要素が空ではない場合 </exception>
        private static bool hasCorporateNumber(System.Collections.Hashtable definition) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // True only for a single empty corporate-number element; a repeated or non-empty one
            // throws from hasEmptyElement.
            try{
                return hasEmptyElement(definition, ELEMENT_CORPORATENUMBER);
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>	
        /// 法人番号存在形式チェック
        /// チェック場所：「項目有効性検査」処理4
        /// </summary>
        /// <param name="value">チェックを行う要素</param>
        /// <returns>OKの場合はｎｕｌｌObjectを返す。NGの場合はエラーコードを返す</returns>	
        internal static string checkCorporateNumber(string value) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try {
                //戻り値
                string retVal = null;
                //法人番号存在形式で検証
                if(value == null || !Regex.IsMatch(value, CORPORATE_NUMBER_FORMAT)) {
                    // Null, or anything other than 12 or 13 ASCII digits, fails at once with 0426.
                    return ERROR_CORPORATENUMBER;
                }
                //法人個人区分12桁の場合はチェックデジットチェックはしない
                if(value.Length == 12) {
                    // A 12-digit value passes on format alone, with no check-digit calculation.
                    return retVal;
                }             
                //チェックデジットチェック
                if(!(calcDigitCorporateNumber(value.Substring(1,12)).ToString()).Equals(value.Substring(0,1))) {
                    // For 13 digits the leading digit is the check digit and the remaining 12 are
                    // weighted. 7123456789012 passes because the 12 digits 123456789012 give 7.
                    retVal = ERROR_CORPORATENUMBER;
                }
                return retVal;
            } finally {
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 法人番号：桁別重み付け
        /// 桁別重み付けの計算結果を戻り値として返す。
        /// </summary>
        /// <param name = "corporateNumber">法人番号</param>
        /// <returns>桁別重み付けの計算結果</returns>
        private static int calcDigitCorporateNumber(string corporateNumber){
            int digitNumber = 0;
            for(int i=1; i<=12; i++){
                // Digits are read from the rightmost of the 12 leftwards, and every even-numbered
                // one is doubled. The doubled value is added whole, so a 9 contributes 18.
                int number = int.Parse(corporateNumber.Substring(12-i,1));
                if(i%2 == 0){
                    number = number * 2;
                }
                digitNumber += number;
            }
            // For 123456789012 the sum is 74; 74 mod 9 is 2, giving 9 - 2 = 7. The result lies
            // between 1 and 9 and is 9 when the sum is a multiple of 9.
            return 9 - (digitNumber)%9;
        }



        /// <summary>値の各文字が使用可能な文字であるかという文字種チェックを行う
        /// nullは認められない．
        /// </summary>
        /// <param name  = "value">チェック対象文字列</param>
        /// <returns>OKの場合はnull。NGの場合はエラーコード</returns>
        internal static string checkAllChar(string value){
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                string retVal = null;
                // Null fails with 0299, while an empty string has no text elements and passes.
                if(null == value) {
                    retVal = NOT_ALLCHAR;
                } else {
                    // The loop works on text elements, so a surrogate pair, or a base character
                    // with combining marks, is judged as one unit.
                    TextElementEnumerator textElement = StringInfo.GetTextElementEnumerator(value);
                    while(textElement.MoveNext()){
                        // 要素取得
                        string inputValue = textElement.GetTextElement();
                        // 文字がエンコード可能か判定します。
                        if(!StringUtil.canEncode(inputValue)
                           && !Regex.IsMatch(inputValue, REGEX_HARFALLCHAR_WITH_SPACE)) {
                            // A text element that the StringUtil encoding cannot represent, and
                            // that is not a single printable ASCII character (space to tilde), is
                            // still allowed if it is one of the listed full-width marks. The
                            // continue skips the byte-length test for that element.
                            if(Regex.IsMatch(inputValue, REGEX_FULLMARK)){
                                continue;
                            }
                            retVal = NOT_ALLCHAR;
                            break;
                        }

                        byte[] valueByte = null;
                        // If StringUtil.getBytes throws EncoderFallbackException, the UTF-8 byte
                        // count is used for the length test below instead.
                        try {
                            valueByte = StringUtil.getBytes(inputValue);
                        } catch (System.Text.EncoderFallbackException){
                            // 文字のバイト数が格納できないので、UTF8変換後の文字のバイト数を格納
                            valueByte = System.Text.Encoding.UTF8.GetBytes(inputValue);
                        }
                        
                        // エンコードされた1文字が2バイトでも3バイトでも半角文字でもない場合
                        if((2 != valueByte.Length && 3 != valueByte.Length && 
                            !Regex.IsMatch(inputValue, REGEX_HARFALLCHAR_WITH_SPACE)) )
                        {
                            // An encoded text element passes only with 2 or 3 bytes or as a single
                            // printable ASCII character, so a 1-byte control character or a 4-byte
                            // result fails. The first failing element ends the loop.
                            retVal = NOT_ALLCHAR;
                            break;
                        }
                    }
                }
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 単項目チェック拡張定義項目が存在していると通過させます。（space系は該当無し） </summary>
        /// <param name="elements"> 要素名をキーわとしたハッシュ表 </param>
        /// <param name="key"> ハッシュ表の要素名 </param>
        /// <returns> true:存在している false:存在していない </returns>
        /// <exception cref="FormeGovException"> 空かどうか確認している値に素である要素が無い場合 </exception>
        /// <exception cref="FormeGovException"> 空かどうか確認している値に値が設定されている場合 </exception>
        internal static bool hasEmptyElement(System.Collections.Hashtable elements, string key){
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                // An absent key gives false without further checks.
                bool retVal = elements.Contains(key);
                if(retVal) {
                    System.Collections.ArrayList nodeElement = ((ArrayList)elements[key]);
                    // More than one same-named element is rejected with code 1021 instead of the
                    // first one being read.
                    if(nodeElement.Count > 1){
                        // 共通部品例外ハンドラ
                        throw new FormeGovException(1,
                            FAULT_CHECK_CONTENTS, 1021, "hasEmptyElement");
                    }


                    System.Xml.XmlNode nodeElementValue = null;
                    // A Hashtable entry means the element had element children (see deployMap),
                    // and it gives code 1028.
                    try{
                        // 設定値の取得
                        nodeElementValue = (System.Xml.XmlNode)nodeElement[0];
                    }catch (InvalidCastException){
                        // 共通部品例外ハンドラ
                        throw new FormeGovException(1,
                            FAULT_CHECK_CONTENTS, 1028, "hasEmptyElement");
                    }
                    
                    // Any child node gives code 1031. A true result therefore means the element
                    // appears exactly once and is empty, as in <omitDisabled/>.
                    if(nodeElementValue.HasChildNodes) {
                        // 共通部品例外ハンドラ
                        throw new FormeGovException(1,
                            FAULT_CHECK_CONTENTS, 1031, "hasEmptyElement");
                    }
                }
                return retVal;
            } finally {
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 数値で表すならば true を返します。 </summary>
        /// <param name="value"> 文字列 </param>
        /// <returns> 数値であるならば true </returns>
        internal static bool isNumber(string value) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                int num = 0;
                // Int32.TryParse uses the current culture and integer style. Surrounding
                // whitespace and a leading sign are accepted. Decimals, null, and values beyond
                // the Int32 range such as 2147483648 return false.
                return Int32.TryParse(value,out num);
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 数値チェックであるならば true を返します。 </summary>
        /// <param name="value"> 文字列 </param>
        /// <returns> 数値チェックであるならば true </returns>
        internal static bool isDigit(string value) {
            FormeGovLogger.writeStartMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                bool retVal = false;
                // Accepts an optional leading minus and either plain digits or digits with a
                // single dot that has at least one digit on each side. -12 and 1.5 pass; 1., .5,
                // +1 and 1,000 fail; null gives false.
                if(null != value && Regex.IsMatch(value, REGEX_NUMERICAL)){
                    retVal = true;
                }
                return retVal;
            }finally{
                FormeGovLogger.writeEndMessage(typeof(InputCheck).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 子の要素があれば true を返します。 </summary>
        /// <param name="node"> ノード </param>
        /// <returns> あれば true </returns>
        private static bool hasChildElement(System.Xml.XmlNode node) {
            bool retVal = false;
            // Only direct Element children count; text, whitespace or comments alone leave the
            // result false. Unlike the other helpers, this one writes no log messages.
            if(node.HasChildNodes) {
                XmlNodeList nl = node.ChildNodes;
                for(int i = 0, num = nl.Count; i < num; i++) {
                    XmlNode child = nl.Item(i);
                    if(XmlNodeType.Element == child.NodeType) {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary> 機種依存を判定する。 </summary>
        /// <param name="value"> 機種依存を判定する文字 </param>
        /// <returns> true:機種依存文字ではない false:機種依存文字 </returns>
        public static bool checkCharUnicode(String value) {
            // nullの場合は調査しない
            if (value == null) {
                // A null value is reported as acceptable (true).
                return true;
            }
            // Lowercasing happens before the lookup, so an uppercase character is tested by the
            // code of its lowercase form.
            value = value.ToLower();
            string valTarget = value;
            // コードから文字に変換する
            for (int i = 0; i < valTarget.Length; i++) {
                // int型に変換
                int intNum = Convert.ToInt32(valTarget[i]);
                // 16進数に変換(xに小文字は反応しない)
                string hexTerm = string.Format("{0:x2}",intNum);
                // Each UTF-16 code unit is formatted as lowercase hexadecimal with at least two
                // digits and compared with the TOERRORCODE_IBM entries; the first match returns
                // false.
                if (0 <= Array.IndexOf(TOERRORCODE_IBM,hexTerm)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary> データ作成上、使用不可能な文字が添付ファイル名に入っていないかＣＨＥＣＫする。
        /// </summary>
        /// <param name="identifier">識別id</param>
        /// <param name="procIdList">手続きid_アクション_手続き名一覧</param>
        /// <param name="fabFormFileName">静的フォルダ内のｆａｂformファイル名称</param>
        /// <returns>チェック結果。使用不可能な文字がある場合は失敗を返す</returns>
        public static ReturnValues unusableCharacterCheck(string identifier, List<string> procIdList, string fabFormFileName){
            // Procedures are checked in list order. The first offending attachment name returns
            // immediately, so later names and procedures are not examined.
            try{
                // 手続きごとにチェックを行う
                for (int i = 0; i < procIdList.Count; i++)
                {
                    // fabFormFileName is used as a Directory.GetFiles search pattern in each
                    // procedure's folder, and only the first match is loaded.
                    string[] files = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, procIdList[i]), fabFormFileName);
                    XmlDocument xfmdoc = new XmlDocument();
                    // Clearing XmlResolver stops Load from resolving external resources, such as a
                    // DTD, referenced by the form file.
                    xfmdoc.XmlResolver = null;
                    xfmdoc.Load(files[0]);
                    // GetElementsByTagName finds every element with this name at any depth below
                    // the document element.
                    XmlNodeList xfmAcceptType = xfmdoc.DocumentElement.GetElementsByTagName(ATTSACHED_DOC_FILE_NAME);
                    // 添付書類情報のチェックを行う
                    for (int j = 0; j < xfmAcceptType.Count; j++)
                    {
                        // 添付ファイルの名前を格納
                        string t01StringName = xfmAcceptType.Item(j).InnerText;
                        // A name containing any of these characters ends the scan with a FATAL
                        // result carrying errNo 005 and the offending name in the message.
                        try
                        {
                            // データ作成上、エラーとなる文字を定義
                            //    ・\, %, <, >, {, }, [, ], 半角空白, 全角空白, #, ^, ?
                            char[] t01CharName = { '\\', '%', '<', '>', '{', '}', '[', ']', ' ', '　', '#', '^', '?' };
                            // t01CharNameの中でt01StringName内に最初に存在している文字列の位置
                            if (t01StringName.IndexOfAny(t01CharName) >= 0)
                            {
                                // エラーメッセージ設定
                                String strMsg = "対象添付ファイル:" + t01StringName;
                                string errNo = "005";
                                // エラー結果返却
                                return new ReturnValues(
                                    -1, 
                                    0, 
                                    "FATAL", 
                                    string.Empty, 
                                    new FormApplicationException(
                                        3021,
                                        strMsg,
                                        CLASS_NO,
                                        errNo,
                                        1165,
                                        "unusableCharacterCheck"
                                        ), 
                                    null
                                );
                            }
                        }
                        catch (System.ArgumentException)
                        {
                            // エラーメッセージ設定
                            String strMsg = "対象添付ファイル:" + t01StringName;
                            // An ArgumentException inside the inner block is reported with errNo
                            // 006 in the same FATAL form, instead of falling through to the
                            // generic 9999 result.
                            string errNo = "006";
                            // エラー結果返却
                            return new ReturnValues(
                                -1, 
                                0, 
                                "FATAL", 
                                string.Empty, 
                                new FormApplicationException(
                                    3021,
                                    strMsg,
                                    CLASS_NO,
                                    errNo,
                                    1176,
                                    "unusableCharacterCheck"), 
                                null
                            );
                        }
                    }
                }

                // 戻り値
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            catch (Exception ex)
            {
                // Any other exception, such as no matching form file (files[0] on an empty array)
                // or an XML load failure, becomes a ReturnValues with -1, code 9999 and the
                // exception message instead of being rethrown.
                return new ReturnValues(-1, 9999, "FATAL", ex.Message, ex, null);
            }
        }
    }
}
