/*
 * Starts the app's main page and steers the embedded browser toward the application server.
 * MainEntry runs inside the constructor: it reads the process context and the command-line query,
 * derives the static TargetUrl and InitialUrl and the client code base, and prepares the client
 * folders. Loaded then raises Restarted, whose handler either runs the OIDC startup probe or
 * navigates to InitialUrl. When the AP check is on, NavigateToUrlInternal first runs toAP, which
 * sends HEAD requests and prompts for proxy or basic credentials until one succeeds. A session
 * counter lets each newer toAP or reset end older ones at their next check, and closes their
 * popups.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using CommunityToolkit.Maui.Views;
using zentaLio;
using zentaLio.application.common;
using zentaLio.application.minezo;
using zentaLio.application.windsys;
using zentaLio.PlatformAbstractionLayer;
using zentaLio.shim;

namespace zentaLio
{
	[ComVisible(true)]
	public partial class Main : ContentPage
	{
		// ─── static fields ───────────────────────────────────────────────────────

		public static string TargetUrl { get; set; } = "https://shinsei.e-gov.go.jp/recept";

		/// <summary>
		/// The page the browser opens first. MainEntry and SyncRuntimeValuesFromContext rewrite it
		/// together with TargetUrl; when derived from an fqdn it is always TargetUrl plus
		/// ACCESS_URL.
		/// </summary>
		public static string InitialUrl { get; set; } = "https://shinsei.e-gov.go.jp/recept/startup/";

		// ─── instance fields ─────────────────────────────────────────────────────

		private string procId = "";
		/// <summary>
		/// Together with procId, sent as the proc_id and group_id query values of the startup URL
		/// once toAP succeeds. SyncRuntimeValuesFromContext replaces them only with non-empty
		/// context values.
		/// </summary>
		private string groupId = "";
		private const string ACCESS_URL = "/startup/";
		/// <summary>
		/// Virtual path used only when getVirtualPath is called with isTrial true.
		/// </summary>
		private const string TRIALURL = "/Taiken";
		private const string HEADERS = "Content-Type: application/x-www-form-urlencoded\r\n";

		// 世代管理: toAP()呼び出し毎に加算し、await後に古い値であれば処理を中止する
		private int toApSessionId = 0;

		// 現在表示中のToAP認証ポップアップ（新しいToAPセッション開始時にキャンセルするために保持）
		private Popup<UIResult>? activeToApPopup = null;

		/// <summary>
		/// Static, so it is shared by every Main instance. SetWindowTitle writes it on the main
		/// thread and testOIDC clears it before probing.
		/// </summary>
		private static string? _currentDocumentTitle;

		/// <summary>
		/// Same as RaiseRestart, kept for private callers.
		/// </summary>
		private void RequestRestart(string url) => RaiseRestart(url);

		/// <summary>
		/// When true, Main_Restarted also runs testOIDC2 after testOIDC, and testOIDC skips its
		/// fallback navigation to InitialUrl.
		/// </summary>
		private bool useDummyScreen;

		/// <summary>
		/// Main subscribes its own Main_Restarted in the constructor. That handler picks its
		/// destination from the context and InitialUrl.
		/// </summary>
		public event EventHandler<RestartEventArgs>? Restarted;

		public class RestartEventArgs : EventArgs
		{
			public string Url { get; }
			public RestartEventArgs(string url) { Url = url; }
		}

		/// <summary>
		/// Looks for the page as the current page of an AppShell first, then as the MainPage
		/// itself. Returns null when neither holds a Main.
		/// </summary>
		public static Main? GetMainPage()
		{
			Main? page = null;
			if (MauiCompat.MainPage is AppShell shell && shell.CurrentPage is Main main)
			{
				page = main;
			}
			else if (MauiCompat.MainPage is Main main2)
			{
				page = main2;
			}
			return page;
		}

		/// <summary>
		/// MainEntry runs before Instance is set and before Loaded is wired. As a result,
		/// webBrowser and the derived URLs already exist when Main_Load fires.
		/// </summary>
		public Main()
		{
			string[] args = Environment.GetCommandLineArgs();
			MainEntry(args);

			// Hide the Shell's own navigation bar since we have a custom one
			Shell.SetNavBarIsVisible(this, false);
			Instance = this;

			// Each time the page loads, a restart is raised toward InitialUrl.
			Loaded += Main_Load;
			Restarted += Main_Restarted;
		}

		public static Main? Instance { get; private set; }

		/// <summary>
		/// 画面表示時の最初の遷移（起動処理は Main_Restarted が行う）
		/// </summary>
		private void Main_Load(object? sender, EventArgs e)
		{
			RaiseRestart(InitialUrl);
		}

		public WebBrowserEx? GetWebBrowserEx()
		{
			return webBrowser;
		}

		/// <summary>
		/// Marshals to the main thread, so it can be called from any thread. The title goes both to
		/// the MainPage and to the first application window, which feeds the window's title bar.
		/// </summary>
		public void SetWindowTitle(string title)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				_currentDocumentTitle = title;
				if (MauiCompat.MainPage is Page page)
					page.Title = title;

				// Windows: App Window Titleバーに設定するため、Windowsに対しても書き込む
				if (Application.Current?.Windows.Count > 0)
					Application.Current.Windows[0].Title = title;

			});
		}

		/// <summary>
		/// Growing the window by one unit and shrinking it back forces a re-layout of the web view,
		/// without leaving a net size change. Focus then moves to the focus element.
		/// </summary>
		public void RefreshWebBrowser()
		{
			this.Window.Width++;
			this.Window.Width--;
			this.focus.Focus();
		}


		/// <summary>
		/// Order matters. The environment variables are set before anything logs or connects, and
		/// InitializeComponent must run before webBrowser is touched. Context values are applied
		/// before the command-line fqdn, which can then override the code base.
		/// </summary>
		public void MainEntry(string[] args)
		{
			DebugUtil.fatal("★ APPLICATION main: ");

			// ログ出力先フォルダを環境変数 LOG_FILE_PATH に設定する
			string logsPath = Path.Combine(ShimMethods.GetAppDataFolderPath(), Properties.zentaLioCommonResources.clientId, "logs");
			Environment.SetEnvironmentVariable("LOG_FILE_PATH", logsPath);
			Console.WriteLine($"[DEBUG] LOG_FILE_PATH={logsPath}");

			// ★ IPv6接続を無効化（アプリ内のネットワーク通信に適用）
			Environment.SetEnvironmentVariable("DOTNET_SYSTEM_NET_DISABLEIPV6", "1");

			InitializeComponent();

			// When no context comes back, TargetUrl and InitialUrl keep their static defaults and
			// the AP-check flags stay as the browser control set them.
			var context = ProcessControlAdapter.InitializeProcess();
			if (context != null)
			{
				webBrowser.context = context;

				if (context.url != null)
				{
					// A blank context URL makes both pages blank and turns off the AP check, so
					// NavigateToUrlInternal goes straight to the URL.
					if (context.url.Equals("about:blank"))
					{
						TargetUrl = context.url;
						InitialUrl = context.url;

						webBrowser.necesaryAPCheck = false;
						webBrowser.useBlank = false;
					}
					else
					{
						if (context.url.Contains(ACCESS_URL))
						{
							TargetUrl = context.url.Replace(ACCESS_URL, "/");
							InitialUrl = context.url;
						}
						else
						{
							TargetUrl = context.url;
							InitialUrl = context.url + ACCESS_URL;
						}

						// With this flag set, every NavigateToUrl runs toAP before the browser
						// navigates.
						webBrowser.necesaryAPCheck = true;
					}
				}

				if (context.hasErrors == true && context.errorMessage != null)
				{
					webBrowser.lastMessage = context.errorMessage;
				}
			}

			// Stays empty unless a valid fqdn arrives in the query string; SetCodeBase then
			// receives the empty value.
			string newCodeBase = "";
			if (args.Length > 1)
			{
				var qi = args[1].IndexOf("?");
				if (qi != -1)
				{
					NameValueCollection querystring = HttpUtility.ParseQueryString(args[1].Substring(qi + 1));
					// NameValueCollection.Get returns null for a missing key. In that case the
					// field holds null until SyncRuntimeValuesFromContext supplies a value.
					procId = querystring.Get("proc_id")!;
					groupId = querystring.Get("group_id")!;
					String? fqdn = querystring.Get("fqdn");
					if (!String.IsNullOrEmpty(fqdn))
					{
						// An fqdn that fails the pattern closes the window and ends the process,
						// and no code base is set.
						if (!ProcessControlAdapter.RE_VALID_FQDN.IsMatch(fqdn))
						{
							Application.Current!.CloseWindow(this.GetParentWindow()!);
							Environment.Exit(0);
							return;
						}

						if (context == null || context.https == true)
						{
							newCodeBase = "https://" + fqdn;
						}
						else
						{
							newCodeBase = "http://" + fqdn;
						}
						if (context != null)
						{
							// Storing the fqdn in the context lets SyncRuntimeValuesFromContext
							// and GetTargetUrlForApCheck rebuild URLs from it later.
							context.fqdn = fqdn;
						}
					}
				}
			}
			webBrowser.clientApi.SetCodeBase(newCodeBase);

			// Recomputes the code base, TargetUrl and InitialUrl from the context. The virtual
			// path (formalUrl) is added here, which the plain code base above lacks.
			SyncRuntimeValuesFromContext();

			Directory.CreateDirectory(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER);
			Directory.CreateDirectory(AppliCommonUtility.CLIENT_WORK_FOLDER);
			Directory.CreateDirectory(AppliCommonUtility.CLIENT_LOG_FOLDER);
			// SetAttribute ORs Hidden into the existing attributes, so other flags on the folder
			// stay as they were.
			SetAttribute(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER, FileAttributes.Hidden);
			SetAttribute(AppliCommonUtility.CLIENT_MANAGE_FOLDER, FileAttributes.Hidden);

			// A leftover preview.html in the manage folder is removed at startup. A negative
			// procStatus is only logged, and startup carries on.
			if (File.Exists(Path.Combine(AppliCommonUtility.CLIENT_MANAGE_FOLDER, "preview.html")))
			{
				var deleteFile = new DeleteFileClass();
				var retVal = deleteFile.deleteFile(AppliCommonUtility.CLIENT_MANAGE_FOLDER, "preview.html");
				if (retVal.procStatus < 0)
				{
					FormeGovLogger.writeExceptionMessage(nameof(Main), nameof(Main), retVal.cause);
				}
			}
		}

		/// <summary>
		/// This is an async void event handler, so exceptions from the awaited calls are not
		/// returned to RaiseRestart.
		/// </summary>
		private async void Main_Restarted(object? sender, RestartEventArgs e)
		{
			if (webBrowser.context != null && webBrowser.context.useRFC8252)
			{
				await testOIDC();
				if (useDummyScreen)
				{
					await testOIDC2();
				}
			}
			else
			{
				await webBrowser.Navigate(InitialUrl);
			}
		}

		public void RaiseRestart(string url)
		{
			Restarted?.Invoke(this, new RestartEventArgs(url));
		}

		/// <summary>
		/// Clearing procId and groupId in the context stops SyncRuntimeValuesFromContext from
		/// reapplying them. checkingStartup is reset before navigating back to InitialUrl.
		/// </summary>
		public void RaiseRestartFromLogout(string url)
		{
			webBrowser.context!.procId = null;
			webBrowser.context!.groupId = null;
			webBrowser.checkingStartup = false;
			// 現在の処理からUIコンテキストへ一旦制御を譲ってから遷移する
			Dispatcher.Dispatch(async () =>
			{
				// Yielding lets the current UI work finish before the navigation starts.
				await Task.Yield();
				await webBrowser.Navigate(InitialUrl);
			});
		}

		private void SetAttribute(string path, FileAttributes attribute)
		{
			File.SetAttributes(path, File.GetAttributes(path) | attribute);
		}

		/// <summary>
		/// Probes the server with HEAD requests until one succeeds, then sets the browser source to
		/// the startup page. Each pass of the loop either switches to a newer check URL, retries
		/// with stored credentials, prompts the user, or returns. It returns on cancel, on other
		/// errors, or when a newer session has started.
		/// </summary>
		private async Task toAP()
		{
			// Captures this call's session number. Every later comparison with toApSessionId lets
			// a newer toAP or ResetToApAuthenticationUi end this call after an await.
			int currentSessionId = Interlocked.Increment(ref toApSessionId);
			MauiProgram.encryptoInfoLogs();

			SyncRuntimeValuesFromContext();

			// This process-wide setting also affects other requests made through
			// ServicePointManager.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			var useCredential = (ManagedCredential?)null;

			var isFirstProxyAuthentication = true;
			NetworkCredential? proxyCredentials = null;
			// Credentials saved under proxyCredName win. The in-memory webBrowser.proxyCredentials
			// is the fallback.
			if (webBrowser.proxyCredName != null)
			{
				proxyCredentials = createNetworkCredential(webBrowser);
			}
			if (proxyCredentials == null)
			{
				proxyCredentials = webBrowser.proxyCredentials;
			}
			NetworkCredential? basicCredentials = webBrowser.basicCredentials;
			var testUri = new Uri(UrlConcate(GetTargetUrlForApCheck(), "/client-startup/"));

			{
				// Logs only which proxy the default proxy resolves for the check URL, or DIRECT
				// when it returns none or the same URI.
				Uri? testProxyUri = WebRequest.DefaultWebProxy?.GetProxy(testUri);
				FormeGovLogger.writeInfoMessage("proxy: resolved(" + testUri.Authority + ")=" + (testProxyUri == null || testProxyUri == testUri ? "DIRECT" : testProxyUri.Authority));
			}
			var csrfToken = string.Empty;
			var proxyUser = string.Empty;
			var proxyPass = string.Empty;
			while (true)
			{
				// 新しいToAPセッションが開始されていたら中止
				if (currentSessionId != Volatile.Read(ref toApSessionId)) { return; }
				// URL変更および webBrowser.context の更新に追従
				if (TrySwitchToLatestApCheckUri(ref testUri, out var authorityChanged))
				{
					if (authorityChanged)
					{
						proxyCredentials = null;
						isFirstProxyAuthentication = true;
					}
				}
				else
				{
					if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("start toAP(): url=" + testUri.ToString()); }
					// A fresh container per attempt holds the web view's current cookies for the
					// check URL.
					var cookieContainer = new CookieContainer();
					cookieContainer.Add(await webBrowser.GetCookieAsync(testUri.ToString()));

					var request = makeHttpWebRequest(testUri, "HEAD", csrfToken, cookieContainer, proxyCredentials, basicCredentials);
					try
					{
						if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("wait response: url=" + testUri.ToString()); }
						var response = await waitHttpWebResponse(request);
						// 新しいToAPセッションが開始されていたら中止
						if (currentSessionId != Volatile.Read(ref toApSessionId)) { return; }
						if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("receive response: url=" + testUri.ToString() + ", status=" + response.StatusCode.ToString() + ", " + response.StatusDescription); }
						break; // 認証に成功した時
					}
					catch (WebException ex)
					{
						// Proxy 407 path. The first time, stored credentials for the authority are
						// loaded and the request is retried without a prompt. Later 407s show the
						// ProxyAuthForm.
						if (IsProxyAuthRequired(ex))
						{
							if (isFirstProxyAuthentication)
							{
								if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
								{
									var useCredential2 = CredentialUtil.Read(testUri.Authority, CRED_TYPE.GENERIC)!;
									if (useCredential2 != null)
									{
										proxyUser = useCredential2.UserName;
										proxyPass = useCredential2.CredentialBlob;
									}
								}
								else
								{
									ShimMethods.OSX_KeyStoreReadAccount(testUri.Authority, out proxyUser, out proxyPass);
								}
								// Credentials are used only when both user and password are
								// non-empty. Otherwise the next 407 goes to the prompt.
								if (!string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
								{
									useCredential = new ManagedCredential
									{
										TargetName = testUri.Authority,
										UserName = proxyUser,
										Flags = 0,
										Type = CRED_TYPE.GENERIC,
										Persist = CRED_PERSIST.ENTERPRISE,
									};
									useCredential.SetPassword(proxyPass);
									proxyCredentials = AuthUtil.CreateProxyCredential(proxyUser, proxyPass);
									webBrowser.proxyCredentials = proxyCredentials;
									webBrowser.proxyCredName = useCredential.TargetName;
								}
								// Set even when nothing was found in storage, so the next 407
								// prompts instead of reading storage again.
								isFirstProxyAuthentication = false;
								continue;
							}

							// If the URL changed while waiting, the loop retries first. A host
							// change also resets the stored-credential attempt.
							if (TrySwitchToLatestApCheckUri(ref testUri, out var authorityChanged2))
							{
								if (!authorityChanged2) { continue; }
								proxyCredentials = null;
								isFirstProxyAuthentication = true;
								continue;
							}

							var auth = new ProxyAuthForm(makeWebExceptionMessage(testUri.Authority));
							var result = UIResult.None;
							// Registering the popup lets ResetToApAuthenticationUi cancel it when
							// a new session starts.
							activeToApPopup = auth;
							var resultOrNull = await MauiCompat.ShowPopupResultAsync(this, auth);
							// The field is cleared only if it still refers to this popup, since a
							// newer session may already have replaced it.
							if (ReferenceEquals(activeToApPopup, auth)) { activeToApPopup = null; }
							// 新しいToAPセッションが開始されていたら中止
							if (currentSessionId != Volatile.Read(ref toApSessionId)) { return; }
							if (resultOrNull != null) { result = (UIResult)resultOrNull; }

							if (result == UIResult.OK)
							{
								proxyUser = auth.UserName;
								proxyPass = auth.Password;
								var checked_ = auth.credChecked;
								useCredential = new ManagedCredential
								{
									TargetName = testUri.Authority,
									UserName = proxyUser,
									Flags = 0,
									Type = CRED_TYPE.GENERIC,
									Persist = CRED_PERSIST.ENTERPRISE,
								};
								useCredential.SetPassword(proxyPass);
								proxyCredentials = AuthUtil.CreateProxyCredential(proxyUser, proxyPass);
								webBrowser.proxyCredentials = proxyCredentials;
								// With "save" checked but an empty password, the loop retries
								// without writing to storage or changing proxyCredName. Unchecked,
								// any saved entry for the authority is deleted.
								if (checked_)
								{
									if (string.IsNullOrEmpty(proxyPass))
									{
										continue;
									}
									if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
									{
										CredentialUtil.Write(useCredential, 0);
									}
									else
									{
										ShimMethods.OSX_KeyStoreSaveAccount(useCredential.TargetName, useCredential.UserName, useCredential.CredentialBlob);
									}
									webBrowser.proxyCredName = useCredential.TargetName;
								}
								else
								{
									if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
									{
										CredentialUtil.Delete(useCredential);
									}
									else
									{
										ShimMethods.OSX_KeyStoreDeleteAccount(useCredential.TargetName);
									}
									webBrowser.proxyCredName = null;
								}
							}
							else
							{ // cancel
								FormeGovLogger.writeExceptionMessage(nameof(Main), nameof(Main), ex);
								await ShowDelayedConnectionErrorAsync(currentSessionId, ex);
								return;
							}
						}
						else if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response!).StatusCode == HttpStatusCode.Unauthorized)
						{ // 401
							// 401 path. A changed URL just retries; otherwise the LoginForm
							// supplies basic credentials for the next request's Credentials.
							if (!TrySwitchToLatestApCheckUri(ref testUri, out var authorityChanged2))
							{
								var auth = new LoginForm(makeWebExceptionMessage(testUri.Authority));
								var result = UIResult.None;
								activeToApPopup = auth;
								var resultOrNull = await MauiCompat.ShowPopupResultAsync(this, auth);
								if (ReferenceEquals(activeToApPopup, auth)) { activeToApPopup = null; }
								// 新しいToAPセッションが開始されていたら中止
								if (currentSessionId != Volatile.Read(ref toApSessionId)) { return; }
								if (resultOrNull != null) { result = (UIResult)resultOrNull; }

								if (result == UIResult.OK)
								{
									proxyUser = auth.UserName;
									proxyPass = auth.Password;
									basicCredentials = new NetworkCredential(proxyUser, proxyPass);
									webBrowser.basicCredentials = basicCredentials;
									// The realm is taken from the WWW-Authenticate header of the
									// failed response.
									webBrowser.basicRealm = AuthUtil.GetRealm(ex.Response.Headers[HttpResponseHeader.WwwAuthenticate]);
								}
								else
								{ // cancel
									FormeGovLogger.writeExceptionMessage(nameof(Main), nameof(Main), ex);
									await ShowDelayedConnectionErrorAsync(currentSessionId, ex);
									return;
								}
							}
						}
						else
						{
							// Any other failure, such as DNS or timeout, ends this call through
							// the delayed error.
							FormeGovLogger.writeExceptionMessage(nameof(Main), nameof(Main), ex);
							await ShowDelayedConnectionErrorAsync(currentSessionId, ex);
							return;
						}
					}
				}
			}

			var urlParam = "proc_id=" + procId + "&group_id=" + groupId;
			if (!webBrowser.UserAgent.Contains("clientId="))
			{
				var appendString = " " + webBrowser.GetUserAgent() + " /clientId=" + Properties.zentaLioCommonResources.clientId + "/" + Assembly.GetExecutingAssembly().GetName().Version!.ToString();
				webBrowser.UserAgent += appendString;
			}
			// ToAP認証成功後の遷移直前にも古い処理が残っていれば中止する
			if (currentSessionId != Volatile.Read(ref toApSessionId)) { return; }
			webBrowser.Source = ClientApi.codeBase + getVirtualPath() + "/startup/?" + urlParam;
		}

		/// <summary>
		/// The default path is replaced by the context's formalUrl when a context exists. isTrial
		/// overrides both.
		/// </summary>
		private string getVirtualPath(bool isTrial = false)
		{
			var virtualPath = "/recept";
			if (webBrowser.context != null)
			{
				virtualPath = webBrowser.context.formalUrl;
			}
			if (isTrial)
			{
				virtualPath = TRIALURL;
			}
			return virtualPath;
		}

		private static string makeWebExceptionMessage(string authority)
		{
			return "サーバ " + authority + " がユーザ名とパスワードを要求しています。";
		}

		/// <summary>
		/// Single-slot lock, so only one proxy prompt runs at a time across callers of
		/// RequestProxyCredentialsAsync.
		/// </summary>
		private readonly System.Threading.SemaphoreSlim proxyPromptLock = new(1, 1);

		/// <summary>
		/// プロキシ認証情報を表示ロック付きでリクエストします。
		/// 異なるスレッドから複数回呼び出された場合、最初に認証を処理し、後続の呼び出しは成功した結果を再利用します。
		/// </summary>
		/// <param name="previousFailed">最後の試行が失敗したかどうか（保存済みの認証情報を使わずに再確認します）。</param>
		/// <returns>認可されたプロキシを再試行するための <see cref="NetworkCredential"/>, またはキャンセルの場合はnull。</returns>
		public async Task<NetworkCredential?> RequestProxyCredentialsAsync(bool previousFailed)
		{
			// Snapshot taken before waiting. If another caller stored different credentials while
			// this one waited, they are reused without a prompt.
			var before = webBrowser.proxyCredentials;
			await proxyPromptLock.WaitAsync();
			try
			{
				if (webBrowser.proxyCredentials != null && webBrowser.proxyCredentials != before)
				{
					return webBrowser.proxyCredentials;
				}

				// resolve target host from clientApi codeBase
				if (!Uri.TryCreate(ClientApi.codeBase, UriKind.Absolute, out var codeUri))
				{
					return null;
				}
				var key = codeUri.Authority;

				// previousFailed skips stored credentials, because they just failed, and goes
				// straight to the prompt.
				if (!previousFailed)
				{
					var user = string.Empty;
					var pass = string.Empty;
					if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
					{
						var existing = CredentialUtil.Read(key, CRED_TYPE.GENERIC);
						if (existing != null)
						{
							user = existing.UserName;
							pass = existing.CredentialBlob;
						}
					}
					else
					{
						ShimMethods.OSX_KeyStoreReadAccount(key, out user, out pass);
					}

					if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
					{
						webBrowser.proxyCredentials = AuthUtil.CreateProxyCredential(user, pass);
						webBrowser.proxyCredName = key;
						return webBrowser.proxyCredentials;
					}
				}

				var auth = new ProxyAuthForm(makeWebExceptionMessage(key));
				// The popup is shown on the main thread. A result that is not a UIResult becomes
				// null and is handled like a cancel.
				var res = await MainThread.InvokeOnMainThreadAsync(() => MauiCompat.ShowPopupResultAsync(this, auth)) as UIResult?;
				if (res != UIResult.OK)
				{
					return null;
				}

				var mc = new ManagedCredential
				{
					TargetName = key,
					UserName = auth.UserName,
					Flags = 0,
					Type = CRED_TYPE.GENERIC,
					Persist = CRED_PERSIST.ENTERPRISE,
				};
				mc.SetPassword(auth.Password);
				webBrowser.proxyCredentials = AuthUtil.CreateProxyCredential(auth.UserName, auth.Password);

				// Storage is written only when "save" is checked and the password is non-empty.
				// Checked with an empty password leaves storage and proxyCredName untouched.
				if (auth.credChecked && !string.IsNullOrEmpty(auth.Password))
				{
					if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
					{
						CredentialUtil.Write(mc, 0);
					}
					else
					{
						ShimMethods.OSX_KeyStoreSaveAccount(mc.TargetName, mc.UserName, mc.CredentialBlob);
					}
					webBrowser.proxyCredName = mc.TargetName;
				}
				else if (!auth.credChecked)
				{
					if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
					{
						CredentialUtil.Delete(mc);
					}
					else
					{
						ShimMethods.OSX_KeyStoreDeleteAccount(mc.TargetName);
					}
					webBrowser.proxyCredName = null;
				}

				return webBrowser.proxyCredentials;
			}
			finally
			{
				proxyPromptLock.Release();
			}
		}

		/// <summary>
		/// A 407 shows up in one of three forms: as an HttpWebResponse status, as an inner
		/// HttpRequestException status, or as a proxy tunnel error whose message ends in 407.
		/// </summary>
		private static bool IsProxyAuthRequired(WebException ex)
		{
			if (ex.Status == WebExceptionStatus.ProtocolError &&
			    ex.Response is HttpWebResponse hwr &&
			    hwr.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
			{
				return true;
			}

			if (ex.InnerException is HttpRequestException httpEx)
			{
				if (httpEx.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
				{
					return true;
				}
				if (httpEx.HttpRequestError == HttpRequestError.ProxyTunnelError &&
				    EndsWithStatus407(httpEx.Message))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Examples: "... 407" and "... 407." match; "...1407" and "...4070" do not, because of the
		/// digit guards.
		/// </summary>
		private static bool EndsWithStatus407(string message)
		{
			// 文字列の末尾が「407」のとき、または「407」として終止している場合に true を返す。
			return System.Text.RegularExpressions.Regex.IsMatch(message, "(?<!\\d)407\\D*$");
		}

		/// <summary>
		/// Reads the entry named by proxyCredName from the platform store. Returns null unless both
		/// user and password are non-empty.
		/// </summary>
		private static NetworkCredential? createNetworkCredential(IWebBrowserEx webBrowser)
		{
			var proxyUser = string.Empty;
			var proxyPass = string.Empty;
			if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
			{
				var useCredential = CredentialUtil.Read(webBrowser.proxyCredName!, CRED_TYPE.GENERIC);
				if (useCredential != null)
				{
					proxyUser = useCredential.UserName;
					proxyPass = useCredential.CredentialBlob;
				}
			}
			else
			{
				ShimMethods.OSX_KeyStoreReadAccount(webBrowser.proxyCredName!, out proxyUser, out proxyPass);
			}
			NetworkCredential? proxyCredentials = null;
			if (!string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
			{
				proxyCredentials = AuthUtil.CreateProxyCredential(proxyUser, proxyPass);
			}
			return proxyCredentials;
		}

		/// <summary>
		/// PreAuthenticate sends credentials on the first request. Without proxy credentials the
		/// proxy uses the process's default credentials. Redirects are followed.
		/// </summary>
		private HttpWebRequest makeHttpWebRequest(Uri accessUri, string method, string csrfToken, CookieContainer cookieContainer, NetworkCredential? proxyCredentials, NetworkCredential? basicCredentials)
		{
			var request = WebRequest.CreateHttp(accessUri);
			request.Headers.Add("X-CSRF-Token", csrfToken);
			request.Headers.Add("X-Requested-With", "XMLHttpRequest");
			request.Method = method;
			request.PreAuthenticate = true;
			request.Proxy.Credentials = proxyCredentials ?? CredentialCache.DefaultCredentials;
			request.Credentials = basicCredentials;
			request.AllowAutoRedirect = true;
			request.CookieContainer = cookieContainer;
			return request;
		}

		/// <summary>
		/// Runs the blocking GetResponse on a pool thread. Any exception, including WebException,
		/// faults the task, so awaiting it rethrows into the caller's catch.
		/// </summary>
		private static Task<HttpWebResponse> waitHttpWebResponse(HttpWebRequest request)
		{
			var tcs = new TaskCompletionSource<HttpWebResponse>();
			Task.Run(() =>
			{
				try
				{
					tcs.SetResult((HttpWebResponse)request.GetResponse());
				}
				catch (Exception ex)
				{
					tcs.SetException(ex);
				}
			});
			return tcs.Task;
		}

		private void webBrowser_Unfocused(object sender, FocusEventArgs e)
		{
		}

		private void webBrowser_Unfocused_1(object sender, FocusEventArgs e)
		{
		}

		/// <summary>
		/// Starts NavigateToUrlInternal and returns without awaiting it.
		/// </summary>
		public void NavigateToUrl(string url)
		{
			NavigateToUrlInternal(url);
		}

		/// <summary>
		/// Ending older toAP sessions and their popups first keeps an earlier probe from navigating
		/// after this one.
		/// </summary>
		private async Task NavigateToUrlInternal(string url)
		{
			ResetToApAuthenticationUi();
			SyncRuntimeValuesFromContext();

			if (webBrowser.necesaryAPCheck)
			{
				await toAP();
			}
			await webBrowser.Navigate(url);
		}

		/// <summary>
		/// The counter bump makes any running toAP stop at its next check. Exchange takes the popup
		/// atomically, so it is closed once, with Canceled, on the main thread, and close errors
		/// are only logged.
		/// </summary>
		private void ResetToApAuthenticationUi()
		{
			Interlocked.Increment(ref toApSessionId);
			var popup = Interlocked.Exchange(ref activeToApPopup, null);
			if (popup != null)
			{
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					try
					{
						await popup.CloseAsync(UIResult.Canceled);
					}
					catch (Exception ex)
					{
						FormeGovLogger.writeExceptionMessage(nameof(Main), nameof(ResetToApAuthenticationUi), ex);
					}
				});
			}
		}

		private string GetTargetUrlForApCheck()
		{
			if (webBrowser.context != null &&
				!string.IsNullOrEmpty(webBrowser.context.fqdn) &&
				ProcessControlAdapter.RE_VALID_FQDN.IsMatch(webBrowser.context.fqdn))
			{
				return (webBrowser.context.https ? "https" : "http") + "://" + webBrowser.context.fqdn + getVirtualPath();
			}
			return TargetUrl;
		}

		/// <summary>
		/// Re-syncs from the context and compares URLs case-insensitively. It returns true and
		/// replaces currentUri only when the full URI differs. authorityChanged is set whether or
		/// not the URI is replaced.
		/// </summary>
		private bool TrySwitchToLatestApCheckUri(ref Uri currentUri, out bool authorityChanged)
		{
			SyncRuntimeValuesFromContext();
			var latestUri = new Uri(UrlConcate(GetTargetUrlForApCheck(), "/client-startup/"));
			authorityChanged = !string.Equals(currentUri.Authority, latestUri.Authority, StringComparison.OrdinalIgnoreCase);
			if (!string.Equals(currentUri.AbsoluteUri, latestUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
			{
				currentUri = latestUri;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The code base, TargetUrl and InitialUrl change only for a valid fqdn. procId and groupId
		/// change only for non-empty context values.
		/// </summary>
		private void SyncRuntimeValuesFromContext()
		{
			if (webBrowser.context == null) { return; }

			if (!string.IsNullOrEmpty(webBrowser.context.procId)) { procId = webBrowser.context.procId!; }
			if (!string.IsNullOrEmpty(webBrowser.context.groupId)) { groupId = webBrowser.context.groupId!; }

			if (!string.IsNullOrEmpty(webBrowser.context.fqdn) &&
				ProcessControlAdapter.RE_VALID_FQDN.IsMatch(webBrowser.context.fqdn))
			{
				var newCodeBase = (webBrowser.context.https ? "https" : "http") + "://" + webBrowser.context.fqdn;
				webBrowser.clientApi.SetCodeBase(newCodeBase);
				TargetUrl = newCodeBase + getVirtualPath();
				InitialUrl = TargetUrl + ACCESS_URL;
			}
		}

		/// <summary>
		/// The one-second wait lets a newer session starting meanwhile suppress the message.
		/// Otherwise the error text is stored and the browser goes to about:blank.
		/// </summary>
		private async Task ShowDelayedConnectionErrorAsync(int sessionId, Exception ex)
		{
			await Task.Delay(TimeSpan.FromSeconds(1));
			if (sessionId != Volatile.Read(ref toApSessionId))
			{
				return;
			}

			webBrowser.lastMessage = "e-Gov WEBサイトへの接続でエラーが発生したため、アプリケーションを終了します\r\n" + ex.Message;
			await webBrowser.Navigate("about:blank");
		}

		private string UrlConcate(string url, string path)
		{
			string queryString = "";
			var idx = url.IndexOf("?");
			if (idx >= 0)
			{
				queryString = url.Substring(idx);
				url = url.Substring(0, idx);
			}
			if (url.Substring(url.Length - 1) == "/")
			{
				if (path.Substring(0, 1) == "/")
				{
					return url.Substring(0, url.Length - 1) + path + queryString;
				}
				else
				{
					return url + path + queryString;
				}
			}
			else
			{
				if (path.Substring(0, 1) == "/")
				{
					return url + path + queryString;
				}
				else
				{
					return url + "/" + path + queryString;
				}
			}
		}

		/// <summary>
		/// Opens the initsession page and polls the page title every 100 ms, for up to 150 polls. A
		/// known startup title means OIDC. A known plain title or a not-found title falls back to
		/// InitialUrl. A blank title after the wait quits the app. When OIDC is found, it fetches
		/// initkey and opens the accept page with the returned key.
		/// </summary>
		public async Task testOIDC()
		{
			var wasVisible = IsVisible;
			_currentDocumentTitle = string.Empty;
			try
			{
				string initUrl = UrlConcate(TargetUrl, "/client-startup2/initsession");
				await webBrowser.Navigate(initUrl);

				bool isOidc = false;
				string? title = null;
				for (int waited = 0; waited < 15000; waited += 100)
				{
					await Task.Delay(100);
					if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("test OIDC: waiting i=" + waited.ToString() + ", title=" + title); }
					title = MauiCompat.MainPage?.Title;
					if (title != null &&
						(title.Contains("e-gov電子申請 - クライアント起動", StringComparison.OrdinalIgnoreCase)
						|| title.Contains("e-Gov電子申請アプリケーション起動｜e-Gov電子申請", StringComparison.OrdinalIgnoreCase)
						|| title.Contains("/recept/client-startup2/initsession")))
					{
						if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("test OIDC: detect OIDC environment title=" + title); }
						isOidc = true;
						break;
					}
					if (title != null && (title.Equals("e-Gov電子申請") || title.Contains("ご利用のページが見つかりません")))
					{
						if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("test OIDC: detect NO-OIDC environment title=" + title); }
						await webBrowser.Navigate(InitialUrl);
						return;
					}
				}

				if (string.IsNullOrWhiteSpace(title))
				{
					if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("test OIDC: APPLICATION QUIT: blank page title=" + title); }
					Application.Current?.Quit();
					return;
				}
				if (!isOidc)
				{
					return;
				}
			}
			finally
			{
				// Restores IsVisible to its value at entry, on every exit path of the probe.
				IsVisible = wasVisible;
			}

			// Credentials are chosen the same way as in toAP: the saved entry first, then the
			// in-memory value.
			NetworkCredential? proxyCredentials = null;
			if (webBrowser.proxyCredName != null)
			{
				proxyCredentials = createNetworkCredential(webBrowser);
			}
			if (proxyCredentials == null)
			{
				proxyCredentials = webBrowser.proxyCredentials;
			}
			NetworkCredential? basicCredentials = webBrowser.basicCredentials;
			var initKeyUri = new Uri(UrlConcate(TargetUrl, "/client-startup2/initkey"));
			var csrfToken = "";
			try
			{
				var cookieContainer = new CookieContainer();
				cookieContainer.Add(await webBrowser.GetCookieAsync(initKeyUri.ToString()));

				var request = makeHttpWebRequest(initKeyUri, "GET", csrfToken, cookieContainer, proxyCredentials, basicCredentials);
				if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("test OIDC: url=" + initKeyUri.ToString()); }
				var response = await waitHttpWebResponse(request);
				if (response != null)
				{
					if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("receive OIDC: StatusCode=" + response.StatusCode.ToString() + ". ContentType=" + response.ContentType); }
					// Only a 200 text/plain reply counts. Its body is the key appended to the
					// accept path, and any other reply falls through to the fallback navigation.
					if (response.StatusCode == HttpStatusCode.OK && response.ContentType.Contains("text/plain"))
					{
						using (var sr = new StreamReader(response.GetResponseStream()))
						{
							var content = sr.ReadToEnd();
							var cookies = response.Cookies;
							if (cookies != null && cookies.Count > 0)
							{
								foreach (Cookie cookie in cookies)
								{
									// Response cookies are copied into the web view session, so
									// the browser shares the session started by this request.
									await webBrowser.SetSessionCookie(cookie);
									if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("sync cookie to webview: " + cookie.Name); }
								}
								if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("sync cookies to webview: count=" + cookies.Count.ToString()); }
							}

							var acceptUri = new Uri(UrlConcate(TargetUrl, "/client-startup2/accept/" + content));
							if (FormeGovLogger.isDebug()) { FormeGovLogger.writeDebugMessage("start system browser: url=" + acceptUri.AbsoluteUri); }
							await webBrowser.OpenAuthenticateWindow(new Uri(acceptUri.AbsoluteUri));
						}
						return;
					}
				}
			}
			catch (WebException ex)
			{
				FormeGovLogger.writeExceptionMessage(nameof(Main), nameof(Main), ex);
			}

			// Reached after a non-OK reply or a WebException. With useDummyScreen set, testOIDC2
			// runs next instead of this fallback.
			if (!useDummyScreen)
			{
				await webBrowser.Navigate(InitialUrl);
			}
		}

		/// <summary>
		/// Shows a local waiting page in the web view and opens the randomvalue2 URL in the system
		/// launcher.
		/// </summary>
		public async Task testOIDC2()
		{
			var html = new HtmlWebViewSource
			{
				BaseUrl = "http://localhost/",
				Html = "<html><head><title>e-Gov電子申請 - ログイン待機中</title></head><body><h3>ログイン待機中（2）</h3></body></html>"
			};
			webBrowser.Navigate(html);

			var url2 = new Uri(UrlConcate(TargetUrl, "/client-startup2/randomvalue2"));

			await Launcher.Default.OpenAsync(new Uri(url2.AbsoluteUri));
		}

	}
}
