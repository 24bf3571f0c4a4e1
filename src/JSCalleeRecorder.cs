/*
 * Records, per name, the time of the last call in milliseconds from CAAnimation.CurrentMediaTime,
 * and reports the milliseconds elapsed since then as the diffTime that JSCallRestrictChecker.Check
 * expects.
 */
using System;
using System.Collections.Generic;

namespace zentaLio
{
    /// <summary>
    /// JSの呼ばれたかを判定する
    /// </summary>
    public class JSCalleeRecorder
    {
        Dictionary<string, ulong> _lastCalleeTime;

        /// <summary>
        /// 生成
        /// </summary>
        public static JSCalleeRecorder Create()
        {
            JSCalleeRecorder obj = new JSCalleeRecorder();
            return obj;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JSCalleeRecorder()
        {
            _lastCalleeTime = new Dictionary<string, ulong>();
        }

        /// <summary>
        /// 呼ばれたのを記録
        /// </summary>
        /// <param name="name"></param>
        public void Record(string name)
        {
            try
            {
                // Media time in seconds is scaled to whole milliseconds. Each Record overwrites
                // the previous time for the name, and any exception is ignored.
                ulong t = Convert.ToUInt64(CoreAnimation.CAAnimation.CurrentMediaTime() * 1000);
                _lastCalleeTime[name] = t;
            }
            catch (Exception)
            {
                //無視する
            }
        }

        /// <summary>
        /// 前回記録時刻から経過したミリ秒を取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetCalleeDiffMs(string name)
        {
            ulong now = Convert.ToUInt64(CoreAnimation.CAAnimation.CurrentMediaTime() * 1000);

            ulong prev;
            // An unknown name uses the current time as its previous time, so it reads as 0 ms
            // elapsed.
            if (!_lastCalleeTime.TryGetValue(name, out prev)) prev = now;

            return Convert.ToInt32(now - prev);
        }
    }
}
