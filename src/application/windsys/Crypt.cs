/*
 * Wraps crypt32's CertGetCertificateContextProperty to copy one property of a certificate context
 * into unmanaged memory. It also declares a sequential Unicode struct laid out like
 * CRYPT_KEY_PROV_INFO, so callers can marshal that property's bytes.
 */
using System.Runtime.InteropServices;

namespace zentaLio.application.windsys;

/// <summary>
/// 証明書コンテキストのプロパティ取得（Windows の crypt32）
/// </summary>
static class Crypt
{
    /// <summary>CRYPT_KEY_PROV_INFO（鍵コンテナとプロバイダの情報）</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CRYPT_KEY_PROV_INFO
    {
        public string pwszContainerName;
        public string pwszProvName;
        public uint dwProvType;
        public uint dwFlags;
        public uint cProvParam;
        public IntPtr rgProvParam;
        public uint dwKeySpec;
    }

    [DllImport("crypt32.dll", SetLastError = true)]
    private static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, IntPtr pvData, ref uint pcbData);

    /// <summary>
    /// プロパティの値を Marshal.AllocHGlobal の領域に取得する（無い場合は IntPtr.Zero、解放は呼び出し側）
    /// </summary>
    public static IntPtr GetCertificateContextProperty(IntPtr certHandle, uint propId)
    {
        uint size = 0;
        // The first call passes a null buffer and only asks for the size. A failure, such as the
        // property being absent, returns IntPtr.Zero before anything is allocated.
        if (!CertGetCertificateContextProperty(certHandle, propId, IntPtr.Zero, ref size))
        {
            return IntPtr.Zero;
        }
        IntPtr data = Marshal.AllocHGlobal((int)size);
        // The second call fills the buffer. If it fails, the block is freed here, so the caller
        // owns memory only on success and must release it with Marshal.FreeHGlobal.
        if (!CertGetCertificateContextProperty(certHandle, propId, data, ref size))
        {
            Marshal.FreeHGlobal(data);
            return IntPtr.Zero;
        }
        return data;
    }
}
