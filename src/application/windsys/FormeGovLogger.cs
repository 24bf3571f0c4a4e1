/*
 * Static front for logging that picks a backend once, in the type initializer, and forwards calls
 * to it. On macOS or Android the log4net configuration comes from a stream supplied by the
 * platform shim, elsewhere from log4net.xml beside the executable. When neither is available,
 * FormeGovClLogger is used instead of the log4net-backed FormeGovSvLogger. Start, end and debug
 * calls are dropped when the backend reported debug off; info, exception and event calls are
 * forwarded without that check. Helpers turn web requests, responses, web exceptions and
 * certificates into single info messages.
 */
using System;
using System.Linq;
using System.Configuration.Internal;
using System.IO;
using System.Text;
using System.Net;

using log4net.Config;
using log4net.Appender;
using log4net.Core;

using System.Xml.Serialization;
using System.Net.Http.Headers;
using System.Net.Http;

using zentaLio.shim;

namespace zentaLio.application.windsys
{
    public static class FormeGovLogger
    {
        /// <summary>
        /// Set by ConfigureLog4Net; every forwarding method dereferences it, so it must be assigned
        /// before any write.
        /// </summary>
        internal static FormeGovLoggerInterface ablog;

        /// <summary>
        /// Read once from the backend in the static constructor; a later call to ConfigureLog4Net
        /// swaps the backend but leaves this flag as it was.
        /// </summary>
        private static bool bDebug;
        public static bool isDebug()
        {
            return bDebug;
        }

        static FormeGovLogger()
        {
            // Order matters: ablog must exist before its isDebug can be read.
            ConfigureLog4Net();
            bDebug = ablog.isDebug();
        }

        public static void ConfigureLog4Net()
        {
            if (ShimMethods.IsMacOS() || ShimMethods.IsAndroid())
            {

                System.IO.Stream stream = ShimMethods.GetLog4NetConfigs();
                if (stream != null)
                {
                    // log4net is configured before the logger is created, because the
                    // FormeGovSvLogger constructor immediately looks up the repository and its
                    // appenders for cleanup.
                    XmlConfigurator.Configure(stream);
                    ablog = new FormeGovSvLogger();
                }
                else
                {
                    ablog = new FormeGovClLogger();
                }
            }
            else
            {
                string log4netConfigFile = null;

                log4netConfigFile = Path.Combine(ShimMethods.GetExecutePath(), "log4net.xml");

                if (File.Exists(log4netConfigFile))
                {

                    XmlConfigurator.Configure(new System.IO.FileInfo(log4netConfigFile));
                    ablog = new FormeGovSvLogger();
                }
                else
                {
                    ablog = new FormeGovClLogger();
                }
            }
        }

        public static void writeStartMessage(string className, string methodName)
        {
            // Nothing is formatted or forwarded when debug was off at start-up.
            if (!bDebug)
            {
                return;
            }

            // The class name is cut to its last dotted part before forwarding, e.g.
            // "zentaLio.Group" becomes "Group".
            ablog.writeStartMessage(getClassName(className), methodName);
        }

        public static void writeEndMessage(string className, string methodName)
        {
            if (!bDebug)
            {
                return;
            }

            ablog.writeEndMessage(getClassName(className), methodName);
        }

        public static void writeDebugMessage(params string[] message)
        {
            if (!bDebug)
            {
                return;
            }

            ablog.writeDebugMessage(message);
        }

        public static void writeInfoMessage(params string[] message)
        {
            // Not gated on the debug flag, unlike the start, end and debug calls.
            ablog.writeInfoMessage(message);
        }

        public static void writeExceptionMessage(string className, string methodName, System.Exception cause)
        {
            ablog.writeExceptionMessage(getClassName(className), methodName, cause);
        }

        public static void writeEventMessage(string className, string methodName, string detail)
        {
            ablog.writeEventMessage(getClassName(className), methodName, detail);
        }

        public static void writeEventMessage(string className, string methodName, int code, string[] words)
        {
            ablog.writeEventMessage(getClassName(className), methodName, code, words);
        }

        public static void writeEventMessage(string className, string methodName, int code, string[] words, string detailMessage, System.Exception cause)
        {
            ablog.writeEventMessage(getClassName(className), methodName, code, words, detailMessage, cause);
        }

        public static void writeEventMessage(string className, string methodName, int code, string[] words, System.Exception cause)
        {
            ablog.writeEventMessage(getClassName(className), methodName, code, words, cause);
        }

        public static void writeEventMessage(string className, string methodName, int code, string[] words, string detailMessage)
        {
            ablog.writeEventMessage(getClassName(className), methodName, code, words, detailMessage);
        }

        public static void writeStartInfo(string className, string methodName)
        {
            var builder = new StringBuilder();
            // Yields e.g. "Group::extracts::START" at info level; unlike writeStartMessage the
            // class name is not shortened and the debug flag is not checked.
            builder.Append(className).Append("::").Append(methodName).Append("::START");

            writeInfoMessage(builder.ToString());
        }


        public static void writeEndInfo(string className, string methodName)
        {
            var builder = new StringBuilder();
            builder.Append(className).Append("::").Append(methodName).Append("::END");

            writeInfoMessage(builder.ToString());
        }

        public static void writeWebRequestInfo(WebRequest req)
        {
            if (req == null)
            {
                return;
            }

            StringBuilder log = new StringBuilder();

            // Each part goes on its own line so the whole request becomes a single info entry.
            log.AppendLine($"[RequestUri]{req.RequestUri}");
            log.AppendLine($"[RequestHeaders]{req.Headers}");

            writeInfoMessage(log.ToString());
        }

        public static void writeWebResponseInfo(WebResponse res)
        {
            if (res == null)
            {
                return;
            }

            var log = new StringBuilder();

            log.AppendLine($"[ResponseUri]{res.ResponseUri}");

            // A status code exists only on HTTP responses; other response types log just the URI
            // and headers.
            if (res is HttpWebResponse)
            {
                HttpWebResponse httpRes = (HttpWebResponse)res;

                log.AppendLine($"[ResponseStatusCode]{httpRes.StatusCode}");
            }

            log.AppendLine($"[ResponseHeaders]{res.Headers}");

            writeInfoMessage(log.ToString());
        }
        public static void writeWebExceptionInfo(WebException ex)
        {
            if (ex == null)
            {
                return;
            }

            var log = new StringBuilder();

            // Status is logged even when Response is null, as when no response arrived at all.
            log.AppendLine($"[ResponseStatus]{ex.Status}");
            var res = ex.Response;
            if (res != null)
            {
                log.AppendLine($"[ResponseUri]{res.ResponseUri}");

                if (res is HttpWebResponse)
                {
                    HttpWebResponse httpRes = (HttpWebResponse)res;

                    log.AppendLine($"[ResponseStatusCode]{httpRes.StatusCode}");
                }

                log.AppendLine($"[ResponseHeaders]{res.Headers}");
            }
            writeInfoMessage(log.ToString());
        }
        public static void writeCertInfo(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            var log = new StringBuilder();
            // The certificate summary spans several lines; dropping CRLF pairs keeps it on one log
            // line.
            log.Append(cert.ToString().Replace("\r\n", ""));

            log.Append($" [HasPrivateKey]{cert.HasPrivateKey}");
            // Only key usage flags and enhanced key usage OIDs are appended; other extensions are
            // skipped.
            foreach (System.Security.Cryptography.X509Certificates.X509Extension e in cert.Extensions)
            {
                if (e is System.Security.Cryptography.X509Certificates.X509KeyUsageExtension)
                {
                    System.Security.Cryptography.X509Certificates.X509KeyUsageExtension ext = (System.Security.Cryptography.X509Certificates.X509KeyUsageExtension)e;
                    log.Append($" [Key Usage]{ext.KeyUsages.ToString()}");
                }
                if (e is System.Security.Cryptography.X509Certificates.X509EnhancedKeyUsageExtension)
                {

                    var enumerator = ((System.Security.Cryptography.X509Certificates.X509EnhancedKeyUsageExtension)e).EnhancedKeyUsages.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        System.Security.Cryptography.Oid oid = enumerator.Current;
                        // Logged as the dotted OID value, not its friendly name.
                        log.Append($" [Enhanced Key Usage]{oid.Value}");
                    }
                }
            }

            writeInfoMessage(log.ToString());

        }

        /// <summary>
        /// Returns the text after the last dot, e.g. "zentaLio.Foo.Bar" gives "Bar"; a name
        /// without dots is returned whole. name must not be null.
        /// </summary>
        private static String getClassName(string name)
        {
            string className = null;
            int idx = name.LastIndexOf(".");
            if (idx == -1)
            {
                className = name;
            }
            else
            {
                className = name.Substring(idx + 1);
            }
            return className;
        }
    }
}
