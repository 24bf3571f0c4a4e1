/*
 * Decides which portal URL the app opens and rewrites it when a zentalio custom URI arrives.
 * InitializeProcess fills the static context from the command line, the appended launch URI and an
 * environment variable, and must run first, since the other methods read and change that context.
 * OpenUrl hops to the main thread, navigates the main page for an OIDC callback link, then invokes
 * the registered close callback.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;
using System.Windows;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace zentaLio.PlatformAbstractionLayer
{
    public class ProcessControlAdapter
    {
        public delegate void CallbackClose();
        /// <summary>
        /// OpenUrl invokes this, when set, after handling every non-empty URL while a main page
        /// exists, whether or not it navigated.
        /// </summary>
        public static CallbackClose callbackCloseAuthenticateWindowDelegate = null;

        // URIスキームの正規表現
        public static Regex RE_VALID_FQDN
            = new Regex(@"((shinsei|shinsei\.kn|shinsei-min\.kn|shinsei2\.kn|shinsei2\.sbx)\.e-gov\.go\.jp)",
                RegexOptions.IgnoreCase);

        public static Regex RE_VALID_URI_SCHEME
            = new Regex(@"zentalio:///.*(fqdn=)((shinsei|shinsei\.kn|shinsei-min\.kn|shinsei2\.sbx)\.e-gov\.go\.jp)$",
                RegexOptions.IgnoreCase);

        /// <summary>
        /// procId, groupId and fqdn stay null until a link with a query supplies them.
        /// </summary>
        public class InitializationContext
        {
            public bool hasErrors { get; set; }
            public string url { get; set; }
            public string errorMessage { get; set; }
            public bool https { get; set; }
            public string servletUrl { get; set; }
            public string formalUrl { get; set; }
            public string DataString { get; set; }
            public bool useRFC8252 { get; set; }
            public string fqdn { get; set; }
            public string procId { get; set; }
            public string groupId { get; set; }
        }
        public static InitializationContext context { get; private set; }

        public static InitializationContext InitializeProcess()
        {
            // Args[0] is the program path and the launch URI string is always appended last, so
            // Args holds at least two entries.
            string[] Args = GetCommandLineArgs();
            if (ProcessControlAdapter.isDuplicateProcess())
            {
                // Length 2 means no real arguments, so Args[1] is the launch URI; a zentalio link
                // makes this duplicate exit, otherwise an about:blank error context is returned.
                if (Args.Length == 2 && Args[1].StartsWith("zentalio://"))
                {
                    Environment.Exit(0);
                }
                else
                {
                    context = new InitializationContext
                              {
                                      hasErrors = true,
                                      errorMessage = "すでにe-Gov電子申請アプリケーションが起動しています。",
                                      url = "about:blank"
                              };
                }
            }
            else
            {
                context = new InitializationContext
                          {
                                  // ZENTALIO_PORTAL_URL points the program at another portal (e.g. http://127.0.0.1:5080)
                                  servletUrl = Environment.GetEnvironmentVariable("ZENTALIO_PORTAL_URL") ?? "https://shinsei.e-gov.go.jp",
                                  formalUrl = "/recept",
                                  hasErrors = false,
                                  useRFC8252 = true,
                          };

                // Drops the program path, so argsList[0] is the first real argument, or the launch
                // URI when there are none.
                var argsList = new List<string>();
                for (var i = 1; i < Args.Length; i++)
                {
                    argsList.Add(Args[i]);
                }

                // A substring test: any servletUrl containing 'https:' counts as HTTPS, and this
                // flag later picks the scheme for matched hosts.
                context.https = context.servletUrl.Contains("https:");
                context.url = context.servletUrl + context.formalUrl;
                if (argsList.Count >= 1)
                {
                    var matcher = RE_VALID_URI_SCHEME.Match(argsList[0]);
                    if (matcher.Success)
                        context.url = (context.https ? "https" : "http") + "://" + matcher.Groups[2] +
                                      context.formalUrl;

                    // アプリケーション準備中に、URIスキーム対応ダウンロードを入力されているときの対応
                    var queryStrPos = argsList[0].IndexOf("?");
                    if (queryStrPos != -1)
                    {
                        var parameters = HttpUtility.ParseQueryString(argsList[0].Substring(queryStrPos + 1));
                        context.procId = parameters.Get("proc_id");
                        context.groupId = parameters.Get("group_id");
                        context.fqdn = parameters.Get("fqdn");
                    }
                }
            }

            return context;
        }

        public static void UpdateContextByCustomUri(string message)
        {
            // カスタムURIを元にURL等を更新する
            var matcher = RE_VALID_URI_SCHEME.Match(message);
            // A matching link targets client-startup4 on the matched host; anything else falls
            // back to the configured portal.
            if (matcher.Success)
            {
                var queryStrPos = message.IndexOf("?");
                // Values from a matching link overwrite those stored at startup; a matching link
                // without '?' keeps the earlier ones.
                if (queryStrPos != -1)
                {
                    var parameters = HttpUtility.ParseQueryString(message.Substring(queryStrPos + 1));
                    context.procId = parameters.Get("proc_id");
                    context.groupId = parameters.Get("group_id");
                    context.fqdn = parameters.Get("fqdn");
                }

                context.url = (context.https ? "https" : "http") + "://" + matcher.Groups[2] + context.formalUrl +
                              "/client-startup4/";
            }
            else
            {
                context.url = context.servletUrl + context.formalUrl + "/client-startup4/";
            }

            // Once either value exists both parameters are written, the missing one empty: procId
            // P1 alone gives '?proc_id=P1&group_id='. Values are appended without URL encoding.
            if (context.procId != null || context.groupId != null)
            {
                // proc_id、group_idが存在するなら作成したパラメータをURLに追加する
                var sbParams = new StringBuilder();
                sbParams.Append("?proc_id=");
                if (context.procId != null)
                {
                    sbParams.Append(context.procId);
                }
                sbParams.Append("&group_id=");
                if (context.groupId != null)
                {
                    sbParams.Append(context.groupId);
                }

                context.url += sbParams.ToString();
            }
        }

        private static bool isDuplicateProcess()
        {
            // The count includes this process, so more than one means another same-named instance
            // runs.
            return Process.GetProcessesByName( Process.GetCurrentProcess().ProcessName ).Length > 1;
        }

        private static String[] GetCommandLineArgs()
        {
            var args = new List<String>();
            args.AddRange( Environment.GetCommandLineArgs() );
            args.Add( AppDelegate.AbsoruteUriString );
            return args.ToArray();
        }

        public static void OpenUrl(string url)
        {
            // Null or empty URLs return before the close callback, so the authentication window
            // stays open.
            if (string.IsNullOrEmpty(url)) return;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                var main = Main.GetMainPage();
                // Without a main page nothing navigates and the close callback is not invoked.
                if (main == null) return;
                if (url.StartsWith("zentalio://"))
                {
                    var queryParameters = HttpUtility.ParseQueryString(new Uri(url).Query);
                    // Only links with oidc_callback=1 navigate; other zentalio links just close
                    // the authentication window.
                    if (queryParameters["oidc_callback"] == "1")
                    {
                        // RFC8252用Callback URL
                        UpdateContextByCustomUri(url);
                        main.NavigateToUrl(context.url);
                    }
                }
                callbackCloseAuthenticateWindowDelegate?.Invoke();
            });
        }
    }
}
