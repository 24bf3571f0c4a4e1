// Stand-in for Apple's CoreFoundation network settings (CFNetwork.GetSystemProxySettings), for building and
// running the Mac Catalyst code on Linux. The system's proxy settings here are the usual environment
// variables; the exceptions list is no_proxy.
using System;
using System.Linq;
using Foundation;

namespace CoreFoundation
{
    public class CFProxySettings
    {
        internal CFProxySettings(NSDictionary dictionary) { Dictionary = dictionary; }

        /// <summary>The settings; "ExceptionsList" (NSArray of NSString) holds the hosts reached without the proxy.</summary>
        public NSDictionary Dictionary { get; }
    }

    public static class CFNetwork
    {
        public static CFProxySettings GetSystemProxySettings()
        {
            var d = new NSDictionary();
            var exceptions = (Env("no_proxy") ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(e => (NSObject)new NSString(e)).ToArray();
            d.Set(new NSString("ExceptionsList"), new NSArray(exceptions));
            return new CFProxySettings(d);
        }

        static string Env(string name) =>
            Environment.GetEnvironmentVariable(name) ?? Environment.GetEnvironmentVariable(name.ToUpperInvariant());
    }
}
