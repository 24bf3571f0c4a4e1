/*
 * Drives a PKCS#11 module through a fixed call order. OpenSession loads the library, initialises
 * it, takes the first slot with a token and opens a session. Login authenticates with a PIN, after
 * which certificates are read and data is signed, and Logout and CloseSession undo these steps in
 * turn. All calls share the session handle in hSession and the flags that tell the teardown
 * methods what to undo. Signing hashes the data with SHA-256 on the token, puts the digest after a
 * fixed byte prefix and signs that buffer with the RSA PKCS mechanism, using a private key found
 * by its modulus and exponent or a handle cached by InitPrivateKey for Sign2.
 */
using zentaLio.application.windsys.common;
using zentaLio.JPKI;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using static zentaLio.JPKI.JPKIMacNativeInterop;
using static zentaLio.JPKI.JPKIMacNativeInterop.AttributeTypes;
using static zentaLio.JPKI.JPKIMacNativeInterop.ObjectClasses;
using static zentaLio.JPKI.JPKIMacNativeInterop.MechanismTypes;

namespace zentaLio
{
    /// <summary>
    /// Subclasses decide through the two label checks which tokens and certificates are accepted;
    /// all session state lives in private fields, so an instance holds one session handle at a
    /// time.
    /// </summary>
    public abstract class Pkcs11Mac : Pkcs11Ex, Pkcs11
    {
        /// <summary>
        /// Filled by GetFunctionList in OpenSession; every later native call goes through it, so
        /// OpenSession must run before any other method.
        /// </summary>
        private CK_FUNCTION_LIST Functions = new();                 // ファンクションリスト
        private bool bInitialized = false;                          // C_Initialize呼出フラグ
        private bool bSessionOpened = false;                        // セッションオープンフラグ
        private bool bLogged = false;                               // ログインフラグ

        /// <summary>
        /// Meaningful only while bSessionOpened is true; the find, digest and sign operations all
        /// run on this one session one after another.
        /// </summary>
        private ulong hSession;                                     // セッションハンドル
        /// <summary>
        /// Label and certificate pairs from GetCertList, fetched on first use by GetCert, kept for
        /// later calls and fetched again while the list is empty.
        /// </summary>
        List<Tuple<string, X509Certificate2>>? BufferedCert = null;
        /// <summary>
        /// One-element array into which C_FindObjects writes the found key handle;
        /// AssignPrivateKeyObject recreates it with a fixed value.
        /// </summary>
        private ulong[]? PrivateKeyObject = null;                   // 下記PrivateKeyData格納object
        /// <summary>
        /// Holds the modulus the cached key was found with; a non-null value is what marks
        /// PrivateKeyObject as usable.
        /// </summary>
        private MemoryStream? PrivateKeyData = null;                // 引数として渡された秘密鍵Bit列.


        // 認証保持者以外で利用不許可のため、標準機能として対応
        protected abstract bool CheckTokenLabel(string label);
        /// <summary>
        /// Called once per certificate object read in GetCertList; returning false drops that
        /// certificate from the result.
        /// </summary>
        protected abstract bool CheckCertLabel(string label);

        /// <summary>
        /// PKCS#11 標準機能実装
        /// </summary>
        /// <remarks>
        /// ライブラリロード、初期化、スロット一覧取得、インターフェース取得, &#xD;
        /// セッションオープン
        /// </remarks>
        /// <exception cref="SignatureException"></exception>
        public void OpenSession()
        {

            // ライブラリロード
            if (!JPKIMacNativeInterop.OneOnceInit())
            {
                // A failed library load is logged with the library path and reported as E0002
                // before any PKCS#11 call is made.
                Log.Error(MessageLogCode.EL0003, JPKIMacNativeInterop.GetLibraryPath());
                throw new SignatureException(MessageCode.E0002, "JPKI");
            }

            // ファンクションリスト
            (var f_, var f_r_) = JPKIMacNativeInterop.GetFunctionList(ref Functions);
            if (!f_)
            {
                ThrowPkcs11Exception(f_r_, "GetFunctionList");
            }

            // 初期化
            var r = Functions.C_Initialize(0);
            if (JPKIMacNativeInterop.IsFailed(r) && r != ResultValues.CKR_CRYPTOKI_ALREADY_INITIALIZED) // 多重初期化時の応答. 問題ない
            {
                ThrowPkcs11Exception(r, "C_Initialize");
            }
            // Set only when this call initialised the library, so CloseSession calls C_Finalize only
            // then and leaves another instance's open session alone.
            bInitialized = r != ResultValues.CKR_CRYPTOKI_ALREADY_INITIALIZED;

            // スロット一覧取得
            ulong slotCount = 0;
            // The first call passes no buffer and only asks how many slots have a token present;
            // the array is sized from that count and filled by the second call.
            r = Functions.C_GetSlotList(true, null, out slotCount);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_GetSlotList");
            }
            // When no token is present the method stops here with E0004, so slot_ids[0] below
            // always exists.
            if (slotCount == 0)
            {
                Log.Error(MessageLogCode.EL0013, Array.Empty<object>());
                throw new SignatureException(MessageCode.E0004, Array.Empty<object>());
            }
            var slot_ids = new ulong[slotCount];
            r = Functions.C_GetSlotList(true, slot_ids, out slotCount);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_GetSlotList");
            }

            // スロット情報取得
            var token_info = new CK_TOKEN_INFO();
            // Only the first slot is used, even when several tokens are present.
            r = Functions.C_GetTokenInfo(slot_ids[0], ref token_info);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_GetTokenInfo");
            }
            // The token label is a fixed-width padded field, so it is trimmed before the subclass
            // compares it.
            var label = Encoding.Default.GetString(token_info.label).Trim();
            if (!CheckTokenLabel(label))
            {
                throw new SignatureException(MessageCode.E0006, Array.Empty<object>());
            }

            // セッションオープン
            r = Functions.C_OpenSession(slot_ids[0],               // slotId
                                    0x4/*CKF_SERIAL_SESSION*/,  // flags
                                    0,                          // pApplication
                                    0,                          // Notify
                                    out hSession                // Session
                                    );
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_OpenSession");
            }
            // Set only after C_OpenSession succeeds, so CloseSession never closes a handle that
            // was not opened.
            bSessionOpened = true;
        }

        /// <summary>
        /// PIN認証
        /// </summary>
        /// <param name="pin">PIN</param>
        /// <exception cref="SignatureException"></exception>
        public void Login(String pin)
        {
            // ログイン
            var r = Functions.C_Login(hSession, 1/*CKU_USER*/, pin, pin.Length);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_Login");
            }
            // bLogged is set before the key cache is reset so that Logout will call C_Logout; the
            // reset makes InitPrivateKey search again under the new login.
            bLogged = true;

            // 秘密鍵オブジェクトを初期化する.
            AssignPrivateKeyObject();
        }

        /// <summary>
        /// ログアウト
        /// </summary>
        /// <exception cref="SignatureException"></exception>
        public void Logout()
        {
            // The cached key handle is dropped first, even when no login is active, so
            // InitPrivateKey searches again after the next Login.
            AssignPrivateKeyObject();
            if (bLogged)
            {
                var r = Functions.C_Logout(hSession);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "C_Logout");
                }
                bLogged = false;
            }
        }

        /// <summary>
        /// PKCS#11 セッションクローズ
        /// </summary>
        /// <exception cref="SignatureException"></exception>
        public void CloseSession()
        {
            // The session is closed before the library is finalised; each flag is cleared only
            // after its call succeeds, so a failure leaves it set.
            if (bSessionOpened)
            {
                var r = Functions.C_CloseSession(hSession);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "C_CloseSession");
                }
                bSessionOpened = false;
            }
            if (bInitialized)
            {
                // Runs only when this instance's OpenSession did the initialisation, as recorded
                // in bInitialized.
                var r = Functions.C_Finalize(0);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "C_Finalize");
                }
                bInitialized = false;
            }
        }

        /// <summary>
        /// 証明書一覧取得
        /// </summary>
        /// <returns>証明書一覧.ラベルと証明書をリストにしたもの</returns>
        /// <exception cref="SignatureException"></exception>
        public List<Tuple<string, X509Certificate2>> GetCertList()
        {
            // 候補一覧を取得
            CK_ATTRIBUTE[] templateCertificate = new CK_ATTRIBUTE[]
            {
                JPKIMacNativeInterop.CreateAttribute8( CKA_CLASS,/*0*/ CKO_CERTIFICATE/*1*/),
                JPKIMacNativeInterop.CreateAttribute1( CKA_TOKEN,/*1*/1)
            };

            // 証明書検索開始
            var r = Functions.C_FindObjectsInit(hSession, templateCertificate, (uint)templateCertificate.Length);
            // The template is freed right after C_FindObjectsInit and before the result is
            // checked, so its native buffers are released on the failure path too.
            JPKIMacNativeInterop.FreeAttributeArray(templateCertificate);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_FindObjectsInit");
            }

            // 証明書候補一覧取得
            ulong[] foundCertIds = new ulong[2];
            ulong foundCertCount = 0;
            // One C_FindObjects call with room for two handles is made, so at most two certificate
            // objects are examined.
            r = Functions.C_FindObjects(hSession, foundCertIds, (uint)foundCertIds.Length, out foundCertCount);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_FindObjects");
            }

            var retList = new List<Tuple<string, X509Certificate2>>();

            // 候補一覧ループ
            for (uint i = 0; i < foundCertCount; i++)
            {
                // Both attributes start without buffers; the first C_GetAttributeValue call fills
                // in only their value lengths, as PKCS#11 does for empty attributes.
                CK_ATTRIBUTE[] templateCertAttributes = new CK_ATTRIBUTE[]
                {
                    JPKIMacNativeInterop.CreateAttributeNone(CKA_LABEL/*3*/),
                    JPKIMacNativeInterop.CreateAttributeNone(CKA_VALUE/*17*/)
                };

                // 属性値取得
                r = Functions.C_GetAttributeValue(hSession, foundCertIds[i], templateCertAttributes, (uint)templateCertAttributes.Length);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "C_GetAttributeValue");
                }

                try
                {
                    // Buffers are allocated for the lengths just returned, and the finally block
                    // frees them even when the second call or certificate parsing throws.
                    JPKIMacNativeInterop.AllocAttributeArray(templateCertAttributes);
                    r = Functions.C_GetAttributeValue(hSession, foundCertIds[i], templateCertAttributes, (uint)templateCertAttributes.Length);
                    if (JPKIMacNativeInterop.IsFailed(r))
                    {
                        ThrowPkcs11Exception(r, "C_GetAttributeValue");
                    }

                    // The label is read from the native buffer as an ANSI string.
                    var label = Marshal.PtrToStringAnsi(templateCertAttributes[0].pValue); ;
                    if (CheckCertLabel(label))
                    {
                        // Certificates whose label the subclass rejects are skipped; accepted ones
                        // are copied out as exactly ulValueLen DER bytes and parsed into
                        // X509Certificate2.
                        var rawData = new byte[templateCertAttributes[1].ulValueLen];
                        Marshal.Copy(templateCertAttributes[1].pValue, rawData, 0, rawData.Length);
                        var cert = new X509Certificate2(rawData);
                        retList.Add(new Tuple<string, X509Certificate2>(label, cert));
                    }
                }
                finally
                {
                    JPKIMacNativeInterop.FreeAttributeArray(templateCertAttributes);
                }
            }

            // 証明書検索終了
            r = Functions.C_FindObjectsFinal(hSession);
            if (JPKIMacNativeInterop.IsFailed(r))
            {
                ThrowPkcs11Exception(r, "C_FindObjectsFinal");
            }
            // An empty list means no accepted certificate was read; GetCert takes that as a reason
            // to query the token again.
            return retList;
        }

        /// <summary>
        /// 証明書取得
        /// </summary>
        /// <returns>成否と値(失敗時はnull)</returns>
        /// <exception cref="SignatureException"></exception>
        public X509Certificate2? GetCert(String label)
        {
            X509Certificate2? ret = null;
            // The token is queried only when no cache exists or the cache is empty; a filled cache
            // is searched without touching the token.
            if (BufferedCert == null)
            {
                // 保持されていなかったらRead
                BufferedCert = this.GetCertList();
            }
            else if (BufferedCert.Count == 0)
            {
                // (何らかの理由で)保持しているが空だったら再度Read
                BufferedCert = this.GetCertList();
            }

            // 見つかったならラベル一致する証明書を返却
            foreach (var item in BufferedCert)
            {
                // Labels are compared exactly, the first match wins, and null is returned when
                // none matches, for example any label other than CACERT or USERCERT with
                // Pkcs11Cert.
                if (item.Item1 == label)
                {
                    ret = item.Item2;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// When pkeyObj keeps its all-ones default the private key is looked up by modulus and
        /// exponent; otherwise the given handle is used and pkey_n and pkey_e are ignored.
        /// </summary>
        private void SignInternal(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed, ulong pkeyObj = 0xffffffffffffffff)
        {
            // Fixed prefix bytes placed in front of the SHA-256 digest; C_Sign receives prefix and
            // digest together as one buffer.
            byte[] diagInfo = new byte[]
            {
                0x30,0x31,0x30,
                0x0d,
                0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x01,
                0x05,0x00,
                0x04,0x20
            };
            // Starts at the prefix length and grows by the digest length after C_DigestFinal,
            // giving the length passed to C_Sign.
            ulong diagInfoLen = (uint)diagInfo.Length;

            // The data is copied to unmanaged memory once for C_DigestUpdate; the finally block
            // frees it on every path.
            var data_ptr = Marshal.AllocCoTaskMem(data.Length);
            Marshal.Copy(data, 0, data_ptr, data.Length);

            var diag_data_ptr = IntPtr.Zero;
            var digest_ptr = IntPtr.Zero;
            ulong pkeyObj_param = pkeyObj;

            // Assigned up front so the out parameter is set on every path; only a successful run
            // replaces it with the signature.
            signed = null!;
            try
            {
                if (pkeyObj_param == 0xffffffffffffffff)
                {
                    // 秘密鍵検索のため, 署名アルゴリズムと秘密鍵構成値を指定
                    CK_ATTRIBUTE attributeModulus = JPKIMacNativeInterop.CreateAttributeNone(CKA_MODULUS);
                    // The modulus bytes are passed unchanged, so the search matches only a key
                    // whose stored modulus is the same byte for byte.
                    attributeModulus.ulValueLen = (uint)pkey_n.Length;
                    attributeModulus.AllocBuffer();
                    Marshal.Copy(pkey_n, 0, attributeModulus.pValue, pkey_n.Length);

                    CK_ATTRIBUTE attributePublicExponent = JPKIMacNativeInterop.CreateAttributeNone(CKA_PUBLIC_EXPONENT);
                    // The exponent is stored big-endian without leading zero bytes, as a token
                    // keeps it: BitConverter gives little-endian on this platform, so it is
                    // reversed and its leading zeros dropped, e.g. 65537 becomes 01 00 01.
                    byte[] pk_e_byte = BitConverter.GetBytes(pkey_e);
                    Array.Reverse(pk_e_byte);
                    pk_e_byte = pk_e_byte.SkipWhile(b => b == 0).ToArray();
                    attributePublicExponent.ulValueLen = (ulong)pk_e_byte.Length;
                    attributePublicExponent.AllocBuffer();
                    Marshal.Copy(pk_e_byte, 0, attributePublicExponent.pValue, pk_e_byte.Length);

                    CK_ATTRIBUTE[] template = new CK_ATTRIBUTE[]
                    {
                        JPKIMacNativeInterop.CreateAttribute8( CKA_CLASS, CKO_PRIVATE_KEY/*3*/),
                        JPKIMacNativeInterop.CreateAttribute1( CKA_TOKEN, 1),
                        attributeModulus,
                        attributePublicExponent
                    };

                    

                    // 秘密鍵検索開始
                    uint r = Functions.C_FindObjectsInit(hSession, template, (uint)template.Length);
                    // Freed right after the find starts, the same way as in GetCertList.
                    JPKIMacNativeInterop.FreeAttributeArray(template);
                    if (JPKIMacNativeInterop.IsFailed(r))
                    {
                        ThrowPkcs11Exception(r, "C_FindObjectsInit");
                    }

                    // 秘密鍵検索実行
                    ulong[] privateKeyIds = new ulong[1];
                    ulong foundObjCount = 0;
                    // There is room for one handle only, so the first matching private key is
                    // used.
                    r = Functions.C_FindObjects(hSession, privateKeyIds, (uint)privateKeyIds.Length, out foundObjCount);
                    if (JPKIMacNativeInterop.IsFailed(r))
                    {
                        ThrowPkcs11Exception(r, "C_FindObjects");
                    }

                    // 秘密鍵検索終了
                    r = Functions.C_FindObjectsFinal(hSession);
                    if (JPKIMacNativeInterop.IsFailed(r))
                    {
                        ThrowPkcs11Exception(r, "C_FindObjectsFinal");
                    }

                    // The search is finalised before this check so an absent key does not leave
                    // the find operation open; result 6 maps to E0015 in ThrowPkcs11Exception.
                    if (foundObjCount == 0)
                    {
                        r = 6;
                        ThrowPkcs11Exception(r, "C_FindObjects -> PrivateKeyが存在しない");
                    }
                    pkeyObj_param = privateKeyIds[0];
                }

                // 署名生成
                var mechanizm = new CK_MECHANISM()
                {
                    mechanism = CKM_SHA256,
                    pParameter = 0,
                    ulParameterLen = 0
                };

                // Hash計算初期化
                uint r_h = Functions.C_DigestInit(hSession, ref mechanizm);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_DigestInit");
                }

                // Hash計算
                r_h = Functions.C_DigestUpdate(hSession, data_ptr, (uint)data.Length);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_DigestUpdate");
                }

                // Hash計算(Buffer Length取得)
                ulong digest_len = 0;
                // With a zero output pointer the call only reports the digest size; the buffer
                // below is then sized for prefix plus digest.
                r_h = Functions.C_DigestFinal(hSession, 0, out digest_len);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_DigestFinal (Buffer Length)");
                }

                // Hash計算(コピー先確保)
                diag_data_ptr = Marshal.AllocCoTaskMem(diagInfo.Length + (int)digest_len);
                // The prefix is copied first so the second C_DigestFinal writes the digest
                // directly behind it.
                Marshal.Copy(diagInfo, 0, diag_data_ptr, diagInfo.Length);

                // Hash計算(コピー)
                r_h = Functions.C_DigestFinal(hSession, diag_data_ptr + diagInfo.Length, out digest_len);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_DigestFinal");
                }

                diagInfoLen += digest_len;

                var mechanizm_s = new CK_MECHANISM()
                {
                    mechanism = 1/*CKM_RSA_PKCS*/,
                    pParameter = 0,
                    ulParameterLen = 0
                };

                // 署名初期化
                r_h = Functions.C_SignInit(hSession, ref mechanizm_s, pkeyObj_param);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_SignInit");
                }

                // 署名(Buffer Length取得)
                ulong signed_len = 0;
                // Same size query pattern: a zero output pointer returns the signature length,
                // then a buffer of that size receives the signature.
                r_h = Functions.C_Sign(hSession, diag_data_ptr, diagInfoLen, 0, out signed_len);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_Sign (Buffer Length)");
                }

                // 署名(コピー先確保)
                digest_ptr = Marshal.AllocCoTaskMem((int)signed_len);

                // 署名(コピー)
                r_h = Functions.C_Sign(hSession, diag_data_ptr, diagInfoLen, digest_ptr, out signed_len);
                if (JPKIMacNativeInterop.IsFailed(r_h))
                {
                    ThrowPkcs11Exception(r_h, "C_Sign");
                }

                // 署名結果返却
                var rawDigest = new byte[(int)signed_len];
                Marshal.Copy(digest_ptr, rawDigest, 0, rawDigest.Length);
                // The signature is copied into a managed array before the finally block frees the
                // native buffer.
                signed = new MemoryStream(rawDigest);
            }
            finally
            {
                // 後処理
                Marshal.FreeCoTaskMem(data_ptr);
                // Each native buffer is freed only if it was allocated, because an earlier failure
                // leaves its pointer at zero.
                if (diag_data_ptr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(diag_data_ptr);
                }
                if (digest_ptr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(digest_ptr);
                }
            }

        }
        /// <summary>
        /// 署名
        /// </summary>
        /// <param name="data">署名対象データ</param>
        /// <param name="pkey_n">署名用秘密鍵(n)(秘密鍵検索条件に使用)</param>
        /// <param name="pkey_e">署名用秘密鍵(e)(秘密鍵検索条件に使用)</param>
        /// <param name="signed">署名結果</param>
        /// <exception cref="SignatureException"></exception>
        public void Sign(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed)
        {

            // No key handle is passed, so every call takes the search path in SignInternal.
            SignInternal(data, pkey_n, pkey_e, out signed);

        }

        /// <summary>
        /// 初期化用秘密鍵
        /// </summary>
        /// <param name="pkey_n">署名用秘密鍵(n)(秘密鍵検索条件に使用)</param>
        /// <param name="pkey_e">署名用秘密鍵(e)(秘密鍵検索条件に使用)</param>
        /// <exception cref="SignatureException"></exception>
        public void InitPrivateKey(byte[] pkey_n, int pkey_e)
        {

            // 保持している秘密鍵と異なる場合は秘密鍵オブジェクトを初期化する
            if (PrivateKeyData != null && !PrivateKeyData.ToArray().SequenceEqual(pkey_n))
            {
                // A different modulus resets the cache so that the search below runs for the new
                // key; passing the same modulus twice skips the search the second time.
                AssignPrivateKeyObject();
            }

            //PrivateKeyObjectが決まってれば以降の処理は無し
            if (IsPrivateKeyObjectValid() == false)
            {
                // 秘密鍵検索のため, 署名アルゴリズムと秘密鍵構成値を指定
                CK_ATTRIBUTE attributeModulus = JPKIMacNativeInterop.CreateAttributeData(CKA_MODULUS, pkey_n);

                // Same big-endian exponent encoding without leading zeros as in SignInternal.
                byte[] pk_e_byte = BitConverter.GetBytes(pkey_e);
                Array.Reverse(pk_e_byte);
                pk_e_byte = pk_e_byte.SkipWhile(b => b == 0).ToArray();
                CK_ATTRIBUTE attributePublicExponent = JPKIMacNativeInterop.CreateAttributeData(CKA_PUBLIC_EXPONENT, pk_e_byte);

                CK_ATTRIBUTE[] template = new CK_ATTRIBUTE[]
                {
                    JPKIMacNativeInterop.CreateAttribute8( CKA_CLASS, CKO_PRIVATE_KEY/*3*/),
                    JPKIMacNativeInterop.CreateAttribute1( CKA_TOKEN, 1),
                    attributeModulus,
                    attributePublicExponent
                };

                
                // 秘密鍵検索開始
                uint r = Functions.C_FindObjectsInit(hSession, template, (uint)template.Length);
                JPKIMacNativeInterop.FreeAttributeArray(template);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "InitPrivateKey::C_FindObjectsInit");
                }

                ulong foundObjCount = 0;
                // The found handle is written straight into PrivateKeyObject[0], which Sign2 later
                // passes on; the array itself is created by AssignPrivateKeyObject during Login.
                r = Functions.C_FindObjects(hSession, PrivateKeyObject, (uint)PrivateKeyObject.Length, out foundObjCount);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "InitPrivateKey::C_FindObjects");
                }

                r = Functions.C_FindObjectsFinal(hSession);
                if (JPKIMacNativeInterop.IsFailed(r))
                {
                    ThrowPkcs11Exception(r, "InitPrivateKey::C_FindObjectsFinal");
                }

                // With no match PrivateKeyData stays null, so the cache remains invalid, and code
                // 6 maps to E0015.
                if (foundObjCount == 0)
                {
                    ThrowPkcs11Exception(6, "PrivateKeyを判明するのはできない (InitPrivateKey)");
                }

                // Storing the modulus marks the cache valid and gives the next call something to
                // compare against.
                PrivateKeyData = new MemoryStream(pkey_n);
            }
        }
        /// <summary>
        /// 署名(PrivateKeyを仮にセットする)
        /// </summary>
        /// <param name="data">署名対象データ</param>
        /// <param name="signed">署名結果</param>
        /// <exception cref="SignatureException"></exception>
        public void Sign2(byte[] data, out MemoryStream signed)
        {

            // pkey_n and pkey_e go unused because a key handle is passed, so SignInternal skips
            // its search and signs with the handle stored by InitPrivateKey.
            SignInternal(data, new byte[1], -1, out signed, PrivateKeyObject![0]);

        }


        /// <summary>
        /// Resets the key cache: the handle array gets a fixed value and the stored modulus is
        /// cleared, so IsPrivateKeyObjectValid reports false until InitPrivateKey finds a key.
        /// </summary>
        private void AssignPrivateKeyObject()
        {
            
            PrivateKeyObject = new ulong[1];
            PrivateKeyObject[0] = 0x7FFFFFFF/*2147483647*/;
            PrivateKeyData = null;
        }

        private bool IsPrivateKeyObjectValid()
        {
            // Validity depends only on whether a modulus is stored, not on the handle value.
            bool isValid = false;
            try
            {
                if (PrivateKeyData != null)
                {
                    isValid = true;
                }
            }
            catch (Exception)
            {

            }

            return isValid;
        }

        /// <summary>
        /// Maps a PKCS#11 result code to a SignatureException message code; several codes share a
        /// message and any code not listed becomes E0005. It throws every time, so code after a
        /// call to it does not run.
        /// </summary>
        private void ThrowPkcs11Exception(uint r, string funcName)
        {
            switch (r)
            {
                case 0x00000030:
                case 0x000000E1:
                    throw new SignatureException(MessageCode.E0006, Array.Empty<object>());
                case 0x00000032:
                case 0x000000E0:
                    throw new SignatureException(MessageCode.E0004, Array.Empty<object>());
                case 0x000000A0:
                    throw new SignatureException(MessageCode.E0007, Array.Empty<object>());
                case 0x000000A4:
                    throw new SignatureException(MessageCode.E0008, Array.Empty<object>());
                case 0x00000006:
                    throw new SignatureException(MessageCode.E0015, Array.Empty<object>());
                default:
                    throw new SignatureException(MessageCode.E0005, Array.Empty<object>());
            }
        }
    }
}
