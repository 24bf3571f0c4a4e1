using System.Security.Cryptography.X509Certificates;
using zentaLio.application.windsys.common;
using zentaLio.shim;

namespace zentaLio;

/// <summary>
/// Mac側の処理の窓口。ShimMethodsがクラス名・メソッド名で探して呼び出す(同名のメソッドは1つだけ)
/// </summary>
public static class ThunkMethods
{
    /// <summary>
    /// 証明書選択画面の区分: 0 = 通常の署名(ICカードまたは証明書ファイル),
    /// 0以外 = 署名用・利用者証明用(ICカードのみ), 2 = 利用者証明用(4桁のPIN)
    /// </summary>
    public static int flgSingAuth = 0;

    /// <summary>
    /// 署名用電子証明書のPKCS#11インスタンスを作成する
    /// </summary>
    public static Pkcs11 CreatePkcs11Instance()
    {
        return new Pkcs11Cert();
    }

    /// <summary>
    /// 利用者証明用電子証明書のPKCS#11インスタンスを作成する
    /// </summary>
    public static Pkcs11 CreatePkcs11InstanceAuth()
    {
        return new Pkcs11CertAuth();
    }

    /// <summary>
    /// 署名に使う証明書を選択させる(ICカードまたは証明書ファイル)
    /// </summary>
    /// <returns>選択された証明書とICカードのPkcs11(ファイルの場合はnull)、キャンセル時は両方null</returns>
    public static Tuple<X509Certificate2, Pkcs11> ShowCertificateSelectUI()
    {
        flgSingAuth = 0;
        return ShowPersonalCertSelectWindow();
    }

    /// <summary>
    /// 本人確認に使う証明書をICカードから選択させる
    /// </summary>
    /// <param name="isAuth">true: 利用者証明用、false: 署名用</param>
    /// <returns>選択された証明書とICカードのPkcs11、キャンセル時は両方null</returns>
    public static Tuple<X509Certificate2, Pkcs11> ShowCertificateSelectUIAuth(bool isAuth)
    {
        flgSingAuth = isAuth ? 2 : 1;
        return ShowPersonalCertSelectWindow();
    }

    /// <summary>
    /// 証明書から基本情報(氏名、生年月日)を取得する
    /// </summary>
    public static string[] GetBasicDataMac(byte[] rowdata)
    {
        return CertInfoFromC.GetBasicDataMac(rowdata);
    }

    // 証明書選択画面を表示し、閉じるまで待つ(UIスレッド以外から呼ぶこと)
    private static Tuple<X509Certificate2, Pkcs11> ShowPersonalCertSelectWindow()
    {
        IUICaller uiCaller = ShimMethods.GetUICaller();
        if (uiCaller?.PersonalCertSelectWindow() is PersonalCertSelectWindow window
            && uiCaller.ShowDialog(window) == UIResult.OK)
        {
            return new Tuple<X509Certificate2, Pkcs11>(window.cert, window.pkcs11);
        }
        return new Tuple<X509Certificate2, Pkcs11>(null, null);
    }
}
