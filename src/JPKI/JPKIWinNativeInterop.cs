/*
 * Loads a PKCS #11 (Cryptoki) signing module into a Windows process and exposes its function table
 * to managed code. The module path is read from a key=value .dat file; LoadLibraryW loads it, and
 * the exported C_GetFunctionList yields a native table that is marshaled into CK_FUNCTION_LIST,
 * whose delegate fields are then used to open sessions, log in, find objects, digest, sign and
 * verify. Two static handles track whether the JPKI or the GPKI module is loaded: OneOnceInit
 * keeps the requested one and frees the other, and GetFunctionList returns false until one of them
 * is set. The attribute helpers allocate CoTaskMem buffers for CK_ATTRIBUTE templates, which the
 * caller must release with FreeBuffer or FreeAttributeArray.
 */
using System;

namespace zentaLio.JPKI
{
    /// <summary>
    /// All state here is static, so every caller in the process shares the same loaded module and
    /// the same pair of handles.
    /// </summary>
    public static class JPKIWinNativeInterop
    {
        /// <summary>
        /// Each delegate mirrors one entry of the native function table. All use stdcall and return
        /// a CK_RV as a 32-bit unsigned value, which callers test with IsSucceeded or IsFailed.
        /// Handles, slot IDs and lengths are 32 bits wide, which matches the width of CK_ULONG on
        /// Windows.
        /// </summary>
        public class FunctionDelegates
        {
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_CloseAllSessions(UInt32 slotID);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_CloseSession(UInt32 hSession);

            /// <summary>
            /// pData and pDigest are raw pointers, so the caller must pin or allocate both buffers
            /// for the length of the call. The length the module produced comes back through
            /// pulDigestLen.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Digest(
                uint hSession,
                IntPtr pData,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulDataLen,
                IntPtr pDigest,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            out UInt32 pulDigestLen);

            /// <summary>
            /// Ends a multi-part digest that was started with C_DigestInit and fed with
            /// C_DigestUpdate or C_DigestKey, and writes the result to pDigest.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_DigestFinal(
                uint hSession,
                IntPtr pDigest,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            out UInt32 pulDigestLen);

            /// <summary>
            /// Passing the mechanism by ref sends the module a pointer to a CK_MECHANISM, for
            /// example one whose mechanism field is MechanismTypes.CKM_SHA256.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_DigestInit(uint hSession, ref CK_MECHANISM pMechanism);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_DigestKey(uint hSession, uint hKey);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_DigestUpdate(
                uint hSession,
                IntPtr pPart,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulPartLen);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Finalize(IntPtr pReserved);

            /// <summary>
            /// The uint array is passed as a pointer to its first element. The module writes up to
            /// ulMaxObjectCount handles into it and reports in pulObjectCount how many it wrote, so
            /// a count of 0 means the search has no more results.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_FindObjects(
                uint hSession,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
            UInt32[] phObject,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulMaxObjectCount,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            out UInt32 pulObjectCount);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_FindObjectsFinal(uint hSession);

            /// <summary>
            /// Starts a search whose template is an array of CK_ATTRIBUTE. Every pValue buffer in
            /// that array must stay allocated until the call returns. Under PKCS #11 the search is
            /// then continued with C_FindObjects and closed with C_FindObjectsFinal on the same
            /// session.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_FindObjectsInit(
                uint hSession,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
            JPKIWinNativeInterop.CK_ATTRIBUTE[] pTemplate,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulCount);

            /// <summary>
            /// In and Out make the marshaler copy the module's changes to ulValueLen back into the
            /// managed array. A common pattern is to call this once with zero-length attributes so
            /// it fills in the sizes, then call AllocAttributeArray, then call it again so it fills
            /// the buffers.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_GetAttributeValue(
                uint hSession,
                uint hObject,
                [System.Runtime.InteropServices.In]
            [System.Runtime.InteropServices.Out]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
            JPKIWinNativeInterop.CK_ATTRIBUTE[] pTemplate,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulCount);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_GetInfo(ref CK_INFO pInfo);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_GetSlotInfo(uint slotID, ref CK_SLOT_INFO pInfo);

            /// <summary>
            /// tokenPresent is marshaled as a single byte. Under PKCS #11, passing a null pSlotList
            /// returns only the slot count in pulCount, which the caller can use to size the array
            /// for a second call.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_GetSlotList(
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            bool tokenPresent,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
            UInt32[] pSlotList,
                out UInt32 pulCount);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_GetTokenInfo(uint slotID, ref CK_TOKEN_INFO pInfo);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Initialize(IntPtr pReserved);

            /// <summary>
            /// The PIN is marshaled as an ANSI C string, and its length is passed separately in
            /// ulPinLen. userType takes a value from UserTypes.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Login(
                uint hSession,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 userType,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string pPin,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            Int32 ulPinLen);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Logout(uint hSession);

            /// <summary>
            /// flags is a bitwise OR of SessionFlags values. pApplication and Notify are passed to
            /// the module unchanged, and the new session handle comes back through phSession.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_OpenSession(
                UInt32 slotID,
                UInt32 flags,
                IntPtr pApplication,
                IntPtr Notify,
                out UInt32 phSession);

            /// <summary>
            /// Signs the data with the key and mechanism that were set by C_SignInit on the same
            /// session. Both buffers are raw pointers that the caller must keep valid while the
            /// call runs.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Sign(
                uint hSession,
                IntPtr pData,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulDataLen,
                IntPtr pSignature,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            out UInt32 pulSignatureLen);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_SignInit(uint hSession, ref CK_MECHANISM pMechanism, UInt32 hKey);

            /// <summary>
            /// Checks the whole signature in a single call, after C_VerifyInit. Under PKCS #11 a
            /// signature that does not match is reported as CKR_SIGNATURE_INVALID rather than as a
            /// bool.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_Verify(
                uint hSession,
                IntPtr pData,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulDataLen,
                IntPtr pSignature,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulSignatureLen);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_VerifyFinal(
                uint hSession,
                IntPtr pSignature,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulSignatureLen);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_VerifyInit(uint hSession, ref CK_MECHANISM pMechanism, UInt32 hKey);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public delegate UInt32 C_VerifyUpdate(
                uint hSession,
                IntPtr pPart,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            UInt32 ulPartLen);
        }

        /// <summary>
        /// A type code, a pointer to the value and its length in bytes, laid out in that order.
        /// Because this is a struct, copying it copies the pointer but not the buffer, so freeing
        /// through one copy leaves pValue unchanged in every other copy.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_ATTRIBUTE
        {
            public uint type;
            public IntPtr pValue;
            public uint ulValueLen;

            /// <summary>
            /// Any earlier buffer is freed first, so calling this twice does not leak. It then
            /// allocates exactly ulValueLen bytes; for example, a length of 1024 reported by a size
            /// query gives a 1024-byte buffer. When ulValueLen is 0, pValue stays Zero.
            /// </summary>
            public void AllocBuffer()
            {
                this.FreeBuffer();
                if (this.ulValueLen > 0)
                {
                    this.pValue = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)this.ulValueLen);
                }
            }

            /// <summary>
            /// Resetting pValue to Zero after the free makes a second call do nothing, so it cannot
            /// free the same block twice.
            /// </summary>
            public void FreeBuffer()
            {
                if (this.pValue != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(this.pValue);
                    this.pValue = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// CKA_ type codes for CK_ATTRIBUTE.type. A few are written in decimal: 130 is 0x82 and 290
        /// is 0x122, which keeps them in sequence with their hex neighbours.
        /// </summary>
        public static class AttributeTypes
        {
            public const uint CKA_CLASS = 0;
            public const uint CKA_TOKEN = 1;
            public const uint CKA_PRIVATE = 2;
            public const uint CKA_LABEL = 3;
            public const uint CKA_APPLICATION = 0x10;
            public const uint CKA_VALUE = 0x11;
            public const uint CKA_OBJECT_ID = 0x12;
            public const uint CKA_CERTIFICATE_TYPE = 0x80;
            public const uint CKA_ISSUER = 0x81;
            public const uint CKA_SERIAL_NUMBER = 130;
            public const uint CKA_AC_ISSUER = 0x83;
            public const uint CKA_OWNER = 0x84;
            public const uint CKA_ATTR_TYPES = 0x85;
            public const uint CKA_TRUSTED = 0x86;
            public const uint CKA_CERTIFICATE_CATEGORY = 0x87;
            public const uint CKA_JAVA_MIDP_SECURITY_DOMAIN = 0x88;
            public const uint CKA_URL = 0x89;
            public const uint CKA_HASH_OF_SUBJECT_PUBLIC_KEY = 0x8a;
            public const uint CKA_HASH_OF_ISSUER_PUBLIC_KEY = 0x8b;
            public const uint CKA_CHECK_VALUE = 0x90;
            public const uint CKA_KEY_TYPE = 0x100;
            public const uint CKA_SUBJECT = 0x101;
            public const uint CKA_ID = 0x102;
            public const uint CKA_SENSITIVE = 0x103;
            public const uint CKA_ENCRYPT = 0x104;
            public const uint CKA_DECRYPT = 0x105;
            public const uint CKA_WRAP = 0x106;
            public const uint CKA_UNWRAP = 0x107;
            public const uint CKA_SIGN = 0x108;
            public const uint CKA_SIGN_RECOVER = 0x109;
            public const uint CKA_VERIFY = 0x10a;
            public const uint CKA_VERIFY_RECOVER = 0x10b;
            public const uint CKA_DERIVE = 0x10c;
            public const uint CKA_START_DATE = 0x110;
            public const uint CKA_END_DATE = 0x111;
            public const uint CKA_MODULUS = 0x120;
            public const uint CKA_MODULUS_BITS = 0x121;
            public const uint CKA_PUBLIC_EXPONENT = 290;
            public const uint CKA_PRIVATE_EXPONENT = 0x123;
            public const uint CKA_PRIME_1 = 0x124;
            public const uint CKA_PRIME_2 = 0x125;
            public const uint CKA_EXPONENT_1 = 0x126;
            public const uint CKA_EXPONENT_2 = 0x127;
            public const uint CKA_COEFFICIENT = 0x128;
            public const uint CKA_PRIME = 0x130;
            public const uint CKA_SUBPRIME = 0x131;
            public const uint CKA_BASE = 0x132;
        }

        /// <summary>
        /// PtrToStructure reads this struct field by field from the native table, so the field
        /// order must match the table exactly. The functions this code does not use are kept as
        /// private IntPtr slots only to hold their place. Removing or reordering any field would
        /// move every later delegate onto the wrong native function.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_FUNCTION_LIST
        {
            /// <summary>
            /// The table begins with the module's version, before the first function pointer.
            /// </summary>
            public CK_VERSION version;
            public FunctionDelegates.C_Initialize C_Initialize;
            public FunctionDelegates.C_Finalize C_Finalize;
            public FunctionDelegates.C_GetInfo C_GetInfo;
            private IntPtr C_GetFunctionList;
            public FunctionDelegates.C_GetSlotList C_GetSlotList;
            public FunctionDelegates.C_GetSlotInfo C_GetSlotInfo;
            public FunctionDelegates.C_GetTokenInfo C_GetTokenInfo;
            private IntPtr C_GetMechanismList;
            private IntPtr C_GetMechanismInfo;
            private IntPtr C_InitToken;
            private IntPtr C_InitPIN;
            private IntPtr C_SetPIN;
            public FunctionDelegates.C_OpenSession C_OpenSession;
            public FunctionDelegates.C_CloseSession C_CloseSession;
            public FunctionDelegates.C_CloseAllSessions C_CloseAllSessions;
            private IntPtr C_GetSessionInfo;
            private IntPtr C_GetOperationState;
            private IntPtr C_SetOperationState;
            public FunctionDelegates.C_Login C_Login;
            public FunctionDelegates.C_Logout C_Logout;
            private IntPtr C_CreateObject;
            private IntPtr C_CopyObject;
            private IntPtr C_DestroyObject;
            private IntPtr C_GetObjectSize;
            public FunctionDelegates.C_GetAttributeValue C_GetAttributeValue;
            private IntPtr C_SetAttributeValue;
            public FunctionDelegates.C_FindObjectsInit C_FindObjectsInit;
            public FunctionDelegates.C_FindObjects C_FindObjects;
            public FunctionDelegates.C_FindObjectsFinal C_FindObjectsFinal;
            private IntPtr C_EncryptInit;
            private IntPtr C_Encrypt;
            private IntPtr C_EncryptUpdate;
            private IntPtr C_EncryptFinal;
            private IntPtr C_DecryptInit;
            private IntPtr C_Decrypt;
            private IntPtr C_DecryptUpdate;
            private IntPtr C_DecryptFinal;
            public FunctionDelegates.C_DigestInit C_DigestInit;
            public FunctionDelegates.C_Digest C_Digest;
            public FunctionDelegates.C_DigestUpdate C_DigestUpdate;
            public FunctionDelegates.C_DigestKey C_DigestKey;
            public FunctionDelegates.C_DigestFinal C_DigestFinal;
            public FunctionDelegates.C_SignInit C_SignInit;
            public FunctionDelegates.C_Sign C_Sign;
            private IntPtr C_SignUpdate;
            private IntPtr C_SignFinal;
            private IntPtr C_SignRecoverInit;
            private IntPtr C_SignRecover;
            public FunctionDelegates.C_VerifyInit C_VerifyInit;
            public FunctionDelegates.C_Verify C_Verify;
            public FunctionDelegates.C_VerifyUpdate C_VerifyUpdate;
            public FunctionDelegates.C_VerifyFinal C_VerifyFinal;
            private IntPtr C_VerifyRecoverInit;
            private IntPtr C_VerifyRecover;
            private IntPtr C_DigestEncryptUpdate;
            private IntPtr C_DecryptDigestUpdate;
            private IntPtr C_SignEncryptUpdate;
            private IntPtr C_DecryptVerifyUpdate;
            private IntPtr C_GenerateKey;
            private IntPtr C_GenerateKeyPair;
            private IntPtr C_WrapKey;
            private IntPtr C_UnwrapKey;
            private IntPtr C_DeriveKey;
            private IntPtr C_SeedRandom;
            private IntPtr C_GenerateRandom;
            private IntPtr C_GetFunctionStatus;
            private IntPtr C_CancelFunction;
            private IntPtr C_WaitForSlotEvent;
        }

        /// <summary>
        /// The text fields are fixed 32-byte arrays copied by value. Under PKCS #11 they are padded
        /// with blanks rather than null-terminated, so they should be decoded and trimmed instead
        /// of being read as C strings.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_INFO
        {
            public CK_VERSION cryptokiVersion;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x20)]
            public byte[] manufacturerID;
            public uint flags;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x20)]
            public byte[] libraryDescription;
            public CK_VERSION libraryVersion;
        }

        /// <summary>
        /// pParameter is Zero and ulParameterLen is 0 for mechanisms that take no parameter, such
        /// as the entries in MechanismTypes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_MECHANISM
        {
            public uint mechanism;
            public IntPtr pParameter;
            public uint ulParameterLen;
        }

        /// <summary>
        /// Holds a 64-byte description and a 32-byte manufacturer ID, followed by the slot flags
        /// and the hardware and firmware versions.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_SLOT_INFO
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x40)]
            public byte[] slotDescription;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x20)]
            public byte[] manufacturerID;
            public uint flags;
            public CK_VERSION hardwareVersion;
            public CK_VERSION firmwareVersion;
        }

        /// <summary>
        /// The byte arrays are 32, 32, 16 and 16 bytes long, followed by eleven 32-bit counters and
        /// limits, two versions and a 16-byte time field. Every size must match the native layout,
        /// or every field after the mismatch is misread.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_TOKEN_INFO
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x20)]
            public byte[] label;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x20)]
            public byte[] manufacturerID;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x10)]
            public byte[] model;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x10)]
            public byte[] serialNumber;
            public uint flags;
            public uint ulMaxSessionCount;
            public uint ulSessionCount;
            public uint ulMaxRwSessionCount;
            public uint ulRwSessionCount;
            public uint ulMaxPinLen;
            public uint ulMinPinLen;
            public uint ulTotalPublicMemory;
            public uint ulFreePublicMemory;
            public uint ulTotalPrivateMemory;
            public uint ulFreePrivateMemory;
            public CK_VERSION hardwareVersion;
            public CK_VERSION firmwareVersion;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1, SizeConst = 0x10)]
            public byte[] utcTime;
        }

        /// <summary>
        /// A version number is two single bytes, for example 2 and 20 for version 2.20.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct CK_VERSION
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            public byte major;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            public byte minor;
        }

        /// <summary>
        /// Thin wrappers over kernel32. LoadLibrary returns Zero when the module cannot be loaded,
        /// and OneOnceInit reports that Zero as failure.
        /// </summary>
        private static class DllLoader
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "LoadLibraryW")]
            public static extern IntPtr LoadLibrary([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name);

            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
            public static extern void FreeLibrary(IntPtr hmod);

            /// <summary>
            /// Export names are narrow strings, so the name is marshaled as ANSI.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "GetProcAddress")]
            public static extern IntPtr GetProcAddress(
                IntPtr hmod,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
                string name);
        }

        /// <summary>
        /// The signature of the module's exported C_GetFunctionList. On success it writes the
        /// address of the module's function table into ppFunctionList.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        private delegate UInt32 InternalGetFunctionList(ref IntPtr ppFunctionList);

        /// <summary>
        /// Mechanism codes for CK_MECHANISM.mechanism: raw PKCS #1 RSA, SHA-1 and SHA-256.
        /// </summary>
        public static class MechanismTypes
        {
            public const uint CKM_RSA_PKCS = 1;
            public const uint CKM_SHA_1 = 0x220;
            public const uint CKM_SHA256 = 0x250;
        }

        /// <summary>
        /// Values for the CKA_CLASS attribute. For example, CreateAttribute4(CKA_CLASS,
        /// CKO_CERTIFICATE) builds a search template entry that matches certificates.
        /// </summary>
        public static class ObjectClasses
        {
            public const uint CKO_DATA = 0;
            public const uint CKO_CERTIFICATE = 1;
            public const uint CKO_PUBLIC_KEY = 2;
            public const uint CKO_PRIVATE_KEY = 3;
            public const uint CKO_SECRET_KEY = 4;
            public const uint CKO_HW_FEATURE = 5;
            public const uint CKO_DOMAIN_PARAMETERS = 6;
            public const uint CKO_MECHANISM = 7;
        }

        /// <summary>
        /// CK_RV codes returned by every delegate. Several are written in decimal, for example 50
        /// is 0x32 and 400 is 0x190.
        /// </summary>
        public static class ResultValues
        {
            public const uint CKR_OK = 0;
            public const uint CKR_CANCEL = 1;
            public const uint CKR_HOST_MEMORY = 2;
            public const uint CKR_SLOT_ID_INVALID = 3;
            public const uint CKR_GENERAL_ERROR = 5;
            public const uint CKR_FUNCTION_FAILED = 6;
            public const uint CKR_ARGUMENTS_BAD = 7;
            public const uint CKR_NO_EVENT = 8;
            public const uint CKR_NEED_TO_CREATE_THREADS = 9;
            public const uint CKR_CANT_LOCK = 10;
            public const uint CKR_ATTRIBUTE_READ_ONLY = 0x10;
            public const uint CKR_ATTRIBUTE_SENSITIVE = 0x11;
            public const uint CKR_ATTRIBUTE_TYPE_INVALID = 0x12;
            public const uint CKR_ATTRIBUTE_VALUE_INVALID = 0x13;
            public const uint CKR_DATA_INVALID = 0x20;
            public const uint CKR_DATA_LEN_RANGE = 0x20;
            public const uint CKR_DEVICE_ERROR = 0x30;
            public const uint CKR_DEVICE_MEMORY = 0x31;
            public const uint CKR_DEVICE_REMOVED = 50;
            public const uint CKR_ENCRYPTED_DATA_INVALID = 0x40;
            public const uint CKR_ENCRYPTED_DATA_LEN_RANGE = 0x41;
            public const uint CKR_FUNCTION_CANCELED = 80;
            public const uint CKR_FUNCTION_NOT_PARALLEL = 0x51;
            public const uint CKR_FUNCTION_NOT_SUPPORTED = 0x54;
            public const uint CKR_KEY_HANDLE_INVALID = 0x60;
            public const uint CKR_KEY_SIZE_RANGE = 0x62;
            public const uint CKR_KEY_TYPE_INCONSISTENT = 0x63;
            public const uint CKR_KEY_NOT_NEEDED = 100;
            public const uint CKR_KEY_CHANGED = 0x65;
            public const uint CKR_KEY_NEEDED = 0x66;
            public const uint CKR_KEY_INDIGESTIBLE = 0x67;
            public const uint CKR_KEY_FUNCTION_NOT_PERMITTED = 0x68;
            public const uint CKR_KEY_NOT_WRAPPABLE = 0x69;
            public const uint CKR_KEY_UNEXTRACTABLE = 0x6a;
            public const uint CKR_MECHANISM_INVALID = 0x70;
            public const uint CKR_MECHANISM_PARAM_INVALID = 0x71;
            public const uint CKR_OBJECT_HANDLE_INVALID = 130;
            public const uint CKR_OPERATION_ACTIVE = 0x90;
            public const uint CKR_OPERATION_NOT_INITIALIZED = 0x91;
            public const uint CKR_PIN_INCORRECT = 160;
            public const uint CKR_PIN_INVALID = 0xa1;
            public const uint CKR_PIN_LEN_RANGE = 0xa2;
            public const uint CKR_PIN_EXPIRED = 0xa3;
            public const uint CKR_PIN_LOCKED = 0xa4;
            public const uint CKR_SESSION_CLOSED = 0xb0;
            public const uint CKR_SESSION_COUNT = 0xb1;
            public const uint CKR_SESSION_HANDLE_INVALID = 0xb3;
            public const uint CKR_SESSION_PARALLEL_NOT_SUPPORTED = 180;
            public const uint CKR_SESSION_READ_ONLY = 0xb5;
            public const uint CKR_SESSION_EXISTS = 0xb6;
            public const uint CKR_SESSION_READ_ONLY_EXISTS = 0xb7;
            public const uint CKR_SESSION_READ_WRITE_SO_EXISTS = 0xb8;
            public const uint CKR_SIGNATURE_INVALID = 0xc0;
            public const uint CKR_SIGNATURE_LEN_RANGE = 0xc1;
            public const uint CKR_TEMPLATE_INCOMPLETE = 0xd0;
            public const uint CKR_TEMPLATE_INCONSISTENT = 0xd1;
            public const uint CKR_TOKEN_NOT_PRESENT = 0xe0;
            public const uint CKR_TOKEN_NOT_RECOGNIZED = 0xe1;
            public const uint CKR_TOKEN_WRITE_PROTECTED = 0xe2;
            public const uint CKR_UNWRAPPING_KEY_HANDLE_INVALID = 240;
            public const uint CKR_UNWRAPPING_KEY_SIZE_RANGE = 0xf1;
            public const uint CKR_UNWRAPPING_KEY_TYPE_INCONSISTENT = 0xf2;
            public const uint CKR_USER_ALREADY_LOGGED_IN = 0x100;
            public const uint CKR_USER_NOT_LOGGED_IN = 0x101;
            public const uint CKR_USER_PIN_NOT_INITIALIZED = 0x102;
            public const uint CKR_USER_TYPE_INVALID = 0x103;
            public const uint CKR_USER_ANOTHER_ALREADY_LOGGED_IN = 0x104;
            public const uint CKR_USER_TOO_MANY_TYPES = 0x105;
            public const uint CKR_WRAPPED_KEY_INVALID = 0x110;
            public const uint CKR_WRAPPED_KEY_LEN_RANGE = 0x112;
            public const uint CKR_WRAPPING_KEY_HANDLE_INVALID = 0x113;
            public const uint CKR_WRAPPING_KEY_SIZE_RANGE = 0x114;
            public const uint CKR_WRAPPING_KEY_TYPE_INCONSISTENT = 0x115;
            public const uint CKR_RANDOM_SEED_NOT_SUPPORTED = 0x120;
            public const uint CKR_RANDOM_NO_RNG = 0x121;
            public const uint CKR_DOMAIN_PARAMS_INVALID = 0x130;
            public const uint CKR_BUFFER_TOO_SMALL = 0x150;
            public const uint CKR_SAVED_STATE_INVALID = 0x160;
            public const uint CKR_INFORMATION_SENSITIVE = 0x170;
            public const uint CKR_STATE_UNSAVEABLE = 0x180;
            public const uint CKR_CRYPTOKI_NOT_INITIALIZED = 400;
            public const uint CKR_CRYPTOKI_ALREADY_INITIALIZED = 0x191;
            public const uint CKR_MUTEX_BAD = 0x1a0;
            public const uint CKR_MUTEX_NOT_LOCKED = 0x1a1;
            public const uint CKR_NEW_PIN_MODE = 0x1b0;
            public const uint CKR_NEXT_OTP = 0x1b1;
            public const uint CKR_FUNCTION_REJECTED = 0x200;
        }

        /// <summary>
        /// Combine the flags with bitwise OR, for example 2 | 4 = 6 for a read-write session. Under
        /// PKCS #11, C_OpenSession requires CKF_SERIAL_SESSION to be set.
        /// </summary>
        public static class SessionFlags
        {
            public const uint CKF_RW_SESSION = 2;
            public const uint CKF_SERIAL_SESSION = 4;
        }

        /// <summary>
        /// Chooses which .dat file, key and static handle OneOnceInit uses.
        /// </summary>
        public enum SignTypes
        {
            JPKI = 0,
            GPKI = 1
        }

        /// <summary>
        /// Values for the userType argument of C_Login.
        /// </summary>
        public static class UserTypes
        {
            public const uint CKU_SO = 0;
            public const uint CKU_USER = 1;
            public const uint CKU_CONTEXT_SPECIFIC = 2;
        }

        /// <summary>
        /// One-byte boolean values, suited to CreateAttribute1 for attributes such as CKA_TOKEN or
        /// CKA_PRIVATE.
        /// </summary>
        public const byte CK_TRUE = 1;
        public const byte CK_FALSE = 0;

        public static bool IsSucceeded(uint r)
        {
            return r == ResultValues.CKR_OK ? true : false;
        }

        /// <summary>
        /// Any nonzero CK_RV counts as failure, including informational codes such as
        /// CKR_BUFFER_TOO_SMALL.
        /// </summary>
        public static bool IsFailed(uint r)
        {
            return r != ResultValues.CKR_OK ? true : false;
        }

        /// <summary>
        /// The JPKI handle is preferred and the GPKI handle is the fallback, though after
        /// OneOnceInit at most one of them is nonzero. The result is (success, CK_RV). When no
        /// module is loaded or the export is missing, rv stays 0, so (false, 0) means the lookup
        /// failed before any native call was made. funcList is changed only on success.
        /// </summary>
        public static System.Tuple<bool, uint> GetFunctionList(ref CK_FUNCTION_LIST funcList)
        {
            bool ret = false;
            uint rv = 0;

            IntPtr lib = kJPKIPKCS11SignHandle;
            if (lib == IntPtr.Zero)
            {
                lib = kGPKIPKCS11SignHandle;
            }

            if (lib != IntPtr.Zero)
            {
                // The entry point is looked up by its exported name in whichever module was chosen
                // above.
                IntPtr pGFL = JPKIWinNativeInterop.DllLoader.GetProcAddress(lib, "C_GetFunctionList");
                if (pGFL != IntPtr.Zero)
                {
                    InternalGetFunctionList gfl = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<InternalGetFunctionList>(pGFL);
                    IntPtr functionListPtr = IntPtr.Zero;
                    rv = gfl(ref functionListPtr);
                    // Both the return code and the pointer are checked, so a module that returns
                    // CKR_OK but no table is still treated as a failure.
                    if (rv == ResultValues.CKR_OK && functionListPtr != IntPtr.Zero)
                    {
                        // The native table is copied into the managed struct, and each function
                        // pointer becomes a delegate. Those delegates call into the loaded module,
                        // so they stop being usable once OneOnceInit frees that module.
                        funcList = System.Runtime.InteropServices.Marshal.PtrToStructure<CK_FUNCTION_LIST>(functionListPtr);
                        ret = true;
                    }
                }
            }
            return new Tuple<bool, uint>(ret, rv);
        }

        /// <summary>属性値がない属性生成ユーティリティ</summary>
        public static CK_ATTRIBUTE CreateAttributeNone(uint type)
        {
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 0,
            };
            return attr;
        }

        /// <summary>値が8バイトの属性生成ユーティリティ</summary>
        public static CK_ATTRIBUTE CreateAttribute8(uint type, ulong value)
        {
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 8,
            };
            // pValue is Zero until this call, and the write below needs a buffer of ulValueLen
            // bytes to exist first.
            attr.AllocBuffer();
            System.Runtime.InteropServices.Marshal.WriteInt64(attr.pValue, (long)value);
            return attr;
        }

        /// <summary>値が4バイトの属性生成ユーティリティ</summary>
        public static CK_ATTRIBUTE CreateAttribute4(uint type, uint value)
        {
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 4,
            };
            attr.AllocBuffer();
            System.Runtime.InteropServices.Marshal.WriteInt32(attr.pValue, (int)value);
            return attr;
        }

        /// <summary>値が1バイトの属性生成ユーティリティ</summary>
        public static CK_ATTRIBUTE CreateAttribute1(uint type, byte value)
        {
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 1,
            };
            attr.AllocBuffer();
            System.Runtime.InteropServices.Marshal.WriteByte(attr.pValue, value);
            return attr;
        }

        /// <summary>ポインタの属性生成ユーティリティ</summary>
        public static CK_ATTRIBUTE CreateAttributePtr(uint type, IntPtr ptr)
        {
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = (uint)IntPtr.Size,
            };
            attr.AllocBuffer();
            System.Runtime.InteropServices.Marshal.WriteIntPtr(attr.pValue, ptr);
            return attr;
        }

        /// <summary>
        /// Each element gets a buffer of its current ulValueLen, and elements with length 0 keep a
        /// Zero pointer. Writing through list[i] changes the array element in place; a foreach loop
        /// would change only a copy of each struct.
        /// </summary>
        public static void AllocAttributeArray(CK_ATTRIBUTE[] list)
        {
            for (int i = 0; i < list.Length; ++i)
            {
                list[i].AllocBuffer();
            }
        }

        /// <summary>
        /// Releases every element's buffer and resets each pointer to Zero in place, so calling it
        /// a second time is harmless.
        /// </summary>
        public static void FreeAttributeArray(CK_ATTRIBUTE[] list)
        {
            for (int i = 0; i < list.Length; ++i)
            {
                list[i].FreeBuffer();
            }
        }

        /// <summary>
        /// Only OneOnceInit sets these handles, and each call clears the handle of the other type,
        /// so at most one of them is nonzero at any time.
        /// </summary>
        private static IntPtr kJPKIPKCS11SignHandle = IntPtr.Zero;
        private static IntPtr kGPKIPKCS11SignHandle = IntPtr.Zero;

        /// <summary>
        /// These paths have no drive root. ConvertRootToSystemDrive later prefixes them with the
        /// system drive, giving for example C:\Program Files (x86)\Common Files\...
        /// </summary>
        private const string PATH_FILE_JPKI_FULL = @"Program Files (x86)\Common Files\e-gov_app\load_path\default.dat";
        private const string PATH_FILE_GPKI_FULL = @"Program Files\Common Files\e-gov_app\load_path\default.dat";
        /// <summary>
        /// A path relative to the CommonProgramFiles folders, used by GetLibraryPathEx when the
        /// full path yields nothing.
        /// </summary>
        private const string PATH_FILE_GENERAL = @"e-gov_app\load_path\default.dat";
        /// <summary>
        /// The .dat file is searched for a line that begins with one of these keys followed by "=".
        /// </summary>
        public const string KEY_SIGN_JPKI = "pathSign64";
        public const string KEY_SIGN_GPKI = "path";

        /// <summary>
        /// Picks the .dat file and key for the requested type, resolves the module path through the
        /// fallback chain in GetLibraryPathEx, and then loads it.
        /// </summary>
        public static bool OneOnceInit(SignTypes type = SignTypes.JPKI)
        {
            string keyPath = PATH_FILE_JPKI_FULL;
            string keyName = KEY_SIGN_JPKI;

            if (type == SignTypes.GPKI)
            {
                // GPKIなら変更しておく
                keyPath = PATH_FILE_GPKI_FULL;
                keyName = KEY_SIGN_GPKI;
            }
            // Example: with the system directory C:\Windows\system32 and type JPKI, this reads
            // C:\Program Files (x86)\Common Files\e-gov_app\load_path\default.dat and looks for
            // the key pathSign64.
            return OneOnceInit(GetLibraryPathEx(ConvertRootToSystemDrive(keyPath), keyName), type);
        }

        /// <summary>
        /// A module is loaded only when the handle for the requested type is still Zero, so a
        /// module that is already loaded is kept even if libPath names a different file. The other
        /// type's module is freed. The result is true when the requested type's handle is nonzero,
        /// and a SignTypes value outside the two cases leaves both handles unchanged and returns
        /// false.
        /// </summary>
        public static bool OneOnceInit(string libPath, SignTypes type)
        {
            IntPtr ptr = IntPtr.Zero;
            if (type == SignTypes.JPKI)
            {
                if (kJPKIPKCS11SignHandle == IntPtr.Zero)
                {
                    kJPKIPKCS11SignHandle = JPKIWinNativeInterop.DllLoader.LoadLibrary(libPath);
                }

                // Freeing this module makes any CK_FUNCTION_LIST obtained from it unusable, so
                // such tables must be fetched again through GetFunctionList.
                if (kGPKIPKCS11SignHandle != IntPtr.Zero)
                {
                    JPKIWinNativeInterop.DllLoader.FreeLibrary(kGPKIPKCS11SignHandle);
                }
                // The handle is cleared even when nothing was freed, so GetFunctionList cannot
                // fall back to it.
                kGPKIPKCS11SignHandle = IntPtr.Zero;
                ptr = kJPKIPKCS11SignHandle;

            }
            else if (type == SignTypes.GPKI)
            {
                if (kGPKIPKCS11SignHandle == IntPtr.Zero)
                {
                    kGPKIPKCS11SignHandle = JPKIWinNativeInterop.DllLoader.LoadLibrary(libPath);
                }

                if (kJPKIPKCS11SignHandle != IntPtr.Zero)
                {
                    JPKIWinNativeInterop.DllLoader.FreeLibrary(kJPKIPKCS11SignHandle);
                }

                kJPKIPKCS11SignHandle = IntPtr.Zero;
                ptr = kGPKIPKCS11SignHandle;
            }
            return ptr != IntPtr.Zero ? true : false;
        }

        /// <summary>
        /// Returns the rest of the first line that starts with key followed by "=", or an empty
        /// string if the file or the line is missing. Because the "=" is part of the match, the key
        /// "path" does not match a line such as "pathSign64=...". The match is case-sensitive.
        /// </summary>
        public static string GetLibraryPath(string datFile, string key)
        {
            if (System.IO.File.Exists(datFile) == true)
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(new System.IO.FileStream(datFile, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                {
                    string keyString = key + "=";
                    string tmp;
                    while ((tmp = sr.ReadLine()) != null)
                    {
                        if (tmp.StartsWith(keyString))
                        {
                            // For the line "path=D:\lib\sign.dll" with key "path", this returns
                            // D:\lib\sign.dll.
                            return tmp.Replace(keyString, "");
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Tries the given .dat file first, then the same relative file under CommonProgramFiles,
        /// and then under CommonProgramFilesX86. It stops at the first one that gives a non-empty
        /// result and returns an empty string if all three fail.
        /// </summary>
        public static string GetLibraryPathEx(string path, string key)
        {
            string libPath = GetLibraryPath(path, key);

            if (string.IsNullOrEmpty(libPath) == false)
            {
                return libPath;
            }
            else
            {
                libPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles), PATH_FILE_GENERAL);
                libPath = GetLibraryPath(libPath, key);
                if (string.IsNullOrEmpty(libPath))
                {
                    libPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFilesX86), PATH_FILE_GENERAL);
                    libPath = GetLibraryPath(libPath, key);
                }
                return libPath;
            }
        }

        /// <summary>
        /// GetPathRoot of the system directory gives, for example, "C:\", which is then joined to
        /// path. If path is already rooted, Path.Combine returns it unchanged.
        /// </summary>
        public static string ConvertRootToSystemDrive(string path)
        {
            return System.IO.Path.Combine(System.IO.Path.GetPathRoot(System.Environment.SystemDirectory), path);
        }

        /// <summary>
        /// Resolves the GPKI module path through the same fallback chain that OneOnceInit uses,
        /// without loading the module.
        /// </summary>
        public static string GetGpkiLibraryPath()
        {
            return GetLibraryPathEx(ConvertRootToSystemDrive(PATH_FILE_GPKI_FULL), KEY_SIGN_GPKI);
        }
    }
}
