using UIKit;

namespace zentaLio
{
    public class Program
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            // if you want to use a different Application Delegate class from "AppDelegate"
            // you can specify it here.
            UIApplication.Main(args, null, typeof(AppDelegate));
        }

        /// <summary>
        /// テストモード（開発用ビルド）か。JavaScript 呼び出しのログと Web インスペクタを有効にする。
        /// </summary>
        public static bool IsTestMode()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }
    }
}
