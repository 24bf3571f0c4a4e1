using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Reflection;

namespace zentaLio.shim
{
	public static class ShimMethods
	{
		private const string ClassName_SystemDialogs = "SystemDialogs";
		private const string ClassName_UICaller = "UICaller";

		private const string MethodName_SystemDialogs_CreateSystemDialogs = "CreateSystemDialogs";
		private const string MethodName_UICaller_CreateUICaller = "CreateUICaller";
        
		private static ISystemDialogs kGlobalSystemDialogs = null;
		private static IUICaller kGlobalUICaller = null;

		private const string ClassName_ThunkMethods = "ThunkMethods";
		private const string MethodName_ThunkMethods_CreatePkcs11Instance = "CreatePkcs11Instance";
		private const string MethodName_ThunkMethods_ShowCertificateSelectUI = "ShowCertificateSelectUI";
		private const string MethodName_ThunkMethods_ShowCertificateSelectUIAuth = "ShowCertificateSelectUIAuth";
		private const string MethodName_ThunkMethods_GetApplicationSupportPath = "GetApplicationSupportPath";
		private const string MethodName_ThunkMethods_GetUserAgent = "GetUserAgent";
		private const string MethodName_ThunkMethods_ConvertSpecialObject = "ConvertSpecialObject";
		private const string MethodName_ThunkMethods_Log4NetReadXmlFile = "Log4NetReadXmlFile";
		private const string MethodName_ThunkMethods_GetLocalizedEncoding = "GetLocalizedEncoding";
		private const string MethodName_ThunkMethods_KeyStoreSaveAccount = "KeyStoreSaveAccount";
		private const string MethodName_ThunkMethods_KeyStoreReadAccount = "KeyStoreReadAccount";
		private const string MethodName_ThunkMethods_KeyStoreDeleteAccount = "KeyStoreDeleteAccount";
		private const string MethodName_ThunkMethods_SafariOpenUrl = "SafariOpenUrl";
		private const string MethodName_ThunkMethods_InputBox = "InputBox";
		private const string MethodName_ThunkMethods_WebExecuteJavaScript = "WebExecuteJavaScript";
		private const string MethodName_ThunkMethods_GetBasicDataMac = "GetBasicDataMac";

        private static bool? kGlobalIsMacOS = null;

		private static Type SearchClassName(string name)
		{
			Type T = null;
			foreach (var t in Assembly.GetEntryAssembly().GetTypes())
			{
				if ( t.Name == name )
				{
					T = t;
					break;
				}
			}
			return T;
		}
		
		private static T GetInterface<T>(string className, string methodName) where T : class
		{
			T _obj = null;
			try
			{
				Type ThunkUICallerType = SearchClassName(className);
				if ( ThunkUICallerType != null )
				{
					MethodInfo CreateMethodInfo = ThunkUICallerType.GetMethod(methodName);
					if ( CreateMethodInfo != null )
					{
						_obj = CreateMethodInfo.Invoke(null, null) as T;
					}
				}
			}
			catch (Exception)
			{
			}
			return _obj;
		}

		private static MethodInfo macOSGetThunkMethod(string methodName)
		{
            MethodInfo methodInfo = null;
			try
			{
				Type ThunkType = SearchClassName(ShimMethods.ClassName_ThunkMethods);
				if ( ThunkType != null )
				{
					methodInfo = ThunkType.GetMethod(methodName);
				}
			}
			catch (Exception)
			{
			}
			return methodInfo;
		}
		
		public static MethodInfo GetMethodFromObject(object o, string methodName)
		{
			return o.GetType().GetMethod(methodName);
		}

		public static ISystemDialogs GetSystemDialogs()
		{
			System.Threading.Interlocked.MemoryBarrier();
            if ( kGlobalSystemDialogs != null )
            {
                return kGlobalSystemDialogs;
            }
			ISystemDialogs retSystemDialogs = GetInterface<ISystemDialogs>(ShimMethods.ClassName_SystemDialogs, ShimMethods.MethodName_SystemDialogs_CreateSystemDialogs);
			System.Threading.Interlocked.Exchange<ISystemDialogs>(ref kGlobalSystemDialogs, retSystemDialogs);
            return retSystemDialogs;
		}
		
		public static IUICaller GetUICaller()
		{
			System.Threading.Interlocked.MemoryBarrier();
			if ( kGlobalUICaller != null )
			{
			    return kGlobalUICaller;
            }
			IUICaller retUICaller = GetInterface<IUICaller>(ShimMethods.ClassName_UICaller, ShimMethods.MethodName_UICaller_CreateUICaller);
			System.Threading.Interlocked.Exchange<IUICaller>(ref kGlobalUICaller, retUICaller);
            return retUICaller;
		}

		public static bool IsMacOS()
		{
#if MACCATALYST
			return true;
#else
			return false;
#endif
		}
		
		public static bool IsAndroid() 
		{
            return false;
		}
		
		public static string GetExecutePath()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
		
		public static bool IsPC()
		{
			return true;
		}
		public static bool IsSP()
		{
			return false;
		}

        public static application.windsys.common.Pkcs11 CreatePkcs11()
        {
            application.windsys.common.Pkcs11 pkcs11Handle = null;

            if ( IsMacOS() == false && IsAndroid() == false )
            {
                pkcs11Handle = new Pkcs11Cert();
            }
            else
            {
                var CreateMethodInfo = macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_CreatePkcs11Instance);
                if ( CreateMethodInfo != null )
                {
                    pkcs11Handle = CreateMethodInfo.Invoke(null, null) as application.windsys.common.Pkcs11;
                }
            }
            
            return pkcs11Handle;
        }

		public static Tuple<System.Security.Cryptography.X509Certificates.X509Certificate2, application.windsys.common.Pkcs11> CertSelectUI()
		{
			var tuple = new Tuple<System.Security.Cryptography.X509Certificates.X509Certificate2, application.windsys.common.Pkcs11>(null, null);
			
            if ( IsMacOS() || IsAndroid() )
            {
                var CreateMethodInfo = macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_ShowCertificateSelectUI);
                if ( CreateMethodInfo != null )
                {
                    tuple = CreateMethodInfo.Invoke(null, null) as Tuple<System.Security.Cryptography.X509Certificates.X509Certificate2, application.windsys.common.Pkcs11>;
                }
            }
			
			return tuple;
		}

		public static Tuple<System.Security.Cryptography.X509Certificates.X509Certificate2, application.windsys.common.Pkcs11> CertSelectUIAuth(bool isAuth)
		{
			var tuple = new Tuple<System.Security.Cryptography.X509Certificates.X509Certificate2, application.windsys.common.Pkcs11>(null, null);
			
            if ( IsMacOS() || IsAndroid() )
            {
                var CreateMethodInfo = macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_ShowCertificateSelectUIAuth);
                if ( CreateMethodInfo != null )
                {
                    tuple = CreateMethodInfo.Invoke(null, new object[]{isAuth}) as Tuple<System.Security.Cryptography.X509Certificates.X509Certificate2, application.windsys.common.Pkcs11>;
                }
            }
			
			return tuple;
		}

        public static string GetAppDataFolderPath()
        {
            string path = string.Empty;

            var CreateMethodInfo = macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_GetApplicationSupportPath);
            if ( CreateMethodInfo != null )
            {
                path = CreateMethodInfo.Invoke(null, null) as string;
            }
            
            if ( string.IsNullOrEmpty(path) )
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            
            return path;
        }

        public static object ConvertSpecialObject(object o)
        {
            object obj = o;
            if ( IsMacOS() == true )
            {
                var CreateMethodInfo = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_ConvertSpecialObject);
                if ( CreateMethodInfo != null )
                {
                    obj = CreateMethodInfo.Invoke(null, new object[]{o});
                }
            }
            return obj;
        }

        public static System.IO.Stream GetLog4NetConfigs() 
        {
            System.IO.Stream s = null;
                
            var CreateMethodInfo = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_Log4NetReadXmlFile);
            if ( CreateMethodInfo != null )
            {
                s = CreateMethodInfo.Invoke(null, null) as System.IO.Stream;
            }
                
            if ( s != null )
            {
                string logfolder = System.IO.Path.Combine(GetAppDataFolderPath(), zentaLio.Properties.zentaLioCommonResources.clientId, "logs");
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logfolder));
                
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(s);
                System.Xml.XmlNodeList filenodelist = doc.SelectNodes("configuration/log4net/appender/file");
                for ( int i = 0;i<filenodelist.Count;i++ )
                {
                    string value = filenodelist[i].Attributes["value"].Value;
                    value = System.IO.Path.Combine(logfolder, value);
                    filenodelist[i].Attributes["value"].Value = value;
                }

                s = new System.IO.MemoryStream();
                doc.Save(s);
                s.Flush();
                s.Seek(0, System.IO.SeekOrigin.Begin);
            }
            
            return s;
        }

		public static System.Text.Encoding OSX_GetLocalizedEncoding(string name)
		{
            var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_GetLocalizedEncoding);
            if ( m != null )
            {
                return (System.Text.Encoding)m.Invoke(null, new object[]{name});
            }
			return null;
		}
		
		public static bool OSX_KeyStoreSaveAccount(string id, string username, string password)
		{
            var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_KeyStoreSaveAccount);
            return ( m != null ) && ( (bool)(m.Invoke(null, new object[]{id, username, password})) == true );
		}
		
		public static void OSX_KeyStoreReadAccount(string id, out string username, out string password)
		{
		    username = string.Empty;
		    password = string.Empty;
		    var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_KeyStoreReadAccount);
            if ( m != null )
            {
                Tuple<string, string> account = m.Invoke(null, new object[]{id}) as Tuple<string, string>;
                username = account.Item1;
                password = account.Item2;
            }
		}
		
		public static void OSX_KeyStoreDeleteAccount(string id)
		{
            var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_KeyStoreDeleteAccount);
            if ( m != null )
            {
                m.Invoke(null, new object[]{id});
            }
		}
		
		public static void OSX_OpenBrowser(Uri uri)
		{
            var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_SafariOpenUrl);
            if ( m != null )
            {
                m.Invoke(null, new object[]{uri});
            }
		}
		
		public static string OSX_InputBox(string msg, string def=null)
		{
            string str = string.Empty;
            var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_InputBox);
            if ( m != null )
            {
                str = m.Invoke(null, new object[]{msg, def}) as string;
            }
            return str;
		}
		
		public static object OSX_WebViewExecuteJSCode(IWebBrowserEx webBrowser, string jscode)
		{
            object retobj = null;
		    var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_WebExecuteJavaScript);
            if ( m != null )
            {
                retobj = m.Invoke(null, new object[]{webBrowser, jscode});
            }
            return retobj;
		}
		
		public static void EncryptoInfoLogs()
		{
#if WINDOWS
#else
		    zentaLio.MauiProgram.encryptoInfoLogs();
#endif
		}

		public static string[] GetBasicDataMac(byte[] rowdata)
		{
			string[] retStr = new string[6];
			if ( ShimMethods.IsMacOS() )
			{
				var m = ShimMethods.macOSGetThunkMethod(ShimMethods.MethodName_ThunkMethods_GetBasicDataMac);
				if ( m != null )
				{
					retStr = (string[])m.Invoke(null, new object[]{rowdata});
				}
			}
            return retStr;
		}
	}
}
