using System;
using System.Runtime.InteropServices;

namespace zentaLio.application.windsys
{
    /// <summary>
    /// crypt32(Windows)の証明書コンテキスト操作
    /// </summary>
    public static class Crypt
    {
        /// <summary>
        /// 鍵プロバイダ情報(CERT_KEY_PROV_INFO_PROP_IDの値)
        /// </summary>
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
        /// 証明書コンテキストのプロパティ値を取得する
        /// </summary>
        /// <param name="certHandle">証明書コンテキスト</param>
        /// <param name="propId">プロパティID</param>
        /// <returns>値のメモリ(呼出し元がMarshal.FreeHGlobalで解放する)、無い場合はIntPtr.Zero</returns>
        public static IntPtr GetCertificateContextProperty(IntPtr certHandle, uint propId)
        {
            uint size = 0;
            if (!CertGetCertificateContextProperty(certHandle, propId, IntPtr.Zero, ref size) || size == 0)
            {
                return IntPtr.Zero;
            }
            IntPtr ptr = Marshal.AllocHGlobal((int)size);
            if (!CertGetCertificateContextProperty(certHandle, propId, ptr, ref size))
            {
                Marshal.FreeHGlobal(ptr);
                return IntPtr.Zero;
            }
            return ptr;
        }
    }
}
