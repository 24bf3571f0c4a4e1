// Stand-in for Apple's Network framework (NWEndpoint, NWProxyConfig), for building and running the Mac
// Catalyst code on Linux. A proxy configuration here only records what it was given.
using System.Collections.Generic;
using ObjCRuntime;

namespace Network
{
    public class NWEndpoint : INativeObject
    {
        NWEndpoint(string hostname, string port)
        {
            Hostname = hostname;
            Port = port;
            Handle = HandleTable.Register(this);
        }

        public static NWEndpoint Create(string hostname, string port) => new NWEndpoint(hostname, port);

        public string Hostname { get; }
        public string Port { get; }
        public NativeHandle Handle { get; }
    }

    public class NWProtocolTlsOptions
    {
    }

    public class NWProxyConfig : INativeObject
    {
        readonly NWEndpoint endpoint;
        readonly NWProtocolTlsOptions tlsOptions;
        readonly List<string> excludedDomains = new();
        string username, password;

        NWProxyConfig(NWEndpoint endpoint, NWProtocolTlsOptions tlsOptions)
        {
            this.endpoint = endpoint;
            this.tlsOptions = tlsOptions;
            Handle = HandleTable.Register(this);
        }

        /// <summary>An HTTP CONNECT proxy at the endpoint (TLS to the proxy when options are given).</summary>
        public static NWProxyConfig CreateHttpConnect(NWEndpoint proxyEndpoint, NWProtocolTlsOptions proxyTlsOptions) =>
            new NWProxyConfig(proxyEndpoint, proxyTlsOptions);

        public NativeHandle Handle { get; }

        public void SetUsernameAndPassword(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public void AddExcludedDomain(string domain) => excludedDomains.Add(domain);
    }
}
