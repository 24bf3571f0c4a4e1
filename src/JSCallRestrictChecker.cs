/*
 * Holds per-function call rules for script calls. NewRule registers a name, whether it may run
 * while loading, and a minimum gap in milliseconds. Check applies the first rule with that name to
 * the current loading state and the elapsed time supplied by the caller, and names without a rule
 * are always allowed.
 */
using Foundation;
using UIKit;
using System.Collections.Generic;

namespace zentaLio
{
    /// <summary>
    /// JS呼び出し制御チェッカー
    /// </summary>
    public class JSCallRestrictChecker
    {
        /// <summary>
        /// 登録ルール
        /// </summary>
        struct Rule
        {
            /// <summary>
            /// 関数名
            /// </summary>
            public string Name;

            /// <summary>
            /// I/O遷移中でも呼び関数か
            /// </summary>
            public bool AllowOnLoading;

            /// <summary>
            /// 連打防止時間(ms)
            /// <para/>0なら行わない
            /// </summary>
            public int TimeGap;
        }
        /// <summary>
        /// Searched linearly in insertion order. NewRule does not call IsExists, so with duplicate
        /// names Check only ever uses the earliest rule.
        /// </summary>
        List<Rule> _rules;

        /// <summary>
        /// 生成
        /// </summary>
        public static JSCallRestrictChecker Create()
        {
            JSCallRestrictChecker obj = new JSCallRestrictChecker();
            return obj;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JSCallRestrictChecker()
        {
            _rules = new List<Rule>();
        }

        /// <summary>
        /// 指定した名前のルールが存在するか
        /// </summary>
        /// <param name="name"></param>
        public bool IsExists(string name)
        {
            bool ret = false;
            foreach (var r in _rules)
            {
                if (r.Name == name)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// ルールを新規作成
        /// </summary>
        /// <param name="name">関数名</param>
        /// <param name="allowOnLoading">I/O遷移中でも呼び関数か</param>
        /// <param name="timeGap">連打防止時間(ms) 0なら行わない</param>
        public void NewRule(string name, bool allowOnLoading, int timeGap)
        {
            // A struct local declared without new must have every field assigned before it can be
            // added, so all three fields are set.
            Rule newRule;
            newRule.Name = name;
            newRule.AllowOnLoading = allowOnLoading;
            newRule.TimeGap = timeGap;
            _rules.Add(newRule);
        }

        /// <summary>
        /// 指定した関数呼び出しは実行可能か
        /// </summary>
        /// <param name="name">関数名</param>
        /// <param name="isLoading">I/O遷移中か</param>
        /// <param name="diffTime">最後に呼ばれてから経過した時間(ms)</param>
        /// <returns>実行可能ならtrue</returns>
        public bool Check(string name, bool isLoading, int diffTime)
        {
            bool ret = true;
            // Only the first matching rule is applied; the final break ends the search even when
            // that rule passes.
            foreach (var r in _rules)
            {
                if (r.Name == name)
                {
                    //IO遷移中は呼べないか
                    if (r.AllowOnLoading == false)
                    {
                        if (isLoading)
                        {
                            ret = false;
                            break;
                        }
                    }

                    //ミリ秒チェック
                    if (0 < r.TimeGap)
                    {
                        // A diffTime of 0 or less skips the gap test. The 0 that
                        // JSCalleeRecorder.GetCalleeDiffMs returns for an unrecorded name
                        // therefore lets a first call through.
                        if (0 < diffTime)
                        {
                            // Example: with TimeGap 500, a diffTime of 300 is refused, while 500
                            // or 600 is allowed.
                            if (diffTime < r.TimeGap)
                            {
                                ret = false;
                                break;
                            }
                        }
                    }

                    break;
                }
            }


            return ret;
        }
    }
}
