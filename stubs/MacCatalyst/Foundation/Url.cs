// Stand-in for Apple's Foundation URL loading classes (NSUrl, NSUrlRequest, NSUrlResponse,
// NSHttpUrlResponse, NSHttpCookie, NSError), for building and running the Mac Catalyst code on Linux.
using System;
using System.IO;
using System.Net;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        readonly string text;
        readonly Uri uri;

        public NSUrl(string urlString)
        {
            text = urlString ?? throw new ArgumentNullException(nameof(urlString));
            Uri.TryCreate(urlString, UriKind.Absolute, out uri);
        }

        /// <summary>The file: URL of a local path.</summary>
        internal static NSUrl FromPath(string path, bool isDirectory)
        {
            var full = System.IO.Path.GetFullPath(path).TrimEnd('/');
            return new NSUrl(new Uri(full + (isDirectory ? "/" : "")).AbsoluteUri);
        }

        public static implicit operator NSUrl(Uri uri) =>
            uri == null ? null : new NSUrl(uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString);

        internal Uri Uri => uri;

        public string AbsoluteString => text;
        public string Scheme => uri?.Scheme;
        public string Host => string.IsNullOrEmpty(uri?.Host) ? null : uri.Host;
        public bool IsFileUrl => uri?.IsFile == true;

        /// <summary>The decoded path, without a trailing slash ("/a/b/" gives "/a/b").</summary>
        public string Path
        {
            get
            {
                if (uri == null) return null;
                var p = Uri.UnescapeDataString(uri.AbsolutePath);
                return p.Length > 1 ? p.TrimEnd('/') : p;
            }
        }

        /// <summary>The path's last part ("/recept/startup/" gives "startup").</summary>
        public string LastPathComponent
        {
            get
            {
                var p = Path;
                if (string.IsNullOrEmpty(p) || p == "/") return p ?? string.Empty;
                return p.Substring(p.LastIndexOf('/') + 1);
            }
        }

        /// <summary>This URL with one more path component.</summary>
        public NSUrl Append(string pathComponent, bool isDirectory)
        {
            if (IsFileUrl) return FromPath(System.IO.Path.Combine(Path, pathComponent), isDirectory);
            // A query or fragment on this URL is dropped here, because only the part up to the
            // path is kept before the new component is added. Apple's NSURL
            // URLByAppendingPathComponent keeps the query and fragment after the longer path.
            var baseText = uri != null && uri.Query.Length + uri.Fragment.Length > 0
                ? uri.GetLeftPart(UriPartial.Path) : text;
            return new NSUrl(baseText.TrimEnd('/') + "/" + Uri.EscapeDataString(pathComponent) + (isDirectory ? "/" : ""));
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is NSUrl u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
        public virtual string HttpMethod => "GET";

        /// <summary>The header fields set on the request (none: the web view adds its own when sending).</summary>
        public virtual NSDictionary Headers => null;
    }

    public class NSUrlResponse : NSObject
    {
        internal NSUrlResponse(NSUrl url, string mimeType, long expectedContentLength, string contentDisposition)
        {
            Url = url;
            MimeType = mimeType;
            ExpectedContentLength = expectedContentLength;
            SuggestedFilename = SuggestFilename(url, mimeType, contentDisposition);
        }

        public NSUrl Url { get; }
        public string MimeType { get; }
        public long ExpectedContentLength { get; }

        /// <summary>
        /// A file name for saving the body: the Content-Disposition name, else the URL's last path part, else
        /// its host; one without an extension gets the one its MIME type has ("initkey" as text/plain gives
        /// "initkey.txt").
        /// </summary>
        public string SuggestedFilename { get; }

        static string SuggestFilename(NSUrl url, string mimeType, string contentDisposition)
        {
            string name = null;
            if (!string.IsNullOrEmpty(contentDisposition))
            {
                try
                {
                    var cd = System.Net.Http.Headers.ContentDispositionHeaderValue.Parse(contentDisposition);
                    name = (cd.FileNameStar ?? cd.FileName)?.Trim('"');
                }
                catch (FormatException) { }
            }
            if (string.IsNullOrEmpty(name))
            {
                var last = url?.LastPathComponent;
                name = !string.IsNullOrEmpty(last) && last != "/" ? last : url?.Host ?? "Unknown";
            }
            name = name.Replace('/', '_');
            if (!System.IO.Path.HasExtension(name))
            {
                var ext = ExtensionOf(mimeType);
                if (ext != null) name += ext;
            }
            return name;
        }

        static string ExtensionOf(string mimeType) => mimeType switch
        {
            "text/html" => ".html",
            "text/plain" => ".txt",
            "text/xml" or "application/xml" => ".xml",
            "application/json" => ".json",
            "application/pdf" => ".pdf",
            "application/zip" => ".zip",
            "text/css" => ".css",
            "text/javascript" or "application/javascript" => ".js",
            "image/png" => ".png",
            "image/jpeg" => ".jpeg",
            "image/gif" => ".gif",
            _ => null,
        };
    }

    public class NSHttpUrlResponse : NSUrlResponse
    {
        internal NSHttpUrlResponse(NSUrl url, int statusCode, string mimeType, long expectedContentLength, string contentDisposition)
            : base(url, mimeType, expectedContentLength, contentDisposition)
        {
            StatusCode = statusCode;
        }

        public nint StatusCode { get; }
    }

    public class NSHttpCookie : NSObject
    {
        public NSHttpCookie(Cookie cookie)
        {
            if (string.IsNullOrEmpty(cookie.Domain))
                throw new ArgumentException("A cookie needs a domain.", nameof(cookie));
            Name = cookie.Name;
            Value = cookie.Value;
            Path = string.IsNullOrEmpty(cookie.Path) ? "/" : cookie.Path;
            Domain = cookie.Domain;
            IsSecure = cookie.Secure;
            IsHttpOnly = cookie.HttpOnly;
            ExpiresDate = cookie.Expires == DateTime.MinValue ? null : cookie.Expires.ToUniversalTime();
        }

        public string Name { get; }
        public string Value { get; }
        public string Path { get; }
        public string Domain { get; }
        public bool IsSecure { get; }
        public bool IsHttpOnly { get; }
        internal DateTime? ExpiresDate { get; }

        internal Cookie ToCookie()
        {
            var c = new Cookie(Name, Value, Path, Domain) { Secure = IsSecure, HttpOnly = IsHttpOnly };
            if (ExpiresDate != null) c.Expires = ExpiresDate.Value;
            return c;
        }
    }

    public enum NSUrlError : long
    {
        Cancelled = -999,
        BadURL = -1000,
        TimedOut = -1001,
        UnsupportedURL = -1002,
        CannotFindHost = -1003,
        CannotConnectToHost = -1004,
        NetworkConnectionLost = -1005,
        FileDoesNotExist = -1100,
        NoPermissionsToReadFile = -1102,
    }

    public class NSError : NSObject
    {
        public NSError(NSString domain, nint code, NSDictionary userInfo = null)
        {
            Domain = domain;
            Code = code;
            UserInfo = userInfo ?? new NSDictionary();
        }

        internal static NSError Create(string domain, nint code, string description)
        {
            var info = new NSDictionary();
            if (description != null) info.Set(new NSString("NSLocalizedDescription"), new NSString(description));
            return new NSError(new NSString(domain), code, info);
        }

        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; }

        public string LocalizedDescription =>
            UserInfo["NSLocalizedDescription"]?.ToString()
            ?? $"The operation couldn’t be completed. ({Domain} error {Code}.)";

        public override string ToString() => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
    }

    public class NSErrorException : Exception
    {
        public NSErrorException(NSError error) : base(error.LocalizedDescription)
        {
            Error = error;
        }

        public NSError Error { get; }
        public string Domain => Error.Domain;
        public nint Code => Error.Code;
    }
}
