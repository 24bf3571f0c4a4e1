/*
 * Builds the MAUI app and keeps its service provider, and on an unhandled exception logs it,
 * archives the Info logs and ends the process. The archive routine shuts log4net down and zips
 * each non-empty Info_*.log into a bk subfolder. It then hands each zip to the encryption class
 * and deletes both the log and the zip. Finally it keeps the 30 newest files in bk and calls
 * ConfigureLog4Net.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using System;
using System.IO.Compression;
using System.Linq;

namespace zentaLio
{
    /// <summary>
    /// メインプログラム
    /// </summary>
    internal static class MauiProgram
    {
        private const int WM_ENTERSIZEMOVE = 0x0231; // 561
        private const int WM_EXITSIZEMOVE = 0x0232; // 562

        /// <summary>
        /// ビルダー作成
        /// </summary>
        /// <returns></returns>
        public static MauiApp CreateMauiApp()
        {
            var builder =
                MauiApp.CreateBuilder()
                    .UseMauiApp<App>()
                    .UseMauiCommunityToolkit(options =>
                    {
                        // Popups default to zero margin and padding on a transparent background,
                        // and ShowPopupResultAsync clears shape and shadow again on each call.
                        options.SetPopupDefaults(
                            new DefaultPopupSettings
                            {
                                Margin = 0,
                                Padding = 0,
                                BackgroundColor = Colors.Transparent,
                            });
                        options.SetPopupOptionsDefaults(
                            new DefaultPopupOptionsSettings
                            {
                                Shape = null,
                                Shadow = null
                            });
                    })
                    .ConfigureMauiHandlers(handlers =>
                    {
                        handlers.AddHandler<WebBrowserEx, Platforms.MacCatalyst.WebBrowserExHandler>();
                    })
                    .ConfigureFonts(fonts =>
                    {
                        fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                        fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                    });
            var app = builder.Build();
            // ServiceProvider is assigned only here, so it is null until CreateMauiApp has run.
            ServiceProvider = app.Services;
            return app;
        }

        /// <summary>
        /// 情報ログの暗号化
        /// </summary>
        public static void encryptoInfoLogs()
        {
            // log4net is shut down first so that its appenders release the Info log files before
            // they are zipped and deleted.
            try
            {
                // Info log ファイルを暗号化する
                log4net.LogManager.Shutdown();
                var backup_dir = Path.Combine(application.common.AppliCommonUtility.CLIENT_LOG_FOLDER, "bk");
                if (!Directory.Exists(backup_dir)) Directory.CreateDirectory(backup_dir);
                // info*.log を暗号化する
                var info_files =
                    Directory.GetFiles(application.common.AppliCommonUtility.CLIENT_LOG_FOLDER, "Info_*.log");
                // seq keeps zip names unique when several logs are archived in the same second,
                // giving names like yyyyMMdd_HHmmss_0.zip and yyyyMMdd_HHmmss_1.zip.
                var seq = 0;
                foreach (var fn in info_files)
                {
                    var fi = new FileInfo(fn);
                    // Empty logs are skipped and stay in the log folder.
                    if (fi.Length == 0) continue;
                    var zip_file =
                        Path.Combine(backup_dir, $"{DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture)}_{seq++}.zip");
                    using (var zip = System.IO.Compression.ZipFile.Open(zip_file, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        zip.CreateEntryFromFile(fn, Path.GetFileName(fn));
                    }

                    var encrypto = new zentaLio.application.windsys.DataEncryptoClass();
                    // The log and the plain zip are deleted only after this call returns. If
                    // anything throws, the catch ends the whole loop and the remaining logs stay
                    // where they are.
                    encrypto.dataEncrypto(zip_file, false);
                    if (File.Exists(fn))
                        File.Delete(fn);
                    if(File.Exists(zip_file))
                        File.Delete(zip_file); // 元ファイルは削除する
                }

                var directory = new DirectoryInfo(backup_dir); // バックアップ履歴は30世代とする
                var directoryFiles = directory.GetFiles();

                // Take with a negative count yields nothing, so 30 files or fewer are all kept.
                // With 33 files, the 3 oldest by creation time are deleted.
                directoryFiles.OrderBy(f => f.CreationTime) // ファイルの作成日時でソート
                    .Take(directoryFiles.Length - 30) // 古いファイルを30世代残して残りを取得
                    .ToList() // クエリではなくリストに変換
                    .ForEach(f => File.Delete(f.FullName)); // 残りを削除
            }
            catch { }
            finally
            {
                // Logging is reconfigured even when archiving failed, and errors here are
                // swallowed so that the caller keeps going.
                try
                {
                    zentaLio.application.windsys.FormeGovLogger.ConfigureLog4Net();
                }
                catch { }
            }
        }

        /// <summary>
        /// 未処理イベントハンドラの設定
        /// </summary>
        public static void SetUnhandleException()
        {
            // Each call adds one more subscription, so calling this twice runs the handler twice
            // per crash.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ExceptionHandler);
        }

        /// <summary>
        /// 未処理イベントハンドラの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void ExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            // The crash is logged before encryptoInfoLogs runs, because that method shuts log4net
            // down and deletes the Info logs.
            DebugUtil.fatal("★ APPLICATION QUIT: " + e.ToString());
            application.windsys.FormeGovLogger.writeDebugMessage("★ APPLICATION QUIT: " + e.ToString());
            application.windsys.FormeGovLogger.writeExceptionMessage("Program", "ExceptionHandler", e);
            encryptoInfoLogs();
            // The app is asked to quit, and then the process exits with code 0 whatever the
            // exception was.
            Microsoft.Maui.Controls.Application.Current?.Quit();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// サービスプロバイダ
        /// </summary>
        public static IServiceProvider? ServiceProvider { get; private set; }
    }
}
