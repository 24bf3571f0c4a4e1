/*
 * Drives a PKCS#11 token through the native function list. OpenSession loads and initializes the
 * library, picks the first slot with a token, lets the subclass accept its label, and opens a
 * session whose handle Login, certificate reads, signing, Logout and CloseSession all use.
 * Certificates are filtered by label and cached. Signing hashes the data with SHA-256 on the
 * token, prefixes a fixed header and signs with RSA PKCS, using a key found by modulus and
 * exponent on each Sign, or found once by InitPrivateKey and reused by Sign2. PKCS#11 failures
 * become SignatureException through ThrowPkcs11Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using zentaLio.JPKI;
using static zentaLio.JPKI.JPKIMacNativeInteropAuth;
using CKA = zentaLio.JPKI.JPKIMacNativeInteropAuth.AttributeTypes;
using CKO = zentaLio.JPKI.JPKIMacNativeInteropAuth.ObjectClasses;
using CKM = zentaLio.JPKI.JPKIMacNativeInteropAuth.MechanismTypes;
using CKU = zentaLio.JPKI.JPKIMacNativeInteropAuth.UserTypes;
using CKR = zentaLio.JPKI.JPKIMacNativeInteropAuth.ResultValues;

namespace zentaLio
{
    /// <summary>
    /// PKCS#11デバイスを制御する抽象クラス(macOS)
    /// </summary>
    public abstract class Pkcs11MacAuth : application.windsys.common.Pkcs11Ex, application.windsys.common.Pkcs11
    {
        /// <summary>
        /// Filled by GetFunctionList in OpenSession. Every other method calls the token through it,
        /// so OpenSession must run first.
        /// </summary>
        CK_FUNCTION_LIST Functions;         // PKCS#11デバイスの関数群

        /// <summary>
        /// True only when this instance's own C_Initialize succeeded. If the library was already
        /// initialized it stays false, and CloseSession does not call C_Finalize.
        /// </summary>
        bool bInitialized;                  // 初期化して良いかどうか
        bool bSessionOpened;                // セッションを開いて良いかどうか
        /// <summary>
        /// Set by Login and cleared by Logout, so C_Logout is sent only after a successful login.
        /// </summary>
        bool bLogged;                       // ログイン済みかどうかのフラグ

        /// <summary>
        /// Written by C_OpenSession and passed to every later token call.
        /// </summary>
        ulong hSession;                     // 操作するセッションのハンドル

        /// <summary>
        /// Loaded by GetCert on first use and kept afterwards; an empty list is reloaded on the
        /// next GetCert.
        /// </summary>
        List<Tuple<string, X509Certificate2>> BufferedCert;     // 証明書のキャッシュ

        /// <summary>
        /// One-element array that receives the key handle from C_FindObjects in InitPrivateKey. It
        /// is null until Login or Logout calls AssignPrivateKeyObject, so InitPrivateKey needs one
        /// of those first.
        /// </summary>
        ulong[] PrivateKeyObject;           // 署名に使用する秘密鍵のオブジェクトを保持する配列
        /// <summary>
        /// Holds the modulus of the key whose handle is cached. Non-null means the handle counts as
        /// usable, and it is compared with a new modulus to decide whether to search again.
        /// </summary>
        MemoryStream PrivateKeyData;        // 署名に使用する秘密鍵を保持する Stream
        #region 抽象メソッドの定義
        /// <summary>
        /// トークンを判別する文字列を返す抽象メソッド
        /// </summary>
        /// <param name="label">トークンから取得できるラベル</param>
        /// <returns>自身がトークンのハンドラ(処理を行える)ならtrue、それ以外はfalse</returns>
        protected abstract bool CheckTokenLabel(string label);

        /// <summary>
        /// 証明書を判別する文字列を返す抽象メソッド
        /// </summary>
        /// <param name="label">トークンから取得できるラベル</param>
        /// <returns>自身が証明書のハンドラ(処理を行える)ならtrue、それ以外はfalse</returns>
        protected abstract bool CheckCertLabel(string label);
        #endregion
        #region 継承要求のメソッドの実装
        /// <summary>
        /// トークンに対しセッションの開始を要求する
        /// </summary>
        public void OpenSession()
        {
            // A library load failure is logged with the library path and reported as E0002 before
            // any token call.
            if (JPKIMacNativeInteropAuth.OneOnceInit() == false)
            {
                application.windsys.common.Log.Error(application.windsys.common.MessageLogCode.EL0003, JPKIMacNativeInteropAuth.GetLibraryPath());
                throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0002, "JPKI");
            }

            var resultLoadFl = JPKIMacNativeInteropAuth.GetFunctionList(ref Functions);
            if (resultLoadFl.Item1 == false)
            {
                ThrowPkcs11Exception(resultLoadFl.Item2, "GetFunctionList");
            }

            // An already-initialized library is accepted; only other failures throw.
            var result = Functions.C_Initialize(IntPtr.Zero);
            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                if (result != (uint)JPKIMacNativeInteropAuth.ResultValues.CKR_CRYPTOKI_ALREADY_INITIALIZED)
                    ThrowPkcs11Exception(result, "C_Initialize");
            }
            bInitialized = result != (uint)JPKIMacNativeInteropAuth.ResultValues.CKR_CRYPTOKI_ALREADY_INITIALIZED;

            ulong pSlotCount = 0;
            // Two-call pattern: with a null list only the number of slots holding a token is
            // returned, then an array of that size is filled by the second call.
            result = Functions.C_GetSlotList(true, null, out pSlotCount);
            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_GetSlotList");
            }
            // No token present is reported as E0004 rather than as a PKCS#11 error.
            if (pSlotCount == 0)
            {
                application.windsys.common.Log.Error(application.windsys.common.MessageLogCode.EL0013);
                throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0004);
            }

            ulong[] pSlotList;
            pSlotList = new ulong[pSlotCount];
            result = Functions.C_GetSlotList(true, pSlotList, out pSlotCount);
            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_GetSlotList");
            }

            CK_TOKEN_INFO pToken;
            pToken = new CK_TOKEN_INFO();
            // Only the first slot is used, even when several tokens are present.
            result = Functions.C_GetTokenInfo(pSlotList[0], ref pToken);
            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_GetTokenInfo");
            }

            // The token label is a fixed-width field padded with spaces, so it is trimmed before
            // the subclass checks it; a refusal is reported as E0006.
            string szTokenName = System.Text.Encoding.Default.GetString(pToken.label).Trim();
            if (CheckTokenLabel(szTokenName) == false)
            {
                throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0006);
            }

            // Only the serial-session flag is set, which makes this a read-only session in PKCS#11
            // terms.
            result = Functions.C_OpenSession(
                    pSlotList[0],
                    (uint)JPKIMacNativeInteropAuth.SessionFlags.CKF_SERIAL_SESSION,
                    IntPtr.Zero, IntPtr.Zero, out hSession);

            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_OpenSession");
            }
            // Set only after C_OpenSession succeeds, so CloseSession closes only a session that
            // was really opened.
            bSessionOpened = true;
        }

        /// <summary>
        /// トークンに対しPINコードを渡しログインを実施する
        /// </summary>
        /// <param name="pin">トークンで実施する操作に対するPINコード</param>
        public void Login(string pin)
        {
            // The PIN's character count is passed as its length. A wrong or locked PIN comes back
            // as E0007 or E0008 through ThrowPkcs11Exception.
            uint result = Functions.C_Login(this.hSession, (uint)CKU.CKU_USER, pin, pin.Length);

            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_Login");
            }

            bLogged = true;

            // A new login drops any cached private-key handle, so InitPrivateKey must search again
            // before Sign2 is used.
            AssignPrivateKeyObject();
        }

        /// <summary>
        /// トークンのログイン状態を解除する
        /// </summary>
        public void Logout()
        {
            // The key cache is cleared even when not logged in, so Logout also leaves
            // PrivateKeyObject non-null.
            AssignPrivateKeyObject();

            if (bLogged)
            {
                uint result = Functions.C_Logout(this.hSession);

                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_Logout");
                }

                bLogged = false;
            }
        }

        /// <summary>
        /// トークンに対しセッションの終了を要求する
        /// </summary>
        public void CloseSession()
        {
            if (bSessionOpened)
            {
                // If C_CloseSession fails, the exception leaves the flags set and C_Finalize is
                // not reached.
                uint result = Functions.C_CloseSession(this.hSession);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_CloseSession");
                }

                bSessionOpened = false;
            }

            if (bInitialized)
            {
                // Runs only when this instance initialized the library, so a library initialized
                // elsewhere is left running.
                var result = Functions.C_Finalize(IntPtr.Zero);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_Finalize");
                }
                bInitialized = false;
            }
        }

        /// <summary>
        /// トークンに記録された証明書を配列として返す
        /// </summary>
        /// <returns>トークンに記録された証明書の配列</returns>
        public List<Tuple<string, X509Certificate2>> GetCertList()
        {
            //証明書検索条件を定義
            CK_ATTRIBUTE[] pTempl;

            // The search asks for certificate objects stored on the token itself.
            pTempl =
            new CK_ATTRIBUTE[]
            {
                CreateAttribute8( (uint)CKA.CKA_CLASS, (ulong)CKO.CKO_CERTIFICATE),
                CreateAttribute1( (uint)CKA.CKA_TOKEN, 1),
            };

            uint result = Functions.C_FindObjectsInit(this.hSession, pTempl, (uint)pTempl.Length);

            // FreeAttributeArray is called as soon as C_FindObjectsInit returns, before its result
            // is checked, so the failure path releases the template too.
            FreeAttributeArray(pTempl);

            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_FindObjectsInit");
            }

            // At most two handles are fetched in one C_FindObjects call, so a token with more
            // certificates yields only the first two.
            ulong[] pObject = new ulong[2];
            ulong pulObjectCount = 0;
            result = Functions.C_FindObjects(this.hSession, pObject, (uint)pObject.Length, out pulObjectCount);

            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_FindObjects");
            }

            List<Tuple<string, X509Certificate2>> objList = new List<Tuple<string, X509Certificate2>>();

            // pulObjectCount is the number of handles actually written, from 0 to 2.
            for (uint i = 0; i < pulObjectCount; i++)
            {
                CK_ATTRIBUTE[] pAttrTemp;
                pAttrTemp =
                new CK_ATTRIBUTE[]
                {
                    CreateAttributeNone( (uint)CKA.CKA_LABEL),
                    CreateAttributeNone( (uint)CKA.CKA_VALUE),
                };

                // This first call, with no buffers, only reports each attribute's length.
                // AllocAttributeArray then sizes the buffers, and the second call fills them.
                result = Functions.C_GetAttributeValue(this.hSession, pObject[i], pAttrTemp, (uint)pAttrTemp.Length);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_GetAttributeValue");
                }

                try
                {
                    AllocAttributeArray(pAttrTemp);

                    result = Functions.C_GetAttributeValue(this.hSession, pObject[i], pAttrTemp, (uint)pAttrTemp.Length);
                    if (JPKIMacNativeInteropAuth.IsFailed(result))
                    {
                        ThrowPkcs11Exception(result, "C_GetAttributeValue");
                    }

                    // The subclass judges the label. Only accepted objects have their value bytes
                    // copied and parsed as an X509Certificate2, stored together with the label.
                    string szTemp = Marshal.PtrToStringAnsi(pAttrTemp[0].pValue);
                    if (CheckCertLabel(szTemp))
                    {
                        byte[] bTemp = new byte[pAttrTemp[1].ulValueLen];
                        Marshal.Copy(pAttrTemp[1].pValue, bTemp, 0, bTemp.Length);

                        X509Certificate2 cert = new X509Certificate2(bTemp);
                        objList.Add(new Tuple<string, X509Certificate2>(szTemp, cert));
                    }
                }
                finally
                {
                    // Buffers are released even if reading or parsing the certificate throws.
                    FreeAttributeArray(pAttrTemp);
                }
            }

            // Ends the search on the session. PKCS#11 allows one active search per session, so a
            // later C_FindObjectsInit depends on this.
            result = Functions.C_FindObjectsFinal(this.hSession);
            if (JPKIMacNativeInteropAuth.IsFailed(result))
            {
                ThrowPkcs11Exception(result, "C_FindObjectsFinal");
            }

            return objList;
        }

        /// <summary>
        /// 指定ラベルの証明書を返す
        /// </summary>
        /// <param name="label">目的の証明書のラベル</param>
        /// <returns>目的の証明書、見つけられなければnull</returns>
        public X509Certificate2 GetCert(string label)                       
                                                                            
        {                                                                   
            X509Certificate2 objCert = null;                                
            // A null or empty cache triggers GetCertList, which needs an open session. Later calls
            // reuse the list, even across Logout and Login.
            if (BufferedCert == null)                                       
            {                                                               
                BufferedCert = GetCertList();                               
            }                                                               
            else if (BufferedCert.Count == 0)                               
            {                                                               
                BufferedCert = GetCertList();                               
            }                                                               
                                                                            
            // The first entry with the exact label wins. With Pkcs11CertAuth, "USERCERT" returns
            // that certificate and any label not in the list returns null.
            foreach (var tp in BufferedCert)                                
            {                                                               
                if (tp.Item1 == label)                                      
                {                                                           
                    objCert = tp.Item2;                                     
                    break;                                                  
                }                                                           
            }                                                               
                                                                            
            return objCert;                                                 
        }
        #endregion

        #region 継承外Methodの実装
        /// <summary>
        /// 秘密鍵を用いてデータを署名する共通処理
        /// </summary>
        /// <param name="data">署名対象データ</param>
        /// <param name="pkey_n">秘密鍵のN値(RSA公開鍵での置き換え用。pkeyObjへULONG.MaxValueが指定された場合のみ使用)</param>
        /// <param name="pkey_e">秘密鍵のE値(RSA公開鍵での置き換え用。pkeyObjへULONG.MaxValueが指定された場合のみ使用)</param>
        /// <param name="signed">署名結果を受けるストリーム</param>
        /// <param name="pkeyObj">既に取得した秘密鍵のオブジェクトハンドル、未設定はULONG.MaxValue</param>
        void SignInternal(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed, ulong pkeyObj = ulong.MaxValue)
        {
            // Copied in front of the digest, so the bytes signed are this header followed by the
            // hash.
            byte[] SHA256DERHeader = { 0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
            // Starts as the header length and later grows by the digest length, ending as the byte
            // count passed to C_Sign.
            ulong headerLength = (uint)SHA256DERHeader.Length;
            
            // The data is copied into unmanaged memory for C_DigestUpdate, and the finally block
            // frees it.
            IntPtr pAllocArea = Marshal.AllocCoTaskMem(data.Length);           // 署名対象データを保持するメモリ領域
            Marshal.Copy(data, 0, pAllocArea, data.Length);
            IntPtr pDigestArea = IntPtr.Zero;                                          //DERヘッダーを付与したデータを保持するメモリ領域
            IntPtr pSignArea = IntPtr.Zero;                                     //署名結果を受け取る領域
            ulong hKey = pkeyObj;                                               //秘密鍵オブジェクトのハンドル

            // Set before any token call, so callers see null if an exception escapes.
            signed = null;

            try
            {
                uint result;

                // ulong.MaxValue means no handle was supplied, so the key is searched by modulus
                // and exponent; Sign2 passes a cached handle and skips this.
                if (hKey == ulong.MaxValue)
                {
                    CK_ATTRIBUTE pCKN;
                    pCKN = CreateAttributeNone((uint)CKA.CKA_MODULUS);
                    // The buffer is sized to the modulus bytes exactly as given, and the token
                    // matches them against its stored modulus.
                    pCKN.ulValueLen = (ulong)pkey_n.Length;
                    pCKN.AllocBuffer();

                    Marshal.Copy(pkey_n, 0, pCKN.pValue, pkey_n.Length);

                    CK_ATTRIBUTE pCKE;
                    pCKE = CreateAttributeNone((uint)CKA.CKA_PUBLIC_EXPONENT);
                    // The exponent is sent big-endian without leading zero bytes, as a token
                    // keeps it: 65537 becomes 01 00 01.
                    byte[] pkey_e_byte = BitConverter.GetBytes(pkey_e);
                    Array.Reverse(pkey_e_byte);
                    pkey_e_byte = pkey_e_byte.SkipWhile(b => b == 0).ToArray();
                    pCKE.ulValueLen = (ulong)pkey_e_byte.Length;
                    pCKE.AllocBuffer();
                    Marshal.Copy(pkey_e_byte, 0, pCKE.pValue, pkey_e_byte.Length);

                    //鍵検索条件を定義
                    CK_ATTRIBUTE[] pTempl;

                    // Matches private keys kept on the token with the given modulus and exponent.
                    pTempl =
                    new CK_ATTRIBUTE[]
                    {
                        CreateAttribute8( (uint)CKA.CKA_CLASS, (uint)CKO.CKO_PRIVATE_KEY),
                        CreateAttribute1( (uint)CKA.CKA_TOKEN, 1),
                        pCKN,
                        pCKE,
                    };

                    //秘密鍵検索を開始
                    result = Functions.C_FindObjectsInit(this.hSession, pTempl, (uint)pTempl.Length);

                    FreeAttributeArray(pTempl);

                    if (JPKIMacNativeInteropAuth.IsFailed(result))
                    {
                        ThrowPkcs11Exception(result, "C_FindObjectsInit");
                    }

                    // Room for one handle, so only the first matching key is used.
                    ulong[] pObject = new ulong[1];
                    ulong pulObjectCount = 0;
                    result = Functions.C_FindObjects(this.hSession, pObject, (uint)pObject.Length, out pulObjectCount);
                    if (JPKIMacNativeInteropAuth.IsFailed(result))
                    {
                        ThrowPkcs11Exception(result, "C_FindObjects");
                    }

                    // The search is closed before the count is checked, so a missing key does not
                    // leave a search active.
                    result = Functions.C_FindObjectsFinal(this.hSession);
                    if (JPKIMacNativeInteropAuth.IsFailed(result))
                    {
                        ThrowPkcs11Exception(result, "C_FindObjectsFinal");
                    }

                    // No match is turned into CKR_FUNCTION_FAILED, which ThrowPkcs11Exception
                    // reports as E0015.
                    if (pulObjectCount == 0)
                    {
                        result = (uint)CKR.CKR_FUNCTION_FAILED;
                        ThrowPkcs11Exception(result, "C_FindObjects -> PrivateKeyが存在しない");
                    }

                    hKey = pObject[0];
                }

                CK_MECHANISM pCKDigestMechanism;
                pCKDigestMechanism = new CK_MECHANISM
                {
                    mechanism = (uint)CKM.CKM_SHA256,
                    pParameter = IntPtr.Zero,
                    ulParameterLen = 0
                };

                // The hash is computed on the token with SHA-256 over the whole data in a single
                // update.
                result = Functions.C_DigestInit(this.hSession, ref pCKDigestMechanism);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_DigestInit");
                }

                result = Functions.C_DigestUpdate(this.hSession, pAllocArea, (uint)data.Length);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_DigestUpdate");
                }

                ulong finLen = 0;
                // A null output pointer asks only for the digest length, 32 bytes for SHA-256, so
                // the buffer can be sized before the real call.
                result = Functions.C_DigestFinal(this.hSession, IntPtr.Zero, out finLen);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_DigestFinal (Buffer Length)");
                }

                // One buffer holds the header and then the digest, so the second C_DigestFinal
                // writes just past the header.
                pDigestArea = Marshal.AllocCoTaskMem(SHA256DERHeader.Length + (int)finLen);
                Marshal.Copy(SHA256DERHeader, 0, pDigestArea, SHA256DERHeader.Length);

                result = Functions.C_DigestFinal(this.hSession, pDigestArea + SHA256DERHeader.Length, out finLen);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_DigestFinal");
                }

                // Example: a 19-byte header and a 32-byte digest give 51 bytes to sign.
                headerLength += finLen;
                
                CK_MECHANISM pMechanism;
                // CKM_RSA_PKCS pads and signs the supplied bytes without hashing them, which is
                // why the digest and header were built first.
                pMechanism = new CK_MECHANISM
                {
                    mechanism = (uint)CKM.CKM_RSA_PKCS,
                    pParameter = IntPtr.Zero,
                    ulParameterLen = 0
                };

                result = Functions.C_SignInit(this.hSession, ref pMechanism, hKey);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_SignInit");
                }

                ulong pulSignatureLength = 0;
                // A C_Sign with a null buffer returns only the signature length and leaves the
                // operation active, so the second call can produce the signature.
                result = Functions.C_Sign(this.hSession, pDigestArea, headerLength, IntPtr.Zero, out pulSignatureLength);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_Sign (Buffer Length)");
                }

                pSignArea = Marshal.AllocCoTaskMem((int)pulSignatureLength);

                result = Functions.C_Sign(this.hSession, pDigestArea, headerLength, pSignArea, out pulSignatureLength);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "C_Sign");
                }

                byte[] signArray = new byte[(int)pulSignatureLength];
                Marshal.Copy(pSignArea, signArray, 0, signArray.Length);

                // The signature bytes are copied to managed memory before the finally block frees
                // the native buffer.
                signed = new MemoryStream(signArray);
            }
            finally
            {
                // The data buffer is always allocated. The digest and signature buffers are freed
                // only if they were allocated before an exception.
                Marshal.FreeCoTaskMem(pAllocArea);
                if (pDigestArea != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pDigestArea);
                }
                if (pSignArea != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pSignArea);
                }
            }
        }

        /// <summary>
        /// 秘密鍵を用いてデータを署名し、結果をStreamで返す
        /// </summary>
        /// <param name="data">署名対象データ</param>
        /// <param name="pkey_n">秘密鍵のN値(参照型、ビッグエンディアン、RSA公開鍵での置き換え用)</param>
        /// <param name="pkey_e">秘密鍵のE値(参照型、ビッグエンディアン、RSA公開鍵での置き換え用)</param>
        /// <param name="signed">署名結果を受けるストリーム</param>
        public void Sign(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed)
        {
            //鍵検索は処理ごとに実施
            SignInternal(data, pkey_n, pkey_e, out signed);
        }

        /// <summary>
        /// 秘密鍵が変わっている場合、新規の秘密鍵を確保する(高速化のため、同じ入力に対しては少ない処理時間で完了する)
        /// </summary>
        /// <param name="pkey_n">秘密鍵のN値(参照型、ビッグエンディアン、RSA公開鍵での置き換え用)</param>
        /// <param name="pkey_e">秘密鍵のE値(参照型、ビッグエンディアン、RSA公開鍵での置き換え用)</param>
        public void InitPrivateKey(byte[] pkey_n, int pkey_e)
        {
            // A cached handle for a different modulus is dropped. The cache is keyed on the
            // modulus only, so a change of exponent alone keeps it.
            if(PrivateKeyData != null && PrivateKeyData.ToArray().SequenceEqual(pkey_n) == false)
            {
                AssignPrivateKeyObject();
            }

            // Searches only when no modulus is cached, so repeated calls with the same modulus
            // return at once.
            if (IsPrivateKeyObjectValid() == false)
            {
                CK_ATTRIBUTE pCKN;
                pCKN = CreateAttributeData((uint)CKA.CKA_MODULUS, pkey_n);

                // Same big-endian exponent encoding without leading zero bytes as in SignInternal.
                byte[] pkey_e_byte = BitConverter.GetBytes(pkey_e);
                Array.Reverse(pkey_e_byte);
                pkey_e_byte = pkey_e_byte.SkipWhile(b => b == 0).ToArray();
                CK_ATTRIBUTE pCKE;
                pCKE = CreateAttributeData((uint)CKA.CKA_PUBLIC_EXPONENT, pkey_e_byte);

                //鍵検索条件を定義
                CK_ATTRIBUTE[] pTempl;

                pTempl =
                new CK_ATTRIBUTE[]
                {
                    CreateAttribute8( (uint)CKA.CKA_CLASS, (uint)CKO.CKO_PRIVATE_KEY),
                    CreateAttribute1( (uint)CKA.CKA_TOKEN, 1),
                    pCKN,
                    pCKE,
                };

                //秘密鍵検索を開始
                var result = Functions.C_FindObjectsInit(this.hSession, pTempl, (uint)pTempl.Length);
                FreeAttributeArray(pTempl);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "InitPrivateKey::C_FindObjectsInit");
                }

                ulong pulObjectCount = 0;
                // The handle is written straight into PrivateKeyObject[0], which Sign2 later
                // passes to SignInternal.
                result = Functions.C_FindObjects(this.hSession, PrivateKeyObject, (uint)PrivateKeyObject.Length, out pulObjectCount);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "InitPrivateKey::C_FindObjects");
                }

                result = Functions.C_FindObjectsFinal(this.hSession);
                if (JPKIMacNativeInteropAuth.IsFailed(result))
                {
                    ThrowPkcs11Exception(result, "InitPrivateKey::C_FindObjectsFinal");
                }

                // No matching key throws CKR_FUNCTION_FAILED (E0015). PrivateKeyData then stays
                // null, so the next call searches again.
                if (pulObjectCount == 0)
                {
                    ThrowPkcs11Exception((uint)CKR.CKR_FUNCTION_FAILED, "PrivateKeyを判明するのはできない (InitPrivateKey)");
                }

                // Caching the modulus marks the handle as valid for IsPrivateKeyObjectValid and
                // for later comparisons.
                PrivateKeyData = new MemoryStream(pkey_n);
            }
        }

        /// <summary>
        /// 秘密鍵を用いてデータを署名し、結果をStreamで返す(InitPrivateKey実行後に使用、秘密鍵を再検索しない分高速に動作)
        /// </summary>
        /// <param name="data">署名対象データ</param>
        /// <param name="signed">署名結果を受けるストリーム</param>
        public void Sign2(byte[] data, out MemoryStream signed)
        {
            // The modulus and exponent given here are ignored because a handle is supplied.
            // InitPrivateKey must have succeeded for PrivateKeyObject[0] to hold a found key.
            SignInternal(data, new byte[1], -1, out signed, this.PrivateKeyObject[0]);
        }

        /// <summary>
        /// 秘密鍵オブジェクトの初期化
        /// </summary>
        void AssignPrivateKeyObject()
        {
            // A fresh one-element array plus a cleared modulus makes IsPrivateKeyObjectValid
            // return false until InitPrivateKey succeeds.
            PrivateKeyObject = new ulong[1] { 0x7FFF_FFFF };
            PrivateKeyData = null;
        }

        /// <summary>
        /// 秘密鍵オブジェクトの有効性の検証
        /// </summary>
        bool IsPrivateKeyObjectValid()
        {
            bool bRet = false;

            // 毎回「Private」操作のために認証を行うので、
            // C_GetAttributeValue の値を頼ってはいけない.
            // (Mac/windows で一番速度的に早いのはこの呼び出しだが、仕様を信じられないため.)
            // 妥協案：秘密鍵データをキャッシュしておき、
            // protect PIN = user PIN のトークン限定で利用する.
            try
            {
                // Validity is just whether a modulus is cached; no token call is made.
                if (PrivateKeyData != null)
                {
                    bRet = true;
                }
            }
            catch (Exception)
            {
            }

            return bRet;
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// PKCS#11で発生したエラーを処理する例外
        /// </summary>
        /// <param name="r">発生したエラーのコード</param>
        /// <param name="funcName">エラーの発生したPKCS#11の関数名</param>
        void ThrowPkcs11Exception(uint r, string funcName)
        {
            // Always throws, so every caller's failure branch ends here. A device error or
            // unrecognised token gives E0006, a removed or missing token E0004, a wrong PIN E0007,
            // a locked PIN E0008, a function failure E0015, and any other code E0005.
            switch (r)
            {
                case (uint)CKR.CKR_DEVICE_ERROR:
                case (uint)CKR.CKR_TOKEN_NOT_RECOGNIZED:
                    throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0006);
                case (uint)CKR.CKR_DEVICE_REMOVED:
                case (uint)CKR.CKR_TOKEN_NOT_PRESENT:
                    throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0004);
                case (uint)CKR.CKR_PIN_INCORRECT:
                    throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0007);
                case (uint)CKR.CKR_PIN_LOCKED:
                    throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0008);
                case (uint)CKR.CKR_FUNCTION_FAILED:
                    throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0015);
                default:
                    throw new application.windsys.common.SignatureException(application.windsys.common.MessageCode.E0005);
            }
        }
        #endregion

    }
}
