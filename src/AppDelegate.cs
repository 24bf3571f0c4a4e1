/*
 * Captures each URL the iOS app is opened with. It keeps the absolute string for later reads and
 * hands it to the platform adapter before the default handling runs.
 */
using Foundation;

namespace zentaLio;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

	public static string AbsoruteUriString { get; private set; } = string.Empty;

	public override  bool OpenUrl(UIKit.UIApplication application, NSUrl url, NSDictionary options)
	{
		AbsoruteUriString = string.IsNullOrEmpty(url.AbsoluteString) ? string.Empty : url.AbsoluteString;
		zentaLio.PlatformAbstractionLayer.ProcessControlAdapter.OpenUrl(AbsoruteUriString);

		return base.OpenUrl(application, url, options);
	}
}
