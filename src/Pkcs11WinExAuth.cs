/*
 * Drives a PKCS#11 token through a function table fetched from the JPKI interop layer. OpenSession
 * initializes the library, takes the first slot with a token, lets the subclass approve the token
 * label and opens a session whose handle is kept in hSession; Login, GetCertList, GetCert and Sign
 * all work on that session. Sign hashes the data on the token with SHA-256, prepends a DER header
 * and has the token sign the result with the RSA private key matching a given modulus and
 * exponent. The bInitialized, bSessionOpened and bLogged flags let Logout and CloseSession undo
 * only the steps that succeeded, so the usual order is OpenSession, Login, GetCert or Sign,
 * Logout, CloseSession. Every failing return code goes through ThrowPkcs11Exception, which turns
 * it into a SignatureException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using zentaLio.application.windsys.common;
using zentaLio.shim;
namespace zentaLio
{

    /// <summary>
    /// 署名操作などを行うクラスです。
    /// </summary>
    public abstract class Pkcs11WinExAuth : Pkcs11
    {
        // CK_FUNCTION_LIST構造体のFunction変数. Securityのライブラリを扱うための定義体
        private JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST Functions;

        // C_Initialize関数で初期化に成功したか？
        private bool bInitialized;

        // OpenSession関数でセッションオープン済みか？
        private bool bSessionOpened;

        // Login関数で暗証番号認証を実施済みか？
        private bool bLogged;

        // C_SessionOpen関数で設定したセッション番号
        private uint hSession;

        /// <summary>
        /// PKCS#11認証デバイスのトークン名が、引数の文字列と合致しているか確認します。
        /// </summary>
        /// <param name="label">認証デバイストークンに表示させたい認証デバイス名</param>
        protected abstract bool CheckTokenLabel(string label);

        /// <summary>
        /// PKCS#11認証デバイスで取得できた証明書のうち、目的の証明書が合致しているか確認します。
        /// </summary>
        /// <param name="label">目的の証明書のラベル名</param>
        protected abstract bool CheckCertLabel(string label);

        // 署名用証明書を保持するリストを保持
        private List<Tuple<String, X509Certificate2>> BufferedCert = null;

        /// <summary>
        /// 認証デバイスと接続を行い、セッションを開きます。
        /// </summary>
        public void OpenSession()
        {
            // Always opens with the JPKI_AUTH sign type.
            OpenSessionWithType(JPKI.JPKIWinNativeInteropExAuth.SignTypes.JPKI_AUTH);
        }

        /// <summary>
        /// 認証デバイスと接続を行い、セッションを開きます。
        /// </summary>
        public void OpenSessionAUTH()
        {
            OpenSession();
        }
        

        /// <summary>
        /// 認証デバイスと接続を行い、セッションを開きます。
        /// </summary>
        private void OpenSessionWithType(JPKI.JPKIWinNativeInteropExAuth.SignTypes type)
        {
            // A false result from the one-time init becomes E0002, carrying the sign type's name
            // in the message.
            if (!JPKI.JPKIWinNativeInteropExAuth.OneOnceInit(type))
            {
                throw new SignatureException(MessageCode.E0002, type.ToString());
            }

            {
                var ret = JPKI.JPKIWinNativeInteropExAuth.GetFunctionList(ref Functions);
                if (!ret.Item1)
                {
                    ThrowPkcs11Exception(ret.Item2, nameof(JPKI.JPKIWinNativeInteropExAuth.GetFunctionList));
                }
            }

            {
                // CKR_CRYPTOKI_ALREADY_INITIALIZED is tolerated so a library initialized by an
                // earlier caller does not abort the session.
                var ret = Functions.C_Initialize(IntPtr.Zero);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret) && (ret != JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_CRYPTOKI_ALREADY_INITIALIZED))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_Initialize));
                }
                bInitialized = true;
            }
            uint nSlotCount = 0;
            {
                // Size query: with a null array, C_GetSlotList only reports how many slots hold a
                // token (the true argument); zero slots gives E0004.
                var ret = Functions.C_GetSlotList(true, null, out nSlotCount);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_GetSlotList));
                }
                if (nSlotCount == 0)
                {
                    throw new SignatureException(MessageCode.E0004);
                }
            }

            uint[] SlotList = new uint[nSlotCount];
            {
                // Second call of the two-call pattern fills the array sized by the first.
                var ret = Functions.C_GetSlotList(true, SlotList, out nSlotCount);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_GetSlotList));
                }
            }

            JPKI.JPKIWinNativeInteropExAuth.CK_TOKEN_INFO TokenInfo = new JPKI.JPKIWinNativeInteropExAuth.CK_TOKEN_INFO();
            {
                // Only the first slot is used. Its token label is then decoded with
                // Encoding.Default and trimmed of the blank padding of PKCS#11's fixed-width label
                // field before the subclass check; a rejected label gives E0006.
                var ret = Functions.C_GetTokenInfo(SlotList[0], ref TokenInfo);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_GetTokenInfo));
                }
            }

            // ラベル名を処理
            String label = System.Text.Encoding.Default.GetString(TokenInfo.label).Trim();

            // ラベル名を確認
            if (!CheckTokenLabel(label))
            {
                throw new SignatureException(MessageCode.E0006);
            }

            {
                // Opens a serial session without the read-write flag and with no notification
                // callback; the handle lands in hSession.
                var ret = Functions.C_OpenSession(
                    SlotList[0],
                    JPKI.JPKIWinNativeInteropExAuth.SessionFlags.CKF_SERIAL_SESSION,
                    IntPtr.Zero, IntPtr.Zero, out hSession);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_OpenSession));
                }
                bSessionOpened = true;
            }
        }

        /// <summary>
        /// 利用者から入力された利用者証明用暗証番号に対して、認証デバイスで認証を行います。
        /// </summary>
        /// <param name="pin">利用者証明用暗証番号(数字4文字)</param>
        public void Login(string pin)
        {
            // The PIN's character count is passed as its length, e.g. "1234" gives 4; a null pin
            // throws NullReferenceException before the token is called. A wrong PIN maps to E0007
            // and a locked one to E0008.
            var ret = Functions.C_Login(hSession, JPKI.JPKIWinNativeInteropExAuth.UserTypes.CKU_USER, pin, pin.Length);
            if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
            {
                ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_Login));
            }
            bLogged = true;
        }
        
        /// <summary>
        /// Loginで実施した認証状態を解除します。
        /// </summary>
        public void Logout()
        {
            // Only logs out after a successful Login; bLogged is cleared only once C_Logout
            // succeeds.
            if (bLogged)
            {
                var ret = Functions.C_Logout(hSession);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_Logout));
                }
                bLogged = false;
            }
        }
        

        /// <summary>
        /// OpenSessionで開いたセッションを閉じ、認証デバイスの接続を切断します。
        /// </summary>
        public void CloseSession()
        {
            // The session is closed before the library is finalized; if C_CloseSession fails, the
            // exception skips C_Finalize and bInitialized stays true.
            if (bSessionOpened)
            {
                var ret = Functions.C_CloseSession(hSession);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_CloseSession));
                }
                bSessionOpened = false;
            }

            if (bInitialized)
            {
                var ret = Functions.C_Finalize(IntPtr.Zero);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_Finalize));
                }
                bInitialized = false;
            }
        }

        /// <summary>
        /// 認証デバイスで取得できる証明書の一覧を取得します。
        /// </summary>
        public List<Tuple<String, X509Certificate2>> GetCertList()
        {
            // CERTIFICATEクラス属性と、TOKEN属性をもつ情報を検索して
            // 証明書が、PKCS#11のどこに存在しているかを特定する
            JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE[] Attributes = new JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE[]
            {
                JPKI.JPKIWinNativeInteropExAuth.CreateAttribute4(
                    JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_CLASS,
                    JPKI.JPKIWinNativeInteropExAuth.ObjectClasses.CKO_CERTIFICATE),
                JPKI.JPKIWinNativeInteropExAuth.CreateAttribute1(
                    JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_TOKEN, 1)
            };

            // 識別情報の検索対象を指定
            {
                // The template buffers are released right after the call and before its result is
                // checked, so they are freed even when the search cannot start.
                var ret = Functions.C_FindObjectsInit(hSession, Attributes, (uint)Attributes.Length);
                JPKI.JPKIWinNativeInteropExAuth.FreeAttributeArray(Attributes);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjectsInit));
                }
            }

            // 検索結果が格納されるハンドル変数
            uint[] hCertificate = new uint[2];

            // 検索に成功した識別情報件数
            uint CertificateCount = 0;
            {
                // This is the only C_FindObjects call and it has room for two handles, so at most
                // two certificate objects are examined.
                var ret = Functions.C_FindObjects(hSession, hCertificate, (uint)hCertificate.Length, out CertificateCount);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjects));
                }
            }

            // 検索結果が格納されるリストを準備
            List<Tuple<String, X509Certificate2>> ret_lists = new List<Tuple<String, X509Certificate2>>();

            // 検索に成功した識別情報件数分ループ
            for (uint k = 0; k < CertificateCount; k++)
            {
                // 識別情報検索時に取得したハンドル(識別情報へのポインタ)
                // から、証明書のラベルと証明書情報を取得
                JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE[] cert_attributes = new JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE[]
                {
                    JPKI.JPKIWinNativeInteropExAuth.CreateAttributeNone(JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_LABEL),
                    JPKI.JPKIWinNativeInteropExAuth.CreateAttributeNone(JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_VALUE)
                };
                {
                    // With no value buffers attached, this call is the PKCS#11 length query that
                    // reports how many bytes each attribute needs.
                    var ret = Functions.C_GetAttributeValue(hSession, hCertificate[k], cert_attributes, (uint)cert_attributes.Length);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_GetAttributeValue));
                    }
                }
                // The try makes sure each iteration's attribute buffers are freed, even when the
                // second query fails or X509Certificate2 rejects the DER bytes.
                try
                {
                    // 識別情報検索時に取得したハンドル(識別情報へのポインタ)
                    // から、証明書のラベルと証明書情報を取得
                    JPKI.JPKIWinNativeInteropExAuth.AllocAttributeArray(cert_attributes);
                    {
                        // The second read fills the buffers attached by AllocAttributeArray with
                        // the label text and the certificate's DER value.
                        var ret = Functions.C_GetAttributeValue(hSession, hCertificate[k], cert_attributes, (uint)cert_attributes.Length);
                        if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                        {
                            ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_GetAttributeValue));
                        }
                    }

                    // 証明書ラベル取得
                    var label = Marshal.PtrToStringAnsi(cert_attributes[0].pValue);

                    // 署名用証明書
                    if (CheckCertLabel(label))
                    {
                        // 証明書データを取得
                        byte[] der = new byte[cert_attributes[1].ulValueLen];
                        // The byte count is the value length the token reported for CKA_VALUE.
                        Marshal.Copy(cert_attributes[1].pValue, der, 0, der.Length);

                        // 証明書インスタンス生成
                        var cert = new X509Certificate2(der);

                        // 署名用証明書リストに登録
                        ret_lists.Add(new Tuple<string, X509Certificate2>(label, cert));
                    }
                }
                finally
                {
                    JPKI.JPKIWinNativeInteropExAuth.FreeAttributeArray(cert_attributes);
                }
            }

            {
                // The search is closed only after every handle has been processed.
                var ret = Functions.C_FindObjectsFinal(hSession);
                if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                {
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjectsFinal));
                }
            }

            // May be empty when no certificate passed CheckCertLabel; entries keep the order in
            // which the token returned the handles.
            return ret_lists;
        }

        /// <summary>
        /// 認証デバイスで取得できる証明書のうち、指定したラベルの証明書を取得する
        /// </summary>
        /// <param name="label">目的の証明書のラベル名</param>
        public X509Certificate2 GetCert(String label)
        {
            // Stays null when no cached label matches.
            X509Certificate2 ret_cert = null;

            // The cache is refilled from the token when it is null or empty, so an empty result is
            // retried on every call, while a non-empty cache is reused without touching the token.
            if (BufferedCert == null)
            {
                BufferedCert = GetCertList();
            }
            else if (BufferedCert.Count == 0)
            {
                BufferedCert = GetCertList();
            }

            foreach (var cetlist in BufferedCert)
            {
                // Exact, case-sensitive label match; the first match wins.
                if (cetlist.Item1 == label)
                {
                    // 識別情報を見つけた場合
                    ret_cert = cetlist.Item2;
                    break;
                }
            }
            return ret_cert;
        }

        /// <summary>
        /// ハッシュ化された署名対象データに対して、認証デバイスから署名用の秘密鍵で署名を行います。
        /// </summary>
        /// <param name="data">署名対象データ</param>
        /// <param name="pkey_n">署名用証明書のモジュラス</param>
        /// <param name="pkey_e">署名用証明書の指数部</param>
        /// <param name="signed">署名結果データ（署名対象データ+署名ハッシュ）</param>
        public void Sign(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed)
        {
            // SHA256のDERハッシュオブジェクト識別子
            byte[] DERSHA256Header = new byte[] {
                0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05,
                0x00, 0x04, 0x20
            };
            // The header is 19 bytes; after hashing this grows by the digest length, e.g. 19 + 32
            // = 51 bytes for SHA-256, and that total is what C_Sign receives.
            uint ulDERSHA256Header = (uint)DERSHA256Header.Length;

            // 署名対象データをmallocで確保した領域にコピー
            var pbTBSBuffer = Marshal.AllocCoTaskMem(data.Length);
            // The data is not hashed here; it is copied to unmanaged memory so the token can hash
            // it with CKM_SHA256.
            Marshal.Copy(data, 0, pbTBSBuffer, data.Length);
            // Both pointers start at zero so the finally block frees only the buffers that were
            // actually allocated.
            IntPtr pbSignedBuffer = IntPtr.Zero;
            IntPtr pbDigestBuffer = IntPtr.Zero;
            // Assigned up front because an out parameter must be set before any return.
            signed = null;


            try
            {


                // 秘密鍵を特定するための属性情報
                JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE pubKeyModulus = JPKI.JPKIWinNativeInteropExAuth.CreateAttributeNone(JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_MODULUS);
                // The modulus bytes are used exactly as given to match the token's private-key
                // object.
                pubKeyModulus.ulValueLen = (uint)pkey_n.Length;
                pubKeyModulus.AllocBuffer();
                Marshal.Copy(pkey_n, 0, pubKeyModulus.pValue, pkey_n.Length);

                JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE pubKeyExponent = JPKI.JPKIWinNativeInteropExAuth.CreateAttributeNone(JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_PUBLIC_EXPONENT);
                pubKeyExponent.ulValueLen = 4;
                pubKeyExponent.AllocBuffer();
                // On a little-endian host BitConverter puts the low byte first, and the reverse
                // turns it into the big-endian form PKCS#11 uses, e.g. 65537 becomes 00 01 00 01
                // in the 4-byte attribute.
                Byte[] e = BitConverter.GetBytes(pkey_e);
                Array.Reverse(e);
                Marshal.Copy(e, 0, pubKeyExponent.pValue, e.Length);

                // Search template: a private key stored on the token whose modulus and public
                // exponent equal the given public key.
                JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE[] Attributes = new JPKI.JPKIWinNativeInteropExAuth.CK_ATTRIBUTE[]
                {
                    JPKI.JPKIWinNativeInteropExAuth.CreateAttribute4(
                        JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_CLASS,
                        JPKI.JPKIWinNativeInteropExAuth.ObjectClasses.CKO_PRIVATE_KEY),
                    JPKI.JPKIWinNativeInteropExAuth.CreateAttribute1(
                        JPKI.JPKIWinNativeInteropExAuth.AttributeTypes.CKA_TOKEN, 1),
                    pubKeyModulus,
                    pubKeyExponent
                };

                // 受け取った条件を元に秘密鍵の検索
                {
                    var ret = Functions.C_FindObjectsInit(hSession, Attributes, (uint)Attributes.Length);
                    // As in GetCertList, the template buffers are freed immediately after the
                    // search starts.
                    JPKI.JPKIWinNativeInteropExAuth.FreeAttributeArray(Attributes);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjectsInit));
                    }
                }

                // 検索
                uint[] hPrivateKey = new uint[1];
                // Room for one handle, so only the first matching key is used.
                uint PrivateKeyCount = 0;
                {
                    var ret = Functions.C_FindObjects(hSession, hPrivateKey, (uint)hPrivateKey.Length, out PrivateKeyCount);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjects));
                    }
                }

                {
                    // The search is closed before the count is checked, so it is finished even
                    // when no key is found.
                    var ret = Functions.C_FindObjectsFinal(hSession);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjectsFinal));
                    }
                }

                // 検索結果が０件の場合
                if (PrivateKeyCount == 0)
                {
                    // A missing key is reported as CKR_FUNCTION_FAILED, which ThrowPkcs11Exception
                    // maps to E0015.
                    uint ret = JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_FUNCTION_FAILED;
                    ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_FindObjects) + " -> PrivateKeyが存在しない");
                }


                // ダイジェストのメカニズム
                JPKI.JPKIWinNativeInteropExAuth.CK_MECHANISM DigestMechanism = new JPKI.JPKIWinNativeInteropExAuth.CK_MECHANISM()
                {
                    mechanism = JPKI.JPKIWinNativeInteropExAuth.MechanismTypes.CKM_SHA256,
                    pParameter = IntPtr.Zero,
                    ulParameterLen = 0,
                };

                // ダイジェスト実行
                {
                    // The whole input goes to the token in a single update and is hashed there.
                    var ret = Functions.C_DigestInit(hSession, ref DigestMechanism);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_DigestInit));
                    }
                }

                {
                    var ret = Functions.C_DigestUpdate(hSession, pbTBSBuffer, (uint)data.Length);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_DigestUpdate));
                    }
                }

                uint ulDigestBufferSize = 0;
                {
                    // Size query: with a null output pointer, C_DigestFinal only reports the
                    // digest length. The buffer is then sized for header plus digest, and the
                    // header is copied to its front.
                    var ret = Functions.C_DigestFinal(hSession, IntPtr.Zero, out ulDigestBufferSize);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_DigestFinal) + " (Buffer Length)");
                    }

                    pbDigestBuffer = Marshal.AllocCoTaskMem(DERSHA256Header.Length + (int)ulDigestBufferSize);
                    Marshal.Copy(DERSHA256Header, 0, pbDigestBuffer, DERSHA256Header.Length);
                }

                // ハッシュ化
                {
                    // Pointer arithmetic writes the digest right after the 19 header bytes, so the
                    // buffer holds header and digest back to back.
                    var ret = Functions.C_DigestFinal(hSession, pbDigestBuffer + DERSHA256Header.Length, out ulDigestBufferSize);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_DigestFinal));
                    }
                }

                // The variable now holds the full header-plus-digest length to be signed.
                ulDERSHA256Header += ulDigestBufferSize;
                // CKM_RSA_PKCS applies PKCS#1 v1.5 padding but does not hash, which is why the
                // header and digest are built above.
                JPKI.JPKIWinNativeInteropExAuth.CK_MECHANISM SignMechanism = new JPKI.JPKIWinNativeInteropExAuth.CK_MECHANISM()
                {
                    mechanism = JPKI.JPKIWinNativeInteropExAuth.MechanismTypes.CKM_RSA_PKCS,
                    pParameter = IntPtr.Zero,
                    ulParameterLen = 0
                };

                {
                    var ret = Functions.C_SignInit(hSession, ref SignMechanism, hPrivateKey[0]);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_SignInit));
                    }
                }

                // 署名結果バッファサイズを算出
                uint ulSignedBufferSize = 0;
                {
                    // Size query for the signature: with a null output pointer, C_Sign only
                    // returns the length, which is then used to allocate the output buffer.
                    var ret = Functions.C_Sign(hSession, pbDigestBuffer, ulDERSHA256Header, IntPtr.Zero, out ulSignedBufferSize);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_Sign) + " (Buffer Length)");
                    }

                    // 署名結果格納領域確保
                    pbSignedBuffer = Marshal.AllocCoTaskMem((int)ulSignedBufferSize);
                }

                // 署名を実施
                {
                    // The real signing call; ulSignedBufferSize is updated to the signature's
                    // actual length.
                    var ret = Functions.C_Sign(hSession, pbDigestBuffer, ulDERSHA256Header, pbSignedBuffer, out ulSignedBufferSize);
                    if (JPKI.JPKIWinNativeInteropExAuth.IsFailed(ret))
                    {
                        ThrowPkcs11Exception(ret, nameof(JPKI.JPKIWinNativeInteropExAuth.CK_FUNCTION_LIST.C_Sign));
                    }
                }

                // signed holds only the bytes C_Sign returned, wrapped in a MemoryStream
                // positioned at 0.
                byte[] signed_byte = new byte[ulSignedBufferSize];
                Marshal.Copy(pbSignedBuffer, signed_byte, 0, signed_byte.Length);
                signed = new MemoryStream(signed_byte);
            }
            finally
            {
                // Runs on every path, so unmanaged buffers are released even when a token call
                // throws.
                Marshal.FreeCoTaskMem(pbTBSBuffer);

                if (pbDigestBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pbDigestBuffer);
                }

                if (pbSignedBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pbSignedBuffer);
                }
            }


        }

        /// <summary>
        /// Always throws, so code after each call to it runs only when the token call succeeded.
        /// Device errors and unrecognized tokens share E0006 with a rejected token label; a removed
        /// or absent token shares E0004 with the zero-slot case; a wrong PIN gives E0007, a locked
        /// PIN E0008, a failed function E0015, and any other code E0005.
        /// </summary>
        private void ThrowPkcs11Exception(uint r, string funcName)
        {
            switch (r)
            {
                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_DEVICE_ERROR:
                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_TOKEN_NOT_RECOGNIZED:
                    throw new SignatureException(MessageCode.E0006);

                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_DEVICE_REMOVED:
                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_TOKEN_NOT_PRESENT:
                    throw new SignatureException(MessageCode.E0004);

                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_PIN_INCORRECT:
                    throw new SignatureException(MessageCode.E0007);

                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_PIN_LOCKED:
                    throw new SignatureException(MessageCode.E0008);

                case JPKI.JPKIWinNativeInteropExAuth.ResultValues.CKR_FUNCTION_FAILED:
                    throw new SignatureException(MessageCode.E0015);
            }
            throw new SignatureException(MessageCode.E0005);
        }
    }
}
