/*
 * Binds a PKCS#11 (Cryptoki) library at run time. The library path is read from a key=value
 * settings file, and the DLL is loaded once into a shared static handle. Its C_GetFunctionList
 * export is then called to copy the library's function table into CK_FUNCTION_LIST, whose delegate
 * fields become the callable entry points. OneOnceInit must succeed before GetFunctionList can
 * work, because GetFunctionList only reads the handle that OneOnceInit stores. The CK_* structs
 * and constant classes mirror the native layouts and codes with 4-byte unsigned values and 1-byte
 * packing, and the CreateAttribute helpers allocate unmanaged value buffers that the caller must
 * release with FreeBuffer or FreeAttributeArray.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection.Metadata;
using static zentaLio.JPKI.JPKIWinNativeInteropExAuth;

namespace zentaLio.JPKI
{
    /// <summary>
    /// All members are static, so the loaded library handle is shared by the whole process and
    /// stays loaded between calls; nested types are reached unqualified through the using static
    /// directive above.
    /// </summary>
    internal static class JPKIWinNativeInteropExAuth
    {
        /// <summary>
        /// A value of true.
        /// </summary>
        public const byte CK_TRUE = 1;
        /// <summary>
        /// A value of false.
        /// </summary>
        public const byte CK_FALSE = 0;

        #region ConstProp

        /// <summary>
        /// 設定ファイルPATH文字列(JPKI)
        /// </summary>
        private const string PATH_FILE_JPKI_FULL = "Program Files (x86)\\Common Files\\e-gov_app\\load_path\\default.dat";

        /// <summary>
        /// 設定ファイルPATH文字列(GPKI)
        /// </summary>
        private const string PATH_FILE_GPKI_FULL = "Program Files\\Common Files\\e-gov_app\\load_path\\default.dat";

        /// <summary>
        /// 設定ファイルPATH文字列(汎用)
        /// </summary>
        private const string PATH_FILE_GENERAL = "e-gov_app\\load_path\\default.dat";

        /// <summary>
        /// pathAuth64
        /// </summary>
        public const string KEY_AUTH_JPKI = "pathAuth64";


        #endregion

        #region PublicProp

        /// <summary>
        /// JPKIWinNativeInterop:戻り値が正常終了か
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static bool IsSucceeded(uint r)
        {
            // Only CKR_OK (0) counts as success; every other code makes this false, including
            // codes a caller may treat as expected, such as CKR_BUFFER_TOO_SMALL.
            if (r == ResultValues.CKR_OK)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// JPKIWinNativeInterop:戻り値が異常終了か
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static bool IsFailed(uint r)
        {
            // Exact negation of IsSucceeded: any nonzero code, e.g. 0xA0 (CKR_PIN_INCORRECT),
            // yields true.
            if (r != ResultValues.CKR_OK)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// C_GetFunctionListを実行する
        /// </summary>
        /// <param name="funcList"></param>
        /// <returns></returns>
        public static Tuple<bool, uint> GetFunctionList(ref CK_FUNCTION_LIST funcList)
        {
            // Item1 reports whether funcList was filled and Item2 carries the raw return code.
            // When the library is not loaded or lacks the export, the result is (false, CKR_OK),
            // so callers must test Item1 rather than rely on Item2 alone.
            bool result = false;
            uint dw = ResultValues.CKR_OK;

            // Reads the handle stored by OneOnceInit; if no load has succeeded yet, this is zero
            // and the method returns without touching funcList.
            IntPtr hDll = kJPKIPKCS11AuthHandle;

            if (hDll != IntPtr.Zero)
            {
                // Looks the export up by its plain name; a zero address means the loaded DLL does
                // not export it.
                IntPtr pAddress = DllLoader.GetProcAddress(hDll, "C_GetFunctionList");
                if (pAddress != IntPtr.Zero)
                {
                    // The delegate type supplies the Cdecl calling convention and the by-reference
                    // pointer parameter that the export expects.
                    var func = Marshal.GetDelegateForFunctionPointer<InternalGetFunctionList>(pAddress);

                    IntPtr pFuncList = IntPtr.Zero;
                    // The library writes the address of its own function table into pFuncList;
                    // that table remains owned by the library, so nothing here frees it.
                    dw = func(ref pFuncList);
                    // Both checks are needed: a nonzero code may leave pFuncList at zero, and even
                    // with CKR_OK a zero pointer cannot be read.
                    if (dw == ResultValues.CKR_OK && pFuncList != IntPtr.Zero)
                    {
                        // Copies the native table field by field in declaration order. Each
                        // delegate-typed field becomes a managed delegate over the matching
                        // function pointer, and each IntPtr field keeps the raw address, so the
                        // copy is correct only while CK_FUNCTION_LIST lists every entry in native
                        // order.
                        funcList = Marshal.PtrToStructure<CK_FUNCTION_LIST>(pFuncList);
                        result = true;
                    }
                }
            }

            // On any failure, funcList keeps whatever value the caller passed in.
            return new Tuple<bool, uint>(result, dw);
        }


        /// <summary>
        /// CK_ATTRIBUTEを作成する(値指定なし) 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static CK_ATTRIBUTE CreateAttributeNone(uint type)
        {
            // Attribute with no buffer and a length of 0, the form placed in a C_GetAttributeValue
            // template to have the library report each value's length.
            return new CK_ATTRIBUTE()
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 0,
            };
        }


        /// <summary>
        /// CK_ATTRIBUTEを作成する(値指定あり:8バイト)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CK_ATTRIBUTE CreateAttribute8(uint type, ulong value)
        {
            // ulValueLen is set before AllocBuffer because AllocBuffer sizes the buffer from that
            // field.
            CK_ATTRIBUTE attr = new CK_ATTRIBUTE()
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = sizeof(ulong)
            };

            attr.AllocBuffer();
            // Written as a 64-bit integer in native byte order, so 1UL on a little-endian machine
            // becomes the bytes 01 00 00 00 00 00 00 00.
            Marshal.WriteInt64(attr.pValue, (long)value);

            // Returned by value: this struct and every copy of it point at the same unmanaged
            // buffer, which must be freed exactly once through one of them.
            return attr;
        }


        /// <summary>
        /// CK_ATTRIBUTEを作成する(値指定あり:4バイト)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CK_ATTRIBUTE CreateAttribute4(uint type, uint value)
        {
            // Four-byte variant matching the uint used for CK_ULONG throughout this file; for
            // example, CKO_PRIVATE_KEY (3) is stored as 03 00 00 00 on a little-endian machine.
            CK_ATTRIBUTE attr = new CK_ATTRIBUTE()
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = sizeof(uint)
            };

            attr.AllocBuffer();
            Marshal.WriteInt32(attr.pValue, (int)value);

            return attr;
        }


        /// <summary>
        /// CK_ATTRIBUTEを作成する(値指定あり:1バイト)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CK_ATTRIBUTE CreateAttribute1(uint type, byte value)
        {
            // One-byte variant for boolean attributes given CK_TRUE or CK_FALSE; for example,
            // CreateAttribute1(CKA_TOKEN, CK_TRUE) yields a one-byte buffer holding 1.
            CK_ATTRIBUTE attr = new CK_ATTRIBUTE()
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = sizeof(byte)
            };

            attr.AllocBuffer();
            Marshal.WriteByte(attr.pValue, value);

            return attr;
        }


        /// <summary>
        /// CK_ATTRIBUTEを作成する(ポインタ指定あり)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public static CK_ATTRIBUTE CreateAttributePtr(uint type, IntPtr ptr)
        {
            // The attribute value is the pointer itself, not the data behind it. The buffer is
            // IntPtr.Size bytes (8 in a 64-bit process, 4 in a 32-bit one) and holds the address
            // ptr, while the memory at ptr remains the caller's.
            CK_ATTRIBUTE attr = new CK_ATTRIBUTE()
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = (uint)IntPtr.Size
            };

            attr.AllocBuffer();
            Marshal.WriteIntPtr(attr.pValue, ptr);

            return attr;
        }


        /// <summary>
        /// CK_ATTRIBUTEの配列に対してメモリを確保する
        /// </summary>
        /// <param name="list"></param>
        public static void AllocAttributeArray(CK_ATTRIBUTE[] list)
        {
            // Sizes each buffer from the element's current ulValueLen, so the lengths must already
            // be set, e.g. by a first C_GetAttributeValue call made with zero pValue; elements
            // whose length is 0 keep a zero pointer.
            for (int i = 0; i < list.Length; i++)
            {
                // Indexing mutates the struct stored in the array; a foreach variable or a local
                // copy would receive the new pointer instead, and the array element would keep the
                // old one.
                list[i].AllocBuffer();
            }
        }


        /// <summary>
        /// CK_ATTRIBUTEの配列に対して確保したメモリを開放する
        /// </summary>
        /// <param name="list"></param>
        public static void FreeAttributeArray(CK_ATTRIBUTE[] list)
        {
            for (int i = 0; i < list.Length; i++)
            {
                // Frees through the array element itself, so each stored pointer is reset to zero;
                // a second call is harmless because FreeBuffer skips zero pointers.
                list[i].FreeBuffer();
            }
        }


        /// <summary>
        /// DLLのロード、ハンドルチェック
        /// </summary>
        /// <param name="type">署名タイプ</param>
        /// <returns></returns>
        public static bool OneOnceInit(SignTypes type = SignTypes.JPKI_AUTH)
        {
            // The fixed relative settings path is joined onto the system drive root and searched
            // for the KEY_AUTH_JPKI line; GetLibraryPathEx falls back to the common-files
            // locations when that file lacks the key.
            string path = PATH_FILE_JPKI_FULL;
            string key = KEY_AUTH_JPKI;

            // The type argument is passed through unchanged; if no settings file yields a path, an
            // empty string is handed to the second overload.
            return OneOnceInit(GetLibraryPathEx(ConvertRootToSystemDrive(path), key), type);
        }

        /// <summary>
        /// DLLのロード、ハンドルチェック 
        /// </summary>
        /// <param name="libPath">DLLのファルパス</param>
        /// <param name="type">署名タイプ</param>
        /// <returns></returns>
        public static bool OneOnceInit(string libPath, SignTypes type)
        {
            // Any type other than JPKI_AUTH leaves handle at zero, so the method returns false
            // without loading anything.
            IntPtr handle = IntPtr.Zero;
            if (type == SignTypes.JPKI_AUTH)
            {
                // Loads only while no handle is stored. After a successful load, later calls
                // ignore libPath and reuse the first library; after a failed load the handle stays
                // zero, so the next call tries again.
                if (IntPtr.Equals(kJPKIPKCS11AuthHandle, IntPtr.Zero))
                {
                    kJPKIPKCS11AuthHandle = DllLoader.LoadLibrary(libPath);
                }

                handle = kJPKIPKCS11AuthHandle;
            }

            // True means the library is loaded and GetFunctionList has a handle to work with.
            bool result = !IntPtr.Equals(handle, IntPtr.Zero);

            return result;
        }

        /// <summary>
        /// Returns the text after "key=" on the first line that starts with it, or an empty string
        /// when the file is missing or no line matches. For key pathAuth64 and the line
        /// pathAuth64=C:\lib\x.dll, the result is C:\lib\x.dll. The match is case-sensitive, and a
        /// line with leading spaces does not match.
        /// </summary>
        public static string GetLibraryPath(string datFile, string key)
        {
            if (File.Exists(datFile))
            {
                var fs = new FileStream(datFile, FileMode.Open, FileAccess.Read);
                // Disposing the reader also closes the FileStream opened above, including on the
                // early return from inside the loop.
                using (StreamReader sr = new StreamReader(fs))
                {
                    string keyStr = key + "=";
                    string line;
                    // Reads to end of file; lines without the prefix, such as other keys or
                    // comments, are skipped.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith(keyStr))
                        {
                            return line.Replace(keyStr, "");
                        }
                    }
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Tries the given settings file first, then the same relative settings path under
        /// CommonProgramFiles, then under CommonProgramFilesX86. The first nonempty value wins, and
        /// an empty result means none of the three files had the key.
        /// </summary>
        public static string GetLibraryPathEx(string path, string key)
        {
            var outPath = GetLibraryPath(path, key);

            //見つからない場合は汎用設定ファイルを探す
            if (string.IsNullOrEmpty(outPath))
            {
                // outPath is reused, first as the candidate file path and then as the value found
                // in it; a file that exists but lacks the key also falls through to the next
                // location.
                outPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), PATH_FILE_GENERAL);
                outPath = GetLibraryPath(outPath, key);

                if (string.IsNullOrEmpty(outPath))
                {
                    // Reached only when the CommonProgramFiles lookup also came back empty.
                    outPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), PATH_FILE_GENERAL);
                    outPath = GetLibraryPath(outPath, key);
                }
            }

            return outPath;
        }


        /// <summary>
        /// ドライブ名をシステムドライブに変換する
        /// </summary>
        /// <param name="path"></param>
        public static string ConvertRootToSystemDrive(string path)
        {
            // GetPathRoot of the system directory gives the drive root, so with
            // C:\Windows\system32 the path Program Files\x becomes C:\Program Files\x. An absolute
            // argument would make Path.Combine ignore the root and return the argument unchanged.
            return Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), path);
        }


        #endregion

        #region PrivateProp

        /// <summary>
        /// Handle returned by LoadLibrary for the authentication library, where zero means not
        /// loaded. It is written only by OneOnceInit and read by GetFunctionList, and nothing in
        /// this class resets it.
        /// </summary>
        private static IntPtr kJPKIPKCS11AuthHandle = IntPtr.Zero;

        #endregion


        /// <summary>
        /// Delegate types for the function-table entries. Each uses Cdecl and marshals CK_ULONG as
        /// a 4-byte unsigned value, matching the 32-bit unsigned long of the Windows C ABI.
        /// </summary>
        public class FunctionDelegates
        {
            public FunctionDelegates()
            {
            }

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_CloseAllSessions([MarshalAs(UnmanagedType.U4)] uint slotID);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_CloseSession([MarshalAs(UnmanagedType.U4)] uint hSession);

            /// <summary>
            /// A zero pDigest asks the library only for the required length in pulDigestLen;
            /// otherwise pDigest must point to a buffer large enough for the digest.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Digest([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pData, [MarshalAs(UnmanagedType.U4)] uint ulDataLen, IntPtr pDigest, [MarshalAs(UnmanagedType.U4)] out uint pulDigestLen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_DigestFinal([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pDigest, [MarshalAs(UnmanagedType.U4)] out uint pulDigestLen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_DigestInit([MarshalAs(UnmanagedType.U4)] uint hSession, ref CK_MECHANISM pMechanism);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_DigestKey([MarshalAs(UnmanagedType.U4)] uint hSession, [MarshalAs(UnmanagedType.U4)] uint hKey);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_DigestUpdate([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pPart, [MarshalAs(UnmanagedType.U4)] uint ulPartLen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Finalize(IntPtr pReserved);

            /// <summary>
            /// phObject must have room for ulMaxObjectCount handles; pulObjectCount returns how
            /// many were written, and 0 means the search has no more results.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_FindObjects([MarshalAs(UnmanagedType.U4)] uint hSession, [MarshalAs(UnmanagedType.LPArray)] uint[] phObject, [MarshalAs(UnmanagedType.U4)] uint ulMaxObjectCount, [MarshalAs(UnmanagedType.U4)] out uint pulObjectCount);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_FindObjectsFinal([MarshalAs(UnmanagedType.U4)] uint hSession);

            /// <summary>
            /// Only the first ulCount template elements are read, and objects must match every one
            /// of them; C_FindObjectsFinal must end the search before another can start on the
            /// session.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_FindObjectsInit([MarshalAs(UnmanagedType.U4)] uint hSession, [MarshalAs(UnmanagedType.LPArray)] CK_ATTRIBUTE[] pTemplate, [MarshalAs(UnmanagedType.U4)] uint ulCount);

            /// <summary>
            /// In/Out lets the library write back into the managed array: with zero pValue it fills
            /// each ulValueLen, and with allocated buffers it copies the value bytes into them.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_GetAttributeValue([MarshalAs(UnmanagedType.U4)] uint hSession, [MarshalAs(UnmanagedType.U4)] uint hObject, [In, Out, MarshalAs(UnmanagedType.LPArray)] CK_ATTRIBUTE[] pTemplate, [MarshalAs(UnmanagedType.U4)] uint ulCount);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_GetInfo(ref CK_INFO pInfo);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_GetSlotInfo([MarshalAs(UnmanagedType.U4)] uint slotID, ref CK_SLOT_INFO pInfo);

            /// <summary>
            /// Passing null for pSlotList asks only for the count in pulCount; a second call with
            /// an array of that length fills in the slot IDs. The bool is marshaled as one byte,
            /// like CK_BBOOL.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_GetSlotList([MarshalAs(UnmanagedType.U1)] bool tokenPresent,
                [MarshalAs(UnmanagedType.LPArray)] uint[]? pSlotList,
                out uint pulCount);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_GetTokenInfo([MarshalAs(UnmanagedType.U4)] uint slotID, ref CK_TOKEN_INFO pInfo);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Initialize(IntPtr pReserved);

            /// <summary>
            /// The PIN is sent as a null-terminated UTF-8 string, but the library reads ulPinLen
            /// bytes, so the length must be the UTF-8 byte count, e.g. 4 for "1234".
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Login([MarshalAs(UnmanagedType.U4)] uint hSession, [MarshalAs(UnmanagedType.U4)] uint userType, [MarshalAs(UnmanagedType.LPUTF8Str)] string pPin, [MarshalAs(UnmanagedType.U4)] int ulPinLen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Logout([MarshalAs(UnmanagedType.U4)] uint hSession);

            /// <summary>
            /// flags takes SessionFlags values combined with |, e.g. 2 | 4 = 6 for a read-write
            /// serial session; phSession receives the handle used by every later session call.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_OpenSession([MarshalAs(UnmanagedType.U4)] uint slotID, [MarshalAs(UnmanagedType.U4)] uint flags, IntPtr pApplication, IntPtr Notify, out uint phSession);

            /// <summary>
            /// C_SignInit must run on the session first; as with C_Digest, a zero pSignature asks
            /// only for the signature length.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Sign([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pData, [MarshalAs(UnmanagedType.U4)] uint ulDataLen, IntPtr pSignature, [MarshalAs(UnmanagedType.U4)] out uint pulSignatureLen);

            /// <summary>
            /// hKey is the handle of the signing key, for example one found with the C_FindObjects
            /// calls; pMechanism selects the algorithm.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_SignInit([MarshalAs(UnmanagedType.U4)] uint hSession, ref CK_MECHANISM pMechanism, uint hKey);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_Verify([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pData, [MarshalAs(UnmanagedType.U4)] uint ulDataLen, IntPtr pSignature, [MarshalAs(UnmanagedType.U4)] uint ulSignatureLen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_VerifyFinal([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pSignature, [MarshalAs(UnmanagedType.U4)] uint ulSignatureLen);

            /// <summary>
            /// Starts a verification that ends with either one C_Verify call or a series of
            /// C_VerifyUpdate calls followed by C_VerifyFinal.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_VerifyInit([MarshalAs(UnmanagedType.U4)] uint hSession, ref CK_MECHANISM pMechanism, uint hKey);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate uint C_VerifyUpdate([MarshalAs(UnmanagedType.U4)] uint hSession, IntPtr pPart, [MarshalAs(UnmanagedType.U4)] uint ulPartLen);
        }

        /// <summary>
        /// Mirrors the native record of type, value pointer and value length, packed to 1 byte so
        /// pValue follows type without padding. As a struct, every copy shares the same pValue, and
        /// AllocBuffer or FreeBuffer change only the copy they are called on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CK_ATTRIBUTE
        {
            public uint type;

            public IntPtr pValue;

            public uint ulValueLen;

            /// <summary>
            /// The buffer comes from the COM task allocator and is not zeroed, so it holds whatever
            /// bytes were there until the library or a helper writes into it.
            /// </summary>
            public void AllocBuffer()
            {
                // Releases any buffer this copy already holds, so calling AllocBuffer twice does
                // not leak through the same copy.
                FreeBuffer();
                // A zero length gives no buffer and leaves pValue at zero, the form a length query
                // expects.
                if (ulValueLen > 0)
                {
                    pValue = Marshal.AllocCoTaskMem((int)ulValueLen);
                }
            }

            public void FreeBuffer()
            {
                // The zero check makes repeated calls harmless, and resetting to zero keeps this
                // copy from freeing the same buffer twice.
                if (pValue != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pValue);
                    pValue = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// CKA_* type codes for CK_ATTRIBUTE.type, used in search templates and value queries.
        /// </summary>
        public static class AttributeTypes
        {
            public const uint CKA_CLASS = (uint)0;
            public const uint CKA_TOKEN = (uint)0x00000001;
            public const uint CKA_PRIVATE = (uint)0x00000002;
            public const uint CKA_LABEL = (uint)0x00000003;
            public const uint CKA_APPLICATION = (uint)0x00000010;
            public const uint CKA_VALUE = (uint)0x00000011;
            public const uint CKA_OBJECT_ID = (uint)0x00000012;
            public const uint CKA_CERTIFICATE_TYPE = (uint)0x00000080;
            public const uint CKA_ISSUER = (uint)0x00000081;
            public const uint CKA_SERIAL_NUMBER = (uint)0x00000082;
            public const uint CKA_AC_ISSUER = (uint)0x00000083;
            public const uint CKA_OWNER = (uint)0x00000084;
            public const uint CKA_ATTR_TYPES = (uint)0x00000085;
            public const uint CKA_TRUSTED = (uint)0x00000086;
            public const uint CKA_CERTIFICATE_CATEGORY = (uint)0x00000087;
            public const uint CKA_JAVA_MIDP_SECURITY_DOMAIN = (uint)0x00000088;
            public const uint CKA_URL = (uint)0x00000089;
            public const uint CKA_HASH_OF_SUBJECT_PUBLIC_KEY = (uint)0x0000008A;
            public const uint CKA_HASH_OF_ISSUER_PUBLIC_KEY = (uint)0x0000008B;
            public const uint CKA_CHECK_VALUE = (uint)0x00000090;
            public const uint CKA_KEY_TYPE = (uint)0x00000100;
            public const uint CKA_SUBJECT = (uint)0x00000101;
            public const uint CKA_ID = (uint)0x00000102;
            public const uint CKA_SENSITIVE = (uint)0x00000103;
            public const uint CKA_ENCRYPT = (uint)0x00000104;
            public const uint CKA_DECRYPT = (uint)0x00000105;
            public const uint CKA_WRAP = (uint)0x00000106;
            public const uint CKA_UNWRAP = (uint)0x00000107;
            public const uint CKA_SIGN = (uint)0x00000108;
            public const uint CKA_SIGN_RECOVER = (uint)0x00000109;
            public const uint CKA_VERIFY = (uint)0x0000010A;
            public const uint CKA_VERIFY_RECOVER = (uint)0x0000010B;
            public const uint CKA_DERIVE = (uint)0x0000010C;
            public const uint CKA_START_DATE = (uint)0x00000110;
            public const uint CKA_END_DATE = (uint)0x00000111;
            public const uint CKA_MODULUS = (uint)0x00000120;
            public const uint CKA_MODULUS_BITS = (uint)0x00000121;
            public const uint CKA_PUBLIC_EXPONENT = (uint)0x00000122;
            public const uint CKA_PRIVATE_EXPONENT = (uint)0x00000123;
            public const uint CKA_PRIME_1 = (uint)0x00000124;
            public const uint CKA_PRIME_2 = (uint)0x00000125;
            public const uint CKA_EXPONENT_1 = (uint)0x00000126;
            public const uint CKA_EXPONENT_2 = (uint)0x00000127;
            public const uint CKA_COEFFICIENT = (uint)0x00000128;
            public const uint CKA_PRIME = (uint)0x00000130;
            public const uint CKA_SUBPRIME = (uint)0x00000131;
            public const uint CKA_BASE = (uint)0x00000132;
        }

        /// <summary>
        /// Managed image of the library's function table. Marshaling is positional, so every entry
        /// must stay in native order even when unused, and the unused ones are private IntPtr
        /// fields that keep the offsets right. Removing, reordering or resizing any field shifts
        /// every later entry onto the wrong function.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CK_FUNCTION_LIST
        {
            /// <summary>
            /// The 2-byte version comes first; with 1-byte packing, the first function pointer
            /// follows it directly.
            /// </summary>
            public CK_VERSION version;

            public FunctionDelegates.C_Initialize C_Initialize;
            public FunctionDelegates.C_Finalize C_Finalize;
            public FunctionDelegates.C_GetInfo C_GetInfo;

            /// <summary>
            /// Kept as a raw pointer because the table itself is obtained through the exported
            /// C_GetFunctionList.
            /// </summary>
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

        /// <summary>
        /// Filled by C_GetInfo. The ByValArray fields are fixed-size, blank-padded text rather than
        /// null-terminated strings, so trailing spaces need trimming after decoding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CK_INFO
        {
            public CK_VERSION cryptokiVersion;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;

            public uint flags;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] libraryDescription;

            public CK_VERSION libraryVersion;
        }

        /// <summary>
        /// Selects the algorithm for C_DigestInit, C_SignInit and C_VerifyInit; for the mechanisms
        /// in MechanismTypes, pParameter can be zero and ulParameterLen 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CK_MECHANISM
        {
            public uint mechanism;

            public IntPtr pParameter;

            public uint ulParameterLen;
        }

        /// <summary>
        /// CKM_RSA_PKCS applies PKCS #1 v1.5 padding to the data exactly as given, so a caller
        /// signing a hash must supply the DigestInfo encoding itself.
        /// </summary>
        public static class MechanismTypes
        {
            public const uint CKM_RSA_PKCS = 1;
            public const uint CKM_SHA_1 = 544;
            public const uint CKM_SHA256 = 592;
        }


        /// <summary>
        /// Values for the CKA_CLASS attribute; for example, CKO_CERTIFICATE (1) in a search
        /// template restricts the results to certificates.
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
        /// CKR_* return codes of the function-table calls; IsSucceeded and IsFailed compare only
        /// against CKR_OK.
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
            public const uint CKR_DEVICE_REMOVED = 0x32;
            public const uint CKR_ENCRYPTED_DATA_INVALID = 0x40;
            public const uint CKR_ENCRYPTED_DATA_LEN_RANGE = 0x41;
            public const uint CKR_FUNCTION_CANCELED = 0x50;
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
            public const uint CKR_KEY_UNEXTRACTABLE = 0x6A;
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
            public const uint CKR_SESSION_EXISTS = 182;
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
            public const uint CKR_USER_ANOTHER_ALREADY_LOGGED_IN = 260;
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
        /// Bit flags for C_OpenSession, combined with | as shown at that delegate.
        /// </summary>
        public static class SessionFlags
        {
            public const uint CKF_RW_SESSION = 2;
            public const uint CKF_SERIAL_SESSION = 4;
        }

        /// <summary>
        /// Filled by C_GetSlotInfo; its text fields are fixed-length and blank-padded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CK_SLOT_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] slotDescription;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;

            public uint flags;

            public CK_VERSION hardwareVersion;

            public CK_VERSION firmwareVersion;
        }

        /// <summary>
        /// Filled by C_GetTokenInfo; counts and memory sizes are 4-byte values, and the byte arrays
        /// are fixed-length, blank-padded text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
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

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] utcTime;
        }

        /// <summary>
        /// Two bytes, major then minor; for example, major 2 and minor 20 read as version 2.20.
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
        /// kernel32 entry points for loading the DLL by path and resolving its exports by name.
        /// </summary>
        static class DllLoader
        {
            /// <summary>
            /// Uses the Unicode entry point so paths with non-ASCII characters can load; it returns
            /// zero on failure, which OneOnceInit checks.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string name);

            [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
            public static extern void FreeLibrary(IntPtr hmod);

            /// <summary>
            /// Export names are single-byte strings, hence the Ansi charset here.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
            public static extern IntPtr GetProcAddress(IntPtr hmod, [MarshalAs(UnmanagedType.LPStr)] string name);
        }
        /// <summary>
        /// Shape of the exported C_GetFunctionList: it receives the address of a pointer and stores
        /// the table address into it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        delegate uint InternalGetFunctionList(ref IntPtr ppFunctionList);

        /// <summary>
        /// userType values for C_Login; CKU_USER is the ordinary PIN holder and CKU_SO the security
        /// officer.
        /// </summary>
        public static class UserTypes
        {
            public const uint CKU_SO = 0;
            public const uint CKU_USER = 1;
            public const uint CKU_CONTEXT_SPECIFIC = 2;
        }

        /// <summary>
        /// Selects which library OneOnceInit loads; JPKI_AUTH is the only member and the only value
        /// OneOnceInit acts on.
        /// </summary>
        public enum SignTypes
        {
            JPKI_AUTH
        }

    }
}
