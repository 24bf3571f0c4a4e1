/*
 * Shows Community Toolkit popups on a page and turns the typed popup result into a plain object,
 * which is null when the popup is tapped away or has no typed result.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using zentaLio.shim;
using System;

namespace zentaLio
{
    public static class MauiCompat
    {
        /// <summary>
        /// 現在のメインウィンドウ
        /// </summary>
        public static Page? MainPage =>
           Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
    
        /// <summary>
        /// ポップアップを結果付きで表示する。
        /// 状態は一切持たない。
        /// </summary>
        /// <param name="page">Page</param>
        /// <param name="popup">表示対象のPopup</param>
        /// <returns>ダイアログで確定した結果値</returns>
        public static async Task<object> ShowPopupResultAsync(
            this Page page,
            Popup popup)
        {
            // Outside-tap dismissal follows the popup's own flag, and shape and shadow are cleared
            // on every call.
            var options = new PopupOptions
            {
                CanBeDismissedByTappingOutsideOfPopup = popup.CanBeDismissedByTappingOutsideOfPopup,
                Shape = null,
                Shadow = null
            };
            // Only Popup<UIResult> and Popup<bool> yield a value, and a bool comes back boxed, so
            // callers must cast it.
            if (popup is Popup<UIResult>)
            {
                var result =
                    await page.ShowPopupAsync<UIResult>(popup, options);
                return result.WasDismissedByTappingOutsideOfPopup
                    ? null
                    : result.Result;
            }
            else if (popup is Popup<bool>)
            {
                var result =
                    await page.ShowPopupAsync<bool>(popup, options);
                return result.WasDismissedByTappingOutsideOfPopup
                    ? null
                    : result.Result;
            }
            else
            {
                // Any other popup is awaited until it closes, and then null is returned, the same
                // as for a dismissal.
                await page.ShowPopupAsync(popup, options);
                return null;
            }
        }
    }
}
