// Stand-in for Apple's Foundation authentication classes (NSUrlCredential, NSUrlCredentialStorage,
// NSUrlProtectionSpace, NSUrlAuthenticationChallenge), for building and running the Mac Catalyst code on
// Linux. The credential storage lives in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public enum NSUrlCredentialPersistence : ulong
    {
        None = 0,
        ForSession = 1,
        Permanent = 2,
    }

    public enum NSUrlSessionAuthChallengeDisposition : long
    {
        UseCredential = 0,
        PerformDefaultHandling = 1,
        CancelAuthenticationChallenge = 2,
        RejectProtectionSpace = 3,
    }

    public class NSUrlCredential : NSObject
    {
        public NSUrlCredential(string user, string password, NSUrlCredentialPersistence persistence)
        {
            User = user;
            Password = password;
            Persistence = persistence;
        }

        public string User { get; }
        public string Password { get; }
        public NSUrlCredentialPersistence Persistence { get; }
        public bool HasPassword => Password != null;
    }

    /// <summary>Where a server or proxy asks for credentials: host, port, realm and method.</summary>
    public class NSUrlProtectionSpace : NSObject
    {
        public static readonly string AuthenticationMethodHTTPBasic = "NSURLAuthenticationMethodHTTPBasic";

        public NSUrlProtectionSpace(string host, int port, string protocol, string realm, string authenticationMethod, bool isProxy = false)
        {
            Host = host;
            Port = port;
            Protocol = protocol;
            Realm = realm;
            AuthenticationMethod = authenticationMethod;
            IsProxy = isProxy;
        }

        public string Host { get; }
        public nint Port { get; }
        public string Protocol { get; }
        public string Realm { get; }
        public string AuthenticationMethod { get; }
        public bool IsProxy { get; }

        public override bool Equals(object obj) =>
            obj is NSUrlProtectionSpace s && s.Host == Host && s.Port == Port && s.Protocol == Protocol
            && s.Realm == Realm && s.AuthenticationMethod == AuthenticationMethod && s.IsProxy == IsProxy;

        public override int GetHashCode() => HashCode.Combine(Host, Port, Protocol, Realm, AuthenticationMethod, IsProxy);
    }

    public class NSUrlAuthenticationChallenge : NSObject
    {
        internal NSUrlAuthenticationChallenge(NSUrlProtectionSpace space, NSUrlCredential proposedCredential,
            nint previousFailureCount, NSUrlResponse failureResponse)
        {
            ProtectionSpace = space;
            ProposedCredential = proposedCredential;
            PreviousFailureCount = previousFailureCount;
            FailureResponse = failureResponse;
        }

        public NSUrlProtectionSpace ProtectionSpace { get; }
        public NSUrlCredential ProposedCredential { get; }
        public nint PreviousFailureCount { get; }
        public NSUrlResponse FailureResponse { get; }
    }

    public class NSUrlCredentialStorage : NSObject
    {
        /// <summary>
        /// Credentials, including Permanent ones, live only in this process's memory and are gone
        /// when it ends, unlike Apple's shared storage, which keeps Permanent credentials in the
        /// keychain.
        /// </summary>
        readonly Dictionary<NSUrlProtectionSpace, Dictionary<string, NSUrlCredential>> store = new();

        NSUrlCredentialStorage() { }

        public static NSUrlCredentialStorage SharedCredentialStorage { get; } = new NSUrlCredentialStorage();

        /// <summary>Protection space → (user name → credential).</summary>
        public NSDictionary AllCredentials
        {
            get
            {
                var all = new NSDictionary();
                lock (store)
                    foreach (var (space, creds) in store)
                        all.Set(space, ToDictionary(creds));
                return all;
            }
        }

        /// <summary>User name → credential, for one protection space.</summary>
        public NSDictionary GetCredentials(NSUrlProtectionSpace protectionSpace)
        {
            lock (store)
                return ToDictionary(store.TryGetValue(protectionSpace, out var creds) ? creds : new());
        }

        public void SetCredential(NSUrlCredential credential, NSUrlProtectionSpace protectionSpace)
        {
            if (credential == null || credential.Persistence == NSUrlCredentialPersistence.None) return;
            lock (store)
            {
                if (!store.TryGetValue(protectionSpace, out var creds)) store[protectionSpace] = creds = new();
                creds[credential.User ?? string.Empty] = credential;
            }
        }

        public void RemoveCredential(NSUrlCredential credential, NSUrlProtectionSpace protectionSpace)
        {
            if (credential == null) return;
            lock (store)
            {
                if (store.TryGetValue(protectionSpace, out var creds)
                    && creds.Remove(credential.User ?? string.Empty) && creds.Count == 0)
                    store.Remove(protectionSpace);
            }
        }

        static NSDictionary ToDictionary(Dictionary<string, NSUrlCredential> creds)
        {
            var d = new NSDictionary();
            foreach (var (user, cred) in creds.ToList()) d.Set(new NSString(user), cred);
            return d;
        }
    }
}
