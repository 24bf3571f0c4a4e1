/*
 * 作成日: 2025/12/17
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace zentaLio.application.windsys
{
	static class ReferenceAttachedFileChooser
	{
		/// <summary>
		/// XMLファイルを選択するダイアログを表示し、選択されたファイルのフルパスを返却する。
		/// </summary>
		/// <param name="titleMessage">ダイアログのタイトル表示</param>
		/// <returns>
		/// 実行結果<br/>
		/// 選択されたファイルのフルパス。選択されなかった場合は空文字
		/// </returns>
		public static string showDialog(string titleMessage)
		{
			string filePath = string.Empty;
			var customFileType = new FilePickerFileType(
									new Dictionary<DevicePlatform, IEnumerable<string>>
									{
							{ DevicePlatform.iOS, new[] { "public.xml" } },
							{ DevicePlatform.Android, new[] { "application/xml" } },
							{ DevicePlatform.WinUI, new[] { ".xml" } },
							{ DevicePlatform.macOS, new[] { "xml" } }
									});
			PickOptions options = new PickOptions
			{
				PickerTitle = titleMessage,
				FileTypes = customFileType
			};
			// Blocks the calling thread until the picker closes, so the method can return the path
			// synchronously. On the UI thread its run loop is pumped meanwhile, so the picker can show.
			var task = Task.Run(async () => await FilePicker.Default.PickAsync(options));
			if (MainThread.IsMainThread)
			{
				WebViewHelper.WaitForAsyncResult(task.GetAwaiter());
			}
			task.Wait();
			// A null result means the user cancelled the picker, and the caller then gets an empty
			// string.
			if (task.Result != null)
			{
				filePath = task.Result.FullPath;
			}

			return filePath;
		}
	}
}
