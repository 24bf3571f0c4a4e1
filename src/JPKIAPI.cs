/*
 * Declares the native interop for reading basic holder data from a certificate: a layout-matched
 * struct whose fields are native pointers, a length-plus-pointer struct for raw bytes, and paired
 * get/free entry points for a Windows 64-bit library and a macOS dylib.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace zentaLio;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct JPKI_BasicData {

    public System.IntPtr name;
    public System.IntPtr address;
    public System.IntPtr gender;
    public System.IntPtr dateOfBirth;
    public System.IntPtr substituteCharacterOfName;
    public System.IntPtr substituteCharacterOfAddress;
}

internal struct JPKI_CertBinaryData {

    public uint len;
    public System.IntPtr data;
}

internal static class NativeMethods {
    // 64bit対応
    [DllImport("JPKIServiceAPI64", EntryPoint = "JPKIGetBasicData")]
    internal static extern int JPKIGetBasicData(System.IntPtr certData, ref JPKI_BasicData basicData);

    /// <summary>
    /// Takes by ref the same struct that JPKIGetBasicData filled; the Mac pair below follows the
    /// same get-then-free pattern.
    /// </summary>
    [DllImport("JPKIServiceAPI64", EntryPoint = "JPKIFreeBasicData")]
    internal static extern int JPKIFreeBasicData(ref JPKI_BasicData basicData);

    [DllImport("libJSAMac.dylib", EntryPoint = "JPKIGetBasicDataMac")]
    internal static extern int JPKIGetBasicDataMac(System.IntPtr certData, ref JPKI_BasicData basicData);

    [DllImport("libJSAMac.dylib", EntryPoint = "JPKIFreeBasicDataMac")]
    internal static extern int JPKIFreeBasicDataMac(ref JPKI_BasicData basicData);
}
