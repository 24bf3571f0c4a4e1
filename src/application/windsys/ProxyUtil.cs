/*
 * 作成日: 2019/06/20
 */
using System;
using System.Net;
using System.Web;
using zentaLio.application.minezo;
using zentaLio.shim;


namespace zentaLio.application.windsys
{
	/// <summary>
	/// プロキシアクセス、BASIC認証、セッション維持を行うWebリクエスト作成ユーティリティ。
	/// </summary>
	public class ProxyUtil : AbstractAppli
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="webBrowser">ブラウザインスタンス</param>
		public ProxyUtil(IWebBrowserEx webBrowser)
		{
			// コードベースを設定する
			this.setCodeBase(ClientApi.codeBase);
			// The browser instance is kept so that every request built later reads the current
			// CSRF token, session cookie, credentials and user agent from it, rather than values
			// captured when this object was created.
			this.webBrowser = webBrowser;
		}

		/// <summary>
		/// プロキシ認証用ユーザー名／パスワード入力欄に表示する文字列を作る
		/// </summary>
		/// <param name="authority">申請URLのドメイン</param>
		/// <returns></returns>
		private static string makeWebExceptionMessage(string authority)
		{
			return "サーバ " + authority + " がユーザ名とパスワードを要求しています。";
		}

		/// <summary>
		/// Reads the proxy user name and password stored under webBrowser.proxyCredName from the
		/// platform's credential store. It returns null unless both values are non-empty, and that
		/// null is what makes getHttpWebRequest fall back to the browser's own proxy credentials.
		/// </summary>
		private static NetworkCredential createNetworkCredential(IWebBrowserEx webBrowser)
		{
			string username = string.Empty;
			string password = string.Empty;

			// OSTypeがmac,android以外の場合
			if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
			{
				// When nothing is stored under that name, credential is null and both values stay
				// empty, so the method returns null.
				ManagedCredential credential = CredentialUtil.Read(webBrowser.proxyCredName, CRED_TYPE.GENERIC);
				if (credential != null)
				{
					username = credential.UserName;
					password = credential.CredentialBlob;
				}
			}
			// OSTypeがmac,androidの場合
			else
			{
				// On macOS and Android, the shim fills both out values from the key store under
				// the same name.
				ShimMethods.OSX_KeyStoreReadAccount(webBrowser.proxyCredName, out username, out password);
			}

			NetworkCredential networkCredential = null;
			// A user name with an empty password, or the reverse, counts as no stored credential.
			if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
			{
				networkCredential = AuthUtil.CreateProxyCredential(username, password);
			}

			return networkCredential;
		}

		/// <summary>
		/// 引数で指定された内容のWebRequestを作る。
		/// CSRFトークン、セッションCookie、プロキシ認証情報、BASIC認証情報をブラウザインスタンスから設定する。
		/// プロキシ認証情報は資格情報ストアに保存されている情報を優先し、無い場合はブラウザインスタンスの情報を使用する。
		/// </summary>
		/// <param name="accessUri">アクセスするURI</param>
		/// <param name="method">HttpMethod</param>
		/// <param name="contentType">Content-Type</param>
		/// <returns>
		/// System.Net.HttpWebRequestオブジェクト
		/// </returns>
		public HttpWebRequest getHttpWebRequest(Uri accessUri, String method, String contentType)
		{
			String csrfToken = webBrowser.csrfToken;
			CookieContainer cookieContainer = new CookieContainer();
			// Each request gets a new container that holds only the browser's session cookie.
			cookieContainer.Add(webBrowser.sessionCookie);
			NetworkCredential proxyCredentials = null;
			// The order of preference is the stored credential, then webBrowser.proxyCredentials.
			// If both are null, makeHttpWebRequest uses the default credentials for the proxy.
			if (webBrowser.proxyCredName != null)
			{
				proxyCredentials = createNetworkCredential(webBrowser);
			}
			if (proxyCredentials == null)
			{
				proxyCredentials = webBrowser.proxyCredentials;
			}
			NetworkCredential basicCredentials = webBrowser.basicCredentials;

			return makeHttpWebRequest(accessUri, method, contentType, csrfToken, cookieContainer, proxyCredentials, basicCredentials);
		}

		private HttpWebRequest makeHttpWebRequest(Uri accessUri, string method, string contentType, string csrfToken, CookieContainer cookieContainer, NetworkCredential proxyCredentials, NetworkCredential basicCredentials)
		{
			HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.CreateHttp(accessUri);

			webReq.Headers.Add("X-CSRF-Token", csrfToken);
			webReq.Headers.Add("X-Requested-With", "XMLHttpRequest");
			webReq.Method = method;
			// With PreAuthenticate set, once authentication has succeeded, later requests to the
			// same URI send the Authorization header without first waiting for a 401 challenge.
			webReq.PreAuthenticate = true;
			webReq.ContentType = contentType;
			webReq.UserAgent = webBrowser.GetCurrentUserAgent();

			webReq.CookieContainer = cookieContainer;
			// If no proxy credential was found by either route, the process's default credentials
			// are given to the proxy.
			webReq.Proxy.Credentials = proxyCredentials ?? CredentialCache.DefaultCredentials;
			// basicCredentials comes straight from the browser and may be null, in which case no
			// server credentials are set.
			webReq.Credentials = basicCredentials;
			webReq.AllowAutoRedirect = true;
			return webReq;
		}
	}
}
