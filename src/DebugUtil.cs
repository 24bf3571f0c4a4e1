/*
 * Debug-time logging helpers that work on a logs folder under LocalApplicationData\clientId,
 * creating it when missing. dumpToConsole prints every file directly in that folder line by line.
 * The fatal overloads append timestamped lines to a ZZZFATAL file in the same folder and echo them
 * to the console, so a later dump shows them too.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using zentaLio.Properties;
using Encoding = System.Text.Encoding;

namespace zentaLio
{
    /// <summary>
    /// デバッグ環境向けのロギングユーティリティ
    /// </summary>
    internal static class DebugUtil
    {
        /// <summary>
        /// %LOCALAPPDATA%\clientId\logs\に出力されたログをコンソールに吐く
        /// </summary>
        public static void dumpToConsole()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var clientId = zentaLioCommonResources.clientId;

            var logPath = Path.Combine(appDataFolder, clientId, "logs");
            Directory.CreateDirectory(logPath);
            Console.WriteLine("[DEBUG] dumpToConsole: logPath=" + logPath);

            try
            {
                var csvBuilder = new StringBuilder();
                // Files are ordered by name, and each line is printed as name:number:text with
                // 1-based numbers, e.g. the third line of app.log as app.log:3:... A read error
                // stops the dump, but the end marker still prints.
                foreach (var logFile in Directory.GetFiles(logPath).OrderBy(f => Path.GetFileName(f)))
                {
                    var filename = Path.GetFileName(logFile);
                    var lines = File.ReadAllLines(logFile, Encoding.UTF8);
                    for (var i = 0; i < lines.Length; i++)
                    {
                        csvBuilder.Append(filename);
                        csvBuilder.Append(':');
                        csvBuilder.Append(i + 1);
                        csvBuilder.Append(':');
                        csvBuilder.Append(lines[i]);
                        Console.WriteLine(csvBuilder.ToString());
                        csvBuilder.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                Console.WriteLine("[DEBUG] end dumpToConsole");
            }
        }

        public static void fatal(Exception e)
        {
            // Logs the full ToString text, so the message and stack trace become separate
            // timestamped lines.
            fatal(e.ToString());
        }

        /// <summary>
        /// %LOCALAPPDATA%\clientId\logs\ZZZFATALに致命的なエラーを追記する
        /// </summary>
        /// <param name="message"></param>
        public static void fatal(string message)
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var clientId = zentaLioCommonResources.clientId;

            var logPath = Path.Combine(appDataFolder, clientId, "logs");
            Directory.CreateDirectory(logPath);
            var fatalLogPath = Path.Combine(logPath, "ZZZFATAL");

            try
            {
                // The timestamp is taken once, so all lines of one call share it. CR and LF both
                // split and empty pieces are dropped, so "a\r\n\r\nb" writes two lines.
                var timePrefix = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var lines = message.Split(new [] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The writer opens in append mode and creates the file if needed. Failures inside
                // the try are printed, not thrown, but folder creation above is outside the try.
                using (var writer = new StreamWriter(fatalLogPath, true))
                {
                    var lineBuilder = new StringBuilder();
                    foreach (var line in lines)
                    {
                        lineBuilder.Append(timePrefix);
                        lineBuilder.Append(' ');
                        lineBuilder.Append(line);
                        var logLine = lineBuilder.ToString();
                        lineBuilder.Clear();

                        writer.WriteLine(logLine);
                        Console.WriteLine(logLine);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }
}
