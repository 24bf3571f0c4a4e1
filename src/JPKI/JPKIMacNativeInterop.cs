/*
 * Loads a PKCS#11 (Cryptoki) native library on macOS and gives managed code its function table.
 * OneOnceInit reads the library path from the pathSign= line of the file at PATH, opens the
 * library once and keeps the handle in a static field shared by the whole process. GetFunctionList
 * then uses that handle to look up C_GetFunctionList and marshals the returned table into
 * CK_FUNCTION_LIST, whose fields are callable delegates. The CreateAttribute helpers build
 * CK_ATTRIBUTE template entries whose values live in unmanaged buffers; the caller must later
 * release them with FreeBuffer or FreeAttributeArray.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace zentaLio.JPKI
{
    /// <summary>
    /// OS X上で旧JPKIDLLと同様の操作でJPKIのネイティブDLL(MacSecJPKIPCSTk.framework)の機能にアクセスするための相互運用クラス
    /// </summary>
    internal static class JPKIMacNativeInterop
    {
        // TRUE
        public const byte CK_TRUE = 1;

        // FAlSE
        public const byte CK_FALSE = 0;

        /// <summary>
        /// Key=value text file that GetLibraryPath scans line by line for the library path; if it
        /// is absent, OneOnceInit() gets an empty path.
        /// </summary>
        public const string                  PATH = "/private/etc/e-gov_app/load_path/default.dat";
        /// <summary>
        /// GetLibraryPath appends "=" to this key, so only lines starting with exactly "pathSign="
        /// are matched.
        /// </summary>
        public const string              KEY_SIGN = "pathSign";
        
        // JPKIPCS11サインハンドル
        private static nint kJPKIPKCS11SignHandle = IntPtr.Zero;

        /// <summary>
        /// 戻り値が成功を表す値かどうかを判定する
        /// </summary>
        /// <param name="r">戻り値</param>
        /// <returns>判定結果</returns>
        public static bool IsSucceeded(uint r)
        {
            // Only the exact value 0 (CKR_OK) counts as success. Every other code counts as
            // failure, including codes that ResultValues does not list.
            if (((uint)JPKIMacNativeInterop.ResultValues.CKR_OK) == r)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 戻り値が失敗を表す値かどうかを判定する
        /// </summary>
        /// <param name="r">戻り値</param>
        /// <returns>判定結果</returns>
        public static bool IsFailed(uint r)
        {
            // Exact complement of IsSucceeded: for every r, IsFailed(r) equals !IsSucceeded(r), so
            // callers can use either one.
            if (((uint)JPKIMacNativeInterop.ResultValues.CKR_OK) != r)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// JPKIネイティブDLLから関数リストの構造体を取得する
        /// </summary>
        /// <param name="funcList">取得した関数リスト構造体を格納する変数</param>
        /// <returns>成功時はTrue,失敗時はFalseを第一引数に返す、第二引数にネイティブ側の戻り値</returns>
        public static Tuple<bool, uint> GetFunctionList(ref CK_FUNCTION_LIST funcList)
        {
            // result becomes true only when every step below succeeds. r stays 0 when the library
            // is not loaded or the symbol is missing, so (false, 0) means nothing was called or
            // the call returned OK with a null table. A nonzero Item2 is a real native error code.
            var result = false;
            uint r = 0;
            // Depends on OneOnceInit having stored a handle first; without it this returns (false,
            // 0) and never touches native code.
            if (JPKIMacNativeInterop.kJPKIPKCS11SignHandle != IntPtr.Zero)
            {
                // Looks up the exported entry point by name in the image loaded by OneOnceInit; a
                // zero result means the library does not export it.
                IntPtr ptr = Dlfcn.dlsym(JPKIMacNativeInterop.kJPKIPKCS11SignHandle, "C_GetFunctionList");
                if (ptr != IntPtr.Zero)
                {
                    // Wraps the raw address in the private InternalGetFunctionList signature, so
                    // the call passes the address of structPtr for the library to fill in.
                    var internalDelegate = Marshal.GetDelegateForFunctionPointer<InternalGetFunctionList>(ptr);
                    IntPtr structPtr = IntPtr.Zero;

                    // The library writes the address of its own function table into structPtr.
                    // That table belongs to the library; only a marshalled view of it is kept
                    // here.
                    r = internalDelegate(ref structPtr);
                    if( r == ((uint)ResultValues.CKR_OK) && structPtr != IntPtr.Zero)
                    {
                        // Reads the table field by field in declaration order, turning each
                        // function pointer into the delegate type declared at that position. This
                        // is why CK_FUNCTION_LIST must match the native slot order exactly; the
                        // IntPtr slots stay raw addresses.
                        funcList = Marshal.PtrToStructure<CK_FUNCTION_LIST>(structPtr);
                        result = true;
                    }
                }
            }
            // Item1 is the overall success flag and Item2 the raw native return code. funcList is
            // left unchanged whenever Item1 is false.
            return new Tuple<bool, uint>(result,r);
        }

        /// <summary>
        /// 引数typeの値のattributeを作成する
        /// 
        /// プロパティul_value_len,p_valueはnullが設定されているため、アプリケーション側で設定しない
        /// </summary>
        /// <param name="type">属性タイプの値</param>
        /// <returns>属性タイプに格納されているタイプの値を格納した属性</returns>
        public static CK_ATTRIBUTE CreateAttributeNone(uint type)
        {
            // Holds no buffer (pValue zero, length 0), so FreeBuffer on it does nothing. A buffer
            // can be attached later with AllocBufferWithLength. The uint type is widened to the
            // 64-bit type field.
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 0,
            };
            return attr;
        }

        /// <summary>
        /// 引数typeの値のattributeを作成する
        /// プロパティul_value_len,p_valueはunsigned_int型8バイト固定長の値メモリ長、及び値のポインタを格納する
        /// </summary>
        /// <param name="type">属性タイプの値</param>
        /// <param name="value">格納する引数の値</param>
        /// <returns>属性タイプに格納されているタイプの値を格納した属性</returns>
        public static CK_ATTRIBUTE CreateAttribute8(uint type, UInt64 value)
        {
            // The length is set before AllocBuffer because AllocBuffer sizes the allocation from
            // ulValueLen; here that gives exactly 8 bytes.
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 8,
            };
            // FreeBuffer runs first inside AllocBuffer but finds pValue zero, so it frees nothing;
            // then 8 uninitialized bytes are taken from CoTaskMem.
            attr.AllocBuffer();

            // Writes all 8 bytes in native byte order. The cast to Int64 only reinterprets the
            // bits, so for example UInt64.MaxValue is stored as eight 0xFF bytes.
            Marshal.WriteInt64(attr.pValue, (Int64)value);
            return attr;
        }

        /// <summary>
        /// 引数typeの値のattributeを作成する
        /// プロパティul_value_len,p_valueはunsigned_int型4バイト固定長の値メモリ長、及び値のポインタを格納する
        /// </summary>
        /// <param name="type">属性タイプの値</param>
        /// <param name="value">格納する引数の値</param>
        /// <returns>属性タイプに格納されているタイプの値を格納した属性</returns>
        public static CK_ATTRIBUTE CreateAttribute4(uint type, uint value)
        {
            // Same pattern as CreateAttribute8 with a 4-byte buffer. The returned struct is a
            // value copy that shares its pValue, so exactly one copy must be freed, once.
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 4,
            };
            // Allocates exactly 4 bytes because ulValueLen was set to 4 just above.
            attr.AllocBuffer();

            // Fills the whole 4-byte buffer. For example, value 1 stored under
            // AttributeTypes.CKA_CLASS writes the four native-order bytes of the integer 1.
            Marshal.WriteInt32(attr.pValue, (Int32)value);
            return attr;
        }

        /// <summary>
        /// 引数typeの値のattributeを作成する
        /// プロパティul_value_len,p_valueはunsigned_int型1バイト固定長の値メモリ長、及び値のポインタを格納する
        /// </summary>
        /// <param name="type">属性タイプの値</param>
        /// <param name="value">格納する引数の値</param>
        /// <returns>属性タイプに格納されているタイプの値を格納した属性</returns>
        public static CK_ATTRIBUTE CreateAttribute1(uint type, byte value)
        {
            // A one-byte value fits the CK_TRUE/CK_FALSE constants of this class:
            // CreateAttribute1(AttributeTypes.CKA_TOKEN, CK_TRUE) yields length 1 with the single
            // byte 1.
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = 1,
            };
            // Allocates a single byte; the caller owns it and must release it through FreeBuffer.
            attr.AllocBuffer();

            // Writes the one byte unchanged; no conversion takes place.
            Marshal.WriteByte(attr.pValue, value);
            return attr;
        }

        /// <summary>
        /// 引数typeの値のattributeを作成する
        /// プロパティul_value_len,p_valueはIntPtr.Size固定長の値メモリ長、及び値のポインタを格納する
        /// </summary>
        /// <param name="type">属性タイプの値</param>
        /// <param name="ptr">引数値のポインタ</param>
        /// <returns>属性タイプに格納されているタイプの値を格納した属性</returns>
        public static CK_ATTRIBUTE CreateAttributePtr(uint type, IntPtr ptr)
        {
            // The length is IntPtr.Size, which is 8 in a 64-bit process. The buffer holds the
            // pointer value itself, not the data it points to.
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = (UInt64)IntPtr.Size,
            };
            // Only the pointer-sized slot is allocated here. The memory that ptr refers to is not
            // owned by the attribute, and FreeBuffer does not release it.
            attr.AllocBuffer();

            // Stores the address so native code reads a pointer from pValue. The target memory
            // must stay valid for as long as the attribute is in use.
            Marshal.WriteIntPtr(attr.pValue, ptr);
            return attr;
        }

        /// <summary>
        /// 引数typeの値のattributeを作成する
        /// プロパティul_value_len,p_valueは引数のbyte配列をコピーした値を格納する
        /// </summary>
        /// <param name="type">属性タイプの値</param>
        /// <param name="data">引数値のbyte配列</param>
        /// <returns>属性タイプに格納されているタイプの値を格納した属性</returns>
        public static CK_ATTRIBUTE CreateAttributeData(uint type, byte[] data)
        {
            // data.Length is read before any allocation, so a null array throws at this point and
            // leaves nothing to free.
            var attr = new CK_ATTRIBUTE
            {
                type = type,
                pValue = IntPtr.Zero,
                ulValueLen = (UInt64)data.Length,
            };
            // Allocates exactly data.Length bytes; for example, a 3-byte array gives ulValueLen 3
            // and a 3-byte buffer.
            attr.AllocBuffer();

            // Copies the managed bytes into the unmanaged buffer, so later changes to the array do
            // not affect the attribute.
            Marshal.Copy(data, 0, attr.pValue, data.Length);
            return attr;
        }

        /// <summary>
        /// 属性で確保された配列のすべてのデータバッファを確保する
        /// </summary>
        public static void AllocAttributeArray(CK_ATTRIBUTE[] list)
        {
            // Indexing list[cx] calls AllocBuffer on the element stored in the array itself, not
            // on a copy, so the new pValue stays in the array.
            for (var cx = 0; cx < list.Length; cx++)
            {
                // Each element is sized from its own current ulValueLen. A buffer it already holds
                // is freed and replaced, and elements with length 0 end up with pValue zero.
                list[cx].AllocBuffer();
            }
        }

        /// <summary>
        /// 属性で確保された配列のすべてのデータバッファを解放する
        /// </summary>
        public static void FreeAttributeArray(CK_ATTRIBUTE[] list)
        {
            // Releases every element's buffer in place. Running it again finds every pValue zero
            // and does nothing, but struct copies made elsewhere still hold the old addresses.
            for (var cx = 0; cx < list.Length; cx++)
            {
                // Zero pValue entries, such as those from CreateAttributeNone, are skipped inside
                // FreeBuffer.
                list[cx].FreeBuffer();
            }
        }

        /// <summary>
        /// ONE-ONCE LOADパターンで初期化を行う
        /// </summary>
        /// <returns>失敗の場合は false を返す</returns>
        public static bool OneOnceInit()
        {
            // Passes whatever GetLibraryPath found, including an empty string when the file or key
            // is missing; the overload below decides success by the resulting handle.
            return OneOnceInit(GetLibraryPath());
        }
        /// <summary>
        /// Overload that takes an explicit library path instead of reading the config file.
        /// </summary>
        public static bool OneOnceInit(string libPath)
        {
            // Loads only when no handle is stored yet. After one success, later calls ignore
            // libPath and keep the first library, and nothing here ever unloads it.
            if (IntPtr.Zero == JPKIMacNativeInterop.kJPKIPKCS11SignHandle)
            {
                // Passes the flag value 0 to dlopen; a failed load leaves the handle zero, so a
                // later call tries again.
                JPKIMacNativeInterop.kJPKIPKCS11SignHandle = Dlfcn.dlopen(libPath, 0x0);
            }

            // Checked after the load attempt, so this covers both a fresh failure and a handle
            // kept from an earlier call.
            if (IntPtr.Zero == JPKIMacNativeInterop.kJPKIPKCS11SignHandle)
            {
                return false;
            }
            // True means kJPKIPKCS11SignHandle is set and GetFunctionList can resolve symbols
            // through it.
            return true;
        }
        /// <summary>
        /// Returns the value of the first pathSign= line in PATH, or an empty string when none is
        /// found.
        /// </summary>
        public static string GetLibraryPath()
        {
            // A missing file gives an empty string instead of an exception; other I/O errors, such
            // as missing read permission, still surface from FileStream.
            if (!File.Exists(PATH))
                // 読み込むファイルが無ければ、ファイル読み込みは行わない
                return string.Empty;

            // Disposing the StreamReader also closes the FileStream it wraps, so the file is
            // released on every return path.
            using (StreamReader sr = new(new FileStream(PATH, FileMode.Open, FileAccess.Read)))
            {
                // Builds "pathSign=" once, outside the loop.
                string keyPrefix = KEY_SIGN + "=";
                // ReadLine returns null at end of file, which fails the pattern and ends the loop;
                // line endings are already stripped.
                while (sr.ReadLine() is string line)
                {
                    // Ordinal, case-sensitive match at the very start of the line, so leading
                    // spaces or "PathSign=" do not match. The first matching line wins.
                    if (line.StartsWith(keyPrefix, StringComparison.Ordinal) == true)
                    {
                        // Replace removes every occurrence of the prefix, not only the first.
                        // "pathSign=abc" yields "abc", and the rest of the line is returned
                        // untrimmed.
                        return line.Replace(keyPrefix, "");
                    }
                }
            }

            // Reached when the file has no pathSign= line, so callers see the same empty result as
            // for a missing file.
            return string.Empty;
        }


        #region インナー関数定義

        /// <summary>
        /// JPKIネイティブに定義されている関数リストの各関数のデリゲート
        /// Deleger Func = (Deleger)Marshal.GetDelegateForFunctionPointer(CK_FUNCTION.p, typeof(Deleger));
        /// val retValue = Func(引数) のような形で呼び出し可能
        /// </summary>
        public class FunctionDelegates
        {
            /// <summary>
            /// Every function in this set returns CK_RV, an 8-byte unsigned long, read as its low
            /// 4 bytes (U4) into UInt32; every ResultValues code fits there. CK_ULONG parameters
            /// are 8-byte UInt64 values.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_CloseAllSessions(UInt64 slotID);

            /// <summary>
            /// Ends one session, identified by a handle from C_OpenSession.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_CloseSession(UInt64 hSession);

            /// <summary>
            /// Single-part digest. pDigest must point to unmanaged memory large enough for the
            /// result, and the library writes the produced length through pulDigestLen.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Digest(UInt64 hSession, IntPtr pData, [MarshalAs(UnmanagedType.U8)] UInt64 ulDataLen, IntPtr pDigest, [MarshalAs(UnmanagedType.U8)] out UInt64 pulDigestLen);

            /// <summary>
            /// Finishes a multi-part digest begun with C_DigestInit and C_DigestUpdate, writing the
            /// result to pDigest.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_DigestFinal(UInt64 hSession, IntPtr pDigest, [MarshalAs(UnmanagedType.U8)] out UInt64 pulDigestLen);

            /// <summary>
            /// The mechanism is passed by reference as a 24-byte CK_MECHANISM; for a hash,
            /// mechanism holds a MechanismTypes value such as CKM_SHA256, widened to 64 bits.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_DigestInit(UInt64 hSession, ref CK_MECHANISM pMechanism);

            /// <summary>
            /// Feeds the value of the key object with handle hKey into the digest that is running.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_DigestKey(UInt64 hSession, UInt64 hKey);

            /// <summary>
            /// Adds one chunk of pPart bytes to the running digest; it can be called repeatedly
            /// between Init and Final.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_DigestUpdate(UInt64 hSession, IntPtr pPart, [MarshalAs(UnmanagedType.U8)] UInt64 ulPartLen);

            /// <summary>
            /// Counterpart of C_Initialize; takes a reserved pointer argument.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Finalize(IntPtr pReserved);

            /// <summary>
            /// The native side writes up to ulMaxObjectCount handles into phObject and reports the
            /// actual count in pulObjectCount. The array must be at least that long, and 0 written
            /// means no more matches.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_FindObjects(UInt64 hSession, [MarshalAs(UnmanagedType.LPArray)] UInt64[] phObject, [MarshalAs(UnmanagedType.U8)] UInt64 ulMaxObjectCount, [MarshalAs(UnmanagedType.U8)] out UInt64 pulObjectCount);

            /// <summary>
            /// Ends the search that C_FindObjectsInit started on the session.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_FindObjectsFinal(UInt64 hSession);

            /// <summary>
            /// The template array is passed as a contiguous native array of 24-byte CK_ATTRIBUTE
            /// entries; ulCount says how many of them the search matches against.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_FindObjectsInit(UInt64 hSession, [MarshalAs(UnmanagedType.LPArray)] CK_ATTRIBUTE[] pTemplate, [MarshalAs(UnmanagedType.U8)] UInt64 ulCount);

            /// <summary>
            /// [In, Out] makes the library's updates to each element, including ulValueLen, come
            /// back into the managed array. Values are written into the pValue buffers the caller
            /// allocated.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_GetAttributeValue(UInt64 hSession, UInt64 hObject, [MarshalAs(UnmanagedType.LPArray), In, Out] CK_ATTRIBUTE[] pTemplate, [MarshalAs(UnmanagedType.U8)] UInt64 ulCount);

            /// <summary>
            /// CK_INFO contains fixed arrays, so it is marshalled by copying in and back out rather
            /// than by passing the managed struct directly.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_GetInfo(ref CK_INFO pInfo);

            /// <summary>
            /// Fills CK_SLOT_INFO for the slot ID obtained from C_GetSlotList.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_GetSlotInfo(UInt64 slotID, ref CK_SLOT_INFO pInfo);

            /// <summary>
            /// tokenPresent is sent as one byte. pSlotList receives the slot IDs and pulCount the
            /// number of them; each ID is a 64-bit value.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_GetSlotList([MarshalAs(UnmanagedType.U1)] bool tokenPresent, [MarshalAs(UnmanagedType.LPArray)] UInt64[] pSlotList, out UInt64 pulCount);

            /// <summary>
            /// Fills CK_TOKEN_INFO for a slot; the fixed-size text fields come back as raw bytes.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_GetTokenInfo(UInt64 slotID, ref CK_TOKEN_INFO pInfo);

            /// <summary>
            /// Takes a single pointer argument; this is the first table function called, which
            /// needs the table from GetFunctionList.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Initialize(IntPtr pReserved);

            /// <summary>
            /// The PIN is sent as a null-terminated UTF-8 string. ulPinLen counts its UTF-8 bytes,
            /// so a four-digit ASCII PIN gives 4. userType takes a UserTypes value widened to 64
            /// bits.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Login(UInt64 hSession, [MarshalAs(UnmanagedType.U8)] UInt64 userType, [MarshalAs(UnmanagedType.LPUTF8Str)] string pPin, [MarshalAs(UnmanagedType.U8)] Int64 ulPinLen);

            /// <summary>
            /// Logs the user out of the session that C_Login used.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Logout(UInt64 hSession);

            /// <summary>
            /// flags combine SessionFlags values; CKF_SERIAL_SESSION | CKF_RW_SESSION gives 0x6.
            /// phSession receives the handle that the other session calls take.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_OpenSession(UInt64 slotID, UInt64 flags, IntPtr pApplication, IntPtr Notify, out UInt64 phSession);

            /// <summary>
            /// Signs pData in one step after C_SignInit. The signature is written to pSignature and
            /// its byte count to pulSignatureLen.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Sign(UInt64 hSession, IntPtr pData, [MarshalAs(UnmanagedType.U8)] UInt64 ulDataLen, IntPtr pSignature, [MarshalAs(UnmanagedType.U8)] out UInt64 pulSignatureLen);

            /// <summary>
            /// Starts a signing operation on the session with a mechanism and a key handle, such as
            /// one returned by C_FindObjects.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_SignInit(UInt64 hSession, ref CK_MECHANISM pMechanism, UInt64 hKey);

            /// <summary>
            /// Single-part verification of pSignature over pData; the signature length is passed by
            /// value here, not returned.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_Verify(UInt64 hSession, IntPtr pData, [MarshalAs(UnmanagedType.U8)] UInt64 ulDataLen, IntPtr pSignature, [MarshalAs(UnmanagedType.U8)] UInt64 ulSignatureLen);

            /// <summary>
            /// Completes a multi-part verification against the given signature.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_VerifyFinal(UInt64 hSession, IntPtr pSignature, [MarshalAs(UnmanagedType.U8)] UInt64 ulSignatureLen);

            /// <summary>
            /// Starts verification with a mechanism and a key handle, mirroring C_SignInit.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_VerifyInit(UInt64 hSession, ref CK_MECHANISM pMechanism, UInt64 hKey);

            /// <summary>
            /// Adds one data chunk to a running multi-part verification.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            public delegate UInt32 C_VerifyUpdate(UInt64 hSession, IntPtr pPart, [MarshalAs(UnmanagedType.U8)] UInt64 ulPartLen);

        }

        /// <summary>
        /// 属性を管理するクラス
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CK_ATTRIBUTE
        {
            /// <summary>
            /// 属性の種類
            /// </summary>
            public UInt64 type;

            /// <summary>
            /// 値を保持するバッファのポインタ
            /// </summary>
            public IntPtr pValue;

            /// <summary>
            /// 値を保持するバッファの長さ
            /// </summary>
            public UInt64 ulValueLen;

            /// <summary>
            /// 属性値として必要とされるバッファを割り当てます
            /// </summary>
            public void AllocBuffer()
            {
                // Frees any earlier buffer first, so sizing an attribute again does not leak the
                // previous CoTaskMem block.
                FreeBuffer();
                // A length of 0 leaves pValue zero, so a zero-length attribute never owns memory.
                if (ulValueLen > 0)
                {
                    // Memory from AllocCoTaskMem is not zeroed, so its contents are undefined
                    // until they are written or filled by the library.
                    pValue = Marshal.AllocCoTaskMem((int)ulValueLen);
                }
            }

            /// <summary>
            /// 属性値として必要とされるバッファを割り当てます
            /// </summary>
            /// <param name="size">割り当てるサイズ</param>
            public void AllocBufferWithLength(int size)
            {
                // Sets the length before AllocBuffer, which reads ulValueLen; for example, size
                // 256 replaces any old buffer with a fresh 256-byte one.
                ulValueLen = ((uint)size);
                AllocBuffer();
            }

            /// <summary>
            /// 属性値として必要としているバッファを解放します
            /// </summary>
            public void FreeBuffer()
            {
                // The zero check means repeated FreeBuffer calls on the same instance do nothing
                // after the first.
                if (pValue != IntPtr.Zero)
                {
                    // Must be paired with the AllocCoTaskMem in AllocBuffer; the buffers made by
                    // every helper in this class come from there.
                    Marshal.FreeCoTaskMem(pValue);
                    // Clearing the field keeps this instance from releasing the same block twice.
                    pValue = IntPtr.Zero;
                }
            }
        }                       // structure CK_ATTRIBUTE

        /// <summary>
        /// 属性に指定する属性タイプの定義
        /// </summary>
        public static class AttributeTypes
        {
            /// <summary>オブジェクトのクラスを表す定数</summary>
            public const UInt32 CKA_CLASS = 0x00000000;

            /// <summary>セッションオブジェクトかどうかを示す定数</summary>
            public const UInt32 CKA_TOKEN = 0x00000001;

            /// <summary>プライベートオブジェクトかどうかを示す定数</summary>
            public const UInt32 CKA_PRIVATE = 0x00000002;

            /// <summary>アプリケーション定義の文字列用定数</summary>
            public const UInt32 CKA_LABEL = 0x00000003;

            /// <summary>アプリケーション定義の文字列用定数</summary>
            public const UInt32 CKA_APPLICATION = 0x00000010;

            /// <summary>保存された値の定数</summary>
            public const UInt32 CKA_VALUE = 0x00000011;

            /// <summary>
            /// These codes go into the type field of CK_ATTRIBUTE; the helpers widen them from
            /// UInt32 to the 64-bit field.
            /// </summary>
            public const UInt32 CKA_OBJECT_ID = 0x00000012;

            /// <summary>証明書の種類の定数</summary>
            public const UInt32 CKA_CERTIFICATE_TYPE = 0x00000080;

            /// <summary>証明書発行者の定数</summary>
            public const UInt32 CKA_ISSUER = 0x00000081;

            /// <summary>証明書のシリアル番号の定数</summary>
            public const UInt32 CKA_SERIAL_NUMBER = 0x00000082;

            public const UInt32 CKA_AC_ISSUER = 0x00000083;

            public const UInt32 CKA_OWNER = 0x00000084;

            public const UInt32 CKA_ATTR_TYPES = 0x00000085;

            public const UInt32 CKA_TRUSTED = 0x00000086;

            public const UInt32 CKA_CERTIFICATE_CATEGORY = 0x00000087;

            public const UInt32 CKA_JAVA_MIDP_SECURITY_DOMAIN = 0x00000088;

            public const UInt32 CKA_URL = 0x00000089;

            public const UInt32 CKA_HASH_OF_SUBJECT_PUBLIC_KEY = 0x0000008a;

            public const UInt32 CKA_HASH_OF_ISSUER_PUBLIC_KEY = 0x0000008b;

            public const UInt32 CKA_CHECK_VALUE = 0x00000090;

            public const UInt32 CKA_KEY_TYPE = 0x00000100;

            public const UInt32 CKA_SUBJECT = 0x00000101;

            public const UInt32 CKA_ID = 0x00000102;

            public const UInt32 CKA_SENSITIVE = 0x00000103;

            public const UInt32 CKA_ENCRYPT = 0x00000104;

            public const UInt32 CKA_DECRYPT = 0x00000105;

            public const UInt32 CKA_WRAP = 0x00000106;

            public const UInt32 CKA_UNWRAP = 0x00000107;

            public const UInt32 CKA_SIGN = 0x00000108;

            public const UInt32 CKA_SIGN_RECOVER = 0x00000109;

            public const UInt32 CKA_VERIFY = 0x0000010a;

            public const UInt32 CKA_VERIFY_RECOVER = 0x0000010b;

            public const UInt32 CKA_DERIVE = 0x0000010c;

            public const UInt32 CKA_START_DATE = 0x00000110;

            public const UInt32 CKA_END_DATE = 0x00000111;

            /// <summary>公開鍵用係数(n)を示す定数</summary>
            public const UInt32 CKA_MODULUS = 0x00000120;

            /// <summary>公開鍵の鍵長(n)を示す定数</summary>
            public const UInt32 CKA_MODULUS_BITS = 0x00000121;

            /// <summary>公開鍵の公開指数(e)を示す定数</summary>
            public const UInt32 CKA_PUBLIC_EXPONENT = 0x00000122;

            /// <summary>秘密鍵の秘密指数(d)を示す定数</summary>
            public const UInt32 CKA_PRIVATE_EXPONENT = 0x00000123;

            /// <summary>秘密鍵の素数p1を示す定数</summary>
            public const UInt32 CKA_PRIME_1 = 0x00000124;

            /// <summary>秘密鍵の素数p2を示す定数</summary>
            public const UInt32 CKA_PRIME_2 = 0x00000125;

            /// <summary>秘密鍵の秘密指数d1を示す定数</summary>
            public const UInt32 CKA_EXPONENT_1 = 0x00000126;

            /// <summary>秘密鍵の秘密指数d2を示す定数</summary>
            public const UInt32 CKA_EXPONENT_2 = 0x00000127;

            /// <summary>秘密鍵の係数qInvを示す定数</summary>
            public const UInt32 CKA_COEFFICIENT = 0x00000128;

            public const UInt32 CKA_PRIME = 0x00000130;

            public const UInt32 CKA_SUBPRIME = 0x00000131;

            public const UInt32 CKA_BASE = 0x00000132;

        }                       // class AttributeTypes

        /// <summary>
        /// JPKIネイティブライブラリの構造に対して、すべての関数を列挙した構造体
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CK_FUNCTION_LIST
        {
            /// <summary>JPKIネイティブのバージョン情報</summary>
            public CK_VERSION version;

            // ネイティブライブラリ宣言文の関数リストの順となっている
            public FunctionDelegates.C_Initialize           C_Initialize;
            /// <summary>
            /// Because of Pack = 8, this first function pointer starts at offset 8, after the
            /// 2-byte CK_VERSION and 6 bytes of padding, matching the native table.
            /// </summary>
            public FunctionDelegates.C_Finalize             C_Finalize;
            public FunctionDelegates.C_GetInfo              C_GetInfo;
            /// <summary>
            /// Each private IntPtr holds the slot of a function this class does not wrap. Removing
            /// or reordering one shifts every later delegate onto the wrong native function.
            /// </summary>
            private IntPtr                                  C_GetFunctionList;
            public FunctionDelegates.C_GetSlotList          C_GetSlotList;
            public FunctionDelegates.C_GetSlotInfo          C_GetSlotInfo;
            public FunctionDelegates.C_GetTokenInfo         C_GetTokenInfo;
            private IntPtr                                  C_GetMechanismList;
            private IntPtr                                  C_GetMechanismInfo;
            private IntPtr                                  C_InitToken;
            private IntPtr                                  C_InitPIN;
            private IntPtr                                  C_SetPIN;
            public FunctionDelegates.C_OpenSession          C_OpenSession;
            public FunctionDelegates.C_CloseSession         C_CloseSession;
            public FunctionDelegates.C_CloseAllSessions     C_CloseAllSessions;
            private IntPtr                                  C_GetSessionInfo;
            private IntPtr                                  C_GetOperationState;
            private IntPtr                                  C_SetOperationState;
            public FunctionDelegates.C_Login                C_Login;
            public FunctionDelegates.C_Logout               C_Logout;
            private IntPtr                                  C_CreateObject;
            private IntPtr                                  C_CopyObject;
            private IntPtr                                  C_DestroyObject;
            private IntPtr                                  C_GetObjectSize;
            public FunctionDelegates.C_GetAttributeValue    C_GetAttributeValue;
            private IntPtr                                  C_SetAttributeValue;
            public FunctionDelegates.C_FindObjectsInit      C_FindObjectsInit;
            public FunctionDelegates.C_FindObjects          C_FindObjects;
            public FunctionDelegates.C_FindObjectsFinal     C_FindObjectsFinal;
            private IntPtr                                  C_EncryptInit;
            private IntPtr                                  C_Encrypt;
            private IntPtr                                  C_EncryptUpdate;
            private IntPtr                                  C_EncryptFinal;
            private IntPtr                                  C_DecryptInit;
            private IntPtr                                  C_Decrypt;
            private IntPtr                                  C_DecryptUpdate;
            private IntPtr                                  C_DecryptFinal;
            public FunctionDelegates.C_DigestInit           C_DigestInit;
            public FunctionDelegates.C_Digest               C_Digest;
            public FunctionDelegates.C_DigestUpdate         C_DigestUpdate;
            public FunctionDelegates.C_DigestKey            C_DigestKey;
            public FunctionDelegates.C_DigestFinal          C_DigestFinal;
            public FunctionDelegates.C_SignInit             C_SignInit;
            public FunctionDelegates.C_Sign                 C_Sign;
            private IntPtr                                  C_SignUpdate;
            private IntPtr                                  C_SignFinal;
            private IntPtr                                  C_SignRecoverInit;
            private IntPtr                                  C_SignRecover;
            public FunctionDelegates.C_VerifyInit           C_VerifyInit;
            public FunctionDelegates.C_Verify               C_Verify;
            public FunctionDelegates.C_VerifyUpdate         C_VerifyUpdate;
            public FunctionDelegates.C_VerifyFinal          C_VerifyFinal;
            private IntPtr                                  C_VerifyRecoverInit;
            private IntPtr                                  C_VerifyRecover;
            private IntPtr                                  C_DigestEncryptUpdate;
            private IntPtr                                  C_DecryptDigestUpdate;
            private IntPtr                                  C_SignEncryptUpdate;
            private IntPtr                                  C_DecryptVerifyUpdate;
            private IntPtr                                  C_GenerateKey;
            private IntPtr                                  C_GenerateKeyPair;
            private IntPtr                                  C_WrapKey;
            private IntPtr                                  C_UnwrapKey;
            private IntPtr                                  C_DeriveKey;
            private IntPtr                                  C_SeedRandom;
            private IntPtr                                  C_GenerateRandom;
            private IntPtr                                  C_GetFunctionStatus;
            private IntPtr                                  C_CancelFunction;
            /// <summary>
            /// Last slot of the table; the struct must end at the same entry count as the native
            /// list so that its full size is read.
            /// </summary>
            private IntPtr                                  C_WaitForSlotEvent;
        }                           // structure CK_FUNCTION_LIST

        /// <summary>ライブラリ情報を表す構造体</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CK_INFO
        {
            /// <summary>
            /// Two single-byte fields, so this struct starts with 2 bytes.
            /// </summary>
            public CK_VERSION cryptokiVersion;

            /// <summary>
            /// ByValArray copies exactly 32 bytes inline, at offsets 2 to 33, as raw bytes; turning
            /// them into text is left to the caller.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;

            /// <summary>
            /// Aligned to 8 under Pack = 8, so 2 + 32 = 34 is padded to offset 40.
            /// </summary>
            public UInt64 flags;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] libraryDescription;

            /// <summary>
            /// Starts at offset 40 + 8 + 32 = 80; total size rounds from 82 up to 88.
            /// </summary>
            public CK_VERSION libraryVersion;
        }                           // structure CK_INFO


        /// <summary>暗号機構を表す構造体</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CK_MECHANISM
        {
            /// <summary>
            /// Holds a MechanismTypes code, such as CKM_SHA256, widened to 64 bits.
            /// </summary>
            public UInt64 mechanism;

            /// <summary>
            /// Points to mechanism parameters; it is IntPtr.Zero when the mechanism takes none.
            /// </summary>
            public IntPtr pParameter;

            /// <summary>
            /// Byte length of pParameter; with three 8-byte fields the struct is 24 bytes.
            /// </summary>
            public UInt64 ulParameterLen;
        }                       // structure CK_MECHANISM

        /// <summary>スロット情報</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CK_SLOT_INFO
        {
            /// <summary>
            /// 64 inline bytes at offsets 0 to 63.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] slotDescription;

            /// <summary>
            /// 32 inline bytes at offsets 64 to 95.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;

            /// <summary>
            /// 64 + 32 = 96 is already a multiple of 8, so flags sits at 96 with no padding.
            /// </summary>
            public UInt64 flags;

            /// <summary>
            /// Offset 104, directly after flags.
            /// </summary>
            public CK_VERSION hardwareVersion;

            /// <summary>
            /// Offset 106; total size rounds from 108 up to 112.
            /// </summary>
            public CK_VERSION firmwareVersion;
        }                           // structure CK_SLOT_INFO

        /// <summary>トークン情報を表す構造体</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CK_TOKEN_INFO
        {
            /// <summary>
            /// The four fixed arrays take 32 + 32 + 16 + 16 = 96 bytes at the start of the struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] label;

            /// <summary>
            /// Offsets 32 to 63.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;

            /// <summary>
            /// Offsets 64 to 79.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] model;

            /// <summary>
            /// Offsets 80 to 95.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] serialNumber;

            /// <summary>
            /// Offset 96, already 8-aligned.
            /// </summary>
            public UInt64 flags;

            /// <summary>
            /// This and the nine counters after it follow flags at 8 bytes each, ending at offset
            /// 96 + 88 = 184.
            /// </summary>
            public UInt64 ulMaxSessionCount;

            /// <summary>
            /// Offset 112.
            /// </summary>
            public UInt64 ulSessionCount;

            /// <summary>
            /// Offset 120.
            /// </summary>
            public UInt64 ulMaxRwSessionCount;

            /// <summary>
            /// Offset 128.
            /// </summary>
            public UInt64 ulRwSessionCount;

            /// <summary>
            /// Offset 136.
            /// </summary>
            public UInt64 ulMaxPinLen;

            /// <summary>
            /// Offset 144.
            /// </summary>
            public UInt64 ulMinPinLen;

            /// <summary>
            /// Offset 152.
            /// </summary>
            public UInt64 ulTotalPublicMemory;

            /// <summary>
            /// Offset 160.
            /// </summary>
            public UInt64 ulFreePublicMemory;

            /// <summary>
            /// Offset 168.
            /// </summary>
            public UInt64 ulTotalPrivateMemory;

            /// <summary>
            /// Offset 176; the last 8-byte field before the version pair.
            /// </summary>
            public UInt64 ulFreePrivateMemory;

            /// <summary>
            /// Offset 184.
            /// </summary>
            public CK_VERSION hardwareVersion;

            /// <summary>
            /// Offset 186.
            /// </summary>
            public CK_VERSION firmwareVersion;

            /// <summary>
            /// 16 bytes at offsets 188 to 203; total size rounds from 204 up to 208.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] utcTime;
        }                           // structure CK_TOKEN_INFO

        /// <summary>バージョン情報を表す構造体</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CK_VERSION
        {
            /// <summary>
            /// Pack = 1 and two U1 fields make this struct exactly 2 bytes, with no padding of its
            /// own.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte major;

            /// <summary>
            /// Offset 1.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte minor;
        }

        /// <summary>
        /// Private signature used only by GetFunctionList; the ref IntPtr lets the library write
        /// back the address of its function table.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 InternalGetFunctionList(ref IntPtr ppFunctionList);

        /// <summary>暗号化機構の定義を表す定数のクラス</summary>
        public static class MechanismTypes
        {
            /// <summary>PCKS#1のRSA暗号化機構</summary>
            public const UInt32 CKM_RSA_PKCS = 0x00000001;

            /// <summary>sha1ハッシュのRSA暗号化機構</summary>
            public const UInt32 CKM_SHA_1 = 0x00000220;

            /// <summary>SHA-256ハッシュのRSA暗号化機構</summary>
            public const UInt32 CKM_SHA256 = 0x00000250;
        }                           // class MechanismTypes

        /// <summary>オブジェクトクラスの種類を表す定数のクラス</summary>
        public static class ObjectClasses
        {
            /// <summary>DATAオブジェクトを表す定数</summary>
            public const UInt32 CKO_DATA = 0x00000000;

            /// <summary>CERTIFICATEオブジェクトを表す定数</summary>
            public const UInt32 CKO_CERTIFICATE = 0x00000001;

            /// <summary>PUBLIC_KEYオブジェクトを表す定数</summary>
            public const UInt32 CKO_PUBLIC_KEY = 0x00000002;

            /// <summary>PRIVATE_KEYオブジェクトを表す定数</summary>
            public const UInt32 CKO_PRIVATE_KEY = 0x00000003;

            /// <summary>SECRET_KEYオブジェクトを表す定数</summary>
            public const UInt32 CKO_SECRET_KEY = 0x00000004;

            /// <summary>HW_FEATUREオブジェクトを表す定数</summary>
            public const UInt32 CKO_HW_FEATURE = 0x00000005;

            /// <summary>DOMAIN_PARAMETERSオブジェクトを表す定数</summary>
            public const UInt32 CKO_DOMAIN_PARAMETERS = 0x00000006;

            /// <summary>暗号機構オブジェクトを表す定数</summary>
            public const UInt32 CKO_MECHANISM = 0x00000007;

        }                       // class ObjectClasses

        /// <summary>
        /// JPKIネイティブの処理結果を表す定数のクラス
        /// 処理成功時は０、失敗時はそれ以外の値を保持する
        /// </summary>
        public static class ResultValues
        {
            /// <summary>
            /// The one value IsSucceeded accepts; every other code is a failure.
            /// </summary>
            public const UInt32 CKR_OK = 0x00000000;

            public const UInt32 CKR_CANCEL = 0x00000001;

            public const UInt32 CKR_HOST_MEMORY = 0x00000002;

            public const UInt32 CKR_SLOT_ID_INVALID = 0x00000003;

            public const UInt32 CKR_GENERAL_ERROR = 0x00000005;

            public const UInt32 CKR_FUNCTION_FAILED = 0x00000006;

            public const UInt32 CKR_ARGUMENTS_BAD = 0x00000007;

            public const UInt32 CKR_NO_EVENT = 0x00000008;

            public const UInt32 CKR_NEED_TO_CREATE_THREADS = 0x00000009;

            public const UInt32 CKR_CANT_LOCK = 0x0000000A;

            public const UInt32 CKR_ATTRIBUTE_READ_ONLY = 0x00000010;

            public const UInt32 CKR_ATTRIBUTE_SENSITIVE = 0x00000011;

            public const UInt32 CKR_ATTRIBUTE_TYPE_INVALID = 0x00000012;

            public const UInt32 CKR_ATTRIBUTE_VALUE_INVALID = 0x00000013;

            public const UInt32 CKR_DATA_INVALID = 0x00000020;

            public const UInt32 CKR_DATA_LEN_RANGE = 0x00000020;

            public const UInt32 CKR_DEVICE_ERROR = 0x00000030;

            public const UInt32 CKR_DEVICE_MEMORY = 0x00000031;

            public const UInt32 CKR_DEVICE_REMOVED = 0x00000032;

            public const UInt32 CKR_ENCRYPTED_DATA_INVALID = 0x00000040;

            public const UInt32 CKR_ENCRYPTED_DATA_LEN_RANGE = 0x00000041;

            public const UInt32 CKR_FUNCTION_CANCELED = 0x00000050;

            public const UInt32 CKR_FUNCTION_NOT_PARALLEL = 0x00000051;

            public const UInt32 CKR_FUNCTION_NOT_SUPPORTED = 0x00000054;

            public const UInt32 CKR_KEY_HANDLE_INVALID = 0x00000060;

            public const UInt32 CKR_KEY_SIZE_RANGE = 0x00000062;

            public const UInt32 CKR_KEY_TYPE_INCONSISTENT = 0x00000063;

            public const UInt32 CKR_KEY_NOT_NEEDED = 0x00000064;

            public const UInt32 CKR_KEY_CHANGED = 0x00000065;

            public const UInt32 CKR_KEY_NEEDED = 0x00000066;

            public const UInt32 CKR_KEY_INDIGESTIBLE = 0x00000067;

            public const UInt32 CKR_KEY_FUNCTION_NOT_PERMITTED = 0x00000068;

            public const UInt32 CKR_KEY_NOT_WRAPPABLE = 0x00000069;

            public const UInt32 CKR_KEY_UNEXTRACTABLE = 0x0000006A;

            public const UInt32 CKR_MECHANISM_INVALID = 0x00000070;

            public const UInt32 CKR_MECHANISM_PARAM_INVALID = 0x00000071;

            public const UInt32 CKR_OBJECT_HANDLE_INVALID = 0x00000082;

            public const UInt32 CKR_OPERATION_ACTIVE = 0x00000090;

            public const UInt32 CKR_OPERATION_NOT_INITIALIZED = 0x00000091;

            /// <summary>
            /// A wrong PIN passed to C_Login comes back as this code.
            /// </summary>
            public const UInt32 CKR_PIN_INCORRECT = 0x000000A0;

            public const UInt32 CKR_PIN_INVALID = 0x000000A1;

            public const UInt32 CKR_PIN_LEN_RANGE = 0x000000A2;

            public const UInt32 CKR_PIN_EXPIRED = 0x000000A3;

            /// <summary>
            /// The library reports that the PIN is locked.
            /// </summary>
            public const UInt32 CKR_PIN_LOCKED = 0x000000A4;

            public const UInt32 CKR_SESSION_CLOSED = 0x000000B0;

            public const UInt32 CKR_SESSION_COUNT = 0x000000B1;

            public const UInt32 CKR_SESSION_HANDLE_INVALID = 0x000000B3;

            public const UInt32 CKR_SESSION_PARALLEL_NOT_SUPPORTED = 0x000000B4;

            public const UInt32 CKR_SESSION_READ_ONLY = 0x000000B5;

            public const UInt32 CKR_SESSION_EXISTS = 0x000000B6;

            public const UInt32 CKR_SESSION_READ_ONLY_EXISTS = 0x000000B7;

            public const UInt32 CKR_SESSION_READ_WRITE_SO_EXISTS = 0x000000B8;

            public const UInt32 CKR_SIGNATURE_INVALID = 0x000000C0;

            public const UInt32 CKR_SIGNATURE_LEN_RANGE = 0x000000C1;

            public const UInt32 CKR_TEMPLATE_INCOMPLETE = 0x000000D0;

            public const UInt32 CKR_TEMPLATE_INCONSISTENT = 0x000000D1;

            public const UInt32 CKR_TOKEN_NOT_PRESENT = 0x000000E0;

            public const UInt32 CKR_TOKEN_NOT_RECOGNIZED = 0x000000E1;

            public const UInt32 CKR_TOKEN_WRITE_PROTECTED = 0x000000E2;

            public const UInt32 CKR_UNWRAPPING_KEY_HANDLE_INVALID = 0x000000F0;

            public const UInt32 CKR_UNWRAPPING_KEY_SIZE_RANGE = 0x000000F1;

            public const UInt32 CKR_UNWRAPPING_KEY_TYPE_INCONSISTENT = 0x000000F2;

            public const UInt32 CKR_USER_ALREADY_LOGGED_IN = 0x00000100;

            public const UInt32 CKR_USER_NOT_LOGGED_IN = 0x00000101;

            public const UInt32 CKR_USER_PIN_NOT_INITIALIZED = 0x00000102;

            public const UInt32 CKR_USER_TYPE_INVALID = 0x00000103;

            public const UInt32 CKR_USER_ANOTHER_ALREADY_LOGGED_IN = 0x00000104;

            public const UInt32 CKR_USER_TOO_MANY_TYPES = 0x00000105;

            public const UInt32 CKR_WRAPPED_KEY_INVALID = 0x00000110;

            public const UInt32 CKR_WRAPPED_KEY_LEN_RANGE = 0x00000112;

            public const UInt32 CKR_WRAPPING_KEY_HANDLE_INVALID = 0x00000113;

            public const UInt32 CKR_WRAPPING_KEY_SIZE_RANGE = 0x00000114;

            public const UInt32 CKR_WRAPPING_KEY_TYPE_INCONSISTENT = 0x00000115;

            public const UInt32 CKR_RANDOM_SEED_NOT_SUPPORTED = 0x00000120;

            public const UInt32 CKR_RANDOM_NO_RNG = 0x00000121;

            public const UInt32 CKR_DOMAIN_PARAMS_INVALID = 0x00000130;

            /// <summary>
            /// The output buffer given to a call was smaller than the data it had to return.
            /// </summary>
            public const UInt32 CKR_BUFFER_TOO_SMALL = 0x00000150;

            public const UInt32 CKR_SAVED_STATE_INVALID = 0x00000160;

            public const UInt32 CKR_INFORMATION_SENSITIVE = 0x00000170;

            public const UInt32 CKR_STATE_UNSAVEABLE = 0x00000180;

            /// <summary>
            /// A table function was called before C_Initialize succeeded.
            /// </summary>
            public const UInt32 CKR_CRYPTOKI_NOT_INITIALIZED = 0x00000190;

            /// <summary>
            /// C_Initialize was called again without C_Finalize in between.
            /// </summary>
            public const UInt32 CKR_CRYPTOKI_ALREADY_INITIALIZED = 0x00000191;

            public const UInt32 CKR_MUTEX_BAD = 0x000001A0;

            public const UInt32 CKR_MUTEX_NOT_LOCKED = 0x000001A1;

            public const UInt32 CKR_NEW_PIN_MODE = 0x000001B0;

            public const UInt32 CKR_NEXT_OTP = 0x000001B1;

            /// <summary>
            /// Highest code listed here; codes the library returns outside this list still count as
            /// failures under IsFailed.
            /// </summary>
            public const UInt32 CKR_FUNCTION_REJECTED = 0x00000200;
        }                           // class ResultValues

        /// <summary>セッションのフラグを表す定数のクラス</summary>
        public static class SessionFlags
        {
            /// <summary>読み書き用セッションのフラグ</summary>
            public const UInt32 CKF_RW_SESSION = 0x00000002;

            /// <summary>暗号デバイスセッションのフラグ</summary>
            public const UInt32 CKF_SERIAL_SESSION = 0x00000004;
        }                       // class SessionFlags

        /// <summary>ユーザ種別を表す定数のクラス</summary>
        public static class UserTypes
        {
            /// <summary>SOユーザを表す定数</summary>
            public const UInt32 CKU_SO = 0x00000000;

            /// <summary>一般ユーザを表す定数</summary>
            public const UInt32 CKU_USER = 0x00000001;

            /// <summary>署名を提供する特定のプロセスのユーザを表す定数</summary>
            public const UInt32 CKU_CONTEXT_SPECIFIC = 0x00000002;

        }                       // class UserTypes
        #endregion
    }                           // class JPKIMacNativeInterop
}                               // namespace zentaLio.JPKI
