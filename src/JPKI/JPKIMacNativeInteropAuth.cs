/*
 * Loads a PKCS#11 library at run time and exposes its function table to managed code. OneOnceInit
 * opens the library with dlopen and keeps the handle in a static field that every later call
 * shares. The library path comes from a key=value line in the file named by PATH, unless a path is
 * passed in. GetFunctionList, which must run after OneOnceInit succeeds, looks up
 * C_GetFunctionList in that handle and copies the native table into CK_FUNCTION_LIST, whose
 * delegate fields then become callable. The CK_ structs, attribute helpers and constant classes
 * supply the layouts, buffers and numeric codes those calls take and return.
 */
using ObjCRuntime;
using System;
using System.IO;
using System.Runtime.InteropServices;
using static ObjCRuntime.Dlfcn;

namespace zentaLio.JPKI;

internal static class JPKIMacNativeInteropAuth
{
    /// <summary>
    /// One-byte boolean values, sized to fit a one-byte attribute such as one built by
    /// CreateAttribute1.
    /// </summary>
    public const byte CK_TRUE = 0x01;
    public const byte CK_FALSE = 0x00;

    /// <summary>
    /// Configuration file scanned by GetLibraryPath; if it is absent, GetLibraryPath returns an
    /// empty string.
    /// </summary>
    public const string PATH = "/private/etc/e-gov_app/load_path/default.dat";
    /// <summary>
    /// Key name for the library path line. GetLibraryPath matches the literal "pathAuth=" rather
    /// than this constant, so changing KEY_AUTH alone does not change the lookup.
    /// </summary>
    public const string KEY_AUTH = "pathAuth";


    #region Structs

    /// <summary>
    /// Pack = 1 keeps this two-byte pair at exactly two bytes, so it sits directly before the next
    /// field in the structs that embed it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CK_VERSION
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte major;
        [MarshalAs(UnmanagedType.U1)]
        public byte minor;
    }

    /// <summary>
    /// Pack = 8 with ulong fields gives this layout: cryptokiVersion at 0, manufacturerID at 2 to
    /// 33, padding to 40, flags at 40 to 47, libraryDescription at 48 to 79, libraryVersion at 80,
    /// for 88 bytes in total. Any change in field order or width shifts every later offset that the
    /// native side writes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CK_INFO
    {
        public CK_VERSION cryptokiVersion;
        /// <summary>
        /// Fixed-width byte arrays are marshalled inline as exactly SizeConst bytes; no text
        /// decoding happens here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] manufacturerID;
        public ulong flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] libraryDescription;
        public CK_VERSION libraryVersion;
    }

    /// <summary>
    /// Passed by ref to C_DigestInit, C_SignInit and C_VerifyInit. The mechanism field takes a
    /// MechanismTypes value. A mechanism without parameters can leave pParameter zero and
    /// ulParameterLen 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CK_MECHANISM
    {
        public ulong mechanism;
        public IntPtr pParameter;
        public ulong ulParameterLen;
    }

    /// <summary>
    /// Filled by C_GetSlotInfo through a ref argument. The descriptive fields stay raw bytes of
    /// fixed width.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CK_SLOT_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] slotDescription;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] manufacturerID;
        public ulong flags;
        public CK_VERSION hardwareVersion;
        public CK_VERSION firmwareVersion;
    }

    /// <summary>
    /// Filled by C_GetTokenInfo. The ulong counters and limits hold whatever the library writes.
    /// The label, model and serial fields are fixed-width byte arrays, not strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CK_TOKEN_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] label;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] manufacturerID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] model;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] serialNumber;
        public ulong flags;
        public ulong ulMaxSessionCount;
        public ulong ulSessionCount;
        public ulong ulMaxRwSessionCount;
        public ulong ulRwSessionCount;
        public ulong ulMaxPinLen;
        public ulong ulMinPinLen;
        public ulong ulTotalPublicMemory;
        public ulong ulFreePublicMemory;
        public ulong ulTotalPrivateMemory;
        public ulong ulFreePrivateMemory;
        public CK_VERSION hardwareVersion;
        public CK_VERSION firmwareVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] utcTime;
    }

    /// <summary>
    /// One entry of an attribute template. The buffer at pValue comes from CoTaskMem through
    /// AllocBuffer, and the caller must release it with FreeBuffer. Because this is a struct,
    /// copies share the same pointer, so the buffer should be freed through only one of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CK_ATTRIBUTE
    {
        public ulong type;
        public IntPtr pValue;
        public ulong ulValueLen;

        /// <summary>
        /// Frees any buffer it already holds, then allocates ulValueLen bytes. A length of 0 leaves
        /// pValue zero. This sizing lets a template whose lengths a first C_GetAttributeValue call
        /// filled in, with pValue zero, get buffers of exactly the right size for a second call.
        /// </summary>
        public void AllocBuffer()
        {
            FreeBuffer();
            if (ulValueLen > 0)
            {
                // The ulong length is narrowed to int for AllocCoTaskMem.
                pValue = Marshal.AllocCoTaskMem((int)ulValueLen);
            }
        }

        /// <summary>
        /// Sets the length before allocating, because AllocBuffer sizes the buffer from ulValueLen.
        /// For example, size 20 gives a 20-byte buffer.
        /// </summary>
        public void AllocBufferWithLength(int size)
        {
            ulValueLen = (uint)size;
            AllocBuffer();
        }

        /// <summary>
        /// Resets pValue to zero after freeing, so a second call, or a later AllocBuffer, does not
        /// free the same memory twice.
        /// </summary>
        public void FreeBuffer()
        {
            if (pValue != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pValue);
                pValue = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// The field order must match the native function table slot for slot, since PtrToStructure
    /// reads it by position. The private IntPtr fields are entries that are not called; they stay
    /// in place only to keep later offsets right. Removing or reordering any field makes every
    /// later delegate point at the wrong function.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CK_FUNCTION_LIST
    {
        public CK_VERSION version;
        public FunctionDelegates.C_Initialize C_Initialize;
        public FunctionDelegates.C_Finalize C_Finalize;
        public FunctionDelegates.C_GetInfo C_GetInfo;
        IntPtr C_GetFunctionList;
        public FunctionDelegates.C_GetSlotList C_GetSlotList;
        public FunctionDelegates.C_GetSlotInfo C_GetSlotInfo;
        public FunctionDelegates.C_GetTokenInfo C_GetTokenInfo;
        IntPtr C_GetMechanismList;
        IntPtr C_GetMechanismInfo;
        IntPtr C_InitToken;
        IntPtr C_InitPIN;
        IntPtr C_SetPIN;
        public FunctionDelegates.C_OpenSession C_OpenSession;
        public FunctionDelegates.C_CloseSession C_CloseSession;
        public FunctionDelegates.C_CloseAllSessions C_CloseAllSessions;
        IntPtr C_GetSessionInfo;
        IntPtr C_GetOperationState;
        IntPtr C_SetOperationState;
        public FunctionDelegates.C_Login C_Login;
        public FunctionDelegates.C_Logout C_Logout;
        IntPtr C_CreateObject;
        IntPtr C_CopyObject;
        IntPtr C_DestroyObject;
        IntPtr C_GetObjectSize;
        public FunctionDelegates.C_GetAttributeValue C_GetAttributeValue;
        IntPtr C_SetAttributeValue;
        public FunctionDelegates.C_FindObjectsInit C_FindObjectsInit;
        public FunctionDelegates.C_FindObjects C_FindObjects;
        public FunctionDelegates.C_FindObjectsFinal C_FindObjectsFinal;
        IntPtr C_EncryptInit;
        IntPtr C_Encrypt;
        IntPtr C_EncryptUpdate;
        IntPtr C_EncryptFinal;
        IntPtr C_DecryptInit;
        IntPtr C_Decrypt;
        IntPtr C_DecryptUpdate;
        IntPtr C_DecryptFinal;
        public FunctionDelegates.C_DigestInit C_DigestInit;
        public FunctionDelegates.C_Digest C_Digest;
        public FunctionDelegates.C_DigestUpdate C_DigestUpdate;
        public FunctionDelegates.C_DigestKey C_DigestKey;
        public FunctionDelegates.C_DigestFinal C_DigestFinal;
        public FunctionDelegates.C_SignInit C_SignInit;
        public FunctionDelegates.C_Sign C_Sign;
        IntPtr C_SignUpdate;
        IntPtr C_SignFinal;
        IntPtr C_SignRecoverInit;
        IntPtr C_SignRecover;
        public FunctionDelegates.C_VerifyInit C_VerifyInit;
        public FunctionDelegates.C_Verify C_Verify;
        public FunctionDelegates.C_VerifyUpdate C_VerifyUpdate;
        public FunctionDelegates.C_VerifyFinal C_VerifyFinal;
        IntPtr C_VerifyRecoverInit;
        IntPtr C_VerifyRecover;
        IntPtr C_DigestEncryptUpdate;
        IntPtr C_DecryptDigestUpdate;
        IntPtr C_SignEncryptUpdate;
        IntPtr C_DecryptVerifyUpdate;
        IntPtr C_GenerateKey;
        IntPtr C_GenerateKeyPair;
        IntPtr C_WrapKey;
        IntPtr C_UnwrapKey;
        IntPtr C_DeriveKey;
        IntPtr C_SeedRandom;
        IntPtr C_GenerateRandom;
        IntPtr C_GetFunctionStatus;
        IntPtr C_CancelFunction;
        IntPtr C_WaitForSlotEvent;
    }

    #endregion


    #region Static members

    /// <summary>
    /// Zero is CKR_OK, so zero counts as success and any other code as failure.
    /// </summary>
    public static bool IsSucceeded(UInt32 r)
    {
        return r == 0 ? true : false;
    }

    public static bool IsFailed(UInt32 r)
    {
        return r != 0 ? true : false;
    }

    /// <summary>
    /// Library handle shared by OneOnceInit and GetFunctionList. It stays zero until dlopen
    /// succeeds.
    /// </summary>
    static IntPtr kJPKIPKCS11SignHandle = IntPtr.Zero;

    /// <summary>
    /// Returns (found, code). Item1 is true only when the library is loaded, the symbol exists, the
    /// call returns 0 and the table pointer is non-null. A result of (false, 0) means the handle
    /// was zero or the symbol was missing, because ret is left at its initial 0 in those cases.
    /// </summary>
    public static Tuple<bool, UInt32> GetFunctionList(ref CK_FUNCTION_LIST funcList)
    {
        bool isMatch = false;
        UInt32 ret = 0;
        if (kJPKIPKCS11SignHandle != IntPtr.Zero)
        {
            IntPtr funcAddr = dlsym(kJPKIPKCS11SignHandle, "C_GetFunctionList");
            if (funcAddr != IntPtr.Zero)
            {
                // Wraps the raw symbol address in a managed delegate so the entry point can be
                // called with a ref pointer argument.
                InternalGetFunctionList internalFunction = Marshal.GetDelegateForFunctionPointer<InternalGetFunctionList>(funcAddr);
                IntPtr pFuncList = IntPtr.Zero;
                // The native call writes the address of its own function table into pFuncList.
                ret = internalFunction(ref pFuncList);
                if (ret == 0 && pFuncList != IntPtr.Zero)
                {
                    // Copies the table into the managed struct. Each function-pointer field
                    // becomes a delegate and each placeholder stays a plain IntPtr.
                    funcList = Marshal.PtrToStructure<CK_FUNCTION_LIST>(pFuncList);
                    isMatch = true;
                }
            }
        }
        return new Tuple<bool, UInt32>(isMatch, ret);
    }

    /// <summary>
    /// Builds a template entry with no buffer and length 0, the shape that asks the library to
    /// report a value's length.
    /// </summary>
    public static CK_ATTRIBUTE CreateAttributeNone(uint type)
    {
        CK_ATTRIBUTE attr = new CK_ATTRIBUTE { type = type, pValue = IntPtr.Zero, ulValueLen = 0 };
        return attr;
    }

    /// <summary>
    /// Allocates 8 bytes and writes the value in native byte order. The cast to long keeps all 64
    /// bits unchanged, so 0xFFFFFFFFFFFFFFFF is stored as -1 with the same bytes.
    /// </summary>
    public static CK_ATTRIBUTE CreateAttribute8(uint type, ulong value)
    {
        CK_ATTRIBUTE attr = new CK_ATTRIBUTE { type = type, pValue = IntPtr.Zero, ulValueLen = 8 };
        attr.AllocBuffer();
        Marshal.WriteInt64(attr.pValue, (long)value);
        return attr;
    }

    /// <summary>
    /// Same as CreateAttribute8 but with a 4-byte buffer. The cast to int keeps the bit pattern.
    /// </summary>
    public static CK_ATTRIBUTE CreateAttribute4(uint type, uint value)
    {
        CK_ATTRIBUTE attr = new CK_ATTRIBUTE { type = type, pValue = IntPtr.Zero, ulValueLen = 4 };
        attr.AllocBuffer();
        Marshal.WriteInt32(attr.pValue, (int)value);
        return attr;
    }

    /// <summary>
    /// Allocates a one-byte buffer, for example to hold CK_TRUE or CK_FALSE.
    /// </summary>
    public static CK_ATTRIBUTE CreateAttribute1(uint type, byte value)
    {
        CK_ATTRIBUTE attr = new CK_ATTRIBUTE { type = type, pValue = IntPtr.Zero, ulValueLen = 1 };
        attr.AllocBuffer();
        Marshal.WriteByte(attr.pValue, value);
        return attr;
    }

    /// <summary>
    /// The length is the pointer size of the running process, 8 bytes in a 64-bit process, and the
    /// buffer holds the pointer value itself.
    /// </summary>
    public static CK_ATTRIBUTE CreateAttributePtr(uint type, IntPtr ptr)
    {
        CK_ATTRIBUTE attr = new CK_ATTRIBUTE { type = type, pValue = IntPtr.Zero, ulValueLen = (ulong)IntPtr.Size };
        attr.AllocBuffer();
        Marshal.WriteIntPtr(attr.pValue, ptr);
        return attr;
    }

    /// <summary>
    /// Allocates data.Length bytes and copies the array in. For example, a 3-byte array gives
    /// ulValueLen 3 and a 3-byte buffer.
    /// </summary>
    public static CK_ATTRIBUTE CreateAttributeData(uint type, byte[] data)
    {
        CK_ATTRIBUTE attr = new CK_ATTRIBUTE { type = type, pValue = IntPtr.Zero, ulValueLen = (ulong)data.Length };
        attr.AllocBuffer();
        Marshal.Copy(data, 0, attr.pValue, data.Length);
        return attr;
    }

    /// <summary>
    /// Indexes into the array instead of using foreach, because a foreach variable would be a copy
    /// of the struct and the new pValue would never reach the array element.
    /// </summary>
    public static void AllocAttributeArray(CK_ATTRIBUTE[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            list[i].AllocBuffer();
        }
    }

    /// <summary>
    /// Indexes for the same reason as AllocAttributeArray: each element's own pValue is freed and
    /// then reset to zero.
    /// </summary>
    public static void FreeAttributeArray(CK_ATTRIBUTE[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            list[i].FreeBuffer();
        }
    }

    /// <summary>
    /// Uses the path read from the configuration file. If none is found, an empty string is passed
    /// on.
    /// </summary>
    public static bool OneOnceInit()
    {
        return OneOnceInit(GetLibraryPath());
    }

    /// <summary>
    /// Opens the library only while no handle is held. After the first success, later calls ignore
    /// libPath and return true. A failed dlopen leaves the handle zero, so the next call tries
    /// again.
    /// </summary>
    public static bool OneOnceInit(string libPath)
    {
        if (kJPKIPKCS11SignHandle == IntPtr.Zero)
        {
            kJPKIPKCS11SignHandle = dlopen(libPath, 0);
        }
        return kJPKIPKCS11SignHandle == IntPtr.Zero ? false : true;
    }

    /// <summary>
    /// Returns the value of the first line that begins with "pathAuth=", or an empty string when
    /// the file is missing or no line matches. For example, the line "pathAuth=/x/lib.dylib" yields
    /// "/x/lib.dylib".
    /// </summary>
    public static string GetLibraryPath()
    {
        string path = string.Empty;
        if (File.Exists(PATH))
        {
            using StreamReader sr = new StreamReader(new FileStream(PATH, FileMode.Open, FileAccess.Read, FileShare.Read));
            string? line;
            while ((line = sr.ReadLine()) != null)
            {
                // Ordinal comparison matches the key byte for byte, regardless of culture
                // settings.
                if (line.StartsWith("pathAuth=", StringComparison.Ordinal))
                {
                    // Replace removes the key text from the line. Because this returns from inside
                    // the loop, later matching lines are never read.
                    return line.Replace("pathAuth=", "");
                }
            }
        }
        return path;
    }

    #endregion

    #region Constants

    /// <summary>
    /// Mechanism codes from the PKCS#11 standard, for CK_MECHANISM.mechanism. They must equal the
    /// values the native library expects.
    /// </summary>
    public static class MechanismTypes
    {
        public const uint CKM_RSA_PKCS = 0x00000001;
        public const uint CKM_SHA_1 = 0x00000220;
        public const uint CKM_SHA256 = 0x00000250;
    }

    /// <summary>
    /// Object class codes from PKCS#11, for use as CKA_CLASS values in search templates.
    /// </summary>
    public static class ObjectClasses
    {
        public const uint CKO_DATA = 0x00000000;
        public const uint CKO_CERTIFICATE = 0x00000001;
        public const uint CKO_PUBLIC_KEY = 0x00000002;
        public const uint CKO_PRIVATE_KEY = 0x00000003;
        public const uint CKO_SECRET_KEY = 0x00000004;
        public const uint CKO_HW_FEATURE = 0x00000005;
        public const uint CKO_DOMAIN_PARAMETERS = 0x00000006;
        public const uint CKO_MECHANISM = 0x00000007;
    }

    /// <summary>
    /// Attribute type codes from PKCS#11, for CK_ATTRIBUTE.type.
    /// </summary>
    public static class AttributeTypes
    {
        public const uint CKA_CLASS = 0x00000000;
        public const uint CKA_TOKEN = 0x00000001;
        public const uint CKA_PRIVATE = 0x00000002;
        public const uint CKA_LABEL = 0x00000003;
        public const uint CKA_APPLICATION = 0x00000010;
        public const uint CKA_VALUE = 0x00000011;
        public const uint CKA_OBJECT_ID = 0x00000012;
        public const uint CKA_CERTIFICATE_TYPE = 0x00000080;
        public const uint CKA_ISSUER = 0x00000081;
        public const uint CKA_SERIAL_NUMBER = 0x00000082;
        public const uint CKA_AC_ISSUER = 0x00000083;
        public const uint CKA_OWNER = 0x00000084;
        public const uint CKA_ATTR_TYPES = 0x00000085;
        public const uint CKA_TRUSTED = 0x00000086;
        public const uint CKA_CERTIFICATE_CATEGORY = 0x00000087;
        public const uint CKA_JAVA_MIDP_SECURITY_DOMAIN = 0x00000088;
        public const uint CKA_URL = 0x00000089;
        public const uint CKA_HASH_OF_SUBJECT_PUBLIC_KEY = 0x0000008a;
        public const uint CKA_HASH_OF_ISSUER_PUBLIC_KEY = 0x0000008b;
        public const uint CKA_CHECK_VALUE = 0x00000090;
        public const uint CKA_KEY_TYPE = 0x00000100;
        public const uint CKA_SUBJECT = 0x00000101;
        public const uint CKA_ID = 0x00000102;
        public const uint CKA_SENSITIVE = 0x00000103;
        public const uint CKA_ENCRYPT = 0x00000104;
        public const uint CKA_DECRYPT = 0x00000105;
        public const uint CKA_WRAP = 0x00000106;
        public const uint CKA_UNWRAP = 0x00000107;
        public const uint CKA_SIGN = 0x00000108;
        public const uint CKA_SIGN_RECOVER = 0x00000109;
        public const uint CKA_VERIFY = 0x0000010a;
        public const uint CKA_VERIFY_RECOVER = 0x0000010b;
        public const uint CKA_DERIVE = 0x0000010c;
        public const uint CKA_START_DATE = 0x00000110;
        public const uint CKA_END_DATE = 0x00000111;
        public const uint CKA_MODULUS = 0x00000120;
        public const uint CKA_MODULUS_BITS = 0x00000121;
        public const uint CKA_PUBLIC_EXPONENT = 0x00000122;
        public const uint CKA_PRIVATE_EXPONENT = 0x00000123;
        public const uint CKA_PRIME_1 = 0x00000124;
        public const uint CKA_PRIME_2 = 0x00000125;
        public const uint CKA_EXPONENT_1 = 0x00000126;
        public const uint CKA_EXPONENT_2 = 0x00000127;
        public const uint CKA_COEFFICIENT = 0x00000128;
        public const uint CKA_PRIME = 0x00000130;
        public const uint CKA_SUBPRIME = 0x00000131;
        public const uint CKA_BASE = 0x00000132;
    }

    /// <summary>
    /// Return codes from PKCS#11. Each delegate returns its result as UInt32, and IsSucceeded and
    /// IsFailed test it against zero.
    /// </summary>
    public static class ResultValues
    {
        public const uint CKR_OK = 0x00000000;
        public const uint CKR_CANCEL = 0x00000001;
        public const uint CKR_HOST_MEMORY = 0x00000002;
        public const uint CKR_SLOT_ID_INVALID = 0x00000003;
        public const uint CKR_GENERAL_ERROR = 0x00000005;
        public const uint CKR_FUNCTION_FAILED = 0x00000006;
        public const uint CKR_ARGUMENTS_BAD = 0x00000007;
        public const uint CKR_NO_EVENT = 0x00000008;
        public const uint CKR_NEED_TO_CREATE_THREADS = 0x00000009;
        public const uint CKR_CANT_LOCK = 0x0000000a;
        public const uint CKR_ATTRIBUTE_READ_ONLY = 0x00000010;
        public const uint CKR_ATTRIBUTE_SENSITIVE = 0x00000011;
        public const uint CKR_ATTRIBUTE_TYPE_INVALID = 0x00000012;
        public const uint CKR_ATTRIBUTE_VALUE_INVALID = 0x00000013;
        public const uint CKR_DATA_INVALID = 0x00000020;
        public const uint CKR_DATA_LEN_RANGE = 0x00000020;
        public const uint CKR_DEVICE_ERROR = 0x00000030;
        public const uint CKR_DEVICE_MEMORY = 0x00000031;
        public const uint CKR_DEVICE_REMOVED = 0x00000032;
        public const uint CKR_ENCRYPTED_DATA_INVALID = 0x00000040;
        public const uint CKR_ENCRYPTED_DATA_LEN_RANGE = 0x00000041;
        public const uint CKR_FUNCTION_CANCELED = 0x00000050;
        public const uint CKR_FUNCTION_NOT_PARALLEL = 0x00000051;
        public const uint CKR_FUNCTION_NOT_SUPPORTED = 0x00000054;
        public const uint CKR_KEY_HANDLE_INVALID = 0x00000060;
        public const uint CKR_KEY_SIZE_RANGE = 0x00000062;
        public const uint CKR_KEY_TYPE_INCONSISTENT = 0x00000063;
        public const uint CKR_KEY_NOT_NEEDED = 0x00000064;
        public const uint CKR_KEY_CHANGED = 0x00000065;
        public const uint CKR_KEY_NEEDED = 0x00000066;
        public const uint CKR_KEY_INDIGESTIBLE = 0x00000067;
        public const uint CKR_KEY_FUNCTION_NOT_PERMITTED = 0x00000068;
        public const uint CKR_KEY_NOT_WRAPPABLE = 0x00000069;
        public const uint CKR_KEY_UNEXTRACTABLE = 0x0000006a;
        public const uint CKR_MECHANISM_INVALID = 0x00000070;
        public const uint CKR_MECHANISM_PARAM_INVALID = 0x00000071;
        public const uint CKR_OBJECT_HANDLE_INVALID = 0x00000082;
        public const uint CKR_OPERATION_ACTIVE = 0x00000090;
        public const uint CKR_OPERATION_NOT_INITIALIZED = 0x00000091;
        public const uint CKR_PIN_INCORRECT = 0x000000a0;
        public const uint CKR_PIN_INVALID = 0x000000a1;
        public const uint CKR_PIN_LEN_RANGE = 0x000000a2;
        public const uint CKR_PIN_EXPIRED = 0x000000a3;
        public const uint CKR_PIN_LOCKED = 0x000000a4;
        public const uint CKR_SESSION_CLOSED = 0x000000b0;
        public const uint CKR_SESSION_COUNT = 0x000000b1;
        public const uint CKR_SESSION_HANDLE_INVALID = 0x000000b3;
        public const uint CKR_SESSION_PARALLEL_NOT_SUPPORTED = 0x000000b4;
        public const uint CKR_SESSION_READ_ONLY = 0x000000b5;
        public const uint CKR_SESSION_EXISTS = 0x000000b6;
        public const uint CKR_SESSION_READ_ONLY_EXISTS = 0x000000b7;
        public const uint CKR_SESSION_READ_WRITE_SO_EXISTS = 0x000000b8;
        public const uint CKR_SIGNATURE_INVALID = 0x000000c0;
        public const uint CKR_SIGNATURE_LEN_RANGE = 0x000000c1;
        public const uint CKR_TEMPLATE_INCOMPLETE = 0x000000d0;
        public const uint CKR_TEMPLATE_INCONSISTENT = 0x000000d1;
        public const uint CKR_TOKEN_NOT_PRESENT = 0x000000e0;
        public const uint CKR_TOKEN_NOT_RECOGNIZED = 0x000000e1;
        public const uint CKR_TOKEN_WRITE_PROTECTED = 0x000000e2;
        public const uint CKR_UNWRAPPING_KEY_HANDLE_INVALID = 0x000000f0;
        public const uint CKR_UNWRAPPING_KEY_SIZE_RANGE = 0x000000f1;
        public const uint CKR_UNWRAPPING_KEY_TYPE_INCONSISTENT = 0x000000f2;
        public const uint CKR_USER_ALREADY_LOGGED_IN = 0x00000100;
        public const uint CKR_USER_NOT_LOGGED_IN = 0x00000101;
        public const uint CKR_USER_PIN_NOT_INITIALIZED = 0x00000102;
        public const uint CKR_USER_TYPE_INVALID = 0x00000103;
        public const uint CKR_USER_ANOTHER_ALREADY_LOGGED_IN = 0x00000104;
        public const uint CKR_USER_TOO_MANY_TYPES = 0x00000105;
        public const uint CKR_WRAPPED_KEY_INVALID = 0x00000110;
        public const uint CKR_WRAPPED_KEY_LEN_RANGE = 0x00000112;
        public const uint CKR_WRAPPING_KEY_HANDLE_INVALID = 0x00000113;
        public const uint CKR_WRAPPING_KEY_SIZE_RANGE = 0x00000114;
        public const uint CKR_WRAPPING_KEY_TYPE_INCONSISTENT = 0x00000115;
        public const uint CKR_RANDOM_SEED_NOT_SUPPORTED = 0x00000120;
        public const uint CKR_RANDOM_NO_RNG = 0x00000121;
        public const uint CKR_DOMAIN_PARAMS_INVALID = 0x00000130;
        public const uint CKR_BUFFER_TOO_SMALL = 0x00000150;
        public const uint CKR_SAVED_STATE_INVALID = 0x00000160;
        public const uint CKR_INFORMATION_SENSITIVE = 0x00000170;
        public const uint CKR_STATE_UNSAVEABLE = 0x00000180;
        public const uint CKR_CRYPTOKI_NOT_INITIALIZED = 0x00000190;
        public const uint CKR_CRYPTOKI_ALREADY_INITIALIZED = 0x00000191;
        public const uint CKR_MUTEX_BAD = 0x000001a0;
        public const uint CKR_MUTEX_NOT_LOCKED = 0x000001a1;
        public const uint CKR_NEW_PIN_MODE = 0x000001b0;
        public const uint CKR_NEXT_OTP = 0x000001b1;
        public const uint CKR_FUNCTION_REJECTED = 0x00000200;
    }

    /// <summary>
    /// User type codes from PKCS#11, passed as the userType argument of C_Login.
    /// </summary>
    public static class UserTypes
    {
        public const uint CKU_SO = 0x00000000;
        public const uint CKU_USER = 0x00000001;
        public const uint CKU_CONTEXT_SPECIFIC = 0x00000002;
    }

    /// <summary>
    /// Flag bits for the flags argument of C_OpenSession. They are combined with bitwise OR, so
    /// read-write plus serial gives 0x6.
    /// </summary>
    public static class SessionFlags
    {
        public const uint CKF_RW_SESSION = 0x00000002;
        public const uint CKF_SERIAL_SESSION = 0x00000004;
    }
    #endregion

    /// <summary>
    /// Delegate signatures for the function table fields. ulong stands for the 64-bit native
    /// unsigned long that the structs above also assume. Each return is marshalled as a 32-bit
    /// unsigned value, which IsSucceeded and IsFailed take.
    /// </summary>
    public class FunctionDelegates
    {
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_CloseAllSessions(ulong slotID);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_CloseSession(ulong hSession);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Digest(ulong hSession, IntPtr pData, [MarshalAs(UnmanagedType.U8)] ulong ulDataLen, IntPtr pDigest, [MarshalAs(UnmanagedType.U8)] out ulong pulDigestLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_DigestFinal(ulong hSession, IntPtr pDigest, [MarshalAs(UnmanagedType.U8)] out ulong pulDigestLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_DigestInit(ulong hSession, ref CK_MECHANISM pMechanism);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_DigestKey(ulong hSession, ulong hKey);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_DigestUpdate(ulong hSession, IntPtr pPart, [MarshalAs(UnmanagedType.U8)] ulong ulPartLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Finalize(IntPtr pReserved);

        /// <summary>
        /// phObject must have room for at least ulMaxObjectCount handles, and pulObjectCount
        /// reports how many handles were written.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_FindObjects(ulong hSession, [MarshalAs(UnmanagedType.LPArray)] ulong[] phObject, [MarshalAs(UnmanagedType.U8)] ulong ulMaxObjectCount, [MarshalAs(UnmanagedType.U8)] out ulong pulObjectCount);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_FindObjectsFinal(ulong hSession);

        /// <summary>
        /// The template is marshalled into native memory for the call only, so each entry's pValue
        /// must point to a live buffer until the call returns.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_FindObjectsInit(ulong hSession, [MarshalAs(UnmanagedType.LPArray)] CK_ATTRIBUTE[] pTemplate, [MarshalAs(UnmanagedType.U8)] ulong ulCount);

        /// <summary>
        /// [In, Out] copies the array back after the call, so lengths and values the library writes
        /// reach the managed elements. Without it, the changes would be lost.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_GetAttributeValue(ulong hSession, ulong hObject, [In, Out, MarshalAs(UnmanagedType.LPArray)] CK_ATTRIBUTE[] pTemplate, [MarshalAs(UnmanagedType.U8)] ulong ulCount);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_GetInfo(ref CK_INFO pInfo);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_GetSlotInfo(ulong slotID, ref CK_SLOT_INFO pInfo);

        /// <summary>
        /// Under PKCS#11, passing a null array returns only the slot count in pulCount; a second
        /// call with an array of that size then fills it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_GetSlotList([MarshalAs(UnmanagedType.U1)] bool tokenPresent, [MarshalAs(UnmanagedType.LPArray)] ulong[] pSlotList, out ulong pulCount);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_GetTokenInfo(ulong slotID, ref CK_TOKEN_INFO pInfo);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Initialize(IntPtr pReserved);

        /// <summary>
        /// The PIN is marshalled as UTF-8, so ulPinLen should be its UTF-8 byte count. That count
        /// equals the string length only for ASCII text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Login(ulong hSession, [MarshalAs(UnmanagedType.U8)] ulong userType, [MarshalAs(UnmanagedType.LPUTF8Str)] string pPin, [MarshalAs(UnmanagedType.U8)] long ulPinLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Logout(ulong hSession);

        /// <summary>
        /// On success, phSession receives the session handle that the other session-based delegates
        /// take as hSession.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_OpenSession(ulong slotID, ulong flags, IntPtr pApplication, IntPtr Notify, out ulong phSession);

        /// <summary>
        /// Under PKCS#11, a null pSignature asks only for the signature length in pulSignatureLen,
        /// so the caller can size the buffer before a second call.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Sign(ulong hSession, IntPtr pData, [MarshalAs(UnmanagedType.U8)] ulong ulDataLen, IntPtr pSignature, [MarshalAs(UnmanagedType.U8)] out ulong pulSignatureLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_SignInit(ulong hSession, ref CK_MECHANISM pMechanism, ulong hKey);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_Verify(ulong hSession, IntPtr pData, [MarshalAs(UnmanagedType.U8)] ulong ulDataLen, IntPtr pSignature, [MarshalAs(UnmanagedType.U8)] ulong ulSignatureLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_VerifyFinal(ulong hSession, IntPtr pSignature, [MarshalAs(UnmanagedType.U8)] ulong ulSignatureLen);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_VerifyInit(ulong hSession, ref CK_MECHANISM pMechanism, ulong hKey);

        [return: MarshalAs(UnmanagedType.U4)]
        public delegate UInt32 C_VerifyUpdate(ulong hSession, IntPtr pPart, [MarshalAs(UnmanagedType.U8)] ulong ulPartLen);
    }

    /// <summary>
    /// Signature of the one entry point fetched through dlsym. It takes a pointer to a pointer,
    /// which the call fills with the address of the native function table.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U4)]
    delegate uint InternalGetFunctionList(ref IntPtr ppFunctionList);
}
