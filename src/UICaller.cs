/*
 * Creates the application's windows for shared code and shows them modally, blocking the calling
 * thread until they close. Window objects are returned as object. ShowDialog and InputAuthBox then
 * marshal onto the main thread, show a popup or modal page, and wait on the result. A popup's
 * return value becomes the UIResult only when it is an Enum, and exceptions are turned into
 * UIResult.Error. The progress dialog is kept in a field, so ShowProgressForm must come before
 * CloseProgressForm.
 */
using zentaLio.shim;
using CommunityToolkit.Maui.Views;
using zentaLio.application.windsys;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
namespace zentaLio;

public class UICaller : IUICaller
{
    /// <summary>
    /// Passed as the last argument to every SaveDataDone created by SaveDataDoneWindow.
    /// </summary>
    private bool cloudSaveFlag = false;

    public static IUICaller CreateUICaller() => new UICaller();

    public object CertSelectWindow()
    {
        return new CertSelectWindow();
    }
    public object PersonalCertSelectWindow()
    {
        return new PersonalCertSelectWindow();
    }

    public object CertSelectWindowAuth(bool isAuth)
    {
        throw new NotSupportedException("Windowsでは使用されない画面です。");
    }

    public object LoadApplicationWindow(object web)
    {
        // The cast uses "as", so a web object that is not an IWebBrowserEx reaches
        // LoadApplicationForMac as null.
        return new LoadApplicationForMac(web as IWebBrowserEx);
    }

    public object SaveDataWindow(
        string identifierName, List<bean.ApplicationFileBean> applicationFileBeanList, bool myPageFlag, object web, bool sendDataFlag = false)
    {
        return new SaveData(identifierName, applicationFileBeanList, myPageFlag, web as IWebBrowserEx, sendDataFlag);
    }

    public object SaveDataDoneWindow(
        List<bean.ApplicationFileBean> applicationFileBeanList, bool isPassword, string savePath, string saveFile, bool myPageFlag)
    {
        return new SaveDataDone(applicationFileBeanList, isPassword, savePath, saveFile, myPageFlag, cloudSaveFlag);
    }

    public UIResult InputPinBox(string info, out string pinCode)
    {
        throw new NotImplementedException("InputPinBox.");
    }

    /// <summary>
    /// showSaveInfo picks the form. ProxyAuthForm also reports the save-credentials checkbox, while
    /// LoginForm leaves saveInfo false. All outputs keep their empty or false defaults unless the
    /// result is OK.
    /// </summary>
    public UIResult InputAuthBox(
        string info, bool showSaveInfo,
        out string username, out string password, out bool saveInfo)
    {
        username = string.Empty;
        password = string.Empty;
        saveInfo = false;

        // Stays None when there is no MainPage, because the null task then completes with null, or
        // when the popup returns something that is not an Enum.
        UIResult result = UIResult.None;
        if (showSaveInfo)
        {
            ProxyAuthForm authForm = new(info);
            try
            {
                // Wait() blocks until the popup closes. Any failure, including one wrapped by the
                // task, is caught below and reported as Error.
                Microsoft.Maui.ApplicationModel.MainThread
                    .InvokeOnMainThreadAsync(
                        async () =>
                        {
                            var r = await (MauiCompat.MainPage?.ShowPopupResultAsync(authForm) ?? Task.FromResult<object?>(null));
                            if(r != null)
                            {
                                if (r is Enum e)
                                {
                                    result = (UIResult)e;
                                }
                            }
                        })
                    .Wait();
            }
            catch (Exception)
            {
                result = UIResult.Error;
            }

            // The form's fields are read only after the popup closed with OK.
            if (result == UIResult.OK)
            {
                username = authForm.UserName;
                password = authForm.Password;
                saveInfo = authForm.credChecked;
            }
        }
        else
        {
            LoginForm authForm = new(info);
            try
            {
                Microsoft.Maui.ApplicationModel.MainThread
                    .InvokeOnMainThreadAsync(
                        async () =>
                        {
                            var r = await (MauiCompat.MainPage?.ShowPopupResultAsync(authForm) ?? Task.FromResult<object?>(null));
                            if(r != null)
                            {
                                if (r is Enum e)
                                {
                                    result = (UIResult)e;
                                }
                            }
                        })
                    .Wait();
            }
            catch (Exception)
            {
                result = UIResult.Error;
            }

            if (result == UIResult.OK)
            {
                username = authForm.UserName;
                password = authForm.Password;
            }
        }

        return result;
    }

    /// <summary>
    /// Exceptions from either branch are logged and returned as Error, so callers always get a
    /// UIResult instead of a throw.
    /// </summary>
    public UIResult ShowDialog(object window)
    {
        UIResult result = UIResult.None;

        try
        {
            Microsoft.Maui.ApplicationModel.MainThread
                .InvokeOnMainThreadAsync(async () =>
                {
                    // This is an exact type comparison, so a subclass of LoadApplicationForMac
                    // would take the popup branch instead.
                    if (window.GetType() == typeof(LoadApplicationForMac))
                    {
                        LoadApplicationForMac window4mac = window as LoadApplicationForMac;
                        await Shell.Current.Navigation.PushModalAsync(window4mac, false);

                        // The polling runs on a background thread, so the main thread is awaiting
                        // here rather than sleeping. It finishes only once the static
                        // LoadApplicationForMac.isDone becomes true, checking every 100 ms, and
                        // only then reads the page's result.
                        await Task.Run(() => {
                            while (!LoadApplicationForMac.isDone)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                            result = window4mac.result;
                        });
                    }
                    else
                    {
                        // Any other window is treated as a Popup. A non-Popup object becomes null
                        // through "as", and the "!" does not stop that null from being passed on.
                        var window4other = window as CommunityToolkit.Maui.Views.Popup;
                        var rObj = await (MauiCompat.MainPage?.ShowPopupResultAsync(window4other!) ?? Task.FromResult<object?>(null));
                        if(rObj != null)
                        {
                            if (rObj is Enum e)
                            {
                                result = (UIResult)e;
                            }
                        }

                        if (result == UIResult.OK)
                        {
                            // 証明書選択後の次画面が必要な場合
                            if (window4other is CertSelectWindow certSelectWindow)
                            {
                                if (certSelectWindow != null)
                                {
                                    if (certSelectWindow.cert != null)
                                    {
                                        await (MauiCompat.MainPage?.ShowPopupResultAsync(new CertificateInfoWindow(certSelectWindow.BuildCertificateInfoModel())) ?? Task.FromResult<object?>(null));
                                    }
                                }
                            }
                        }
                    }
                }).Wait();
        }
        catch (Exception ex)
        {
            FormeGovLogger.writeExceptionMessage("UICaller", "ShowDialog", ex);
            result = UIResult.Error;
        }

        return result;
    }

    /// <summary>
    /// 表示中の進捗ダイアログ
    /// </summary>
    private ProgressDialog progressDialog;

    /// <summary>
    /// 処理中の進捗ダイアログ（キャンセルなし）をメインウィンドウにシートとして表示する。
    /// </summary>
    public void ShowProgressForm()
    {
        // The dialog is kept in the field so that CloseProgressForm can end it later. Each call
        // replaces whatever was stored before.
        progressDialog = ProgressDialog.CreateProgressDialog(ProgressDialog.ProgressMode.Confirm, false);
        // The sheet is attached to the current delegate's window, which is null when no delegate
        // is available.
        progressDialog.RunSheet(MauiUIApplicationDelegate.Current?.Window);
    }

    /// <summary>
    /// 進捗ダイアログを閉じる。
    /// </summary>
    public void CloseProgressForm()
    {
        // With no dialog shown this call does nothing, and clearing the field makes a second close
        // do nothing too.
        progressDialog?.ExitSheet();
        progressDialog = null;
    }
}
