/*
 * Prints debug text to the console only in test mode, unless the caller forces output.
 */
using System;

namespace zentaLio
{
    /// <summary>
    /// デバッグログ（テストモードのときだけ出力する。force が true のときは常に出力する）
    /// </summary>
    public static class DbgLog
    {
        public static void Log(string format, params object[] args)
        {
            Log(false, format, args);
        }

        public static void Log(bool force, string format, params object[] args)
        {
            if (force || Program.IsTestMode())
            {
                // With no arguments, the text is printed as is, so braces in it are not parsed as
                // format items.
                Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
            }
        }
    }
}
