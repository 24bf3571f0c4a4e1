using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace zentaLio.application.windsys.common;

/// <summary>
/// PKCS#11 トークン操作インターフェース
/// </summary>
public interface Pkcs11 {
    /// <summary>
    /// セッションを開く
    /// </summary>
    void OpenSession();

    /// <summary>
    /// PINでログインする
    /// </summary>
    /// <param name="pin">PINコード</param>
    void Login(string pin);

    /// <summary>
    /// ログアウトする
    /// </summary>
    void Logout();

    /// <summary>
    /// セッションを閉じる
    /// </summary>
    void CloseSession();

    /// <summary>
    /// 指定ラベルの証明書を取得する
    /// </summary>
    /// <param name="label">証明書のラベル</param>
    /// <returns>証明書</returns>
    X509Certificate2 GetCert(string label = "USERCERT");

    /// <summary>
    /// データに署名する
    /// </summary>
    /// <param name="data">署名対象データ</param>
    /// <param name="pkey_n">公開鍵のモジュラス</param>
    /// <param name="pkey_e">公開鍵の指数</param>
    /// <param name="signed">署名結果</param>
    void Sign(byte[] data, byte[] pkey_n, int pkey_e, out MemoryStream signed);
}

/// <summary>
/// PKCS#11 トークン操作拡張インターフェース
/// </summary>
public interface Pkcs11Ex : Pkcs11 {
    /// <summary>
    /// 署名に使う鍵情報を設定する
    /// </summary>
    /// <param name="pkey_n">公開鍵のモジュラス</param>
    /// <param name="pkey_e">公開鍵の指数</param>
    void InitPrivateKey(byte[] pkey_n, int pkey_e);

    /// <summary>
    /// 設定済みの鍵情報でデータに署名する
    /// </summary>
    /// <param name="data">署名対象データ</param>
    /// <param name="signed">署名結果</param>
    void Sign2(byte[] data, out MemoryStream signed);
}
