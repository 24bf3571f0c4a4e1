/*
 * Drives a PKCS#11 token through native function pointers. One of the open methods loads the
 * driver for a profile type, initializes the interface, checks the first slot that has a token
 * against the subclass's label rule, and opens a serial session. Login, GetCertList, GetCert and
 * Sign all work on that shared session handle, so an open call must come first. Logout and
 * CloseSession undo the steps in reverse, guided by the boolean flags, and every failing return
 * code is turned into a SignatureException by ThrowPkcs11Exception.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using zentaLio.application.windsys.common;
using static zentaLio.JPKI.JPKIWinNativeInterop;
using static zentaLio.JPKI.JPKIWinNativeInterop.AttributeTypes;
using static zentaLio.JPKI.JPKIWinNativeInterop.ObjectClasses;
using static zentaLio.JPKI.JPKIWinNativeInterop.MechanismTypes;
using static zentaLio.JPKI.JPKIWinNativeInterop.ResultValues;
using static zentaLio.JPKI.JPKIWinNativeInterop.SessionFlags;
using static zentaLio.JPKI.JPKIWinNativeInterop.UserTypes;

namespace zentaLio
{
    /// <summary>
    /// Windows環境向けにPKCS#11 APIを扱う共通基盤。
    /// 署名用およびSSL用のセッション管理や証明書一覧取得を行う。
    /// </summary>
    public abstract class Pkcs11Win : application.windsys.common.Pkcs11
    {
        /// <summary>
        /// Set once C_Initialize succeeds or reports it was already initialized, so CloseSession
        /// knows to call C_Finalize.
        /// </summary>
        private bool bInitialized = false;
        /// <summary>
        /// Guards C_CloseSession in CloseSession; hSession holds a usable handle only while this is
        /// true.
        /// </summary>
        private bool bSessionOpened = false;
        /// <summary>
        /// Lets Logout skip C_Logout when Login never succeeded.
        /// </summary>
        private bool bLogged = false;
        /// <summary>
        /// Session handle written by C_OpenSession and passed to every later token call.
        /// </summary>
        private uint hSession = 0;
        /// <summary>
        /// Cache for GetCert, filled from GetCertList and refilled only while it is null or empty;
        /// CloseSession does not clear it.
        /// </summary>
        private List<Tuple<string, X509Certificate2>>? BufferedCert = null;

        // PKCS#11 戻り値
        private const uint CKR_FUNCTION_FAILED = 0x06;
        /// <summary>
        /// Both this code and CKR_FUNCTION_FAILED are matched in ThrowPkcs11Exception; Sign also
        /// raises CKR_FUNCTION_FAILED itself when no private key is found.
        /// </summary>
        private const uint CKR_TOKEN_NOT_RECOGNIZED = 0xE1;

        // CK_FUNCTION_LIST構造体の関数ポインタを保持
        private CK_FUNCTION_LIST FunctionList;

        /// <summary>
        /// JPKIドライバのPKCS#11トークンラベルであるか判定する。
        /// </summary>
        protected abstract bool CheckTokenLabel(string? label);

        /// <summary>
        /// セッション保持中の証明書から利用対象ラベルかを判定する。
        /// </summary>
        protected abstract bool CheckCertLabel(string? label);

        /// <summary>
        /// 署名用PKCS#11セッションを開く。
        /// </summary>
        public void OpenSession()
        {
            // The JPKI profile type decides which driver OneOnceInit loads.
            OpenSessionWithType(SignTypes.JPKI);
        }

        /// <summary>
        /// 画面呼び出し互換のため、署名用PKCS#11セッションを開く。
        /// </summary>
        public void OpenSessionJPKI()
        {
            // Identical to OpenSession.
            OpenSession();
        }

        /// <summary>
        /// SSL接続用PKCS#11セッションを開く。
        /// </summary>
        public void OpenSessionGPKI()
        {
            // Same sequence as OpenSession, but the GPKI profile type makes OneOnceInit load a
            // different driver.
            OpenSessionWithType(SignTypes.GPKI);
        }

        /// <summary>
        /// 指定したプロファイル種別でPKCS#11セッションを開く。
        /// </summary>
        private void OpenSessionWithType(SignTypes type)
        {
            //
            // PKCS#11ドライバのロード
            //
            if (!OneOnceInit(type))
            {
                // A failed driver load is reported with E0002 and the profile type's name, before
                // any PKCS#11 call is made.
                throw new SignatureException(MessageCode.E0002, type.ToString());
            }

            // C_GetFunctionListで関数リストを取得
            var (retGetList, ret0) = GetFunctionList(ref FunctionList);
            // GetFunctionList returns a success flag together with the raw return code, and only
            // the code is passed on for mapping.
            if(!retGetList)
            {
                ThrowPkcs11Exception(ret0, "GetFunctionList");
            }

            // PKCS#11 インタフェースの初期化
            uint ret = FunctionList.C_Initialize!(IntPtr.Zero);
            // An already-initialized interface is accepted, so a second open in the same process
            // does not fail here.
            if (IsFailed(ret) && ret != CKR_CRYPTOKI_ALREADY_INITIALIZED)
            {
                ThrowPkcs11Exception(ret, "C_Initialize");
            }

            // Set before the slot checks, so a later throw in this method still leaves
            // CloseSession able to finalize.
            bInitialized = true;

            // スロットの取得
            uint slotCount = 0;
            // The first call passes no array and only asks how many slots have a token present
            // (the first argument is true).
            ret = FunctionList.C_GetSlotList!(true, null, out slotCount);
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_GetSlotList");
            }
            // No slot with a token is treated like a removed card, using E0004.
            if (slotCount == 0)
            {
                throw new SignatureException(MessageCode.E0004);
            }

            // スロットリストの取得
            uint[] slotIds = new uint[slotCount];
            // The second call fills the array; slotCount may be updated if the number of slots
            // changed between the two calls.
            ret = FunctionList.C_GetSlotList!(true, slotIds, out slotCount);
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_GetSlotList");
            }

            //
            // トークンの確認
            //
            CK_TOKEN_INFO tokenInfo = new();
            // Only the first slot is examined, even when several slots hold tokens.
            ret = FunctionList.C_GetTokenInfo!(slotIds[0], ref tokenInfo);
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_GetTokenInfo");
            }
            // The label field is fixed-width and padded with blanks, so Trim is needed before
            // CheckTokenLabel compares it.
            string label = System.Text.Encoding.Default.GetString(tokenInfo.label).Trim();
            if (!CheckTokenLabel(label))
            {
                // スロットの中に見つからない
                throw new SignatureException(MessageCode.E0006);
            }

            //
            // セッションの取得
            //
            ret = FunctionList.C_OpenSession!(slotIds[0], CKF_SERIAL_SESSION,
                IntPtr.Zero, IntPtr.Zero, out hSession);
            // If this fails, bSessionOpened stays false and CloseSession will only finalize.
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_OpenSession");
            }
            // Marks hSession as valid for Login, the certificate lookups and Sign.
            bSessionOpened = true;
        }

        /// <summary>
        /// PKCS#11セッションへ指定したPINでログインする。
        /// </summary>
        public void Login(string pin)
        {
            // The PIN length is passed as its character count, and CKU_USER logs in as the normal
            // user.
            uint ret = FunctionList.C_Login!(hSession, CKU_USER, pin, pin.Length);
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_Login");
            }

            // Set only after success, so a wrong PIN (mapped to E0007) leaves Logout a no-op.
            bLogged = true;
        }

        /// <summary>
        /// PKCS#11セッションからログアウトする。
        /// </summary>
        public void Logout()
        {
            // Calling Logout without a successful Login does nothing and does not throw.
            if (bLogged)
            {
                uint ret = FunctionList.C_Logout!(hSession);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_Logout");
                }

                bLogged = false;
            }
        }

        /// <summary>
        /// PKCS#11セッションとドライバ初期化を終了する。
        /// </summary>
        public void CloseSession()
        {
            // The session is closed before C_Finalize, since finalizing ends the interface that
            // the session belongs to.
            if (bSessionOpened)
            {
                // PKCS#11 セッションを終了
                uint ret = FunctionList.C_CloseSession!(hSession);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_CloseSession");
                }

                bSessionOpened = false;
            }

            // A failure in C_CloseSession throws first, so in that case C_Finalize is not reached
            // and bInitialized stays true.
            if (bInitialized)
            {
                // PKCS#11 インタフェースのクローズ処理
                uint ret = FunctionList.C_Finalize!(IntPtr.Zero);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_Finalize");
                }

                bInitialized = false;
            }
        }

        /// <summary>
        /// PKCS#11トークン内の署名用証明書候補を取得する。
        /// </summary>
        public List<Tuple<string, X509Certificate2>>? GetCertList()
        {
            // FindObjectを設定するための属性条件を作る
            CK_ATTRIBUTE[] query = [
                CreateAttribute4(CKA_CLASS, CKO_CERTIFICATE),
                CreateAttribute1(CKA_TOKEN, 1),
                ];

            // FindObjectを開始する
            uint ret = FunctionList.C_FindObjectsInit!(hSession, query, (uint)query.Length);

            // The search template's buffers are freed before the result check, so a failing
            // C_FindObjectsInit does not leave them allocated.
            FreeAttributeArray(query);

            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_FindObjectsInit");
            }

            // マッチするオブジェクトをFind
            uint[] hObjects = new uint[2];
            // The search asks for at most two handles; ulObjectCount reports how many were
            // actually written.
            uint ulObjectCount = 0;
            ret = FunctionList.C_FindObjects!(hSession, hObjects, (uint)hObjects.Length, out ulObjectCount);
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_FindObjects");
            }

            // 見つかった証明書から、Labelと証明書だけを抜き出して返す
            List<Tuple<string, X509Certificate2>> result = [];
            // Each found certificate object needs two C_GetAttributeValue calls: the first, with
            // no buffers, only fills each attribute's length, and the second fills the allocated
            // buffers.
            for (uint i = 0; i < ulObjectCount; i++)
            {
                CK_ATTRIBUTE[] attrs = [
                        CreateAttributeNone(CKA_LABEL),
                        CreateAttributeNone(CKA_VALUE),
                    ];

                // 値の取得前にあらかじめ属性配列のULValueLenにサイズを設定しておく
                // (指すバッファは未割り当てなので触ってはいけない)
                ret = FunctionList.C_GetAttributeValue!(hSession, hObjects[i], attrs, (uint)attrs.Length);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_GetAttributeValue");
                }

                // The buffers come from AllocAttributeArray, and finally releases them even when a
                // second call fails or the certificate bytes cannot be parsed.
                try
                {
                    // Allocを呼び出してバッファを割り当てる
                    AllocAttributeArray(attrs);

                    // 値の取得
                    ret = FunctionList.C_GetAttributeValue!(hSession, hObjects[i], attrs, (uint)attrs.Length);
                    if (IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, "C_GetAttributeValue");
                    }

                    // The label is read as an ANSI string from the native buffer.
                    string? objectLabel = Marshal.PtrToStringAnsi(attrs[0].pValue);

                    // Certificates whose label the subclass rejects are skipped and not added to
                    // the result.
                    if (CheckCertLabel(objectLabel))
                    {
                        // ulValueLen from the second call gives the DER length of the certificate
                        // value.
                        byte[] cert = new byte[attrs[1].ulValueLen];
                        Marshal.Copy(attrs[1].pValue!, cert, 0, cert.Length);

                        X509Certificate2 cer = new X509Certificate2(cert);

                        result.Add(new Tuple<string, X509Certificate2>(objectLabel!, cer));
                    }
                }
                finally
                {
                    FreeAttributeArray(attrs);
                }
            }

            // FindObjectを終了する
            ret = FunctionList.C_FindObjectsFinal!(hSession);
            if (IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, "C_FindObjectsFinal");
            }
            return result;
        }

        /// <summary>
        /// 指定した証明書ラベルから対応する証明書を取得する。
        /// </summary>
        public X509Certificate2 GetCert(string label)
        {
            X509Certificate2? cert = null;

            // A missing or empty cache triggers a fresh token search; a non-empty cache is reused
            // without touching the token.
            if (BufferedCert == null)
            {
                BufferedCert = GetCertList();
            }
            else if (BufferedCert.Count == 0)
            {
			    BufferedCert = GetCertList();
            }
            // The first entry whose label equals the argument exactly (ordinal string comparison)
            // wins.
            if(BufferedCert is not null)
            {
                foreach (var pair in BufferedCert)
                {
                    if (pair.Item1 == label)
                    {
                        cert = pair.Item2;
                        break;
                    }
                }
            }
            // When no entry matches, the initial null is what gets returned.
            return cert!;
        }

        /// <summary>
        /// PKCS#11秘密鍵を使ってSHA256署名を実行する。
        /// </summary>
        public void Sign(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed)
        {
            // Fixed prefix bytes that are placed in front of the digest; the token signs this
            // prefix and the digest together as one block.
            byte[] prepended = {
                0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
                0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05,
                0x00, 0x04, 0x20 };

            // Starts at the prefix length (19 bytes) and grows by the digest length once
            // C_DigestFinal reports it.
            uint lenTotal = (uint)prepended.Length;

            // dataは署名用ProfileのCallback Methodから確保した領域なので、
            // Freeしてはならない
            IntPtr pData = Marshal.AllocCoTaskMem(data.Length);
            // The input is copied into unmanaged memory so C_DigestUpdate can read it by pointer;
            // this copy is released in finally.
            Marshal.Copy(data, 0, pData, data.Length);

            IntPtr pBuff = IntPtr.Zero;
            IntPtr pSigned = IntPtr.Zero;

            // Set to null first so the out parameter is assigned even if an exception leaves the
            // try block early.
            signed = null!;

            try
            {
                //
                // PKCS#11 のFindObjectで、秘密鍵のハンドルを取得する
                //
                CK_ATTRIBUTE keyValue = CreateAttributeNone(CKA_MODULUS);
                // The modulus goes into the search template as given, so the token must hold a
                // private key with this exact modulus.
                keyValue.ulValueLen = (uint)pkey_n.Length;
                keyValue.AllocBuffer();
                Marshal.Copy(pkey_n, 0, keyValue.pValue, pkey_n.Length);

                CK_ATTRIBUTE keyPublicExponent = CreateAttributeNone(CKA_PUBLIC_EXPONENT);
                // Example: 65537 gives bytes 01 00 01 00, reversed to 00 01 00 01, then the
                // leading zero is dropped to leave 01 00 01 (3 bytes).
                byte[] bExp = BitConverter.GetBytes(pkey_e);
                // The exponent is stored as big-endian bytes without leading zero bytes;
                // BitConverter gives little-endian bytes on common platforms.
                Array.Reverse(bExp); // LE => BE
                // The loop stops before the last byte, so an exponent of 0 still keeps one 00
                // byte.
                int expStart = 0;
                while (expStart < bExp.Length - 1 && bExp[expStart] == 0) expStart++;
                bExp = bExp[expStart..];
                keyPublicExponent.ulValueLen = (uint)bExp.Length;
                keyPublicExponent.AllocBuffer();
                Marshal.Copy(bExp, 0, keyPublicExponent.pValue, bExp.Length);

                CK_ATTRIBUTE[] query = [
                    CreateAttribute4(CKA_CLASS, CKO_PRIVATE_KEY),
                    CreateAttribute1(CKA_TOKEN, 1),
                    keyValue,
                    keyPublicExponent
                    ];

                // FindObjectを開始する
                uint ret = FunctionList.C_FindObjectsInit!(hSession, query, (uint)query.Length);

                // The modulus and exponent buffers allocated above are released here through the
                // template.
                FreeAttributeArray(query);

                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_FindObjectsInit");
                }

                // マッチするオブジェクトをFind
                uint[] hObjects = new uint[1];
                // Only one handle is requested, so the first matching private key is used.
                uint ulObjectCount = 0;
                ret = FunctionList.C_FindObjects!(hSession, hObjects, (uint)hObjects.Length, out ulObjectCount);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_FindObjects");
                }

                // FindObjectを終了する
                ret = FunctionList.C_FindObjectsFinal!(hSession);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_FindObjectsFinal");
                }

                // No matching key is reported through the CKR_FUNCTION_FAILED path, which maps to
                // E0015.
                if (ulObjectCount == 0)
                {
                    // HW トークン上にPrivateKeyが存在しないので何かおかしい
                    ret = CKR_FUNCTION_FAILED;
                    ThrowPkcs11Exception(ret, "C_FindObjects -> PrivateKeyが存在しない");
                }

                //
                // 署名対象のDigestを作っておく
                //
                CK_MECHANISM digestMechanism = new CK_MECHANISM
                {
                    mechanism = CKM_SHA256,
                    pParameter = IntPtr.Zero,
                    ulParameterLen = 0,
                };
                // The SHA-256 digest is computed on the token, not in managed code.
                ret = FunctionList.C_DigestInit!(hSession, ref digestMechanism);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_DigestInit");
                }

                ret = FunctionList.C_DigestUpdate!(hSession, pData, (uint)data.Length);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_DigestUpdate");
                }

                uint hashLen = 0;
                // Passing a null buffer only returns the digest length (32 for SHA-256) and keeps
                // the digest operation open for the second call.
                ret = FunctionList.C_DigestFinal!(hSession, IntPtr.Zero, out hashLen);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_DigestFinal (Buffer Length)");
                }

                // One buffer holds the prefix followed by the digest, so the token can sign both
                // as a single input.
                pBuff = Marshal.AllocCoTaskMem(prepended.Length + (int)hashLen);
                Marshal.Copy(prepended, 0, pBuff, prepended.Length);
                // The digest is written directly after the prefix in the same buffer.
                ret = FunctionList.C_DigestFinal!(hSession, pBuff + prepended.Length, out hashLen);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_DigestFinal");
                }

                // For SHA-256 this gives 19 + 32 = 51 bytes to sign.
                lenTotal += hashLen;

                //
                // 署名処理
                //

                // 署名アルゴリズム指定
                CK_MECHANISM signMechanism = new CK_MECHANISM
                {
                    mechanism = CKM_RSA_PKCS, // SHA256withRSA for Digest
                    pParameter = IntPtr.Zero,
                    ulParameterLen = 0,
                };
                // CKM_RSA_PKCS pads and signs the supplied bytes without hashing them again, which
                // is why the digest is built separately above.
                ret = FunctionList.C_SignInit!(hSession, ref signMechanism, hObjects[0]);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_SignInit");
                }

                uint sigLen = 0;
                // The first call with a null output only reports the signature length.
                ret = FunctionList.C_Sign!(hSession, pBuff, lenTotal, IntPtr.Zero, out sigLen);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_Sign (Buffer Length)");
                }

                pSigned = Marshal.AllocCoTaskMem((int)sigLen);
                // The second call writes the signature into the buffer sized from the first call.
                ret = FunctionList.C_Sign!(hSession, pBuff, lenTotal, pSigned, out sigLen);
                if (IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, "C_Sign");
                }

                byte[] sig = new byte[sigLen];
                Marshal.Copy(pSigned, sig, 0, sig.Length);

                signed = new MemoryStream(sig);
            }
            finally
            {
                // pData is always allocated before the try, while the other two buffers are freed
                // only if they were reached.
                Marshal.FreeCoTaskMem(pData);
                if (pBuff != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBuff);
                }
                if (pSigned != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pSigned);
                }
            }
        }

        /// <summary>
        /// ドライバの戻り値を業務例外へ変換して送出する。
        /// </summary>
        private void ThrowPkcs11Exception(uint r, string funcName)
        {
            // Card and token problems are grouped into a few message codes; every other code falls
            // back to E0005, and funcName is not put into the exception.
            switch (r)
            {
                case CKR_DEVICE_ERROR:
                case CKR_TOKEN_NOT_RECOGNIZED:
                    throw new SignatureException(MessageCode.E0006);
                case CKR_DEVICE_REMOVED:
                case CKR_TOKEN_NOT_PRESENT:
                    throw new SignatureException(MessageCode.E0004);
                case CKR_PIN_INCORRECT:
                    throw new SignatureException(MessageCode.E0007);
                case CKR_PIN_LOCKED:
                    throw new SignatureException(MessageCode.E0008);
                case CKR_FUNCTION_FAILED:
                    throw new SignatureException(MessageCode.E0015);
                // Any code not listed above, including failures that are not device- or
                // PIN-related, ends up here.
                default:
                    throw new SignatureException(MessageCode.E0005);
            }
        }
    }
}
