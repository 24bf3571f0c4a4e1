/*
 * Gathers cryptographic entry points as static methods shaped after PKCS#11 and Windows CryptoAPI
 * calls. Every member except Release throws NotImplementedException naming the method, and Release
 * returns 0. A caller therefore gets an exception on its first cryptographic call, before any
 * handle, session, count or output array is produced, so nothing obtained here ever needs closing
 * or freeing.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using log4net;
using zentaLio.JPKI;
using zentaLio.application.windsys;
using static zentaLio.JPKI.JPKIWinNativeInterop;

namespace zentaLio.PlatformAbstractionLayer
{
    public class Adapter
    {
        // PKCS#11関連
        public static bool CryptAcquireContext(
            out IntPtr hProv,
            string pszContainer,
            string pszProvider,
            uint dwProvType,
            uint dwFlags)
        {
            throw new NotImplementedException("CryptAcquireContext is not Implemented");
        }

        /// <summary>
        /// Acquire and release both throw, so no provider handle ever exists to be released.
        /// </summary>
        public static bool CryptReleaseContext(
            IntPtr hProv,
            int dwFlags)
        {
            throw new NotImplementedException("CryptReleaseContext is not Implemented");
        }

        /// <summary>
        /// LoadLibrary, GetProcAddress and FreeLibrary follow the Windows module-loading shape;
        /// with each throwing, no module handle or function pointer is ever returned.
        /// </summary>
        public static IntPtr LoadLibrary(string pszLibraryPath)
        {
            throw new NotImplementedException("LoadLibrary is not Implemented");
        }

        public static bool FreeLibrary(IntPtr hHandle)
        {
            throw new NotImplementedException("FreeLibrary is not Implemented");
        }

        public static IntPtr GetProcAddress(IntPtr hModule, string lpPrpcName)
        {
            throw new NotImplementedException("GetProcAddress is not Implemented");
        }

        /// <summary>
        /// Unlike the other C_ style calls it returns a success flag and a code as a pair; funcList
        /// is left as the caller passed it.
        /// </summary>
        public static Tuple<bool, uint> GetFunctionList(ref CK_FUNCTION_LIST funcList)
        {
            throw new NotImplementedException("GetFunctionList is not Implemented");
        }

        /// <summary>
        /// Each C_ method keeps the PKCS#11 parameter order and a uint return code, and throws
        /// before reading any argument.
        /// </summary>
        public static uint C_Initialize(IntPtr pReserved)
        {
            throw new NotImplementedException("C_Initialize is not Implemented");
        }

        public static uint C_Finalize(IntPtr pReserved)
        {
            throw new NotImplementedException("C_Finalize is not Implemented");
        }

        /// <summary>
        /// pulCount is an out parameter the throw leaves unassigned, so callers never receive a
        /// slot count.
        /// </summary>
        public static uint C_GetSlotList(bool tokenPresent, uint[] pSlotList, out uint pulCount)
        {
            throw new NotImplementedException("C_GetSlotList is not Implemented");
        }

        public static uint C_GetTokenInfo(uint slotID, ref CK_TOKEN_INFO pInfo)
        {
            throw new NotImplementedException("C_GetTokenInfo is not Implemented");
        }

        public static uint C_OpenSession(uint slotID, uint flags, IntPtr pApplication, IntPtr Notify,
                                         out uint phSession)
        {
            throw new NotImplementedException("C_OpenSession is not Implemented");
        }

        public static uint C_CloseSession(uint hSession)
        {
            throw new NotImplementedException("C_CloseSession is not Implemented");
        }

        /// <summary>
        /// The PIN comes as a string with its length passed separately; neither is inspected before
        /// the throw.
        /// </summary>
        public static uint C_Login(uint hSession, uint userType, string pPin, int ulPinLen)
        {
            throw new NotImplementedException("C_Login is not Implemented");
        }

        public static uint C_Logout(uint hSession)
        {
            throw new NotImplementedException("C_Logout is not Implemented");
        }

        public static uint C_GetAttributeValue(uint hSession, uint hObject, CK_ATTRIBUTE[] pTemplate, uint ulCount)
        {
            throw new NotImplementedException("C_GetAttributeValue is not Implemented");
        }

        public static uint C_FindObjectsInit(uint hSession, CK_ATTRIBUTE[] pTemplate, uint ulCount)
        {
            throw new NotImplementedException("C_FindObjectsInit is not Implemented");
        }

        /// <summary>
        /// phObject is a caller-sized buffer bounded by ulMaxObjectCount; nothing is written to it.
        /// </summary>
        public static uint C_FindObjects(uint hSession, uint[] phObject, uint ulMaxObjectCount, out uint pulObjectCount)
        {
            throw new NotImplementedException("C_FindObjects is not Implemented");
        }

        public static uint C_FindObjectsFinal(uint hSession)
        {
            throw new NotImplementedException("C_FindObjectsFinal is not Implemented");
        }

        public static uint C_DigestInit(uint hSession, ref CK_MECHANISM pMechanism)
        {
            throw new NotImplementedException("C_DigestInit is not Implemented");
        }

        public static uint C_DigestUpdate(uint hSession, IntPtr pPart, uint ulPartLen)
        {
            throw new NotImplementedException("C_DigestUpdate is not Implemented");
        }

        public static uint C_DigestFinal(uint hSession, IntPtr pDigest, out uint pulDigestLen)
        {
            throw new NotImplementedException("C_DigestFinal is not Implemented");
        }

        public static uint C_SignInit(uint hSession, ref CK_MECHANISM pMechanism, uint hKey)
        {
            throw new NotImplementedException("C_SignInit is not Implemented");
        }

        /// <summary>
        /// Data and signature are raw pointers with explicit lengths; the caller's memory is not
        /// touched before the throw.
        /// </summary>
        public static uint C_Sign(uint hSession, IntPtr pData, uint ulDataLen, IntPtr pSignature, out uint pulSignatureLen)
        {
            throw new NotImplementedException("C_Sign is not Implemented");
        }

        /// <summary>
        /// Takes the certificates, dialog texts, selection mode and parent window handle but uses
        /// none of them before throwing, so no selection is shown.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(
            X509Certificate2Collection certificates,
            string title,
            string message,
            X509SelectionFlag selectionFlag,
            IntPtr hwndParent)
        {
            throw new NotImplementedException("SelectFromCollection is not Implemented");
        }

        /// <summary>
        /// The out array result is never produced because the method throws first.
        /// </summary>
        public static uint SignHash(string certificateName,
            byte[] hash,
            string algorithmName,
            string padding,
            out byte[] result)
        {
            throw new NotImplementedException("SignHash is not Implemented");
        }

        /// <summary>
        /// The only member that returns normally: it does nothing and returns 0, so cleanup paths
        /// can call it without catching.
        /// </summary>
        public static int Release()
        {
            return 0;
        }
    }
}
